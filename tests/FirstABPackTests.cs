using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FirstABPackTests
    {
        /// <summary>
        /// Each pack holds two files. In a name, "-|+" stands for a folder separator, as the
        /// unpacked paths checked below show.
        /// </summary>
        static readonly string[][] Packs = { new[] { "ui-|+login.bytes", "ui-|+main.bytes" }, new[] { "scene-|+town.bytes", "scene-|+field.bytes" } };

        // 10 digits giving the table's length, the table, then the files' data; LZMA-compressed.
        static byte[] Pack(string[] names)
        {
            string table = "<AllText>", data = "";
            foreach (string name in names)
            {
                // Each file's content is its own name, so its offset is the data written so far:
                // "ui-|+login.bytes" gets StartPos 0 and Length 16, and "ui-|+main.bytes" gets
                // StartPos 16 and Length 15.
                table += string.Format("<File Name=\"{0}\" StartPos=\"{1}\" Length=\"{2}\"/>", name, data.Length, name.Length);
                data += name;
            }
            table += "</AllText>";
            return Lzma.Compress(Encoding.UTF8.GetBytes(table.Length.ToString("D10") + table + data));
        }

        static Game Serve(string localGuid, string serverGuid)
        {
            Game game = new Game().Install();
            Game.Write(Game.Here + "Resources/USEFIRSTABPACK.txt", "");
            Game.Write(Game.Here + "Resources/FirstABPackServer.txt", game.Url + "|" + localGuid);
            // The server copy gives the GUID that AServerGuidThatDiffersAsksForTheNewApp sets
            // apart from the local copy above.
            Game.Write(game.Server + "/FirstABPackServer.txt.bytes", game.Url + "|" + serverGuid);
            // The listed sizes of 3000 bytes each, not the packs' real lengths, are what the
            // confirmation box reports: 6000 bytes is about 5.9 KB.
            Game.Write(game.Server + "/FirstABPackSize.txt.bytes", "<files><file fpath=\"packs/1\" size=\"3000\" /><file fpath=\"packs/2\" size=\"3000\" /></files>");
            Directory.CreateDirectory(game.Server + "/packs");
            File.WriteAllBytes(game.Server + "/packs/1", Pack(Packs[0]));
            File.WriteAllBytes(game.Server + "/packs/2", Pack(Packs[1]));
            return game;
        }

        [Fact]
        public void ThePacksAreDownloadedAndUnpackedThenTheNormalUpdateStartsTheClient()
        {
            using (Game game = Serve("guid-1", "guid-1").Start())
            {
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                Assert.Equal(string.Format(Game.Str(4500047), "5.9KB"), Game.Label("Msg"));
                Game.Click("Button3/Background");
                Assert.True(Game.RunUntil(Game.ClientStarted, 60));

                foreach (string name in Packs.SelectMany(names => names))
                {
                    // A file named "ui-|+login.bytes" must end up at ui/login.bytes under the
                    // bundle folder, holding its own name.
                    Assert.Equal(name, File.ReadAllText(Game.ABs + "/" + name.Replace("-|+", "/")));
                }
                // The marker records the GUID of the finished run, and the downloaded packs are
                // removed after unpacking.
                Assert.Equal("guid-1", File.ReadAllText(Game.ABs + "/../FirstABPackComplete.txt"));
                Assert.Empty(Directory.GetFiles(Game.ABs + "/packs"));
            }
        }

        // A pack that can't be saved (the storage is full) or unpacked stops the flow at the disk-full box:
        // a pack not saved is not marked as downloaded, the flow is not marked done and the game does not go on.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APackThatCannotBeSavedOrUnpackedStopsAtTheDiskFullBox(bool saveFails)
        {
            using (Game game = Serve("guid-1", "guid-1"))
            {
                if (saveFails)
                {
                    // Pack 2 becomes 8192 zero bytes and its temporary file a link to /dev/full,
                    // so saving it fails for lack of space.
                    File.WriteAllBytes(game.Server + "/packs/2", new byte[8192]);
                    Game.DiskFull(Game.ABs + "/packs/2CompressTemp");
                }
                else
                {
                    // Otherwise pack 2 downloads fine but decompresses to plain text with no file
                    // table, so only the unpacking fails.
                    File.WriteAllBytes(game.Server + "/packs/2", Lzma.Compress(Encoding.UTF8.GetBytes("not a pack")));
                }
                game.Start();
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                Game.Click("Button3/Background");
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null && Game.Label("Msg") == Game.Str(4500020)));
                // Steps on for half a second, so any later step of the flow would have time to
                // show in the checks below.
                Game.RunUntil(() => false, 0.5);
                Assert.Equal(!saveFails, File.Exists(Game.ABs + "/packs/2_DownLoadComplete"));
                Assert.False(File.Exists(Game.ABs + "/../FirstABPackComplete.txt"));
                Assert.False(Game.ClientStarted());

                // The box's OK ends the app and its unpacking threads: here they end as a finished flow ends them.
                typeof(FirstABPackResUpdate.GameResUpdateMng).GetField("mBuildFirstABPackExcute", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(GameObject.Find("Launcher").GetComponent<FirstABPackResUpdate.GameResUpdateMng>(), true);
            }
        }

        [Fact]
        public void AStartAfterTheUnpackingSkipsThePackFlow()
        {
            using (Game game = Serve("guid-1", "guid-1"))
            {
                // A marker holding the same GUID as the local copy marks the unpacking as already
                // done.
                Game.Write(Game.ABs + "/../FirstABPackComplete.txt", "guid-1");
                game.Start();
                Assert.True(Game.RunUntil(Game.ClientStarted));
                Assert.Null(GameObject.Find("Launcher").GetComponent<FirstABPackResUpdate.GameResUpdateMng>());
            }
        }

        [Fact]
        public void AServerGuidThatDiffersAsksForTheNewApp()
        {
            using (Game game = Serve("guid-1", "guid-2").Start())
            {
                // The notice text appears in the TiShi label, and the download box never opens.
                Assert.True(Game.RunUntil(() => Game.Label("TiShi") == Game.Str(4500011)));
                Assert.Null(GameObject.Find("Msg"));
            }
        }
    }
}
