/*
 * Sets up the phone folders, the scene and a fresh update server folder for one test, clearing
 * them both on construction and on Dispose. A test constructs it, optionally calls Install for the
 * stored files, then Start for the first scene. It drives the engine with RunUntil while Label,
 * Click and Str read and press the UI. Because state lives in shared folders, static fields and
 * the scene, the assembly turns test parallelization off.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The phone, the scene and an update server folder (file:// URLs) for one test.
    class Game : IDisposable
    {
        /// <summary>
        /// Trimmed and then re-appended so that Here always ends in exactly one slash.
        /// </summary>
        public static readonly string Here = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        public static readonly string ABs = MobileGameDemo.PublicInfo.ClientABsPersistentDataPath;
        /// <summary>
        /// Each Game gets a new GUID-named folder, so no two tests share a server.
        /// </summary>
        public readonly string Server = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public Game()
        {
            Clear();
            Directory.CreateDirectory(Server);
        }

        public string Url
        {
            get { return new Uri(Server).AbsoluteUri; }
        }

        public string VersionText(string version)
        {
            return string.Format("{0}|{0}|{1}|{0}/upload||{0}/ForceUpdate.txt", Url, version);
        }

        // The phone's stored files point the launcher at this test's server, which holds Version.bytes.
        public Game Install(string localVersion = "1.0.0", string serverVersion = "1.0.0")
        {
            Write(ABs + "/UniqueCode.bytes", File.ReadAllText(Here + "Resources/UniqueCode.bytes"));
            Write(ABs + "/Version.bytes", VersionText(localVersion));
            Write(Server + "/Version.bytes", VersionText(serverVersion));
            return this;
        }

        public static void Write(string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        [DllImport("libc")]
        static extern int symlink(string target, string path);

        // The phone's storage is full where this file is written: it points at /dev/full.
        public static void DiskFull(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Writes through the link fail with no space left, since /dev/full refuses every write
            // on Linux.
            symlink("/dev/full", file);
        }

        // The first scene: GameManager and Launcher.
        public Game Start()
        {
            new GameObject("GameManager");
            new GameObject("Launcher").AddComponent<Launcher>();
            return this;
        }

        public static bool RunUntil(Func<bool> done, double seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Steps the engine with a 5 ms pause until the condition holds or time runs out. The
            // final call lets a condition met on the last step still count.
            while (!done() && DateTime.Now < end)
            {
                Engine.Step();
                Thread.Sleep(5);
            }
            return done();
        }

        public static string Label(string path)
        {
            return GameObject.Find(path).GetComponent<UILabel>().text;
        }

        public static void Click(string path)
        {
            GameObject.Find(path).SendMessage("OnClick");
        }

        public static bool ClientStarted()
        {
            MonoBehaviour client = GameObject.Find("GameManager").GetComponent<MonoBehaviour>();
            // The client counts as started once the first MonoBehaviour on the GameManager object
            // is MobileGameDemo.GameManager.
            return client != null && client.GetType().FullName == "MobileGameDemo.GameManager";
        }

        // What the game writes to standard output meanwhile.
        public static string Output(Action action)
        {
            TextWriter before = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action still leaves the console as it was.
                Console.SetOut(before);
            }
            return output.ToString();
        }

        public static string Str(uint key)
        {
            return FontTextPropertyMgr.GetStr(key);
        }

        public static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        // Empties the scene, the phone's folders and the resources a test added, and forgets the texts read.
        static void Clear()
        {
            foreach (string name in new[] { "Launcher", "GameManager", "UI Root" })
            {
                // Find returns one object at a time, so each name is looked up again until none is
                // left.
                for (GameObject go; (go = GameObject.Find(name)) != null; )
                {
                    UnityEngine.Object.DestroyImmediate(go);
                }
            }
            foreach (string dir in new[] { "PersistentData", "sdcard" })
            {
                if (Directory.Exists(Here + dir))
                {
                    Directory.Delete(Here + dir, true);
                }
            }
            // Every .txt file in Resources is deleted, which removes the flag files a test wrote;
            // .bytes files stay.
            foreach (string flag in Directory.GetFiles(Here + "Resources", "*.txt"))
            {
                File.Delete(flag);
            }
            // Reset so the next test reads the texts again.
            SetStatic(typeof(FontTextPropertyMgr), "propertyCfgList", null);
            SetStatic(typeof(FontTextPropertyMgr), "mCheckUserCfg", false);
        }

        public void Dispose()
        {
            Clear();
            Directory.Delete(Server, true);
        }
    }
}
