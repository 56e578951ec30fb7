// Stand-in for UnityEngine's Android bridge: the phone and the publisher's SDK are not rebuilt, so each
// Java class the project names answers here with the little it must do for the project's code to run.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // The name the stand-in publisher SDK gives of itself.
        public const string SdkName = "StandInSdk";

        private string mClassName;
        private string mPath;

        public AndroidJavaObject(string className)
        {
            mClassName = className;
        }

        private static AndroidJavaObject JavaFile(string path)
        {
            return new AndroidJavaObject("java.io.File") { mPath = path };
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return (FieldType)Invoke(fieldName, null);
        }

        private object Invoke(string member, object[] args)
        {
            // Unity calls the named Java member through JNI, but here only the class-and-member
            // pairs below answer. Any other throws a plain Exception rather than Unity's
            // AndroidJavaException.
            switch (mClassName + "." + member)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("android.app.Activity");
                case "android.app.Activity.getFilesDir":
                    return JavaFile(Application.persistentDataPath);
                case "android.os.Environment.getExternalStorageDirectory":
                    return JavaFile(Application.Folder("sdcard"));
                case "java.io.File.getPath":
                    return mPath;
                case "com.obvatra.sdkconnector.Connector.SdkInit":
                    GameObject.Find("Launcher").SendMessage("CBCheckUpdateFinish", "needUpdate#=#equal#=#0#&#and#&#isForce#=#equal#=#0");
                    return null;
                case "com.obvatra.sdkconnector.Connector.GetSdkInfo":
                    return "SdkName#=#equal#=#" + SdkName;
                case "com.evtaria2.HYHttpsVerifier.trust":
                    Debug.Log("[Phone] trust https host " + args[1]);
                    return null;
                case "com.tool.restartgame.Restart.getInstance":
                    return new AndroidJavaObject(mClassName);
                case "com.tool.restartgame.Restart.restart":
                    Debug.Log("[Phone] the app goes down to restart in " + args[0] + " ms");
                    Application.Quit();
                    return null;
                case "sean.unity.helper.Unity3dHelper.init":
                    return null;
                case "sean.unity.helper.Unity3dHelper.getBytes":
                    return File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, (string)args[0]));
            }
            throw new Exception("java.lang.NoSuchMethodError: " + mClassName + "." + member);
        }

        /// <summary>
        /// This is empty here, whereas Unity's Dispose releases the Java reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
