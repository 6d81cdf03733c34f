/*
 * Drives TextureConverterRT through the stub player loop: each key test builds a converter,
 * presses one key for a single frame and reads the textures it hands to the material or the
 * RawImage, while the combine test calls TextureCombine directly. Test images are dark on the left
 * and white on the right, so a step in the normal map or a black run shows where dark pixels
 * landed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Align = TextureConverterRT.TexAlignment;

public class TextureTests
{
    static readonly Color32 Dark = new Color32(20, 20, 60, 200), White = new Color32(255, 255, 255, 255);

    /// <summary>A texture whose columns are dark left of x = split and white from there on.</summary>
    static Texture2D Image(int width, int height, int split)
    {
        Texture2D t = new Texture2D(width, height);
        t.SetPixels32(Enumerable.Range(0, width * height).Select(i => i % width < split ? Dark : White).ToArray());
        return t;
    }

    /// <summary>Runs the script in the player loop for one frame with the key pressed.</summary>
    static TextureConverterRT Press(KeyCode key, Action<TextureConverterRT> scene)
    {
        TextureConverterRT converter = Player.AddComponent<TextureConverterRT>();
        converter.mat = new Material();
        converter.rawImgComp = new RawImage();
        // The fields are set before the frame, since Awake, Start and Update all run inside that
        // single Frame.
        scene(converter);
        Player.PressKey(key);
        Player.Frame();
        // Player keeps scripts in a static list, so the converter is destroyed after its frame;
        // otherwise every later Frame in the test run would call its Update again.
        UnityEngine.Object.Destroy(converter);
        return converter;
    }

    static string SavedImage(Texture2D t)
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "image.png");
        File.WriteAllBytes(file, t.EncodeToPNG());
        return file;
    }

    [Fact]
    public void SpaceSetsNormalMapFlatWithSlopeAtTheStep()
    {
        string file = SavedImage(Image(16, 16, 8));
        Color[] n = ((Texture2D)Press(KeyCode.Space, c => c.path = file).mat.GetTexture("_NormalGA")).GetPixels();

        // Row 4, column 3 lies well inside the dark half, so the normal there must be flat (0.5,
        // 0.5); column 7 is the last dark column before the white at 8 and must tilt.
        Color flat = n[4 * 16 + 3], step = n[4 * 16 + 7];
        Assert.Equal(0.5f, flat.r, 0.01f);
        Assert.Equal(0.5f, flat.g, 0.01f);
        Assert.True(Math.Abs(step.r - 0.5f) > 0.2f);
        // Indices x and 15·16 + x are the first and last rows, which stay flat even at the step.
        foreach (int i in Enumerable.Range(0, 16).SelectMany(x => new[] { x, 15 * 16 + x }))
        {
            Assert.Equal(0.5f, n[i].r, 0.01f);
            Assert.Equal(0.5f, n[i].g, 0.01f);
        }
        for (int i = 0; i < n.Length; i++)
        {
            // Blue and alpha must pass through from the source, byte for byte.
            Color32 source = i % 16 < 8 ? Dark : White, got = n[i];
            Assert.Equal((source.b, source.a), (got.b, got.a));
        }
    }

    [Fact]
    public void TSetsOpacityMapWithInvertedGrayscaleAlpha()
    {
        string file = SavedImage(Image(4, 4, 2));
        Color[] o = ((Texture2D)Press(KeyCode.T, c => c.path = file).mat.GetTexture("_OpacityClip")).GetPixels();

        Color dark = Dark;
        // Dark's grayscale is about 0.096, so its alpha should be about 0.904; the white pixel at
        // column 3 gives 0.
        Assert.Equal(1 - dark.grayscale, o[0].a, 0.01f);
        Assert.Equal(0f, o[3].a, 0.01f);
        Assert.Equal(((Color32)dark).r, ((Color32)o[0]).r);
        Assert.Equal(((Color32)dark).b, ((Color32)o[0]).b);
    }

    [Fact]
    public void CShowsTwoToneCombineAndSetsBothMaps()
    {
        TextureConverterRT converter = Press(KeyCode.C, c =>
        {
            c._width = 40;
            c._height = 10;
            c._align = Align.Middle;
            c._textures = new[] { Image(10, 5, 5), Image(10, 10, 3) };
        });

        Texture2D shown = (Texture2D)converter.rawImgComp.texture;
        Assert.Equal((40, 10), (shown.width, shown.height));
        Assert.All(shown.GetPixels32(), p => Assert.True(p.r == p.g && p.g == p.b && (p.r == 0 || p.r == 255)));
        Assert.Contains(shown.GetPixels32(), p => p.r == 0);
        Assert.NotNull(converter.mat.GetTexture("_NormalGA"));
        Assert.NotNull(converter.mat.GetTexture("_OpacityClip"));
    }

    /// <summary>The black runs of row y, as "first..last" separated by spaces.</summary>
    static string Black(Texture2D t, int y)
    {
        Color32[] p = t.GetPixels32();
        string runs = "";
        for (int x = 0; x < t.width; x++)
        {
            bool black = p[y * t.width + x].r == 0;
            // A run opens where the pixel to the left is not black and closes where the pixel to
            // the right is not, so black at 7 to 16 and 32 to 41 yields "7..16 32..41".
            if (black && (x == 0 || p[y * t.width + x - 1].r != 0))
            {
                runs += " " + x + "..";
            }
            if (black && (x == t.width - 1 || p[y * t.width + x + 1].r != 0))
            {
                runs += x;
            }
        }
        return runs.Trim();
    }

    static Texture2D Combine(int width, Align align, int division, params int[] widths)
    {
        // Each image is Image(w, 10, w), dark in every column, so its whole footprint turns black.
        return TextureConverterRT.TextureCombine(width, 10, widths.Select(w => Image(w, 10, w)).ToArray(), align, division);
    }

    [Fact]
    public void CombinePlacesShrinksDividesAndSkips()
    {
        Texture2D wide = TextureConverterRT.TextureCombine(300, 100, new[] { Image(100, 50, 100), Image(200, 100, 200) }, Align.Left);
        // Expected: rows 12 to 86, a band of 75, black across all 300 columns, which matches both
        // images scaled to one height h with 2h + 2h = 300.
        Assert.Equal(("", "0..299", "0..299", ""), (Black(wide, 11), Black(wide, 12), Black(wide, 86), Black(wide, 87)));

        Assert.Equal("0..19", Black(Combine(100, Align.Left, 0, 20), 5));
        Assert.Equal("40..59", Black(Combine(100, Align.Middle, 0, 20), 5));
        Assert.Equal("80..99", Black(Combine(100, Align.Right, 0, 20), 5));

        // Four cells of 25 columns put a 10-wide image at offset (25 − 10) / 2 = 7, giving 7..16
        // and 32..41 in the first two cells; Middle and Right shift the pair one and two cells
        // along.
        Assert.Equal("7..16 32..41", Black(Combine(100, Align.EqualDivisonLeft, 4, 10, 10), 5));
        Assert.Equal("32..41 57..66", Black(Combine(100, Align.EqualDivisonMiddle, 4, 10, 10), 5));
        Assert.Equal("57..66 82..91", Black(Combine(100, Align.EqualDivisonRight, 4, 10, 10), 5));
        // Two cells of 50 leave room for only two of the three images.
        Assert.Equal("20..29 70..79", Black(Combine(100, Align.EqualDivisonMiddle, 2, 10, 10, 10), 5));

        // The stub Debug.LogError writes to Console.Error, so errors are captured here, and the
        // stream is restored before any assertion can throw.
        TextWriter stderr = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        // A 40-wide image cannot fit a 25-column cell and division 0 leaves no cells, so neither
        // result has any black.
        Texture2D crossing = Combine(100, Align.EqualDivisonLeft, 4, 40);
        Texture2D noCells = Combine(100, Align.EqualDivisonLeft, 0, 10);
        Console.SetError(stderr);
        Assert.Equal(("", ""), (Black(crossing, 5), Black(noCells, 5)));
        Assert.Contains("Error:", errors.ToString());
        Assert.Contains("Division must great than zero.", errors.ToString());
    }
}
