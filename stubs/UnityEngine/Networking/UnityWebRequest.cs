// Stand-in for UnityEngine.Networking's UnityWebRequest, UnityWebRequestAssetBundle and DownloadHandlerAssetBundle: bundle downloads from the BundleServer stand-in that finish on the next frame.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly Hash128? version;
        UnityWebRequestAsyncOperation operation;
        AssetBundle bundle;

        internal UnityWebRequest(string url, Hash128? version)
        {
            this.url = url;
            this.version = version;
        }

        public string url { get; }

        public string error { get; private set; }

        public bool isDone { get; private set; }

        internal AssetBundle Bundle => isDone && error == null ? bundle.Load() : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be changed");
            }
            operation = new UnityWebRequestAsyncOperation();
            NextFrame.Run(Finish);
            return operation;
        }

        // The stand-in holds no native resource to release; a bundle got from the request stays loaded.
        public void Dispose()
        {
        }

        // A request with a version (or hash) is served from the cache when that version is there, and caches what it downloads.
        void Finish()
        {
            string name = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? System.IO.Path.GetFileName(uri.AbsolutePath) : url;
            string text = null;
            bool cached = version.HasValue && Caching.TryGet(name, version.Value, out text);
            text = cached ? text : BundleServer.Fetch(url);
            if (text == null)
            {
                error = BundleServer.NoConnection;
            }
            else if ((bundle = AssetBundle.Parse(name, text)) == null)
            {
                error = "Failed to decompress data for the AssetBundle '" + url + "'.";
            }
            else if (version.HasValue && !cached)
            {
                Caching.Put(name, version.Value, text);
            }
            isDone = true;
            operation.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, null);

        // crc 0 means no check; the stand-in checks no crc.
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => new UnityWebRequest(uri, new Hash128(0, 0, 0, version));

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) => new UnityWebRequest(uri, hash);
    }

    public static class DownloadHandlerAssetBundle
    {
        // Null while the request runs or when it failed.
        public static AssetBundle GetContent(UnityWebRequest www) => www.Bundle;
    }
}
