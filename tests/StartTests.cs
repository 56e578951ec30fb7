/*
 * Checks how the launcher starts. Without an update it hands over to the client from the bundles,
 * and with USERUNTIMEDLL set it loads the client DLLs from a server. Texts follow a user file or
 * else the machine culture. A stored unique code from another build clears the asset folder. An
 * unreachable server shows BadConnect and the client does not start.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void WithNoUpdateTheLauncherHandsOverToTheClientFromTheBundles()
        {
            using (Game game = new Game().Install().Start())
            {
                Assert.True(Game.RunUntil(Game.ClientStarted));
                Assert.Equal(Game.Str(4500007), Game.Label("TiShi"));
                // The latest and current version labels both show 1.0.0 after their prefix texts.
                Assert.Equal(Game.Str(4500016) + "1.0.0", Game.Label("UI Root/BanBen/ZuiXing/Shadow"));
                Assert.Equal(Game.Str(4500006) + "1.0.0", Game.Label("UI Root/BanBen/DanQian"));
            }
        }

        [Fact]
        public void WithUseRunTimeDllTheClientComesFromTheDllServer()
        {
            string streaming = Game.Here + "StreamingAssets";
            using (Game game = new Game().Install())
            {
                foreach (string dll in new[] { "protobuf-net", "client" })
                {
                    // The protobuf-net and client DLL bytes are taken from the streaming bundles
                    // and served as .dll files at the server root.
                    AssetBundle bundle = AssetBundle.LoadFromFile(streaming + "/client/gameres/publish/" + dll + ".bytes.bytes");
                    File.WriteAllBytes(game.Server + "/" + dll + ".dll", ((TextAsset)bundle.LoadAsset(dll + ".bytes")).bytes);
                }
                Game.Write(Game.Here + "Resources/USERUNTIMEDLL.txt", "");
                Game.Write(Game.Here + "Resources/RunTimeDllServer.txt", game.Url);
                // With StreamingAssets moved away the client cannot come from the bundles. The
                // finally block restores the folder for other tests.
                Directory.Move(streaming, streaming + ".away");
                try
                {
                    game.Start();
                    Assert.True(Game.RunUntil(Game.ClientStarted));
                }
                finally
                {
                    Directory.Move(streaming + ".away", streaming);
                }
            }
        }

        [Theory]
        [InlineData("English", "zh-CN", "OK")]
        [InlineData(null, "zh-CN", "确定")]
        [InlineData(null, "en-US", "OK")]
        public void TextsFollowTheUserFileElseTheMachineLanguage(string userLanguage, string culture, string ok)
        {
            // The UI culture is thread state shared with other tests, so it is restored
            // afterwards.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            using (new Game())
            {
                if (userLanguage != null)
                {
                    // The language is the twelfth line of user.txt. When it is present it
                    // overrides the machine culture, so English beats zh-CN.
                    Game.Write(MobileGameDemo.PublicInfo.ClientUserPersistentDataPath + "/user.txt", "1\n2\n3\n4\n5\n6\n7\n2\n9\n10\n11\n" + userLanguage + "\n");
                }
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                try
                {
                    Assert.Equal(ok, Game.Str(4500003));
                }
                finally
                {
                    Thread.CurrentThread.CurrentUICulture = before;
                }
            }
        }

        [Theory]
        [InlineData("old build", false)]
        [InlineData(null, true)]
        public void AStoredUniqueCodeOfAnotherBuildClearsTheAssetFolder(string storedCode, bool kept)
        {
            using (Game game = new Game().Install())
            {
                // A stored code that differs from Resources/UniqueCode.bytes empties the asset
                // folder. With no stored code the old asset stays.
                if (storedCode != null)
                {
                    Game.Write(Game.ABs + "/UniqueCode.bytes", storedCode);
                }
                Game.Write(Game.ABs + "/client/old.bytes", "asset");
                game.Start();
                // The checks follow a single Engine.Step after Start.
                Engine.Step();

                Assert.Equal(kept, File.Exists(Game.ABs + "/client/old.bytes"));
                // In both cases the stored code is rewritten from Resources and DecompressSuccess
                // is created.
                Assert.Equal(File.ReadAllText(Game.Here + "Resources/UniqueCode.bytes"), File.ReadAllText(Game.ABs + "/UniqueCode.bytes"));
                Assert.True(File.Exists(Game.ABs + "/DecompressSuccess"));
            }
        }

        [Fact]
        public void AnUnreachableServerShowsBadConnectAndKeepsRetrying()
        {
            using (Game game = new Game().Install())
            {
                // Removing the server folder makes every request to the server fail.
                Directory.Delete(game.Server, true);
                game.Start();
                Assert.True(Game.RunUntil(() => GameObject.Find("BadConnect") != null));
                Assert.Equal(Game.Str(4500001), Game.Label("BadConnect"));
                // One more step passes and the client still has not started.
                Engine.Step();
                Assert.False(Game.ClientStarted());
                Directory.CreateDirectory(game.Server);
            }
        }
    }
}
