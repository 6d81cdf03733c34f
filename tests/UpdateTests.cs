using System;
using System.IO;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    /// <summary>
    /// Four folders above the test binaries, then src, serves as the app package folder; the
    /// expected first-start gold.json text is not one Serve writes, so it comes from here.
    /// </summary>
    static readonly string Src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));

    static string Temp()
    {
        return Directory.CreateTempSubdirectory().FullName;
    }

    /// <summary>Writes an update server's files into srv as file:// addresses; every asset there says "server".</summary>
    static string Serve(string srv, string model)
    {
        string u = "file://" + srv;
        Directory.CreateDirectory(srv + "shader");
        Directory.CreateDirectory(srv + "back");
        // One version entry at 2.0 whose URLs all point back into srv; only the model JSON name
        // changes between calls.
        File.WriteAllText(srv + "Version.json", "[{\"version\": \"2.0\", \"modelJsonUrl\": \"" + u + model + "\", \"modelResUrl\": \"" + u + "model/\", \"carveResUrl\": \"" + u + "carve/\", \"versionUrl\": \"" + u + "AssetsVersion.json\", \"shaderResUrl\": \"" + u + "shader/\", \"backResUrl\": \"" + u + "back/\"}]");
        // Three listed assets with hashes; the extra file x at the server root is there so a path
        // climbing out of shader/ would find something to fetch.
        File.WriteAllText(srv + "AssetsVersion.json", "[{\"name\": \"shader_gold/gold.json\", \"hash\": \"a1\"}, {\"name\": \"back_studio/studio.png\", \"hash\": \"b2\"}, {\"name\": \"shader_silver/silver.json\", \"hash\": \"c1\"}]");
        foreach (string f in new[] { "shader/gold.json", "shader/silver.json", "back/studio.png", "x" })
        {
            File.WriteAllText(srv + f, "server");
        }
        return u + "Version.json";
    }

    static void RunUntilIdle()
    {
        // WWW fetches finish on background tasks, so frames repeat until every coroutine has
        // ended.
        do
        {
            Player.Frame();
        }
        while (Player.RoutinesWaiting);
    }

    static TestUpdate Start(string data, string versionUrl)
    {
        Application.dataPath = Src;
        Application.persistentDataPath = data;
        TestUpdate update = Player.AddComponent<TestUpdate>();
        update.versionJsonURL = versionUrl;
        RunUntilIdle();
        return update;
    }

    [Fact]
    public void FirstStartFetchesNewAndChangedAssetsAndSecondStartOnlyTheVersion()
    {
        string root = Temp(), srv = root + "/srv/", data = root + "/data";
        Directory.CreateDirectory(data);
        UnityEngine.Object.Destroy(Start(data, Serve(srv, "one.json")));

        Assert.True(TestUpdate.isFinished);
        Assert.Equal("file://" + srv + "one.json", TestUpdate.modelJsonURL);
        Assert.Equal("file://" + srv + "model/", TestUpdate.modelURL);
        Assert.Equal("file://" + srv + "carve/", TestUpdate.CarveUrl);
        // asset/old receives the server's Version.json only once the update has succeeded.
        Assert.Equal(File.ReadAllText(srv + "Version.json"), File.ReadAllText(data + "/asset/old/Version.json"));
        string[] assets = { data + "/asset/shaderJson/gold.json", data + "/asset/shaderJson/silver.json", data + "/asset/back/studio.png" };
        // gold.json keeps the package's text, while silver.json and studio.png come from the
        // server.
        Assert.Equal(new[] { "{\"shader\": \"gold\"}\n", "server", "server" }, Array.ConvertAll(assets, File.ReadAllText));

        foreach (string f in assets)
        {
            File.WriteAllText(f, "local");
        }
        File.WriteAllText(data + "/asset/new/AssetsVersion.json", "local");
        // The version is still 2.0, so the model URL follows two.json while every local file
        // written above stays untouched.
        UnityEngine.Object.Destroy(Start(data, Serve(srv, "two.json")));

        Assert.Equal("file://" + srv + "two.json", TestUpdate.modelJsonURL);
        Assert.Equal(new[] { "local", "local", "local" }, Array.ConvertAll(assets, File.ReadAllText));
        Assert.Equal("local", File.ReadAllText(data + "/asset/new/AssetsVersion.json"));
    }

    [Fact]
    public void FailedFetchesKeepTheFilesAndTheUpdateIsRetried()
    {
        string root = Temp(), srv = root + "/srv/", data = root + "/data";
        Directory.CreateDirectory(data);
        string url = Serve(srv, "one.json");
        File.Delete(srv + "back/studio.png");
        UnityEngine.Object.Destroy(Start(data, url));

        // With studio.png gone from the server its fetch fails: a non-empty studio.png is still in
        // place and asset/old is not updated, so the next start tries again.
        Assert.NotEmpty(File.ReadAllBytes(data + "/asset/back/studio.png"));
        Assert.NotEqual(File.ReadAllText(srv + "Version.json"), File.ReadAllText(data + "/asset/old/Version.json"));
        // An unreadable version address still leaves the copy fetched earlier in asset/new.
        UnityEngine.Object.Destroy(Start(data, url + ".missing"));
        Assert.Equal(File.ReadAllText(srv + "Version.json"), File.ReadAllText(data + "/asset/new/Version.json"));

        File.WriteAllText(srv + "back/studio.png", "server");
        UnityEngine.Object.Destroy(Start(data, url));
        Assert.Equal("server", File.ReadAllText(data + "/asset/back/studio.png"));
        Assert.Equal(File.ReadAllText(srv + "Version.json"), File.ReadAllText(data + "/asset/old/Version.json"));

        // Bumping to 3.0 forces a new update, whose Version.json then lands in asset/old.
        File.WriteAllText(srv + "Version.json", File.ReadAllText(srv + "Version.json").Replace("\"2.0\"", "\"3.0\""));
        UnityEngine.Object.Destroy(Start(data, url));
        Assert.Equal(File.ReadAllText(srv + "Version.json"), File.ReadAllText(data + "/asset/old/Version.json"));
    }

    [Fact]
    public void UpMatAssetFetchesOneShaderFileAndNothingOutsideItsFolder()
    {
        string root = Temp(), srv = root + "/srv/", data = root + "/data";
        Directory.CreateDirectory(data);
        TestUpdate update = Start(data, Serve(srv, "one.json"));

        TestUpdate._instance.upMatAsset("gold.json");
        TestUpdate._instance.upMatAsset("../x");
        // Frames run here so both requests can finish before the files are checked.
        RunUntilIdle();
        UnityEngine.Object.Destroy(update);

        Assert.Equal("server", File.ReadAllText(data + "/asset/shaderJson/gold.json"));
        // "../x" must not climb out of shaderJson and write the server's x into asset.
        Assert.False(File.Exists(data + "/asset/x"));
    }

    [Fact]
    public void FileHelpersCopyCreateAndDelete()
    {
        // Made with new rather than AddComponent, so the player loop never calls it; only its file
        // helpers are used.
        TestUpdate update = new TestUpdate();
        string root = Temp();
        Directory.CreateDirectory(root + "/a/b");
        File.WriteAllText(root + "/a/b/f", "deep");
        File.WriteAllText(root + "/a/g", "top");

        Assert.Equal("success", update.CopyFolder(root + "/a", root + "/c"));
        Assert.Equal("deep", File.ReadAllText(root + "/c/b/f"));
        Assert.Equal("top", File.ReadAllText(root + "/c/g"));
        Assert.Contains("DirectoryNotFoundException", update.CopyFolder(root + "/missing", root + "/d"));

        // CreateFile appends one line per call instead of replacing the file.
        update.CreateFile(root + "/", "log.txt", "one");
        update.CreateFile(root + "/", "log.txt", "two");
        Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(root + "/log.txt"));

        Assert.True(update.DeleteFiles(root, "log.txt"));
        Assert.False(File.Exists(root + "/log.txt"));
        // DeleteFiles reports false when there is nothing left to delete.
        Assert.False(update.DeleteFiles(root, "log.txt"));
    }
}
