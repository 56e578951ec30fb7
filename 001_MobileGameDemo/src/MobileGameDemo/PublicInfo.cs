using UnityEngine;

namespace MobileGameDemo
{
	public class PublicInfo
	{
		static private string _persistentDataPath = null;

        public static string persistenDataPath()
        {
            if (_persistentDataPath == null)
            {
                if ( Application.platform == RuntimePlatform.Android )
                {
                    using (var up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        _persistentDataPath = up.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getFilesDir").Call<string>("getPath");
                    }
                }
                else
                {
                    _persistentDataPath = Application.persistentDataPath;
                }
            }

            return _persistentDataPath;
        }

        static public  string ClientABsPersistentDataPath = persistenDataPath() + "/MHSY/ABs";//pc和安卓的ab存储路径 ios不用
        static public string ClientUserPersistentDataPath = persistenDataPath() + "/MHSY/User";//用户账户文件路径 每个平台都需要

		static public bool mIOSFake = false;//防和谐模式

		public delegate void SetIconTwoParam( UISprite sprite, string spriteName );
		public static SetIconTwoParam SetIconTwoParamHandle = null;

		public delegate void SetIconThreeParam(UISprite sprite, string atlasName, string spriteName);
		public static SetIconThreeParam SetIconThreeParamHandle = null;

		public delegate string GetLauncherStr( uint key );
		public static GetLauncherStr GetLauncherStrHandle = null;

#if UNITY_ANDROID && !UNITY_EDITOR
		static AndroidJavaClass _helper;

		static AndroidJavaClass helper     {
				get {
				if ( _helper != null )
					return _helper;
				_helper = new AndroidJavaClass ("sean.unity.helper.Unity3dHelper");
				using (var up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					var   activity = up.GetStatic<AndroidJavaObject> ("currentActivity");
					_helper.CallStatic ("init" , activity);
				}
				return _helper;
			}
		}

		public static byte[] getJavaBytes(string path)
	    {
			byte[] b = null;
			try
			{
				b = helper.CallStatic<byte[]>("getBytes", path);
			}
			catch ( System.Exception )
			{
				Debug.LogError("error path : " + path);
			}
		
	    	return b;
	    }
#endif
	}
}
