/*
 * Runs the launcher against a local update server at a newer version and checks the hot update
 * from first box to client start. AssetList builds the XML file list used both in the asset folder
 * and on the server. Publish stores files LZMA-packed under the server's version folder. Each test
 * publishes what it needs, starts the game, answers the message box and then checks the files left
 * in the asset folder. A test that needs reports also runs an UploadServer.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HotUpdateTests
    {
        /// <summary>
        /// The asset list sits at this path both inside the asset folder and inside each version
        /// folder on the server.
        /// </summary>
        const string List = "client/gameres/publish/md5file.txt.bytes";

        static string AssetList(params string[] files)
        {
            return "<files>" + string.Concat(files.Select(f => string.Format("<file fpath=\"client/{0}.bytes\" size=\"{1}\" md5=\"{0}\" />", f, 2000))) + "</files>";
        }

        /// <summary>
        /// The file lands at server/version/fpath, with its folders created first. It holds the
        /// UTF-8 text packed by Lzma.Compress with an unknown-size header.
        /// </summary>
        static void Publish(Game game, string version, string fpath, string text)
        {
            string file = game.Server + "/" + version + "/" + fpath;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Lzma.Compress(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void ChangedAndNewAssetsAreDownloadedAfterTheClickThenTheClientStarts()
        {
            using (Game game = new Game().Install("1.0.0", "1.0.1"))
            {
                // The local list holds same and old, and the server list holds same, changed and
                // new. Only changed and new have no matching hash locally.
                Game.Write(Game.ABs + "/" + List, AssetList("same", "old"));
                Publish(game, "1.0.1", List, AssetList("same", "changed", "new"));
                Publish(game, "1.0.1", "client/changed.bytes", "changed asset");
                Publish(game, "1.0.1", "client/new.bytes", "new asset");
                game.Start();

                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                // Two entries of 2000 bytes make 4000 bytes, and 4000 / 1024 ≈ 3.91 is shown as
                // 3.9KB.
                Assert.Equal(string.Format(Game.Str(4500017), "1.0.1", "3.9KB"), Game.Label("Msg"));
                Game.Click("Button3/Background");
                Assert.True(Game.RunUntil(Game.ClientStarted));

                Assert.Equal("changed asset", File.ReadAllText(Game.ABs + "/client/changed.bytes"));
                Assert.Equal("new asset", File.ReadAllText(Game.ABs + "/client/new.bytes"));
                // same is not fetched because its hash matches. Afterwards the server list
                // replaces the local one, and Version.bytes holds the 1.0.1 text.
                Assert.False(File.Exists(Game.ABs + "/client/same.bytes"));
                Assert.Equal(AssetList("same", "changed", "new"), File.ReadAllText(Game.ABs + "/" + List));
                Assert.Equal(game.VersionText("1.0.1"), File.ReadAllText(Game.ABs + "/Version.bytes"));
            }
        }

        [Fact]
        public void AFailedDownloadIsReportedAndRetriedUntilItSucceeds()
        {
            using (UploadServer upload = new UploadServer())
            using (Game game = new Game().Install("1.0.0", "1.0.1"))
            {
                // Both the local and the server Version.bytes send reports to the UploadServer.
                // Its Url already ends with "/", so "upload" is appended with no slash.
                foreach (string file in new[] { Game.ABs + "/Version.bytes", game.Server + "/Version.bytes" })
                {
                    Game.Write(file, File.ReadAllText(file).Replace(game.Url + "/upload", upload.Url + "upload"));
                }
                // The list names late.bytes before the file is published, so its download fails.
                Publish(game, "1.0.1", List, AssetList("late"));
                game.Start();
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                Game.Click("Button3/Background");

                Assert.True(Game.RunUntil(() => GameObject.Find("BadConnect") != null));
                // Reports arrive on the listener's thread, so the queue is polled until one names
                // BadConnect and the failing path.
                Assert.True(Game.RunUntil(() => upload.mRequests.Any(url => url.Contains("type=BadConnect") && url.Contains("1.0.1/client/late.bytes"))));
                // Publishing only after the report lets a later retry succeed, and the BadConnect
                // box is gone once the client starts.
                Publish(game, "1.0.1", "client/late.bytes", "late asset");
                Assert.True(Game.RunUntil(Game.ClientStarted));
                Assert.Equal("late asset", File.ReadAllText(Game.ABs + "/client/late.bytes"));
                Assert.Null(GameObject.Find("BadConnect"));
            }
        }

        [Fact]
        public void ATruncatedLocalVersionFileShowsTheGameErrorBoxWhoseButtonQuits()
        {
            using (Game game = new Game().Install())
            {
                // Only the text before the first '|' is kept, which gives a truncated version
                // file.
                Game.Write(Game.ABs + "/Version.bytes", game.VersionText("1.0.0").Split('|')[0]);
                game.Start();
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                Assert.Equal(Game.Str(4500021), Game.Label("Msg"));
                // The quit is detected in the output captured while the click runs.
                Assert.Contains("Application.Quit", Game.Output(() => Game.Click("Button3/Background")));
            }
        }
    }
}
