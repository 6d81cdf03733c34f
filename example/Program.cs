// The start: plays the engine player's and the scene's part for the scripts in src/ on the
// stand-in engine. It sets the paths and the scripts' public fields, runs frames and prints
// what the update published.
// Arguments: APP_PACKAGE_FOLDER DATA_FOLDER VERSION_JSON_URL
using System;
using System.IO;
using UnityEngine;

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
