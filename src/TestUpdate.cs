/*
 * On first run, copies a zip out of the application package into persistent storage and unpacks
 * it; on later runs it skips the copy. Either way it then downloads a version manifest into the
 * "new" folder and compares its version string with the copy in the "old" folder. When they
 * differ, it downloads the asset manifest. It works out which names are new or have a changed
 * hash, and downloads those that start with "shader" or "back" into their own folders. Once no
 * counted download is pending, the whole "new" folder is copied over "old", so the next comparison
 * starts from the manifests just fetched.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System;
using LitJson;
using System.Collections.Generic;
public class TestUpdate : MonoBehaviour   {
    /// <summary>
    /// Set to true once the version manifest is parsed and the static URL fields are filled;
    /// nothing here sets it back to false.
    /// </summary>
    public static bool isFinished = false;
    private string filepath_new = string.Empty;
    private string filepath_old = string.Empty;
    private string old_version = string.Empty;
    private string new_version = string.Empty;
    private string new_AssetUrl = string.Empty;
    private string new_ShaderUrl = string.Empty;
    private string new_BackUrl = string.Empty;
    /// <summary>
    /// Each JsonData field starts from LitJson's implicit conversion of an empty string and is
    /// replaced by a parsed manifest.
    /// </summary>
    private JsonData jd_newVer = string.Empty;
    private JsonData jd_oldVer = string.Empty;
    private JsonData jd_newAsset = string.Empty;
    private JsonData jd_oldAsset = string.Empty;
    private static List<string> assetNameList_old;
    private static List<string> assetNameList_new;
    private static List<string> assetSameList;
    private static List<string> assetDifList;
    private static List<string> assetHashList_old;
    private static List<string> assetHashList_new;
    public static TestUpdate _instance;
    /// <summary>
    /// Counts the shader and back downloads that have started but not yet reported success; "old"
    /// is replaced only when this returns to zero.
    /// </summary>
    private int assetLoading = 0;

    public static string modelJsonURL = string.Empty;
    public static string modelURL = string.Empty;
    public static string CarveUrl = string.Empty;
    public string versionJsonURL = "https://updates.example/Jewelry3D/V2.0.1/android/client/Version.json";
    void Awake()
    {
        assetNameList_old=new List<string>();
        assetNameList_new = new List<string>();
        assetSameList = new List<string>();
        assetDifList = new List<string>();
        assetHashList_old= new List<string>();
        assetHashList_new= new List<string>();
        Init();
        // _instance is assigned after Init, but any coroutine Init starts has only reached its
        // first yield by then.
        _instance=this;
    }

    /// <summary>
    /// 參數設定
    /// </summary>
    private void Init()
    {
        // "new" receives freshly downloaded manifests; "old" holds the copy from the last
        // completed update and is what the version is compared against.
        filepath_new = Application.persistentDataPath + "/asset" + "/new";
        filepath_old = Application.persistentDataPath + "/asset" + "/old";
        // The jar:file URL points inside the application package, so the zip is read through WWW
        // rather than File APIs.
        string urlFrom = "jar:file://" + Application.dataPath + "!/" + "assets/AssetForAndroid.zip";
        string urlTo =Application.persistentDataPath + "/AssetForAndroid.zip";
        // Both branches end in OnButton1Click: after copying and unzipping when the zip is absent,
        // or at once when it already exists.
        CopyFileForAndroid(urlFrom, urlTo);


     }
    void OnCopyFinished()
    {
        OnButton1Click();
    }
    public void OnButton1Click()
    {
        // OnLoadVerJsonFinish runs only if the download succeeds; a failed request just logs and
        // the chain stops.
        StartCoroutine(LoadAsset(versionJsonURL, filepath_new, "Version.json", OnLoadVerJsonFinish));

    }
    void OnLoadVerJsonFinish()
    {
        // Each manifest is a JSON array, and only its first element is read for the URLs and
        // version.
        jd_newVer = LoadFile(filepath_new, "Version.json");
        new_version = (string)jd_newVer[0]["version"];
        modelJsonURL = (string)jd_newVer[0]["modelJsonUrl"];
        modelURL = (string)jd_newVer[0]["modelResUrl"];
        CarveUrl= (string)jd_newVer[0]["carveResUrl"];
        new_AssetUrl = (string)jd_newVer[0]["versionUrl"];
        new_ShaderUrl = (string)jd_newVer[0]["shaderResUrl"];
        new_BackUrl= (string)jd_newVer[0]["backResUrl"];
        // The flag is raised as soon as the URLs are stored, before the old manifest is read or
        // compared.
        isFinished = true;
        jd_oldVer = LoadFile(filepath_old, "Version.json");
        old_version = (string)jd_oldVer[0]["version"];

        // Plain string inequality, so any difference, including an older version, starts an asset
        // update; equal strings end the chain without copying into "old".
        if (new_version != old_version)
        {
            StartCoroutine(LoadAsset(new_AssetUrl, filepath_new, "AssetsVersion.json", OnLoadAssetJsonFinish));
        }

    }
    void OnLoadAssetJsonFinish()
    {
        jd_newAsset = LoadFile(filepath_new, "AssetsVersion.json");
        jd_oldAsset = LoadFile(filepath_old, "AssetsVersion.json");
        assetNameList_new = ReadJson(jd_newAsset, "name");
        assetNameList_old = ReadJson(jd_oldAsset, "name");
        // For each new name, every matching old entry adds it to assetSameList, so a name repeated
        // in the old manifest is added twice. New names with no match go to assetDifList. Example:
        // new [a,b,c] and old [a,c,d] give same [a,c] and dif [b].
        for (int i = 0; i < assetNameList_new.Count; i++)
        {
            bool hasSameName = false;
            for (int j = 0; j < assetNameList_old.Count; j++)
            {
                if (assetNameList_new[i] == assetNameList_old[j])
                {
                    assetSameList.Add(assetNameList_old[j]);
                    hasSameName = true;
                }
            }
            if (!hasSameName)
            {
                assetDifList.Add(assetNameList_new[i]);
            }
        }
        //尋找重複name的hash

        assetHashList_new = ReadJson2(jd_newAsset, assetSameList);
        // ReadJson2 returns hashes in assetSameList order, so index i of both hash lists matches
        // assetSameList[i] only while each name occurs once in each manifest.
        assetHashList_old = ReadJson2(jd_oldAsset, assetSameList);




        // A changed hash marks a shared name as different; in the example, if c's hash changed,
        // dif becomes [b,c].
        for (int i = 0; i < assetSameList.Count; i++)
        {
           
            if (assetHashList_new[i] != assetHashList_old[i])
            {
                assetDifList.Add(assetSameList[i]);
            }
        }
        UpdateAsset();
    }
    void UpdateAsset()
    {

        for (int i = 0; i < assetDifList.Count; i++)
        {
            // The category is the text before the first underscore and the file name is the text
            // after the first slash. Example: "shader_x/mat1" gives category "shader" and file
            // "mat1". Entries with other prefixes are not downloaded.
            if(assetDifList[i].Split('_')[0]== "shader")
            {
                string url = new_ShaderUrl;
                string name = assetDifList[i].Split('/')[1];
                // The counter rises before each coroutine starts; OnAssetLoaded lowers it when a
                // download succeeds.
                assetLoading++;
                StartCoroutine(LoadAsset2(url, Application.persistentDataPath + "/asset" + "/shaderJson", name, OnAssetLoaded));
            }
            if (assetDifList[i].Split('_')[0] == "back")
            {
                string url = new_BackUrl;
                string name = assetDifList[i].Split('/')[1];
                Debug.Log(name);
                assetLoading++;
                StartCoroutine(LoadAsset2(url, Application.persistentDataPath + "/asset" + "/back", name, OnAssetLoaded));
            }

        }
        // With nothing queued, OnAssetLoaded is never called, so the copy has to happen here.
        if (assetLoading == 0)
        {
            CopyFolder(filepath_new, filepath_old);
        }
    }
    void OnAssetLoaded()
    {
        // Only successful downloads call this, so a failed or refused download keeps the counter
        // above zero and the copy does not run.
        assetLoading--;
        if (assetLoading == 0)
        {
            CopyFolder(filepath_new, filepath_old);
        }
    }
    /// <summary>
    /// Waits for the request, then logs and stops on error without calling fun; otherwise it
    /// creates the folder, writes the bytes to path/name and calls fun.
    /// </summary>
    IEnumerator LoadAsset(string url, string path, string name, Action fun)
    {
        WWW w = new WWW(url);
        yield return w;
        if (w.error != null)
        {
            Debug.LogError(w.error);
            yield break;
        }
        if (w.isDone)
        {
            byte[] model = w.bytes;
            int length = model.Length;
            CreateFolder(path);
            CreateassetbundleFile(path, name, model, length);
            fun();
        }
    }
    /// <summary>
    /// The name is appended to the base URL, and names that would resolve outside path are refused
    /// before any request is made.
    /// </summary>
    IEnumerator LoadAsset2(string url, string path, string name, Action fun = null)
    {
        if (!IsInsideFolder(path, name))
        {
            yield break;
        }
        WWW w = new WWW(url + name);
        yield return w;
        if (w.error != null)
        {
            Debug.LogError(w.error);
            yield break;
        }

        if (w.isDone)
        {
            byte[] model = w.bytes;
            int length = model.Length;
            CreateFolder(path);
            CreateassetbundleFile(path, name, model, length);
            fun?.Invoke();
        }
    }
    
    /// <summary>
    /// Both paths are made absolute, and the root gets exactly one trailing separator. Example:
    /// folder /a/b with name ../c resolves to /a/c, which does not start with /a/b/. A sibling such
    /// as /a/bX also fails, and so does an empty name.
    /// </summary>
    private static bool IsInsideFolder(string folder, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string target = Path.GetFullPath(Path.Combine(folder, name));
        return target.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Replaces earlier content by deleting first, then writes the first length bytes of info.
    /// </summary>
    void CreateassetbundleFile(string path, string name, byte[] info, int length)
    {
        DeleteFile(path, name);
        FileInfo file = new System.IO.FileInfo(path + "//" + name);
        Stream sw = file.Create();
        sw.Write(info, 0, length);
        sw.Close();
        sw.Dispose();
    }
    /// <summary>
    /// Fetches one shader file on request; it uses no callback and does not touch assetLoading, so
    /// it never triggers the folder copy.
    /// </summary>
    public void upMatAsset(string filename)
    {
        StartCoroutine(LoadAsset2(new_ShaderUrl, Application.persistentDataPath + "/asset/shaderJson", filename));
    }
    /// <summary>
    /// Returns the readName field of every element as a string, in manifest order.
    /// </summary>
    public List<string> ReadJson(JsonData jd, string readName)
    {
        List<string> list = new List<string>();
        for (int i = 0; i < jd.Count; i++)
        {
            list.Add(jd[i][readName].ToString());
        }
        return list;
    }
    /// <summary>
    /// For each requested name in order, adds the hash of every element with that name. A name
    /// missing from jd adds nothing, which shifts later indexes.
    /// </summary>
    public List<string> ReadJson2(JsonData jd, List<string> list)
    {
        List<string> list2 = new List<string>();
        for (int i = 0; i < list.Count; i++)
        {
            for (int j = 0; j < jd.Count; j++)
            {
                if (jd[j]["name"].ToString() == list[i])
                {
                    list2.Add(jd[j]["hash"].ToString());
                }
            }

        }
        return list2;
    }


    /// <summary>
    /// Recursively copies files and subfolders, overwriting existing files, and returns "success"
    /// or the exception text. An exception stops the remaining copying at that level.
    /// </summary>
    public string CopyFolder(string sPath, string dPath)
    {
        string message="success";
        try
        {
            // 没有文件夹的时候就创建
            if (!Directory.Exists(dPath))
            {
                Directory.CreateDirectory(dPath);
            }

            DirectoryInfo sourceDir = new DirectoryInfo(sPath);
            FileInfo[] fileInfo = sourceDir.GetFiles();
            foreach(FileInfo fl in fileInfo)
            {
               fl.CopyTo(dPath + "/" + fl.Name,true);
                FileStream fs = System.IO.File.Open(dPath + "/" + fl.Name, FileMode.Open);
                fs.Close();
            }
            DirectoryInfo[] diInfo = sourceDir.GetDirectories();
                foreach (DirectoryInfo fi in diInfo)
                {

                    //递归拷贝文件
                    CopyFolder(fi.FullName, dPath + "/" + fi.Name);
                }
        }
        catch (Exception e)
        {
           message = e.ToString();
        }
        return message;
    }
    /// <summary>
    /// Copies only when the destination does not exist yet; otherwise it starts the version
    /// download and returns.
    /// </summary>
    public void CopyFolder1(string sPath, string dPath)
    {
        try
        {
            // 没有文件夹的时候就创建
            if (!Directory.Exists(dPath))
            {
                Directory.CreateDirectory(dPath);
            }
            else
            {
                OnButton1Click();
                return;
            }
            
            DirectoryInfo sourceDir = new DirectoryInfo(sPath);
            FileInfo[] fileInfo = sourceDir.GetFiles();
            foreach (FileInfo fl in fileInfo)
            {
                fl.CopyTo(dPath + "/" + fl.Name, true);
            }
            DirectoryInfo[] diInfo = sourceDir.GetDirectories();
            foreach (DirectoryInfo fi in diInfo)
            {

                //递归拷贝文件
                CopyFolder1(fi.FullName, dPath + "/" + fi.Name);
            }
        }
        catch (Exception e)
        {
          
        }
        // Every recursive call also reaches this line, so each nested folder starts another
        // version download.
        OnButton1Click();
    }
    public void CopyFileForAndroid(string sPath, string dPath)
    {
        // First run is detected by whether the zip exists in persistent storage, not by whether it
        // was unpacked.
        if (!File.Exists(dPath))
        {
            StartCoroutine(LoadAssets(sPath, dPath, OnCopyFinished)) ;
            

        }
        else
        {
            OnButton1Click();
        }


    }
    IEnumerator LoadAssets(string sPath, string dPath, Action fun)
    {
        WWW www  = new WWW(sPath);
        yield return www;
        while (www.isDone == false)
        {
            yield return 0;
        }
        byte[] bytes = www.bytes;
        FileStream fs = System.IO.File.Open(dPath, FileMode.Create);
        fs.Write(bytes, 0, bytes.Length);
        fs.Close();
        // The archive is unpacked into the persistent data root before the callback runs.
        UnZipFloClass.unZipFile(Application.persistentDataPath + "/AssetForAndroid.zip", Application.persistentDataPath);
        fun();

    }
    /// <summary>
    /// Reads path/name in full and parses it with JsonMapper.ToObject.
    /// </summary>
    public JsonData LoadFile(string path, string name)
    {
        StreamReader sr = null;
        try
        {
            sr = File.OpenText(path + "/" + name);
        }
        catch (Exception e)
        {
        }

        string line = sr.ReadToEnd();

        sr.Close();
        sr.Dispose();

        JsonData key = JsonMapper.ToObject(line);

        return key;
    }

    public string CreateFolder(string path) {

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        };
        return path;
    }
    /// <summary>
    /// Appends info as a line and creates the file if it is absent; path and name are joined
    /// directly, so path must end with a separator.
    /// </summary>
    public void CreateFile(string path, string name, string info)
    {
        StreamWriter sw;
        FileInfo t = new System.IO.FileInfo(path + name);
        if (!t.Exists)
        {
            //如果此文件不存在则创建
            sw = t.CreateText();
        }
        else
        {
            //如果此文件存在则打开
            sw = t.AppendText();

        }
        sw.WriteLine(info);
        sw.Close();
        sw.Dispose();
    }
    /// <summary>
    /// Loads a bundle through a file URL and instantiates its main asset.
    /// </summary>
    IEnumerator LoadAssetbundleFromLocal(string path, string name)
    {
        print("file:///" + path + "/" + name);
        WWW w = new WWW("file:///" + path + "/" + name);
        yield return w;
        if (w.isDone)
        {
            Instantiate(w.assetBundle.mainAsset);
        }
       
    }
    /// <summary>
    /// path and name are joined without a separator.
    /// </summary>
    public void DeleteFile(string path, string name)
    {
        File.Delete(path + name);
    }
    /// <summary>
    /// Returns true only when the folder and file both existed and the delete succeeded; any
    /// exception gives false.
    /// </summary>
    public bool DeleteFiles(string path, string filesName)
    {
        bool flag = false;
        try
        {
            if (Directory.Exists(path) && File.Exists(path + "/" + filesName))
            {
                File.Delete(path + "/" + filesName);
                
                flag = true;

            }
        }
        catch
        {

        }
        return flag;
    }
    
}

public static class Color32Extension
{
    /// <summary>
    /// A weighted sum out of 100, with 50 added so integer division rounds to nearest. Example:
    /// (255,0,0) gives (7650+50)/100 = 77. White gives 25550/100 = 255, so the result always fits a
    /// byte.
    /// </summary>
    public static byte grayscale(this Color32 color)
    {
       return (byte)((color.r * 30 + color.g * 59 + color.b * 11 + 50) / 100);
    }
}
