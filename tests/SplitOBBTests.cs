/*
 * Tests the split OBB download. Serve installs a game, turns on split OBB mode with a flag file in
 * Resources and writes local and server OBB info lines that may differ only in the guid. It also
 * lists three pieces at 2000 bytes each and serves each piece with its own bracketed path as
 * content. The tests check the size shown, the joined OBB file, the guid marker and the pieces
 * left behind. They also check the boxes shown when saving or joining fails or the guids differ.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SplitOBBTests
    {
        /// <summary>
        /// Pieces are expected in this order in the joined file, and the bracketed paths make that
        /// order visible.
        /// </summary>
        static readonly string[] Pieces = { "obb/main.part1", "obb/main.part2", "obb/main.part3" };

        static Game Serve(string localGuid, string serverGuid)
        {
            Game game = new Game().Install();
            Game.Write(Game.Here + "Resources/USESPLITOBB.txt", "");
            // The fields are separated by '|': server URL, OBB file name, package name and guid.
            // The OBB file path in the first test is built from the package and file names.
            Game.Write(Game.Here + "Resources/OBBFileServer.txt", game.Url + "|main.obb|com.demo.game|" + localGuid);
            Game.Write(game.Server + "/OBBFileServer.txt.bytes", game.Url + "|main.obb|com.demo.game|" + serverGuid);
            // The listed size of 2000 per piece, not the real content length, is what the size
            // checks below follow.
            Game.Write(game.Server + "/OBBFileSize.txt.bytes", "<files>" + string.Concat(Pieces.Select(p => "<file fpath=\"" + p + "\" size=\"2000\" />")) + "</files>");
            foreach (string piece in Pieces)
            {
                Game.Write(game.Server + "/" + piece, "[" + piece + "]");
            }
            return game;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThePiecesNotYetDownloadedAreJoinedIntoTheOBBFileThenTheAppRestarts(bool firstPieceDownloaded)
        {
            using (Game game = Serve("guid-1", "guid-1"))
            {
                // Stands in for an earlier partial download: the first piece and its "_complete"
                // marker exist locally. The piece is removed from the server, so fetching it again
                // would fail.
                if (firstPieceDownloaded)
                {
                    Game.Write(Game.ABs + "/" + Pieces[0], "[" + Pieces[0] + "]");
                    Game.Write(Game.ABs + "/" + Pieces[0] + "_complete", "");
                    File.Delete(game.Server + "/" + Pieces[0]);
                }
                game.Start();
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                // Three pieces give 3 × 2000 = 6000 bytes, shown as 5.9KB (6000 / 1024 ≈ 5.86).
                // With the first piece done, 2 × 2000 = 4000 bytes, shown as 3.9KB.
                Assert.Equal(string.Format(Game.Str(4500047), firstPieceDownloaded ? "3.9KB" : "5.9KB"), Game.Label("Msg"));
                Game.Click("Button3/Background");

                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                Assert.Equal(string.Format(Game.Str(4500044), firstPieceDownloaded ? "3.9KB" : "5.9KB"), Game.Label("Msg"));
                // After joining, the marker one folder above the asset folder holds the guid, and
                // the downloaded pieces are deleted.
                Assert.Equal(string.Concat(Pieces.Select(p => "[" + p + "]")), File.ReadAllText(Game.Here + "sdcard/Android/obb/com.demo.game/main.obb"));
                Assert.Equal("guid-1", File.ReadAllText(Game.ABs + "/../OBBFileComplete.txt"));
                Assert.False(File.Exists(Game.ABs + "/" + Pieces[0]));
                Assert.Equal(Game.Str(4500045), Game.Label("TiShi"));
                Assert.Contains("Application.Quit", Game.Output(() => Game.Click("Button3/Background")));
            }
        }

        // A piece that can't be saved (the storage is full) or read into the OBB file stops the flow at the
        // disk-full box: it is not marked as downloaded, the pieces stay and the OBB file is not marked done.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APieceThatCannotBeSavedOrJoinedStopsAtTheDiskFullBox(bool joinFails)
        {
            using (Game game = Serve("guid-1", "guid-1"))
            {
                string held = Game.ABs + "/" + Pieces[1];
                if (joinFails)
                {
                    // Join case: every piece is present and marked complete, so no download is
                    // needed and the flow goes straight to joining.
                    foreach (string piece in Pieces)
                    {
                        Game.Write(Game.ABs + "/" + piece, "[" + piece + "]");
                        Game.Write(Game.ABs + "/" + piece + "_complete", "");
                    }
                }
                else
                {
                    // Save case: the second piece is served as 8192 bytes and its local path is
                    // passed to Game.DiskFull, so the save of that piece is the one that fails.
                    File.WriteAllBytes(game.Server + "/" + Pieces[1], new byte[8192]);
                    Game.DiskFull(held);
                }
                // A using block accepts null, so only the join case holds the second piece open
                // with FileShare.None while the game runs. The handle is released before the file
                // checks.
                using (joinFails ? File.Open(held, FileMode.Open, FileAccess.ReadWrite, FileShare.None) : null)
                {
                    game.Start();
                    // Only the download path asks for confirmation before the disk-full box.
                    if (!joinFails)
                    {
                        Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                        Game.Click("Button3/Background");
                    }
                    Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null && Game.Label("Msg") == Game.Str(4500020)));
                    // Runs a further 0.5 with no condition, so any step taken after the box would
                    // show in the checks below.
                    Game.RunUntil(() => false, 0.5);
                }
                // In the join case the test-written marker and third piece are still there. In the
                // save case the marker is missing and the third piece was never fetched.
                Assert.Equal(joinFails, File.Exists(held + "_complete"));
                Assert.Equal(joinFails, File.Exists(Game.ABs + "/" + Pieces[2]));
                Assert.False(File.Exists(Game.ABs + "/../OBBFileComplete.txt"));
            }
        }

        [Fact]
        public void AServerGuidThatDiffersAsksForTheNewApp()
        {
            // Only the guid differs, and the result is a TiShi text with no Msg box, so no
            // download is offered.
            using (Game game = Serve("guid-1", "guid-2").Start())
            {
                Assert.True(Game.RunUntil(() => Game.Label("TiShi") == Game.Str(4500011)));
                Assert.Null(GameObject.Find("Msg"));
            }
        }
    }
}
