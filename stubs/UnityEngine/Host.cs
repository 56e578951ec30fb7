// Stand-in for the Unity engine (UnityEngine): the player's folders, assets, downloads, clock,
// screen and log, on this machine. Resources/, StreamingAssets/, PersistentData/ and sdcard/
// are folders beside the running program.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        Android = 11,
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            // This stub always reports Android, whereas Unity reports the platform it is actually
            // running on.
            get { return RuntimePlatform.Android; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static SystemLanguage systemLanguage
        {
            // This stub gives only ChineseSimplified or English, chosen from the UI culture,
            // whereas Unity reports the device language from its full list.
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? SystemLanguage.ChineseSimplified : SystemLanguage.English; }
        }

        public static string persistentDataPath
        {
            get { return Folder("PersistentData"); }
        }

        public static string streamingAssetsPath
        {
            get { return Folder("StreamingAssets"); }
        }

        internal static string Folder(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // This stub only logs and sets Engine.mQuit, whereas Unity's Quit shuts the player
            // down.
            Engine.mQuit = true;
        }

        // The phone's browser.
        public static void OpenURL(string url)
        {
            // This stub only logs, whereas Unity opens the URL in the device's browser.
            Debug.Log("OpenURL " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout;

        /// <summary>
        /// This stub only stores the numbers and ignores fullscreen, whereas Unity changes the real
        /// display mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Debug.Log(string.Format("[Screen] resolution {0}x{1}", width, height));
        }
    }

    // The real clock.
    public static class Time
    {
        private static Stopwatch mClock = Stopwatch.StartNew();

        /// <summary>
        /// Nothing in this stub reads this field. When it is above zero, Unity instead advances
        /// time by exactly 1/captureFramerate each frame.
        /// </summary>
        public static int captureFramerate;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 1 / 3f;
        public static float timeScale = 1;
        public static int frameCount { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }

        public static float deltaTime
        {
            get { return Math.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale; }
        }

        public static float smoothDeltaTime
        {
            // There is no smoothing here, while Unity's smoothDeltaTime averages recent frames.
            get { return deltaTime; }
        }

        public static float fixedTime
        {
            // This equals time here, while Unity's fixedTime advances in steps of fixedDeltaTime.
            get { return time; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time; }
        }

        public static int renderedFrameCount
        {
            get { return frameCount; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)mClock.Elapsed.TotalSeconds; }
        }

        internal static void BeginFrame()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = now - unscaledTime;
            unscaledTime = now;
            time += deltaTime;
            frameCount++;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }

        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }

    public static class Resources
    {
        // The file under Resources/ whose name less its last extension is the path.
        public static Object Load(string path)
        {
            string dir = Path.Combine(Application.Folder("Resources"), Path.GetDirectoryName(path));
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path))
                    {
                        return file.EndsWith(".prefab") ? (Object)LoadPrefab(file) : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This is empty here, while Unity frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        // One line an object: its path below the root (. for the root), its component types, and inactive.
        private static GameObject LoadPrefab(string file)
        {
            GameObject root = null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                GameObject go;
                if (words[0] == ".")
                {
                    go = root = new GameObject(Path.GetFileNameWithoutExtension(file), false);
                }
                else
                {
                    int slash = words[0].LastIndexOf('/');
                    go = new GameObject(words[0].Substring(slash + 1), false);
                    go.transform.parent = slash < 0 ? root.transform : root.transform.Find(words[0].Substring(0, slash));
                }
                for (int i = 1; i < words.Length; i++)
                {
                    if (words[i] == "inactive")
                    {
                        go.mActiveSelf = false;
                    }
                    else
                    {
                        go.AddComponent(FindType(words[i]));
                    }
                }
            }
            return root;
        }

        private static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException(name);
        }
    }

    // A bundle here is a zip file whose entries are its assets.
    public class AssetBundle : Object
    {
        private string mFile;

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle { mFile = path, name = path } : null;
        }

        public Object LoadAsset(string name)
        {
            using (ZipArchive zip = new ZipArchive(File.OpenRead(mFile)))
            {
                ZipArchiveEntry entry = zip.GetEntry(name);
                if (entry == null)
                {
                    return null;
                }
                using (Stream stream = entry.Open())
                {
                    MemoryStream memory = new MemoryStream();
                    stream.CopyTo(memory);
                    // Every entry comes back as a TextAsset here, whatever asset type Unity would
                    // return from a real bundle.
                    return new TextAsset(memory.ToArray()) { name = name };
                }
            }
        }

        /// <summary>
        /// This is empty here, while Unity frees the bundle and, when given true, also the assets
        /// loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    // A real download in the background: http, https and file URLs.
    public class WWW : IDisposable
    {
        private WebClient mClient = new WebClient();
        private volatile bool mDone;
        private volatile string mError;
        private byte[] mBytes = new byte[0];

        public string url { get; private set; }
        public float progress { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            mClient.DownloadProgressChanged += (sender, e) =>
            {
                if (e.TotalBytesToReceive > 0)
                {
                    progress = (float)e.BytesReceived / e.TotalBytesToReceive;
                }
            };
            mClient.DownloadDataCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    mError = e.Error.Message;
                }
                else if (e.Cancelled)
                {
                    mError = "aborted";
                }
                else
                {
                    mBytes = e.Result;
                    progress = 1;
                }
                mDone = true;
            };
            try
            {
                mClient.DownloadDataAsync(new Uri(url));
            }
            catch (Exception e)
            {
                mError = e.Message;
                mDone = true;
            }
        }

        public bool isDone
        {
            get { return mDone; }
        }

        public string error
        {
            get { return mError; }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(mBytes); }
        }

        public static string EscapeURL(string s)
        {
            // Spaces become %20 here, whereas Unity's EscapeURL writes them as +.
            return Uri.EscapeDataString(s);
        }

        public void Dispose()
        {
            if (!mDone)
            {
                mClient.CancelAsync();
            }
            mClient.Dispose();
        }
    }
}
