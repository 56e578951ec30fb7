using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MobileGameDemo;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The components of 001 on objects driven by the engine's frames; the messages of physics, NGUI
    // and the editor are sent with SendMessage, an Animator's callbacks are called as it would.
    public class ComponentsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every object a test builds
        /// through Inactive hangs under that test's own root.
        /// </summary>
        private GameObject mRoot = new GameObject("Components");

        public void Dispose()
        {
            // Destroys the whole hierarchy at once rather than at a frame's end, so no component
            // of this test is stepped by the next test's frames; static fields a test set are not
            // touched here.
            UnityEngine.Object.DestroyImmediate(mRoot);
        }

        // An inactive object with these components, whose fields a test sets before it wakes, as a prefab's.
        private GameObject Inactive(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = mRoot.transform;
            // Deactivated before any component is added: AddComponent wakes a behaviour at once
            // only when its object is active in the hierarchy, so Awake and OnEnable wait for
            // SetActive(true).
            go.SetActive(false);
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        private T Make<T>(string name, Action<T> fields = null) where T : Component
        {
            GameObject go = Inactive(name, typeof(T));
            if (fields != null)
            {
                fields(go.GetComponent<T>());
            }
            // Activation sends Awake and OnEnable immediately, after the fields were set; Start
            // waits for the next Engine.Step, which sends it before FixedUpdate.
            go.SetActive(true);
            return go.GetComponent<T>();
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step();
            }
        }

        private static void Wait(double seconds)
        {
            // A condition that never holds makes RunUntil run for the whole time given, which here
            // is the number of seconds to wait.
            Game.RunUntil(() => false, seconds);
        }

        private static void Send(Component target, string message, params object[] args)
        {
            // One argument is sent as itself and several as an object array, which SendMessage
            // spreads over the method's parameters; for example, Send(drag, "RegionOnPress", go,
            // true) sends new object[] { go, true }. With no arguments the empty array is sent,
            // which Send ignores for a method without parameters.
            target.gameObject.SendMessage(message, args.Length == 1 ? args[0] : args);
        }

        [Fact]
        public void ActiveOtherComponentsAndObjectsAreSetOnceTheirDelayHasPassed()
        {
            BoxCollider now = Make<BoxCollider>("now"), later = Make<BoxCollider>("later");
            Make<ActiveOtherComponet>("switch", s => { s.NeedActiveBehaviours = new Behaviour[] { now, later }; s.mActived = new[] { false, false }; s.DelayTime = new[] { 0f, 0.3f }; });
            // With mActived false for both, the switch turns the colliders off: the one with delay
            // 0 goes first, while the one at 0.3 s is still enabled at that moment.
            Assert.True(Game.RunUntil(() => !now.enabled));
            Assert.True(later.enabled);
            Assert.True(Game.RunUntil(() => !later.enabled));

            GameObject shown = Make<BoxCollider>("shown").gameObject, kept = Inactive("kept");
            Make<ActiveOtherGameObject>("show", s => { s.NeedActiveObjects = new[] { shown }; s.mActived = new[] { false }; s.DelayTime = new[] { 0f }; });
            Assert.True(Game.RunUntil(() => !shown.activeSelf));

            // mActived has two entries for one object, so the component is expected to log the
            // message below, with the node path joined by |-|, and to leave kept inactive.
            string output = Game.Output(() =>
            {
                Make<ActiveOtherGameObject>("bad", s => { s.NeedActiveObjects = new[] { kept }; s.mActived = new[] { true, true }; s.DelayTime = new[] { 0f }; });
                Frames(3);
            });
            Assert.Contains("ActiveOtherGameObject 参数错误,节点信息是: Components|-|bad|-|", output);
            Assert.False(kept.activeSelf);
        }

        [Fact]
        public void SliderAndSpriteGrowUntilTheAddedValueIsUsedUp()
        {
            UISlider slider = Make<UISlider>("slider", s => s.value = 0.5f);
            List<string> calls = new List<string>();
            AutoGrowSlider grow = Make<AutoGrowSlider>("grow", g =>
            {
                g.mUISlider = slider; g.mGrowTime = 0; g.mGrowValue = 0.25f;
                g.mValueUpdateHandle = (value, total) => calls.Add("update " + value);
                g.mValueFinishHandel = () => calls.Add("wrap");
                g.mFinsh = () => calls.Add("finish");
            });
            // Lets the grower get its Start, which is sent on the first frame, before AddValue is
            // called.
            Frames(2);
            grow.AddValue(0.75f);
            Assert.True(Game.RunUntil(() => calls.Contains("finish")));
            // Three more frames show that nothing is called after finish, since the list is
            // compared whole.
            Frames(3);
            // 0.5 plus 0.75 is 1.25: the slider steps 0.25 at a time to 0.75 and 1, then wraps
            // (the wrap handler), and ends at the remaining 0.25.
            Assert.Equal(new[] { "update 0.75", "update 1", "wrap", "update 0.25", "finish" }, calls);
            Assert.Equal(0.25f, slider.value);

            Transform fuwen = Inactive("fuwen").transform;
            UISprite sprite = Make<UISprite>("sprite", s => s.fillAmount = 0);
            bool zero = false;
            Make<SpriteAmount>("amount", a => { a.mUISprite = sprite; a.FuwenTrans = fuwen; a.mGrowTime = 0; a.mGrowValue = 0.5f; a.mValueZero = () => zero = true; }).AddValue(0.5f);
            Assert.True(Game.RunUntil(() => zero));
            Assert.Equal(0.5f, sprite.fillAmount);
            // fuwen was made inactive, so seeing it active shows that the component turns it on,
            // alongside the position and scale checked below.
            Assert.True(fuwen.gameObject.activeSelf);
            Assert.Equal("(0.00, 85.00, 0.00)", fuwen.localPosition.ToString());
            Assert.Equal("(330.00, 270.00, 0.00)", fuwen.localScale.ToString());
        }

        [Fact]
        public void CollisionsTriggersAndEffectRequestsReachTheirEvents()
        {
            List<object> seen = new List<object>();
            CollisionScript wall = Make<CollisionScript>("wall");
            wall.gameObject.AddComponent<BoxCollider>();
            BoxCollider player = Make<BoxCollider>("player");
            Collision hit = new Collision();
            wall.CollisionEnterEvent += c => seen.Add(c);
            wall.TriggerEnterEvent += c => seen.Add("enter " + c.gameObject.name);
            wall.TriggerExitEvnet += c => seen.Add("exit " + c.gameObject.name);
            // A single argument reaches the handler as the Collision itself, which is why hit is
            // compared by reference in the list below.
            Send(wall, "OnCollisionEnter", hit);
            Send(wall, "OnTriggerEnter", player);
            Send(wall, "OnTriggerExit", player);

            RegionTriggerScripts region = Make<RegionTriggerScripts>("region");
            region.TriggerEnterEvent += c => seen.Add("region enter");
            region.TriggerStayEvent += c => seen.Add("region stay");
            region.TriggerExitEvent += c => seen.Add("region exit");
            Send(region, "OnTriggerEnter", player);
            Send(region, "OnTriggerStay", player);
            Send(region, "OnTriggerExit", player);

            CreateEffectForEnviroment effects = Make<CreateEffectForEnviroment>("effects");
            effects.CreateEffectEvent += name => seen.Add("create " + name);
            effects.RemoveEffectEvent += name => seen.Add("remove " + name);
            effects.creatEffect("rain");
            effects.removeEffect("rain");
            // Collision, trigger and effect events arrive in the order they were sent, each only
            // once.
            Assert.Equal(new object[] { hit, "enter player", "exit player", "region enter", "region stay", "region exit", "create rain", "remove rain" }, seen);

            // Turning collision off is logged as ignore True and turning it back on as ignore
            // False, the flag being the reverse of the argument.
            string output = Game.Output(() => { wall.SetCollidableWith(player, false); wall.SetCollidableWith(player, true); });
            Assert.Contains("[Physics] ignore collision wall player: True", output);
            Assert.Contains("[Physics] ignore collision wall player: False", output);
        }

        [Fact]
        public void SoundsPlayOnceTheirDelaysHavePassedAndResetStartsOver()
        {
            AudioClip click = new AudioClip { name = "click" }, boom = new AudioClip { name = "boom" }, echo = new AudioClip { name = "echo" };
            DelayPlaySound delay = null;
            EffectSoundScript effect = null;
            string output = Game.Output(() =>
            {
                delay = Make<DelayPlaySound>("delay", d => { d.audioClip = click; d.delay = 0.05f; d.volume = 0.5f; });
                // The delayed sound is expected to disable itself once it has played click, 0.05 s
                // after activation.
                Assert.True(Game.RunUntil(() => !delay.enabled));
                effect = Make<EffectSoundScript>("effect", e => { e.SoundClip = new[] { boom, echo }; e.PlayTime = new[] { 0f, 100f }; });
                Frames(2);
                // EditorUpdate(100) reaches the second clip's play time of 100, so echo plays
                // without needing 100 s of frames.
                effect.EditorUpdate(100);
                // Reset stops both clips, and on the next frame the clip at time 0 plays again.
                effect.Reset();
                Frames(1);
            });
            // Only the trimmed [Audio] lines are compared, so other console output does not affect
            // the check.
            Assert.Equal(new[] { "[Audio] play click at volume 0.5 pitch 1", "[Audio] play boom", "[Audio] play echo", "[Audio] stop boom", "[Audio] stop echo", "[Audio] play boom" },
                output.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("[Audio]")));
        }

        [Fact]
        public void ObjectsAndEffectsGoWhenTheirTimeHasCome()
        {
            DestroySelf self = Make<DestroySelf>("self");
            GameObject selfObject = self.gameObject;
            self.Destory();
            // The object survives the call itself and is gone after one frame, as with Destroy,
            // whose queue Engine.Step empties last; after that Unity's null makes selfObject ==
            // null true.
            Assert.False(selfObject == null);
            Frames(1);
            Assert.True(selfObject == null);

            int called = 0;
            Make<LifeTimeCount>("life", l => { l.lifeTime = 0.05f; l.mHandle = () => called++; });
            Assert.True(Game.RunUntil(() => called > 0));
            Frames(3);
            // Three extra frames after the lifetime show that the handler runs exactly once.
            Assert.Equal(1, called);

            GameObject parent = Make<BoxCollider>("parent").gameObject;
            GameObject spark = Make<EffectScript>("spark", e => e.lifeTime = 0.1f).gameObject;
            UIEffect onClick = Make<UIEffect>("button", u => { u.Parent = parent; u.Resource = spark; u.mTrigger = UIEffect.Trigger.OnClick; u.Duration = 30; });
            // One frame first, so the button has had its Start before the click arrives.
            Frames(1);
            Send(onClick, "OnClick");
            Assert.NotNull(parent.transform.Find("spark(Clone)"));
            // The copy carries the EffectScript with lifeTime 0.1 and is expected gone within 5 s,
            // well before the Duration of 30.
            Assert.True(Game.RunUntil(() => parent.transform.Find("spark(Clone)") == null, 5));

            // The OnEnable trigger creates its copy during activation itself, with no frame in
            // between.
            Make<UIEffect>("shown", u => { u.Parent = parent; u.Resource = spark; u.mTrigger = UIEffect.Trigger.OnEnable; u.Duration = 0.1f; });
            Assert.NotNull(parent.transform.Find("spark(Clone)"));
        }

        [Fact]
        public void EnviromentTriggersPlayTheirControllersForThePlayerAndOneOfAGroupIsChosen()
        {
            // The triggers play their controllers on this object, as the EnviromentNode name in
            // the [Animator] lines shows.
            Make<Animator>("EnviromentNode");
            RuntimeAnimatorController open = new RuntimeAnimatorController { name = "open" }, close = new RuntimeAnimatorController { name = "close" };
            EnviromentTrigger door = Make<EnviromentTrigger>("door", t => { t.EnterAnimatorController = open; t.ExitAnimatorController = close; t.ExitDelayTime = 0.05f; });
            EnviromentTrigger gate = Make<EnviromentTrigger>("gate", t => { t.EnterAnimatorController = open; t.triggerOnlyOneTime = false; });
            BoxCollider player = Make<BoxCollider>("player", c => c.gameObject.tag = "EnviromentPlayer"), stone = Make<BoxCollider>("stone");
            Frames(1);

            string output = Game.Output(() =>
            {
                // stone lacks the EnviromentPlayer tag, so its entry plays nothing; only player's
                // entry and exit appear in the output.
                Send(door, "OnTriggerEnter", stone);
                Send(door, "OnTriggerEnter", player);
                Send(door, "OnTriggerExit", player);
                // Waiting 0.2 s outlasts the 0.05 s ExitDelayTime, so close has played before the
                // gate is forced.
                Wait(0.2);
                gate.ForceTrigger(true);
            });
            Assert.Equal(new[] { "[Animator] EnviromentNode plays open from 0", "[Animator] EnviromentNode plays close from 0", "[Animator] EnviromentNode plays open from 1" },
                output.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("[Animator]")));

            GameObject group = Inactive("group", typeof(EnviromentTrigger), typeof(EnviromentTrigger));
            foreach (EnviromentTrigger trigger in group.GetComponentsInChildren<EnviromentTrigger>(true))
            {
                // count is set while the group is still inactive, before Awake; after activation
                // and one frame, exactly one of the two triggers stays enabled.
                trigger.count = 2;
            }
            group.SetActive(true);
            Frames(1);
            Assert.Single(group.GetComponentsInChildren<EnviromentTrigger>(true).Where(trigger => trigger.enabled));
        }

        [Fact]
        public void FakeDragFollowsTheTouchAndEndsInSuccessOrFailure()
        {
            GameObject icon = Make<BoxCollider>("icon").gameObject, slot = Make<BoxCollider>("slot").gameObject;
            List<string> calls = new List<string>();
            FakeDragEffect drag = Make<FakeDragEffect>("bag", d =>
            {
                d.DragObject = icon;
                d.BeginDragHandle = (container, dragged) => calls.Add("begin " + container.name);
                d.DragingHandle = (container, dragged) => calls.Add("drag " + container.name);
                d.EndDragHandle = (container, dragged) => calls.Add("end " + container.name);
                d.DragFailHandle = (container, dragged) => calls.Add("fail " + container.name);
            });
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            // Pressing begins the drag (begin bag) and places the icon at the touch point.
            Send(drag, "RegionOnPress", drag.gameObject, true);
            Assert.Equal("(0.00, 0.00, 1.00)", icon.transform.localPosition.ToString());
            Input.mousePosition = new Vector3(Screen.width, Screen.height, 0);
            Send(drag, "RegionOnDrag", slot, new Vector2());
            Assert.Equal("(568.86, 320.00, 1.00)", icon.transform.localPosition.ToString());
            // Hovering over slot drops the icon there: end slot is called and the icon is hidden.
            Send(drag, "RegionOnHover", slot, true);
            Assert.False(icon.activeSelf);

            icon.SetActive(true);
            Send(drag, "RegionOnPress", drag.gameObject, true);
            // A release with no drag in between fails (fail bag), and after a frame the icon is
            // hidden.
            Send(drag, "RegionOnPress", drag.gameObject, false);
            Frames(1);
            Assert.False(icon.activeSelf);

            // A failed drag of another drag effect ends there, not in the first one.
            GameObject coin = Make<BoxCollider>("coin").gameObject;
            FakeDragEffect chest = Make<FakeDragEffect>("chest", d => { d.DragObject = coin; d.DragFailHandle = (container, dragged) => calls.Add("chest fail " + container.name); });
            icon.SetActive(true);
            Send(chest, "RegionOnPress", chest.gameObject, true);
            Send(chest, "RegionOnPress", chest.gameObject, false);
            Frames(1);
            Assert.True(icon.activeSelf);
            Assert.False(coin.activeSelf);
            Assert.Equal(new[] { "begin bag", "drag slot", "end slot", "begin bag", "fail bag", "chest fail chest" }, calls);
        }

        [Fact]
        public void FogChangesReachTheRenderSettingsAndTheMainCamera()
        {
            // The camera is tagged MainCamera before it wakes, and its background color is
            // expected to follow the fog color.
            Camera camera = Make<Camera>("camera", c => c.gameObject.tag = "MainCamera");
            Fog fog = Make<Fog>("fog");
            Frames(1);
            Assert.Equal(RenderSettings.fogEndDistance, fog.FogEnd);
            fog.FogStart = 5;
            fog.FogColor = new Color(1, 0, 0, 1);
            // The new start distance and color are checked only after a frame has passed.
            Frames(1);
            Assert.Equal(5, RenderSettings.fogStartDistance);
            Assert.Equal(new Color(1, 0, 0, 1), RenderSettings.fogColor);
            Assert.Equal(new Color(1, 0, 0, 1), camera.backgroundColor);
        }

        [Fact]
        public void OnlyTheNewestFullScreenPanelAndBackSpriteAreShown()
        {
            // This static switch turns the control on; the panels' alpha then shows which panel is
            // visible.
            FullScreenUIControl.mUse = true;
            UIPanel first = Make<UIPanel>("first"), second = Make<UIPanel>("second");
            first.gameObject.AddComponent<FullScreenUIControl>();
            second.gameObject.AddComponent<FullScreenUIControl>();
            // second is the newest, so it shows at alpha 1 and first is hidden at 0; deactivating
            // second gives first its alpha 1 back.
            Assert.Equal(new[] { 0f, 1f }, new[] { first.alpha, second.alpha });
            second.gameObject.SetActive(false);
            Assert.Equal(new[] { 1f, 0f }, new[] { first.alpha, second.alpha });

            List<string> calls = new List<string>();
            GreyBackScreenControl.mOnEnableHandle = (open, close) => calls.Add("enable " + open + " " + close);
            GreyBackScreenControl.mOnDisableHandle = (open, close) => calls.Add("disable " + open + " " + close);
            try
            {
                UISprite back1 = Make<UISprite>("back1"), back2 = Make<UISprite>("back2");
                GreyBackScreenControl grey1 = Make<GreyBackScreenControl>("grey1", g => { g.mSpecifiedBackSprite = back1; g.mOpenAudio = true; g.mUseBackBlurEffect = true; g.mGrayEffect = true; });
                GreyBackScreenControl grey2 = Make<GreyBackScreenControl>("grey2", g => { g.mSpecifiedBackSprite = back2; g.mCloseAudio = true; g.mUseBackBlurEffect = true; g.mGrayEffect = true; });
                // Only the newest control's back sprite is enabled, and GrayEffect stays on while
                // any control asks for it.
                Assert.Equal(new[] { false, true, true }, new[] { back1.enabled, back2.enabled, GreyBackScreenControl.GrayEffect });
                grey2.gameObject.SetActive(false);
                Assert.Equal(new[] { true, false, true }, new[] { back1.enabled, back2.enabled, GreyBackScreenControl.GrayEffect });
                grey1.gameObject.SetActive(false);
                Assert.Equal(new[] { false, false, false }, new[] { back1.enabled, back2.enabled, GreyBackScreenControl.GrayEffect });
                // Each handler gets the control's mOpenAudio and mCloseAudio, so grey1 shows as
                // True False and grey2 as False True, and they are disabled in the reverse order
                // of enabling.
                Assert.Equal(new[] { "enable True False", "enable False True", "disable False True", "disable True False" }, calls);
            }
            finally
            {
                // The handlers are static, so they are cleared even when an assertion fails, and
                // later tests no longer add to this list.
                GreyBackScreenControl.mOnEnableHandle = GreyBackScreenControl.mOnDisableHandle = null;
            }
        }

        [Fact]
        public void GuidePressAreaCutsItsAreasOutOfTheMask()
        {
            UITexture mask = Make<UITexture>("mask", t => t.material = new Material());
            UIWidget area = Make<UIWidget>("area", w => { w.width = 200; w.height = 100; w.transform.localPosition = new Vector3(100, 60, 0); });
            GuidePressArea guide = Make<GuidePressArea>("guide", g => { g.PressArea1 = area.gameObject; g.BackTexture = mask; });
            // Only PressArea1 is set, so the second cut-out is expected to be all zeros; the first
            // comes from the 200 by 100 widget at (100, 60) and the 640 by 960 size given to
            // Reset.
            string output = Game.Output(() => guide.Reset(640, 960));
            Assert.Contains("[Material] _EmptyFiled1 = (0.500, 0.708, 0.516, 0.672)", output);
            Assert.Contains("[Material] _EmptyFiled2 = (0.000, 0.000, 0.000, 0.000)", output);
            Assert.Contains("[Material] shader Unlit/Transparent Colored Guide", output);
        }

        [Fact]
        public void HeadInfoGizmoIsDrawnAboveTheCharacterController()
        {
            HeadInfoOffset head = Make<HeadInfoOffset>("hero", h => { h.headInfoOffset = 0.5f; h.transform.localPosition = new Vector3(1, 2, 3); });
            head.gameObject.AddComponent<CharacterController>();
            // The gizmo is drawn only when OnDrawGizmos is sent, with the CharacterController
            // added after activation.
            Assert.Contains("[Gizmos] icon HeadEditorGizmos.png at (1.00, 4.80, 3.00)", Game.Output(() => Send(head, "OnDrawGizmos")));
        }

        [Fact]
        public void TheFirstLuaInitHelperCreatesTheSharedStateWithItsLibraries()
        {
            // Cleared first, so the helper made below is the first one and creates the shared
            // state.
            LuaInitHelper.Lua = null;
            // Nothing may be written while the state is made: the LuaState static constructor
            // sends the console to TextWriter.Null while MoonSharp's platform is set.
            Assert.Equal("", Game.Output(() => Make<LuaInitHelper>("lua")));
            UniLua.ILuaState lua = LuaInitHelper.Lua;
            string file = Path.GetTempFileName().Replace("\\", "/");
            // The chunk writes and reads back a temp file with io, removes it with os and rounds
            // with math, so it returns "2 read back true" only when those libraries are open.
            // Backslashes in the path become slashes so they do not act as escapes inside the Lua
            // string.
            Assert.Equal("2 read back true", ((UniLua.LuaState)lua).mScript.DoString(
                "local f = io.open('" + file + "', 'w') f:write('read back') f:close() f = io.open('" + file + "') " +
                "local text = f:read('*a') f:close() os.remove('" + file + "') return math.floor(2.5) .. ' ' .. text .. ' ' .. tostring(os.getenv('PATH') ~= nil)").String);
            Assert.False(File.Exists(file));
            Make<LuaInitHelper>("again");
            // A second helper keeps the existing state instead of making a new one.
            Assert.Same(lua, LuaInitHelper.Lua);
        }

        [Fact]
        public void MachineRadioTriggerFiresOnceForEachRatioReachedAndTheRestOnExit()
        {
            int fired = 0;
            Animator animator = Make<Animator>("machine");
            animator.gameObject.AddComponent<MachineInfo>().mTriggerDelegate = param => fired++;
            MachineRadioTrigger trigger = new MachineRadioTrigger { TriggerRadio = new[] { 0.3f, 0.6f, 0.9f } };
            trigger.OnStateEnter(animator, new AnimatorStateInfo(), 0);
            Assert.Equal(0, fired);
            trigger.OnStateUpdate(animator, new AnimatorStateInfo { normalizedTime = 0.7f }, 0);
            trigger.OnStateUpdate(animator, new AnimatorStateInfo { normalizedTime = 0.7f }, 0);
            // At 0.7 the ratios 0.3 and 0.6 have been passed, so two fire; the same time again
            // fires nothing new.
            Assert.Equal(2, fired);
            trigger.OnStateExit(animator, new AnimatorStateInfo(), 0);
            // Leaving the state fires the ratio not yet reached, 0.9, bringing the count to 3.
            Assert.Equal(3, fired);
            // Entering again starts over, so 0.3 fires once more.
            trigger.OnStateEnter(animator, new AnimatorStateInfo(), 0);
            trigger.OnStateUpdate(animator, new AnimatorStateInfo { normalizedTime = 0.3f }, 0);
            Assert.Equal(4, fired);
        }

        [Fact]
        public void PublicInfoPathsLieInThePhonesFilesDirAndApkAssetsAreRead()
        {
            Assert.Equal(Application.persistentDataPath + "/MHSY/ABs", PublicInfo.ClientABsPersistentDataPath);
            Assert.Equal(Application.persistentDataPath + "/MHSY/User", PublicInfo.ClientUserPersistentDataPath);
            string asset = "client/gameres/publish/client.bytes.bytes";
            // The asset's bytes are read from the streaming assets folder; a name with no such
            // file gives null rather than an exception.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, asset)), PublicInfo.getJavaBytes(asset));
            Assert.Null(PublicInfo.getJavaBytes("missing.bytes"));
        }

        [Fact]
        public void TimeGivesUnitysValuesUnlessItsBitIsControlled()
        {
            MobileGameDemo.Time.GetTimeHandle = type => 42;
            try
            {
                Frames(1);
                Assert.Equal(UnityEngine.Time.frameCount, MobileGameDemo.Time.frameCount);
                // Only the deltaTime bit is set, so deltaTime comes from GetTimeHandle's 42, while
                // unscaledDeltaTime and frameCount still come from Unity's Time.
                MobileGameDemo.Time.ControlTimeType = (uint)MobileGameDemo.Time.Type.deltaTime;
                Assert.Equal(42f, MobileGameDemo.Time.deltaTime);
                Assert.Equal(UnityEngine.Time.unscaledDeltaTime, MobileGameDemo.Time.unscaledDeltaTime);
            }
            finally
            {
                MobileGameDemo.Time.ControlTimeType = 0;
                MobileGameDemo.Time.GetTimeHandle = null;
            }
        }

        [Fact]
        public void TweenMovesAlongItsCurveThenFinishesAndStartsAgainWhenEnabled()
        {
            bool finished = false;
            TweenCurvePosScript tween = Make<TweenCurvePosScript>("tween", t => { t.to = new Vector3(10, 20, 0); t.lastTime = 1; t.onFinished = () => finished = true; });
            Assert.True(Game.RunUntil(() => tween.transform.localPosition.x > 2));
            Vector3 mid = tween.transform.localPosition;
            // On the curve, y is 20 times the square of x/10; for example x = 5 gives y = 5. The
            // check is to three decimal places.
            Assert.Equal(20 * Math.Pow(mid.x / 10, 2), mid.y, 3);
            Assert.True(Game.RunUntil(() => finished));
            Assert.Equal("(10.00, 20.00, 0.00)", tween.transform.localPosition.ToString());
            // On finishing, the tween sits exactly at to and turns itself off; enabling it again
            // sends it back to the origin at once.
            Assert.False(tween.enabled);
            tween.enabled = true;
            Assert.Equal("(0.00, 0.00, 0.00)", tween.transform.localPosition.ToString());
        }

        [Fact]
        public void StrTableSetsLabelsInputsAndSpritesWhenTheyWake()
        {
            UILabelStrTable.mIsUILabelStrTableEnable = true;
            UILabelStrTable.getStr = (tableKey, cfg) => "str" + tableKey;
            GameObject label = Inactive("label", typeof(UILabel), typeof(UILabelStrTable));
            GameObject input = Inactive("input", typeof(UIInput));
            GameObject inputLabel = Inactive("inputLabel", typeof(UILabel), typeof(UILabelStrTable));
            inputLabel.transform.parent = input.transform;
            // Marked active itself but still under the inactive input, so it wakes only when input
            // is activated, after input.label has been set below.
            inputLabel.SetActive(true);
            input.GetComponent<UIInput>().label = inputLabel.GetComponent<UILabel>();
            GameObject button = Inactive("button", typeof(UISprite), typeof(UIButton), typeof(UILabelStrTable));
            button.GetComponent<UIButton>().tweenTarget = button;
            GameObject once = Inactive("once", typeof(UILabel), typeof(UILabelStrTable));
            once.GetComponent<UILabel>().TextSetOnce = true;
            once.GetComponent<UILabel>().text = "fixed";
            uint key = 1;
            // Keys are handed out in this order: label 1, the inputLabel under input 2, button 3
            // and once 4; passing true lets GetComponentsInChildren reach the still inactive
            // objects.
            foreach (GameObject go in new[] { label, input, button, once })
            {
                foreach (UILabelStrTable table in go.GetComponentsInChildren<UILabelStrTable>(true))
                {
                    table.KeyUint = (int)key++;
                }
                go.SetActive(true);
            }
            Assert.Equal("str1", label.GetComponent<UILabel>().text);
            Assert.Equal("str2", input.GetComponent<UIInput>().defaultText);
            // The string for the input's own label goes to the input's defaultText, and the
            // label's text stays null.
            Assert.Null(inputLabel.GetComponent<UILabel>().text);
            Assert.Equal("str3", button.GetComponent<UISprite>().spriteName);
            Assert.Equal("str3", button.GetComponent<UIButton>().normalSprite);
            // TextSetOnce keeps the text already set, so key 4 changes nothing.
            Assert.Equal("fixed", once.GetComponent<UILabel>().text);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void AButtonWaitingForTheServerIsDisabledUntilItAnswersOrTimePasses(int waitType)
        {
            GameObject go = Inactive("wait", typeof(UISprite), typeof(UIButton), typeof(BoxCollider), typeof(UIWaitSeverButton));
            UIWaitSeverButton wait = go.GetComponent<UIWaitSeverButton>();
            wait.WaitType = waitType;
            wait.WaitTime = 0.1f;
            go.SetActive(true);
            Frames(1);
            UIButton button = go.GetComponent<UIButton>();
            UISprite sprite = go.GetComponent<UISprite>();

            wait.WaitSever();
            Assert.False(button.enabled || go.GetComponent<BoxCollider>().enabled);
            // Both wait types disable the button and its collider; type 0 also shows the Disabled
            // state, while type 1 stays Normal and turns the sprite black instead.
            Assert.Equal(waitType == 0 ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal, button.state);
            Assert.Equal(waitType == 0 ? Color.white : new Color(0, 0, 0, 1), sprite.color);

            // After the 0.1 s WaitTime, everything returns to enabled, Normal and white.
            Assert.True(Game.RunUntil(() => button.enabled));
            Assert.True(go.GetComponent<BoxCollider>().enabled);
            Assert.Equal(UIButtonColor.State.Normal, button.state);
            Assert.Equal(Color.white, sprite.color);
        }

        [Fact]
        public void WaittingStepsItsSpriteUpToSixtyAndBack()
        {
            GameObject go = Inactive("waitting", typeof(UISprite), typeof(Waitting));
            go.SetActive(true);
            Frames(59);
            // 59 frames bring the sprite name up to 60, and the next frame steps it back down to
            // 59.
            Assert.Equal("60", go.GetComponent<UISprite>().spriteName);
            Frames(1);
            Assert.Equal("59", go.GetComponent<UISprite>().spriteName);
        }
    }
}
