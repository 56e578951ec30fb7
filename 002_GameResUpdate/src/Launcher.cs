/*
 * Boots the client as a Unity component. Awake installs the launcher's string lookup, picks a
 * fullscreen resolution from a saved quality value and instantiates the UI root. Start records the
 * screen size and passes the version file's bytes and server host to a Java "trust" method. It
 * then initialises the Java SDK when not running in the macOS or Windows editor.
 * CBCheckUpdateFinish turns the SDK's update-check string into a dictionary and, unless a forced
 * update is required, adds a resource update component whose finish callback is
 * EnterClientOperationFun. That callback loads protobuf-net and then the client assembly, from an
 * asset bundle or over HTTP, and attaches the client's MobileGameDemo.GameManager type to the
 * "GameManager" object.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using GameResUpdate;
using UnityEngine;
using SevenZip;

public class Launcher : MonoBehaviour
{
    /// <summary>
    /// Both are set in Start from Screen.width and Screen.height, which is after Awake has already
    /// called SetResolution.
    /// </summary>
    public static int mOrignalWidth = 0;
    public static int mOrignalHeight;

    private const string SDK_JAVA_CLASS = "com.obvatra.sdkconnector.Connector";

    //获取资源加载路径  目前是从Resources文件夹直接加载资源
    public static GameObject GetPrefab(string name)
    {
        // Loads from Resources/SimplifiedChinese/<name>; the "as" cast gives null when nothing is
        // found or the asset is not a GameObject.
        GameObject go = Resources.Load(string.Format("SimplifiedChinese/{0}", name)) as GameObject;
        return go;
    }

    private void Awake()
    {
        MobileGameDemo.PublicInfo.GetLauncherStrHandle = FontTextPropertyMgr.GetStr;

        SetResolution();

        GameObject preFabUIRoot = GetPrefab("UI Root");
        GameObject uiRoot = (GameObject)Instantiate(preFabUIRoot);
        // The instance is renamed so that GameObject.Find("UI Root") elsewhere finds it rather
        // than "UI Root(Clone)".
        uiRoot.name = "UI Root";

        MatchBeiJingAndLogo();
    }

    //设置分辨率
    private void SetResolution()
    {
        string path = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientUserPersistentDataPath, "user.txt");

        Debug.Log("SetResolution 1");

        int standardWidth = 720;
        int standardHeight = 480;

        int currentWidth = Screen.width;
        int currentHeight = Screen.height;

        // Quality 2 is the default when user.txt is missing or has no 8th line.
        int quality = 2;

        if (File.Exists(path))
        {
            Debug.Log("SetResolution 2");

            StreamReader reader = new StreamReader(path);
            // The loop skips seven lines: lineCursor is compared at 1 through 7 (seven reads) and
            // stops at 8, so the next ReadLine returns the 8th line.
            int lineCursor = 1;
            while (lineCursor++ < 8)
            {
                reader.ReadLine();
            }
            string line = reader.ReadLine();
            if (null != line)
            {
                // Any number outside 1..2 falls back to 2.
                quality = Convert.ToInt32(line);
                if (quality < 1 || quality > 2)
                {
                    quality = 2;
                }
            }
            reader.Close();
        }

        // Quality 1 gives a height of 480; any other value gives 720.
        int targetHeight = 0;

        if (1 == quality)
        {
            targetHeight = standardHeight;
        }
        else
        {
            targetHeight = standardWidth;
        }


        Debug.Log("SetResolution :" + targetHeight);

        // The width keeps the current aspect ratio. For a 2340x1080 screen at quality 2: 2340 /
        // 1080 * 720 = 1560, so the resolution becomes 1560x720 fullscreen.
        Screen.SetResolution((int)(currentWidth / (float)(currentHeight)* targetHeight), targetHeight, true);
        Debug.Log("SetResolution 3");
    }

    private void MatchBeiJingAndLogo()
    {

    }

    public void Start()
    {
        mOrignalWidth = Screen.width;
        mOrignalHeight = Screen.height;

        //信任证书
        UnityEngine.Object txDataFile = GameResUpdateMng.LoadResource(GameResUpdateMng.SZVersionFile.Replace(".bytes", string.Empty));
        if (null != txDataFile)
        {
            TextAsset ta = txDataFile as TextAsset;

            string txtData = GameResUpdateMng.OpenText(GameResUpdateMng.SZVersionFile.Replace(".bytes", string.Empty));
            int downloadUrlBeginIndex = txtData.IndexOf("https://") + 8;
            int nextSlashIndex = txtData.IndexOf("/", downloadUrlBeginIndex);
            string serverHost = txtData.Substring(downloadUrlBeginIndex, nextSlashIndex - downloadUrlBeginIndex);

            // The raw asset bytes and the host go to a static Java method; this needs the Android
            // runtime behind AndroidJavaClass.
            using (AndroidJavaClass verifier = new AndroidJavaClass("com.evtaria2.HYHttpsVerifier"))
            {
                Debug.Log("begin trust https cert");
                verifier.CallStatic("trust", ta.bytes, serverHost);
                Debug.Log("End trust https cert");
            }
            // The TextAsset is unloaded only after its bytes have been passed to Java.
            Resources.UnloadAsset(ta);
        }

        iphone4Dectect();
    }

    public void iphone4Dectect()
    {
        SdkOperationFun();
    }

    private void MsgBoxConfirmButtonOnClick(GameObject obj)
    {
        Application.Quit();
    }

    public void SdkOperationFun()
    {
        InitAndroidSdk();
    }

    public void GameResUpdateOperationFun()
    {
        // The check keeps the "Launcher" object from getting a second update manager.
        if (null == GameObject.Find("Launcher").GetComponent<GameResUpdateMng>())
        {
            GameResUpdateMng resUpdateMng = GameObject.Find("Launcher").AddComponent<GameResUpdateMng>();
            // The update manager calls this when it finishes, which moves control on to loading
            // the client assemblies.
            resUpdateMng.mHandleFinish = EnterClientOperationFun;
        }
    }

    public void EnterClientOperationFun()
    {
        // Keeps the UI root alive across the scene loads that the client may start.
        DontDestroyOnLoad(GameObject.Find("UI Root"));
        // When no USERUNTIMEDLL resource exists, both assemblies come from the asset bundle;
        // otherwise RunTimeDll downloads them.
        if (Resources.Load("USERUNTIMEDLL") as TextAsset == null)
        {
            TextAsset protobuf_net = GameResUpdate.GameResUpdateMng.OpenTextWithAssetBundle("client/gameres/publish/protobuf-net.bytes");
            // In both paths protobuf-net is loaded before client.bytes.
            Assembly.Load(protobuf_net.bytes);
            Debug.Log("protobuf-net.dll finsh");

            TextAsset gameClient = GameResUpdate.GameResUpdateMng.OpenTextWithAssetBundle("client/gameres/publish/client.bytes");
            Assembly assembly = Assembly.Load(gameClient.bytes);
            // The manager type is looked up by its full name in the loaded client assembly.
            Type gameManagerType = assembly.GetType("MobileGameDemo.GameManager");
            GameObject.Find("GameManager").AddComponent(gameManagerType);
            Debug.Log("Client.dll finsh");

        }
        else
            StartCoroutine(RunTimeDll());
    }

    IEnumerator RunTimeDll()
    {
        Debug.Log("RunTimeDll Enter");
        // The RunTimeDllServer text asset holds the base URL the DLLs are fetched from.
        TextAsset serverHttp = Resources.Load("RunTimeDllServer") as TextAsset;
        // The _t query parameter is a fresh GUID without dashes, so every request has a unique URL
        // and no cached copy is served.
        WWW protobuf_net = new WWW(serverHttp.text + "/protobuf-net.dll?_t=" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        yield return protobuf_net;
        if (!string.IsNullOrEmpty(protobuf_net.error))
        {
            Debug.LogError(protobuf_net.error + " and the url is : " + protobuf_net.url);
            // A failed download ends the coroutine, so the game manager is never attached.
            yield break;
        }
        Assembly.Load(protobuf_net.bytes);
        protobuf_net.Dispose();
        Debug.Log("RunTimeDll protobuf_net finish");
        yield return null;

        WWW gameClient = new WWW(serverHttp.text + "/client.dll?_t=" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        yield return gameClient;
        if (!string.IsNullOrEmpty(gameClient.error))
        {
            Debug.LogError(gameClient.error + " and the url is : " + gameClient.url);
            yield break;
        }
        Assembly assembly = Assembly.Load(gameClient.bytes);
        gameClient.Dispose();
        Debug.Log("RunTimeDll gameClient finish");
        yield return null;

        Type gameManagerType = assembly.GetType("MobileGameDemo.GameManager");
        GameObject.Find("GameManager").AddComponent(gameManagerType);
    }
    private void InitAndroidSdk()
    {
        // The Java SDK is only called outside the macOS and Windows editors.
        if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
        {
            callSdkApi("SdkInit");
        }
    }

    private void CBCheckUpdateFinish(string result)
    {
        // The result must contain the keys needUpdate and isForce; indexing a missing key throws
        // KeyNotFoundException.
        System.Collections.Generic.Dictionary<string, string> resultDic = SplitStringToDic(result);
        bool needUpdate = resultDic["needUpdate"] == "1";
        bool isForce = resultDic["isForce"] == "1";

        // The update component is added unless both flags are "1"; in that case this method only
        // logs.
        if (!isForce || !needUpdate)
        {
            //不强制更新  无论是否需要更新  都进入游戏
            //需要强制更新  如果不需要更新  则进游戏   如果需要更新 交给C#更新
            GameResUpdateOperationFun();
        }

        Debug.Log("SDK检测更新完成," + (needUpdate ? "需要更新!" : "不需要更新进游戏!"));
    }

    /// <summary>
    /// Every call creates and disposes an AndroidJavaClass for the connector class and calls the
    /// named static method with args.
    /// </summary>
    public static void callSdkApi(string apiName, params object[] args)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(SDK_JAVA_CLASS))
        {
            Debug.Log("callSdkApi " + apiName);
            jc.CallStatic(apiName, args);
        }
    }

    /// <summary>
    /// Same as the void overload, but returns the Java method's result converted to ReturnType.
    /// </summary>
    public static ReturnType callSdkApi<ReturnType>(string apiName, params object[] args)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(SDK_JAVA_CLASS))
        {
            Debug.Log("callSdkApi<ReturnType> " + apiName);
            return jc.CallStatic<ReturnType>(apiName, args);
        }
    }

    /// <summary>
    /// Pairs are separated by "#&amp;#and#&amp;#" and name from value by "#=#equal#=#". For
    /// example, "needUpdate#=#equal#=#1#&amp;#and#&amp;#isForce#=#equal#=#0" gives {needUpdate:1,
    /// isForce:0}. Segments that do not split into exactly two parts are dropped, and a repeated
    /// name makes Dictionary.Add throw.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, string> SplitStringToDic(string result)
    {
        System.Collections.Generic.Dictionary<string, string> dic = new System.Collections.Generic.Dictionary<string, string>();
        // An empty string returns an empty dictionary.
        if (result != string.Empty)
        {
            string[] pair = result.Split(new string[] { "#&#and#&#" }, System.StringSplitOptions.None);
            foreach (string p in pair)
            {
                string[] nameAndValue = p.Split(new string[] { "#=#equal#=#" }, System.StringSplitOptions.None);
                if (nameAndValue.Length == 2)
                {
                    dic.Add(nameAndValue[0], nameAndValue[1]);
                }
            }
        }

        return dic;
    }
}
