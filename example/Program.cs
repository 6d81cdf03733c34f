// The start: plays the engine player's and the scene's part for the scripts in src/ on the
// stand-in engine. It sets the paths and the scripts' public fields, runs frames, presses the
// keys read from standard input (Space, T or C, one a line) and writes the textures it is shown
// to PNG files in the data folder.
// Arguments: APP_PACKAGE_FOLDER DATA_FOLDER VERSION_JSON_URL [IMAGE WIDTH HEIGHT ALIGN DIVISION COMBINE_IMAGE...]
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

Application.dataPath = args[0];
Application.persistentDataPath = Directory.CreateDirectory(args[1]).FullName;

TestUpdate update = Player.AddComponent<TestUpdate>();
update.versionJsonURL = args[2];
do
{
    Player.Frame();
}
while (Player.RoutinesWaiting);
Console.WriteLine("modelJsonURL: " + TestUpdate.modelJsonURL);
Console.WriteLine("modelURL: " + TestUpdate.modelURL);
Console.WriteLine("CarveUrl: " + TestUpdate.CarveUrl);

if (args.Length > 3)
{
    TextureConverterRT converter = Player.AddComponent<TextureConverterRT>();
    converter.path = args[3];
    converter._width = int.Parse(args[4]);
    converter._height = int.Parse(args[5]);
    converter._align = Enum.Parse<TextureConverterRT.TexAlignment>(args[6]);
    converter._division = int.Parse(args[7]);
    converter._textures = args.Skip(8).Select(file =>
    {
        Texture2D t = new Texture2D(2, 2);
        t.LoadImage(File.ReadAllBytes(file));
        return t;
    }).ToArray();
    converter.mat = new Material();
    converter.rawImgComp = new RawImage();
    Player.Frame();

    string key;
    while ((key = Console.ReadLine()) != null)
    {
        key = key.Trim();
        Player.PressKey(Enum.Parse<KeyCode>(key));
        Player.Frame();
        Save(converter.mat.GetTexture("_NormalGA"), key + "_NormalGA");
        Save(converter.mat.GetTexture("_OpacityClip"), key + "_OpacityClip");
        Save(converter.rawImgComp.texture, key + "_RawImage");
    }
}

void Save(Texture texture, string name)
{
    if (texture != null)
    {
        string file = Path.Combine(Application.persistentDataPath, name + ".png");
        File.WriteAllBytes(file, ((Texture2D)texture).EncodeToPNG());
        Console.WriteLine(name + ": " + file);
    }
}
