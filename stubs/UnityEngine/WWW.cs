// Stand-in for the Unity engine (not the engine): WWW fetches http(s)://, file:// and
// jar:file://PACKAGE!/ENTRY addresses in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> task;

        public WWW(string url)
        {
            task = Task.Run(() => Fetch(url));
        }

        public bool isDone => task.IsCompleted;

        public byte[] bytes => task.IsCompletedSuccessfully ? task.Result : new byte[0];

        /// <summary>Null when the fetch worked, else why it failed.</summary>
        public string error => task.IsFaulted ? task.Exception.InnerException.Message : null;

        /// <summary>Only here for the compiler: no job loads an asset bundle.</summary>
        public AssetBundle assetBundle => throw new NotSupportedException("asset bundles are not loaded by this stand-in");

        static async Task<byte[]> Fetch(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
            if (url.StartsWith("jar:file://"))
            {
                string[] parts = url.Substring("jar:file://".Length).Split("!/", 2);
                return File.ReadAllBytes(Path.Combine(parts[0], parts[1]));
            }
            if (url.StartsWith("file://"))
            {
                return File.ReadAllBytes(url.Substring("file://".Length));
            }
            throw new ArgumentException("unsupported address: " + url);
        }
    }

    /// <summary>Only here for the compiler: no job loads an asset bundle.</summary>
    public class AssetBundle : Object
    {
        public Object mainAsset => throw new NotSupportedException("asset bundles are not loaded by this stand-in");
    }
}
