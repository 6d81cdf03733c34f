/*
 * Turns images into two derived textures and feeds them to a material under "_NormalGA" and
 * "_OpacityClip". The first is a normal-style map built from brightness differences. The second is
 * an opacity map whose alpha is inverted brightness. Key presses in Update either load an image
 * file and derive one map, or lay a set of textures side by side into one black-and-white image
 * with TextureCombine and derive both maps from it. TextureCombine first rescales the inputs to a
 * shared row height through ScaleTexture, then thresholds each pixel to black or white. Textures
 * made by the last combine are kept in a list so the next combine can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;

public class TextureConverterRT : MonoBehaviour
{
    public String path;
    public KeyCode key = KeyCode.Space;
    public KeyCode tKey = KeyCode.T;
    public Texture2D tex;
    public Material mat;
    public Color color = new Color(0.3f, 0.4f, 0.6f);

    public int _width;
    public int _height;
    /// <summary>
    /// _textures, _align and _division are passed unchanged to TextureCombine; _division is only
    /// read by the EqualDivison alignments.
    /// </summary>
    public Texture2D[] _textures;
    public TexAlignment _align;
    public RawImage rawImgComp;
    public KeyCode ckey = KeyCode.C;
    public int _division;
    /// <summary>
    /// Holds the combined texture and its normal and opacity maps from the latest combine, in that
    /// order.
    /// </summary>
    private List<Texture2D> tempTexs = new List<Texture2D>();

    public enum TexAlignment
    {
        /// <summary>
        /// The EqualDivison values come after Right, which TextureCombine relies on when it
        /// compares align &gt; TexAlignment.Right to select the slot-based layouts.
        /// </summary>
        Left, Middle, Right, EqualDivisonMiddle, EqualDivisonLeft, EqualDivisonRight
    }

    void Start()
    {
        Color32 color = new Color32(255,255,255,255);
        print(color.grayscale());
        color = new Color32(0, 0, 0, 255);
        print(color.grayscale());
    }

    void Update()
    {
        if (Input.GetKeyDown(key)){
          
            // Both load paths read the same file from path; the loaders destroy the decoded source
            // and return only the derived map.
            tex = LoadNormalMap(this.path);
            
            mat.SetTexture("_NormalGA", tex);
        }

        if (Input.GetKeyDown(tKey))
        {
            
            var tex = LoadTransparentMap(this.path);
            print(tex);
            mat.SetTexture("_OpacityClip", tex);
        }

        if (Input.GetKeyDown(ckey) )
        {
            float time = Time.realtimeSinceStartup;
            // The combined texture and the normal and opacity maps from the last combine are
            // destroyed before new ones are made, and the list is cleared.
            tempTexs.ForEach(x => { Destroy(x); });
            tempTexs.Clear();
            
            var res = TextureCombine(_width, _height, _textures, _align, _division);
            tempTexs.Add(res);
            rawImgComp.texture = res;

            // Count - 1 picks the entry just added, so the normal map goes to _NormalGA and, after
            // the next Add, the opacity map goes to _OpacityClip.
            tempTexs.Add(NormalMap(res));
            mat.SetTexture("_NormalGA", tempTexs[tempTexs.Count-1]);

            tempTexs.Add(TransparentMap(res));
            mat.SetTexture("_OpacityClip", tempTexs[tempTexs.Count - 1]);
            rawImgComp.texture = res;
            
            print("TextureCombine: " + (Time.realtimeSinceStartup - time));
        }
    }

    private void SaveTexture(Texture2D tex, string path)
    {
        byte[] bytes = tex.EncodeToPNG();
        FileStream fs = File.OpenWrite(path);

        BinaryWriter bw = new BinaryWriter(fs);

        bw.Write(bytes);

        fs.Close();
        bw.Close();
    }


    public static Texture2D LoadNormalMap(string path)
    {
        // The 256x256 size is a placeholder, since LoadImage resizes the texture to the decoded
        // image's dimensions.
        Texture2D t = new Texture2D(256,256);
        t.LoadImage(File.ReadAllBytes(path));
        var normTex = NormalMap(t);
        Destroy(t);
        return normTex;
    }

    public static Texture2D LoadTransparentMap(string path)
    {
        Texture2D t = new Texture2D(256, 256);
        t.LoadImage(File.ReadAllBytes(path));
        var tex = TransparentMap(t);
        Destroy(t);
        return tex;
    }

    /// <summary>
    /// Red holds the horizontal slope and green the vertical slope, each as (difference sum + 1) *
    /// 0.5, so a flat area gives 0.5; blue and alpha are copied from the source.
    /// </summary>
    public static Texture2D NormalMap(Texture2D source)
    {
        Texture2D result = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);
        
        int index = 0;
        int dirX = result.width;
        int dirY = result.height;
        // n is the outer sample distance; pixels within n of an edge cannot read both neighbours
        // at that distance, so the main loop skips them.
        int n = 2;

        Color[] c = source.GetPixels();
        float[] texGray = new float[c.Length];

        for (int i = 0; i < texGray.Length; i++)
        {
            texGray[i] = c[i].grayscale;
        }

        // Starts one row early because the loop adds dirX before use; at y = 2 rowIndex becomes 2
        // * dirX, so it always equals y * dirX inside the loop.
        int rowIndex = dirX * (n - 1);

        
        for (int y = n; y < dirY - n; y++)
        {
            rowIndex += dirX;
            for (int x = n; x < dirX - n; x++)
            {
                index = rowIndex + x;
                // Example: left neighbours at distances 2 and 1 with gray 0.6 and right ones with
                // 0.4 give (0.2 + 0.2 + 1) * 0.5 = 0.7; equal gray on both sides gives 0.5.
                c[index].r = (texGray[index - n] - texGray[index + n] + texGray[index - 1] - texGray[index + 1] + 1) * 0.5f;
                // Same sum vertically, stepping whole rows of dirX instead of single pixels;
                // GetPixels orders rows bottom-up, so index - dirX is the pixel below.
                c[index].g = (texGray[index - dirX * n] - texGray[index + dirX * n] + texGray[index - dirX] - texGray[index + dirX] + 1) * 0.5f;
            }
        }

        // The first and last rows are set to the flat value 0.5; row 1 and the second-to-last row
        // keep the source colour.
        for (int x = 0; x < dirX; x++)
        {
            c[x].r = c[x].g = 0.5f;
            c[(dirY - 1) * dirX + x].r = c[(dirY - 1) * dirX + x].g = 0.5f;

        }

        // Sets column 0 and the last column to 0.5 only for rows n through dirY - n - 1; columns 1
        // and dirX - 2 keep the source colour.
        for (int y = n; y < dirY - n; y++)
        {
            index = y * dirX;
            int currentIndex = index + dirX - 1;

            c[index].r = c[index].g = 0.5f;
            c[currentIndex].r = c[currentIndex].g = 0.5f;
        }
        
        result.SetPixels(c);
        result.Apply();

        return result;
    }

    /// <summary>
    /// Keeps the source RGB and sets alpha to 1 minus brightness, so white becomes fully
    /// transparent and black fully opaque; unlike NormalMap, the result has mipmaps.
    /// </summary>
    public static Texture2D TransparentMap(Texture2D source){

        Texture2D rt = new Texture2D(source.width, source.height, TextureFormat.ARGB32, true);
        
        Color[] sc = source.GetPixels();
        for (int i = 0; i < sc.Length; i++)
        {
            sc[i].a = 1 - sc[i].grayscale;
        }
        rt.SetPixels(sc);
        rt.Apply();

        return rt;
    }

    /// <summary>
    /// Places the textures in one row inside a width x height image, all at one row height, writing
    /// black where a source pixel is solid and dark and white elsewhere; the caller's textures are
    /// not destroyed.
    /// </summary>
    public static Texture2D TextureCombine(int width, int height, Texture2D[] textures, TexAlignment align, int division = 0)
    {
        Texture2D combinedTex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        List<Texture2D> scaledTexs = new List<Texture2D>(textures);
        // Local list of the scaled copies, separate from the instance field of the same name.
        List<Texture2D> tempTexs = new List<Texture2D>();

        // For the EqualDivison layouts only the first division textures are kept, one per slot.
        if (align > TexAlignment.Right && scaledTexs.Count > division)
        {
            scaledTexs.RemoveRange(division, scaledTexs.Count - division);
        }

        float resWidth = 0;
        int lineHeight = height;

        int combineWidth = 0;

        foreach (var item in scaledTexs)
        {
            // Sum of widths if every texture were scaled to the full height; for example, 600x200
            // and 300x100 at height 200 give 600 + 600 = 1200.
            resWidth += (float)item.width * height / item.height;
        }

        if (resWidth > width)
        {
            // The row is too wide, so its height shrinks in proportion: with width 1000, 200 *
            // 1000 / 1200 floors to 166.
            lineHeight = Mathf.FloorToInt((float)height * width / resWidth);
            resWidth = width;

        }

        for (int i = 0; i < scaledTexs.Count; i++)
        {
            Texture2D t = scaledTexs[i];
            if (lineHeight != t.height)
            {
                // Keeps the aspect ratio: 600x200 becomes floor(600 * 166 / 200) = 498 wide;
                // combineWidth sums these widths for the Middle and Right offsets.
                int nw = Mathf.FloorToInt((float)t.width * lineHeight / t.height);
                combineWidth += nw;
                scaledTexs[i] = ScaleTexture(t, nw, lineHeight);
                tempTexs.Add(scaledTexs[i]);
                t.Apply();
            }
            else
            {
                combineWidth += t.width;
            }
        }

        // Row-major buffer, filled white first so any area no texture covers stays white.
        Color32[] combineColors = new Color32[width * height];
        Color32 makingColor = new Color32(0, 0, 0, 255);
        Color32 clearColor = Color.white;

        for (int i = 0; i < combineColors.Length; i++)
        {
            combineColors[i] = clearColor;
        }


        int px = 0;
        // Centres the row vertically; with height 200 and lineHeight 166, py = 17.
        int py = (height - lineHeight) / 2;
        int division_width = 0;

        switch (align)
        {
            // Left, Middle and Right set px once here; px then advances by each texture's width so
            // the textures sit edge to edge.
            case TexAlignment.Left:
                px = 0;
                break;
            case TexAlignment.Middle:
                px = (width - combineWidth) / 2;
                break;
            case TexAlignment.Right:
                px = width - combineWidth;
                break;
            case TexAlignment.EqualDivisonMiddle:
            case TexAlignment.EqualDivisonLeft:
            case TexAlignment.EqualDivisonRight:
                // Each of the division slots is floor(width / division) wide; with division 0,
                // division_width stays 0.
                if (division > 0)
                    division_width = Mathf.FloorToInt((float)width/division);
                else
                    Debug.LogError("Division must great than zero.");
                break;
        }

        for (int s = 0; s < scaledTexs.Count; s++)
        {
            Color32[] sourcePixel = scaledTexs[s].GetPixels32();

            switch (align)
            {
                case TexAlignment.EqualDivisonLeft:
                    // Centres texture s in slot s: width 900, division 3 and a 200-wide texture
                    // give slots of 300 and px = 50 for s = 0 and 350 for s = 1.
                    px = Mathf.FloorToInt( s * division_width + 0.5f * (division_width - scaledTexs[s].width));
                    break;
                case TexAlignment.EqualDivisonMiddle:
                    // Shifts the used slots right by half the unused slots, all in integer
                    // arithmetic; the same two textures in three slots give 150 + 50 = 200, then
                    // 500.
                    px = Mathf.FloorToInt((division - scaledTexs.Count) * division_width / 2 + s * division_width + (division_width - scaledTexs[s].width) / 2);
                    break;
                case TexAlignment.EqualDivisonRight:
                    // Fills the last slots: two textures in three slots start at slot 1, giving
                    // 350 and 650.
                    px = Mathf.FloorToInt((s + division - scaledTexs.Count)  * division_width + 0.5f * (division_width - scaledTexs[s].width));
                    break;
            }

            // A texture that would cross the left or right edge is logged and skipped; for Left,
            // Middle and Right, px is then not advanced, so the next texture takes its place.
            if (px < 0 || px + scaledTexs[s].width > width)
            {
                Debug.LogError("Error:.....");
                continue;
            }
            
            for (int iy = 0; iy < scaledTexs[s].height; iy++)
            {
                int indexY = (iy + py) * width + px;
                int indexS = iy * scaledTexs[s].width;

                for (int ix = 0; ix < scaledTexs[s].width; ix++)
                {
                    byte gray = sourcePixel[indexS].grayscale();
                    byte alp = sourcePixel[indexS++].a;
                    // Because alp >= 15 already means alp > 5, a pixel turns black only when alpha
                    // is at least 15 and gray is at most 200.
                    combineColors[indexY++] = (alp < 15 || (alp > 5 && gray > 200) ) ? clearColor : makingColor;
                }
            }
            px += scaledTexs[s].width;
        }

        combinedTex.SetPixels32(combineColors);
        combinedTex.Apply();

        // Only the scaled copies are destroyed; textures used at their own size belong to the
        // caller.
        tempTexs.ForEach(x => { Destroy(x); });

        return combinedTex;
    }

    /// <summary>
    /// Nearest-neighbour resize: each target pixel copies the source pixel at floor(x *
    /// source.width / targetWidth), and likewise for y; scaling width 4 to 2 samples source columns
    /// 0 and 2.
    /// </summary>
    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, TextureFormat.ARGB32, false);

        Color32[] sourceColors = source.GetPixels32();
        Color32[] scaleColors = new Color32[targetHeight*targetWidth];

        for (int y = 0; y < targetHeight; y++)
        {
            for (int x = 0; x < targetWidth; x++)
            {
                int mX = Mathf.FloorToInt((float)x * source.width / targetWidth);
                int mY = Mathf.FloorToInt((float)y * source.height/targetHeight);

                scaleColors[y * result.width + x] = sourceColors[mX + mY * source.width];
            }
        }

        result.SetPixels32(scaleColors);
        result.Apply();

        return result;
    }

  
}
