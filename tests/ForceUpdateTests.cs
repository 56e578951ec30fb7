/*
 * Checks how the launcher reacts to a forced update. A server version of 2.0.0 against a local
 * 1.0.0 sets the APK update flag and shows a box whose texts and button depend on whether this SDK
 * has a URL in ForceUpdate.txt. Update-check callbacks decide whether a GameResUpdateMng is added.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ForceUpdateTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ANewerMajorVersionShowsWhereToGetTheAppForThisSdk(bool listed)
        {
            using (Game game = new Game().Install("1.0.0", "2.0.0"))
            {
                // The list's address is the last field of the server's Version.bytes. The line for
                // AndroidJavaObject.SdkName is there only when listed is true.
                Game.Write(game.Server + "/ForceUpdate.txt", "OtherSdk\thttp://127.0.0.1/other.apk\n" + (listed ? AndroidJavaObject.SdkName + "\thttp://127.0.0.1/game.apk\n" : ""));
                game.Start();
                Assert.True(Game.RunUntil(() => GameObject.Find("Msg") != null));
                Assert.Equal(EUpdateFlag.eUpdateApk, GameObject.Find("Launcher").GetComponent<GameResUpdate.GameResUpdateMng>().mflag);
                Assert.Equal(Game.Str(listed ? 4500023u : 4500024u), Game.Label("Msg"));

                // Opening a URL shows up as an "OpenURL" line on standard output, which Output
                // captures.
                string output = Game.Output(() => Game.Click("Button3/Background"));
                Assert.Equal(Game.Str(listed ? 4500025u : 4500024u), Game.Label("Msg"));
                Assert.Equal(listed, output.Contains("OpenURL http://127.0.0.1/game.apk"));
            }
        }

        [Fact]
        public void AForcedStoreUpdateLeavesTheUpdateToTheSdkOtherwiseOneUpdaterIsAdded()
        {
            using (new Game())
            {
                GameObject launcher = new GameObject("Launcher");
                launcher.AddComponent<Launcher>();
                // Fields are joined by "#&#and#&#", and each holds a name, "equal" and a value
                // between "#=#" marks. Here needUpdate and isForce are both 1.
                launcher.SendMessage("CBCheckUpdateFinish", "needUpdate#=#equal#=#1#&#and#&#isForce#=#equal#=#1");
                Assert.Empty(launcher.GetComponentsInChildren<GameResUpdate.GameResUpdateMng>(true));

                launcher.SendMessage("CBCheckUpdateFinish", "needUpdate#=#equal#=#1#&#and#&#isForce#=#equal#=#0");
                // Across these two remaining cases, exactly one updater ends up under the
                // launcher.
                launcher.SendMessage("CBCheckUpdateFinish", "needUpdate#=#equal#=#0#&#and#&#isForce#=#equal#=#1");
                Assert.Single(launcher.GetComponentsInChildren<GameResUpdate.GameResUpdateMng>(true));
            }
        }
    }
}
