/*
 * Runs the startup resource update for the game client as a Unity component. It reads the local
 * version file, downloads the server's version file and compares their three dot-separated numbers
 * to choose between no update, an asset update and an app update. For an asset update it downloads
 * the server's LZMA-compressed MD5 list and diffs it against the local one. After the player
 * confirms, it fetches and decompresses each changed file in turn into the persistent data path,
 * then writes the new MD5 and version files. Every request runs through _downLoad, which shares
 * mCurWWW and mCurrentDownLoadParam with Update; Update watches for errors and stalls, restarts
 * the same request, and redraws progress from counters the completion callbacks advance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SevenZip;
using System.IO;
using System.Text;
using System.Xml;

namespace GameResUpdate {
	
	public class GameResUpdateMng : MonoBehaviour 
	{
	    /// <summary>
	    /// Suffix added to every file kept in the persistent data path and to the server MD5 list
	    /// URL; OpenText and OpenTextWithAssetBundle append it themselves, so callers pass names
	    /// without it.
	    /// </summary>
	    private static string mServerFileSuffix = ".bytes";
		/// <summary>
		/// Set by the first instance's Awake; GetSingleton returns null until then.
		/// </summary>
		private static GameResUpdateMng mInstance = null;
		public static GameResUpdateMng GetSingleton()
		{
			return mInstance;
		}
		
		public static string mMsgBoxPrefab = "MsgBox_Laun";
		public static string mMsgBoxMsg = "Msg";
		
		private string mCurDownLoadFile = null;
		/// <summary>
		/// Last download or read error message; static because the static OpenText helpers also
		/// write it.
		/// </summary>
		private static string mCurError = null;
		
		
		/// <summary>
		/// Relative path of the MD5 list, used under both the persistent data path and the
		/// versioned server folder. OpenText reads
		/// &lt;persistent&gt;/client/gameres/publish/md5file.txt.bytes, which is the same name
		/// downLoadAssets writes once all assets are in.
		/// </summary>
		private const string SZMD5FilePath = "client/gameres/publish/md5file.txt";
		private const string SZMD5FileName = "md5file.txt";
		public const string SZVersionFile = "Version.bytes";
		
		
		private const string CheckNetworkConnectionsFile = "checkNetworkConnections.bytes";
		private const string UniqueCodeFile = "UniqueCode.bytes";
				
		private MD5File mLocalPathMD5 = new MD5File();
		private MD5File mServerPathMD5 = new MD5File();
		private VersionFile mLocalVersionFile  = new VersionFile();
		private VersionFile mServerVersionFile = new VersionFile();
		
		/// <summary>
		/// Parallel lists filled by CompareMD5File: entry i of mUpdateAssets is a relative file
		/// path and entry i of mUpdateAssetsSize its size in bytes. downLoadAssets pops both from
		/// the front together, so they must stay the same length.
		/// </summary>
		private List<string> mUpdateAssets = new List<string>();
		private List<int> mUpdateAssetsSize = new List<int>();
		
		private int mCurrentDownLoadCount   = 0;
		/// <summary>
		/// Total bytes to fetch, and bytes of files already finished; both feed Prograss and
		/// ProgressStr.
		/// </summary>
		private int mAllNeedDownLoadBytes   = 0;
		private int mCurrentDownLoadBytes   = 0;
		private bool mComplete = false;
		
		private bool mForceTermination = false;
		/// <summary>
		/// Restarts of the current request without progress; reset when bytes arrive or a request
		/// succeeds. The bad-connection notice shows once it exceeds mContinueDownloadFailCount.
		/// </summary>
		private int mContinueDownLoadSameAssetTime = 0;	
		
		private bool mNeedRetryDownLoad = false;
		/// <summary>
		/// Seconds progress may stay unchanged before Update restarts the request.
		/// SubUpdateResource lowers this to 6 and the fail count to 1 for the version file, and its
		/// callback restores 150 and 100 for later requests.
		/// </summary>
		private float mWaitSingleBytesDownLoadLimit = 150.0f;
		private int mContinueDownloadFailCount = 100;
		private float mYieldReturnWWWWaitTimeDelta = 0.0f;
		/// <summary>
		/// True only while _downLoad waits on a request; Update measures stall time only in that
		/// window.
		/// </summary>
		private bool mCountYieldReturnWWW = false;
		
		/// <summary>
		/// Set when the retry prompt is shown. MsgBoxConfirmButtonOnClick uses it to tell the retry
		/// prompt from the update-size prompt, since both share one box.
		/// </summary>
		private bool mRetring = false;
		
		
		/// <summary>
		/// Result of CheckVersion; Update picks the prompt text and progress display from it.
		/// </summary>
		public EUpdateFlag mflag = EUpdateFlag.eNone;
		private int mAllNeedDecompressAssetCount = 0;
		private int mCurrentDecompressAssetCount = 0;
		
		public delegate void HandleFinish();
		public HandleFinish mHandleFinish = null;

		private delegate void HandleFinishDownload();

		/// <summary>
		/// Makes the finish handler run one frame after the final progress and prompt are drawn:
		/// the first complete frame sets it, and the next one calls mHandleFinish.
		/// </summary>
		private bool mFinishDelayOper = false;
		
		/// <summary>
		/// The [url, callback] list of the request in flight, kept so Update can restart the same
		/// request; _downLoad clears it on success.
		/// </summary>
		private object mCurrentDownLoadParam = null;
		private WWW mCurWWW = null;
		
		private string mServerVersionFileIP = string.Empty;
		private string mServerIncrementPackIP = string.Empty;
		private string ServerVersionFileRootPath{ 
			get{ return mServerVersionFileIP; }
		}
		/// <summary>
		/// Base URL for versioned files: the increment pack host, "/", then the server version,
		/// e.g. host/1.3.0.
		/// </summary>
		private string ServerRootPahtCareVersion{ 
			get{ return  mServerIncrementPackIP + "/" + mVersion; }
		}
		
		private string mVersion = string.Empty;
		private string mPointStr   = ".  ";
		private int    mDownPointCount = 1;
		private float  mDownPointTimeDelta = 0.0f;
			
		/// <summary>
		/// Scene paths of labels found with GameObject.Find; the UI Root hierarchy must contain
		/// them.
		/// </summary>
		private string mNewestVersion = "UI Root/BanBen/ZuiXing";
		private string mCurVersion = "UI Root/BanBen/DanQian";
		private string mProgress = "Progress";
		private string mProgressText = "ProgressText";
		private string mProgressPrompt = "TiShi";
		private string mMsgBoxConfirmButton = "Button3/Background";
		private string mMsgBoxConfirmButtonLebel = "Button3/Background/Label";
		
		/// <summary>
		/// Progress of the request in flight (0 to 1) and the listed size of the file it fetches;
		/// together they let the bar move within a file instead of jumping once per file.
		/// </summary>
		private float mCurDownLoadAssetProgress = 0.0f;
		private float mLastCurDownLoadAssetProgress = 0.0f;
		private int mCurDownLoadAssetBytes = 0;
		
		/// <summary>
		/// Update shows a percentage prompt while the first flag is set and a finished prompt while
		/// the second one is.
		/// </summary>
		private bool mDownLoadServerMD5 = false;
		private bool mDownLoadServerMD5Finish = false;
		
		private GameObject mProgreeObj = null;
		private UISlider mProgressSlider = null;
		private UILabel mProgressLabel = null;
		
		private GameObject mMsgBoxObj = null;
		private GameObject mBadConnectObj = null;
		
		private GameObject mForceUpdateMsgBoxObj = null;
		/// <summary>
		/// 0 before any check; 1 when an app address was found and the box waits for a click; 2
		/// when none was found; 3 after the address was opened.
		/// </summary>
		private int mForceUpdateOperState = 0;
		private string mForceUpdateAPKURL = string.Empty;
		/// <summary>
		/// 0 idle; 1 while the forced update address file downloads, which makes Update show a
		/// percentage; 2 once it has arrived, which clears the prompt.
		/// </summary>
		private int mDownLoadForceUpdateFileState = 0;
		
		/// <summary>
		/// Guards so each fatal box is built only once, even if several operations fail.
		/// </summary>
		private bool mDiskFullOperHandle = false;
		
		private bool mGameErrorOperHandle = false;

		/// <summary>
		/// Keeps the first instance as the singleton and destroys the game object of any later one.
		/// With a USESPLITOBB resource, it hands over to OBBResUpdate.GameResUpdateMng when neither
		/// the expansion file is found nor that class reports completion. Without USESPLITOBB but
		/// with USEFIRSTABPACK, it hands over to FirstABPackResUpdate.GameResUpdateMng until that
		/// reports completion. Only when no hand-over happens does it clear stale data and build
		/// the UI.
		/// </summary>
		private void Awake()
		{
			if(mInstance == null)
			{
				mInstance = this;
			}else if(mInstance != this)
			{
				Destroy(gameObject);
			}
			
			//不允许休眠.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			// Loading the resource as a TextAsset serves only as a presence flag; its content is
			// not read.
			if(null != (Resources.Load("USESPLITOBB") as TextAsset)){
				Debug.Log("HasObbFile() " + HasObbFile());
				if(!HasObbFile() && !OBBResUpdate.GameResUpdateMng.OBBFileComplete()){
					// A component disabled in Awake gets neither Start nor Update, so this
					// instance runs no update after handing over.
					gameObject.GetComponent<GameResUpdate.GameResUpdateMng>().enabled = false;
					gameObject.AddComponent<OBBResUpdate.GameResUpdateMng>();
					return;
				}			
			}
		
			// Runs after the OBB hand-over check, so that hand-over leaves persistent data
			// untouched, but before the first-pack check.
			ClearPersistentDataPath();
			
		    if(null == (Resources.Load("USESPLITOBB") as TextAsset) 
			&& null != (Resources.Load("USEFIRSTABPACK") as TextAsset)){ 
				if(!FirstABPackResUpdate.GameResUpdateMng.FirstABPackComplete()){
					gameObject.GetComponent<GameResUpdate.GameResUpdateMng>().enabled = false;
			 		gameObject.AddComponent<FirstABPackResUpdate.GameResUpdateMng>();
					return;
				} 
			}
					
			postAwake();			
		}
		
		/// <summary>
		/// Finds the progress bar and bad-connection label under UI Root, creates two message boxes
		/// and wires their confirm buttons. It must run before Start, because Update and the
		/// coroutines use these objects.
		/// </summary>
		public void postAwake(){
			mProgreeObj = GameObject.Find("UI Root").transform.Find(mProgress).gameObject;
			mProgressSlider = mProgreeObj.GetComponent<UISlider>();
			mProgressLabel = mProgreeObj.transform.Find(mProgressText).GetComponent<UILabel>();
			mProgreeObj.SetActive(false);
			
			// Two boxes from the same prefab: this one serves the update-size and retry prompts,
			// and the second serves only the forced app update, each with its own click handler.
			mMsgBoxObj = (GameObject)Instantiate(Launcher.GetPrefab(mMsgBoxPrefab));
			AddChild(GameObject.Find("UI Root"), mMsgBoxObj);
			UIEventListener.Get(mMsgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject).onClick += MsgBoxConfirmButtonOnClick;
			mMsgBoxObj.SetActive(false);
			
			mForceUpdateMsgBoxObj = (GameObject)Instantiate(Launcher.GetPrefab(mMsgBoxPrefab));
			AddChild(GameObject.Find("UI Root"), mForceUpdateMsgBoxObj);
			UIEventListener.Get(mForceUpdateMsgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject).onClick += ForceUpdateMsgBoxConfirmButtonOnClick;
			mForceUpdateMsgBoxObj.SetActive(false);
			
			mBadConnectObj = GameObject.Find("UI Root").transform.Find("BadConnect").gameObject;
			mBadConnectObj.GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500001);
			
			SetLableWhitShadow(mMsgBoxObj, "Title", "Shadow", FontTextPropertyMgr.GetStr(4500002));
			SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));
		}
		
		/// <summary>
		/// Compares UniqueCode.bytes in the persistent data path with the built-in UniqueCode
		/// resource. When the file is missing or its text differs, it deletes every top-level file
		/// and every subfolder with its contents, so files written under another unique code are
		/// not reused. Deletion failures are only logged.
		/// </summary>
		private void ClearPersistentDataPath(){
			
			bool clear = false;
			string file = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath,
				UniqueCodeFile);
			if(File.Exists(file)) {		
				//读取
				FileStream fs =File.Open(file, FileMode.Open,FileAccess.Read, FileShare.Read);
				byte[] clientbytes = new byte[fs.Length];
				fs.Read(clientbytes, 0, (int)fs.Length);
				StreamReader reader = new StreamReader(new MemoryStream(clientbytes), Encoding.Default);
				
				string clientuniquecode = reader.ReadToEnd();
				
				reader.Close();
				fs.Close();
				//比较
				string localuniquecode = ( Resources.Load("UniqueCode") as TextAsset).text;
				if(clientuniquecode != localuniquecode) {
					clear = true;
				}
			} else {
				clear = true;
			}	
			if(clear && Directory.Exists(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath)) {
				string[] dirs = Directory.GetDirectories(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath);
				foreach(string dir in dirs) {
					try {
						Directory.Delete(dir, true);
					}catch(System.Exception ex) {
						Debug.LogWarning(ex.ToString());
					}	
				}
				
				string[] files = Directory.GetFiles(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath);
				foreach(string f in files) {
					try {
						File.Delete(f);
					}catch(System.Exception ex) {
						Debug.LogWarning(ex.ToString());
					}	
				}
			}
			
			//在SD卡中创建DecompressSuccess
			string decompresssuccessFile = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath,
				"DecompressSuccess");
			// The wipe above also removes this marker, so after a wipe or on a first run the
			// current unique code is written and the marker recreated; if the marker exists,
			// nothing is written. When that write fails, ReplaceLocalRes raises the disk-full box
			// and no marker is created.
			if(!File.Exists(decompresssuccessFile)){
				byte[] bytes = ( Resources.Load("UniqueCode") as TextAsset).bytes;
				bool ok = ReplaceLocalRes(UniqueCodeFile, bytes);
				if(ok){
					successFileOper();
				}
			}
			
		}
		
		
		
		/// <summary>
		/// Gets the external storage directory from Android's Environment class through the Java
		/// bridge and appends /Android/obb/.
		/// </summary>
		private string GetOBBPath(){
			string path = string.Empty;
			
			using(AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment")){
				path = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getPath");
			}
			
			Debug.Log("ExternalFilePath " + path);
			
			return path + "/Android/obb/";
		}
		
		/// <summary>
		/// Splits the OBBFileServer resource on '|', takes field 1 as the file name and field 2 as
		/// the folder, and checks whether &lt;external&gt;/Android/obb/&lt;field 2&gt;/&lt;field
		/// 1&gt; exists. The resource needs at least three fields.
		/// </summary>
		private bool HasObbFile(){
			
			TextAsset tempAsset = Resources.Load("OBBFileServer") as TextAsset;
			
			string[] segs = tempAsset.text.Split('|');
			string fileName = segs[1];
			string versionCode = segs[2];
			
			Resources.UnloadAsset(tempAsset);
			
			string filePath = GetOBBPath() + versionCode + "/" + fileName;
			Debug.Log("OBBFilePath " + filePath);
			
			if(File.Exists(filePath)){
				return true;
			}else{
				return false;
			}
		}
		
		/// <summary>
		/// Creates the empty DecompressSuccess marker; an IOException is handled as a full disk.
		/// </summary>
		private void successFileOper(){
			
			try{
				
				//在SD卡中创建DecompressSuccess
				string file = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath,
					"DecompressSuccess");
				FileStream fs = new FileStream(file, FileMode.Create);
				fs.Close();
				
			}catch(IOException e){
				Debug.LogWarning(e.ToString());
				DiskFullOper();
				
				return;
			}
			
		}		
		
		/// <summary>
		/// Download percentage counting finished files plus the share of the current one. With 3000
		/// bytes done, a 2000-byte file at progress 0.5 and 8000 in total: (3000 + 1000) / 8000 *
		/// 100 = 50. It is 0 while the total is 0 and 100 once complete.
		/// </summary>
		public int Prograss{
			get
			{
				if(mComplete) return 100;
				
				if(mAllNeedDownLoadBytes == 0) return 0;
				
				return (int)(((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / mAllNeedDownLoadBytes) * 100);
			}
		}
		/// <summary>
		/// The same sum as done and total in whole kilobytes; once complete both arguments are the
		/// total, e.g. 8000 bytes gives 7 and 7 by integer division.
		/// </summary>
		public string ProgressStr{
			get
			{
				if(mComplete){
					return string.Format(FontTextPropertyMgr.GetStr(4500050), mAllNeedDownLoadBytes / 1024, mAllNeedDownLoadBytes / 1024);
				}
				return string.Format(FontTextPropertyMgr.GetStr(4500050), (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / 1024.0f), mAllNeedDownLoadBytes / 1024);
			}
		}
		
		/// <summary>
		/// Guarded against a zero count; 3 of 8 files gives 37.
		/// </summary>
		public int DecompressPrograss{
			get
			{
				return (int)(mAllNeedDecompressAssetCount == 0 ? 0 : ((float)mCurrentDecompressAssetCount / mAllNeedDecompressAssetCount) * 100);
			}
		}
		
		public bool Complete{
			get { return mComplete; }
		}
		
		/// <summary>
		/// After the update-size prompt this click starts the asset downloads. After the retry
		/// prompt it reruns SubUpdateResource without ClearState, because Update already cleared
		/// state before showing that prompt.
		/// </summary>
		private void MsgBoxConfirmButtonOnClick(GameObject obj)
		{
			mDownLoadServerMD5Finish = false;
			if(!mRetring){
				mProgreeObj.SetActive(true);
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004));
				downLoadAssets();
			}else{
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500005));
				StartCoroutine(SubUpdateResource());
				mRetring = false;
			}
			mMsgBoxObj.SetActive(false);
		}
		
		public void Start()
		{
			StartCoroutine(UpdateResource());
		}
		
		/// <summary>
		/// Per-frame watchdog and view for requests. Once complete, it draws the final progress and
		/// prompt on one frame, calls mHandleFinish on the next, and then does nothing more.
		/// Otherwise it checks the request in flight for errors, tracks stalls, restarts a failed
		/// or stalled request and refreshes the prompt. Later prompt writes in this method override
		/// earlier ones in the same frame.
		/// </summary>
		public void Update()
		{
			if (mComplete)
			{
				//完成啊！
				mBadConnectObj.SetActive(false);
				if(mHandleFinish != null && mFinishDelayOper)
				{
					mHandleFinish();
					mHandleFinish = null;
				}
				if(!mFinishDelayOper){
					mProgressLabel.text = ProgressStr;
					mProgressSlider.value = Prograss/100.0f;

					if(mflag ==  EUpdateFlag.eUpdateAsset){
						SetLableWhitShadow(mCurVersion, "Shadow", 
							FontTextPropertyMgr.GetStr(4500006) + mServerVersionFile.mVersion.ToString());
					}
					
					SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500007));
					
					mFinishDelayOper = true;
				}
				return;
			}
			
			// Errors are also caught here from Update; setting mNeedRetryDownLoad makes the block
			// below restart the same request in this frame.
			if(mCurWWW != null){
				if(mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error)){
					mCurError = mCurWWW.error;
					Debug.LogWarning(mCurError);
					if(mCurWWW.url != null){
						Debug.LogWarning(mCurWWW.url);
					}
					mCurWWW.Dispose();
					mCurWWW = null;
					mNeedRetryDownLoad = true;
					EndCount_yield_return_www_Time();
					
					string url = "null";
					if(mCurrentDownLoadParam != null){
						List<object> paramList = mCurrentDownLoadParam as List<object>;
						url = paramList[0] as string;
					}
					CommonInfoUpload.BadConnect(mCurError + " and the url is : " + url);
				}else{
					mCurDownLoadAssetProgress = mCurWWW.progress;
				}
			}
			// Stall watch: while progress equals last frame's, unscaled time accumulates. Past 5
			// seconds the URL is reported on every frame, and past mWaitSingleBytesDownLoadLimit
			// the request is restarted. Any change in progress resets the timer and the restart
			// count.
			if(!mForceTermination && mCountYieldReturnWWW){
				if(mLastCurDownLoadAssetProgress == mCurDownLoadAssetProgress){
					mYieldReturnWWWWaitTimeDelta += Time.unscaledDeltaTime;
					if(mYieldReturnWWWWaitTimeDelta > 5.0f){
						string url = "null == mCurrentDownLoadParam";
						if(mCurrentDownLoadParam != null){
							List<object> paramList = mCurrentDownLoadParam as List<object>;
							url = paramList[0] as string;
						}
						CommonInfoUpload.LongConnect(url);
					}
					
					if(mYieldReturnWWWWaitTimeDelta > mWaitSingleBytesDownLoadLimit){ //超时内字节数不增加，无论更新什么资源，均重试
						mNeedRetryDownLoad = true;
						mYieldReturnWWWWaitTimeDelta = 0.0f;
						mCountYieldReturnWWW = false;
					}
				}else{
					mLastCurDownLoadAssetProgress = mCurDownLoadAssetProgress;
					mYieldReturnWWWWaitTimeDelta = 0.0f;
					mContinueDownLoadSameAssetTime = 0;
				}
			}
			// StopCoroutine with a name stops only coroutines started with that name, which is why
			// every _downLoad start uses the string form. Each restart raises
			// mContinueDownLoadSameAssetTime.
			if(!mForceTermination && mNeedRetryDownLoad){
				mCurDownLoadAssetProgress = 0.0f;
				mContinueDownLoadSameAssetTime++;
				StopCoroutine("_downLoad");
				StartCoroutine("_downLoad", mCurrentDownLoadParam);
				mNeedRetryDownLoad = false;
			}
			
			// Stops all coroutines, resets state and shows the retry prompt; mRetring keeps this
			// from repeating on every frame.
			if(mForceTermination && !mRetring){
				StopAllCoroutines();
				ClearState();
				mRetring = true;
				mMsgBoxObj.SetActive(true);
				
				mMsgBoxObj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
					FontTextPropertyMgr.GetStr(4500008);
				SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", 
					FontTextPropertyMgr.GetStr(4500009));
			}
			
			switch(mflag){
			case EUpdateFlag.eNone:
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500010));
				break;
			case EUpdateFlag.eUpdateAsset:
				// Cycles the trailing dots once a second: count 1 gives ".  ", 2 gives "..", 3
				// gives "...", then it wraps back to 1.
				mDownPointTimeDelta += Time.unscaledDeltaTime;
				if(mDownPointTimeDelta > 1){
					if(mDownPointCount == 1){ mPointStr = ".  "; }
					else if(mDownPointCount == 2){	mPointStr = ".. "; }
					else if(mDownPointCount == 3){ mPointStr = "..."; }
					mDownPointCount++;
					if(mDownPointCount > 3){ mDownPointCount = 1; }
					mDownPointTimeDelta = 0.0f;
				}
				
				SetLableWhitShadow(mProgressPrompt, "Shadow", 
					FontTextPropertyMgr.GetStr(4500004) 
					+ mPointStr);
				mProgressLabel.text = ProgressStr;
				mProgressSlider.value = Prograss/100.0f;
				break;
			case EUpdateFlag.eUpdateApk:
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500011));
				break;
			case EUpdateFlag.eDecompressAsset:
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500012));
				mProgressLabel.text = DecompressPrograss.ToString() + "%";
				mProgressSlider.value = DecompressPrograss/100.0f;				
				break;
			}
			
			if(mDownLoadServerMD5){
				SetLableWhitShadow(mProgressPrompt, "Shadow", 
					string.Format(FontTextPropertyMgr.GetStr(4500013), (mCurDownLoadAssetProgress * 100).ToString("F1")));
			}
			if(mDownLoadServerMD5Finish){
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500014));
			}
			if(mDownLoadForceUpdateFileState == 1){
				SetLableWhitShadow(mProgressPrompt, "Shadow", 
					string.Format(FontTextPropertyMgr.GetStr(4500026), (mCurDownLoadAssetProgress * 100).ToString("F1")));
			}else if(mDownLoadForceUpdateFileState == 2){
				SetLableWhitShadow(mProgressPrompt, "Shadow", string.Empty);
			}
			
			// With the version-file limit of 1 the notice appears on the second restart; with 100
			// it takes 101.
			mBadConnectObj.SetActive(mContinueDownLoadSameAssetTime > mContinueDownloadFailCount);
			if(mRetring) {
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500015));
				mProgressLabel.text = "0KB/0KB";
			    mProgressSlider.value = 0.0f;
			}
			
		}
		/// <summary>
		/// Formats a byte count with the largest unit whose value exceeds 1: 2621440 gives "2.5M",
		/// 1536 gives "1.5KB", and exactly 1024 gives "1024b" because 1 is not greater than 1.
		/// </summary>
		private string GetSizeStr(int size){
			float m = size * 1.0f / (1024 * 1024);
			float kb = size * 1.0f / 1024;
			if(m > 1) { return string.Format("{0:0.#}M", m); }
			if(kb > 1) { return string.Format("{0:0.#}KB", kb); }
			return size.ToString()+ "b";
		}
		
		/// <summary>
		/// Resets the per-run update state. mRetring, the force-update states, the fatal-box guards
		/// and the host fields are left as they are.
		/// </summary>
		private void ClearState(){
			mLocalPathMD5 = new MD5File();
			mServerPathMD5 = new MD5File();
			mLocalVersionFile = new VersionFile();
			mServerVersionFile = new VersionFile();
			
			mUpdateAssets = new List<string>();
			mUpdateAssetsSize = new List<int>();
			
			mCurrentDownLoadCount   = 0;
			mAllNeedDownLoadBytes   = 0;
			mCurrentDownLoadBytes   = 0;
			mComplete = false;
			
			mForceTermination = false;
			mContinueDownLoadSameAssetTime = 0;
			
			mNeedRetryDownLoad = false;
			mYieldReturnWWWWaitTimeDelta = 0.0f;
			mCountYieldReturnWWW = false;
			mCurrentDownLoadParam = null;
			
			mflag = EUpdateFlag.eNone;
			mAllNeedDecompressAssetCount = 0;
			mCurrentDecompressAssetCount = 0;
			
			mFinishDelayOper = false;
			
			mPointStr   = ".  ";
			mDownPointCount = 1;
			mDownPointTimeDelta = 0.0f;
			
			mCurDownLoadAssetProgress = 0.0f;
			mLastCurDownLoadAssetProgress = 0.0f;
			mCurDownLoadAssetBytes = 0;
			mDownLoadServerMD5 = false;
			mDownLoadServerMD5Finish = false;
			mCurWWW = null;
		}
		
		/// <summary>
		/// Starts a full run from clean state, with the progress bar hidden until the player
		/// confirms an asset update.
		/// </summary>
		public IEnumerator UpdateResource()
		{
			ClearState();		
			mProgreeObj.SetActive(false);
			
			yield return StartCoroutine(SubUpdateResource());
		}
		
		/// <summary>
		/// OpenText receives "Version", so it reads Version.bytes from the persistent data path or
		/// falls back to the Version resource. Any exception while reading or parsing stops the
		/// update through GameErrorOper.
		/// </summary>
		private void OperLocalVersion(){
			try{
				string text = OpenText(SZVersionFile.Replace(".bytes", string.Empty));
				parseVersionFile(text, ref mLocalVersionFile);
				CommonInfoUpload.ParseUpLoadUrlFromVersionFile(text);
			}catch(Exception e){
				Debug.LogWarning(e.ToString());
				GameErrorOper();
			}
		}
		
		/// <summary>
		/// Chains the first requests through callbacks: the server version file, then either the
		/// compressed MD5 list or the forced update address file. Each callback runs inside
		/// _downLoad after its request succeeds and reads mCurWWW before disposing it. The
		/// coroutine itself only starts the first request and yields once.
		/// </summary>
		IEnumerator SubUpdateResource()
		{
			OperLocalVersion();
			
			// The local version file names the host of the server version file; the server file in
			// turn names the increment pack host and the version.
			mServerVersionFileIP = mLocalVersionFile.mServerVersionFileIP;
			
			mWaitSingleBytesDownLoadLimit = 6.0f;
			mContinueDownloadFailCount = 1;
			// A fresh GUID without dashes as the query string makes each request URL unique, so a
			// cached copy is not returned.
			string serverVersionFilePath = ServerVersionFileRootPath + "/" + SZVersionFile + "?_t=" + Guid.NewGuid().ToString().Replace("-", string.Empty);
			List<object> serverVersionParam = new List<object>();
			serverVersionParam.Add(serverVersionFilePath);			
			HandleFinishDownload serverVersionHandleFinishDown = delegate() {
				mWaitSingleBytesDownLoadLimit = 150.0f;
				mContinueDownloadFailCount = 100;
				
				parseVersionFile(mCurWWW.text, ref mServerVersionFile);
				CommonInfoUpload.ParseUpLoadUrlFromVersionFile(mCurWWW.text);
				
				mServerIncrementPackIP = mServerVersionFile.mServerIncrementPackIP;
				mVersion = mServerVersionFile.mVersion;
				
				// Both version labels are set here; when no update is needed, the newest-version
				// label is then overwritten with the local version.
				mflag = CheckVersion(mLocalVersionFile, mServerVersionFile); 
				SetLableWhitShadow(mNewestVersion, "Shadow", 
					FontTextPropertyMgr.GetStr(4500016) + mServerVersionFile.mVersion.ToString());
				SetLableWhitShadow(mCurVersion, "Shadow", 
					FontTextPropertyMgr.GetStr(4500006) + mLocalVersionFile.mVersion.ToString());				
				mCurWWW.Dispose();
				mCurWWW = null;
				
				if(mflag == EUpdateFlag.eNotNeedUpdate){
					SetLableWhitShadow(mNewestVersion, "Shadow", 
					FontTextPropertyMgr.GetStr(4500016) + mLocalVersionFile.mVersion.ToString());	

					mComplete = true;
				}else if(mflag == EUpdateFlag.eUpdateAsset){
					try{
						string md5Text = OpenText(SZMD5FilePath);
						parseMD5File(md5Text, ref mLocalPathMD5);
					}catch(Exception e){
						Debug.LogWarning(e.ToString());
						GameErrorOper();
						
						return;
					}
					
					// The server MD5 list sits under the versioned folder with the .bytes suffix
					// and is LZMA compressed. It is decompressed to a temporary file, read back
					// into mServerPathMD5.mBytes, and the temporary file is deleted afterwards.
					string serverMD5FilePath = ServerRootPahtCareVersion + "/" + SZMD5FilePath + mServerFileSuffix;
					List<object> serverMD5Param = new List<object>();
					serverMD5Param.Add(serverMD5FilePath);
					mDownLoadServerMD5 = true;
					HandleFinishDownload serverMD5HandleFinishDown = delegate() {
						mDownLoadServerMD5 = false;
						
						CheckFolder(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath + "/client/gameres/publish");
						
						SevenZipTool.DecompressStreamLZMA(mCurWWW.bytes, MobileGameDemo.PublicInfo.ClientABsPersistentDataPath + "/client/gameres/publish/md5Compressfile.txt");
						FileStream fs = new FileStream(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath + "/client/gameres/publish/md5Compressfile.txt", FileMode.Open);
												
						// The raw bytes are kept because downLoadAssets writes them as the local
						// MD5 list only after every asset has arrived; until then the old list
						// stays in place, and a later run diffs against it again.
						mServerPathMD5.mBytes = new byte[fs.Length];
						fs.Read(mServerPathMD5.mBytes, 0, (int)fs.Length);
						mCurWWW.Dispose();
						mCurWWW = null;
						parseMD5File(Encoding.ASCII.GetString(mServerPathMD5.mBytes), ref mServerPathMD5);
						
						CompareMD5File(mLocalPathMD5, mServerPathMD5, mUpdateAssets, mUpdateAssetsSize, ref mAllNeedDownLoadBytes);

						// The update continues only after the player confirms this box, which
						// shows the server version and the total size from GetSizeStr.
						mMsgBoxObj.SetActive(true);
						
						SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", 
							FontTextPropertyMgr.GetStr(4500003));
						mMsgBoxObj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
							string.Format(FontTextPropertyMgr.GetStr(4500017), 
							mServerVersionFile.mVersion, GetSizeStr(mAllNeedDownLoadBytes));
						
						mDownLoadServerMD5Finish = true;
						
						fs.Close();
						File.Delete(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath + "/client/gameres/publish/md5Compressfile.txt");
					};
					serverMD5Param.Add(serverMD5HandleFinishDown);
					StartCoroutine("_downLoad", serverMD5Param);
				}else if(mflag == EUpdateFlag.eUpdateApk){
					// For an app update, the address file at mForceUpdateURL is fetched; its bytes
					// are copied out before the request is disposed.
					string forceUpdateFilePath = mServerVersionFile.mForceUpdateURL + "?_t=" + Guid.NewGuid().ToString().Replace("-", string.Empty);
					List<object> forceUpdateParam = new List<object>();
					forceUpdateParam.Add(forceUpdateFilePath);
					mDownLoadForceUpdateFileState = 1;
					HandleFinishDownload forceUpdateHandleFinishDown = delegate() {
						mDownLoadForceUpdateFileState = 2;
						
						byte[] forceUpdateBytes = new byte[mCurWWW.bytes.Length];
						mCurWWW.bytes.CopyTo(forceUpdateBytes, 0);
						mCurWWW.Dispose();
						mCurWWW = null;
						
						ForceUpdateAPK(forceUpdateBytes);
					};
					forceUpdateParam.Add(forceUpdateHandleFinishDown);
					StartCoroutine("_downLoad", forceUpdateParam);
				}
			};
			serverVersionParam.Add(serverVersionHandleFinishDown);
			StartCoroutine("_downLoad", serverVersionParam);
			
			yield return null;
		}
		
		/// <summary>
		/// Parses the downloaded bytes with AndroidForceUpdateAddressPropertyMgr and looks up the
		/// address for the SdkName returned by Launcher.callSdkApi("GetSdkInfo"). With an address
		/// the box offers to open it (state 1); without one it shows another message and enters
		/// state 2, in which the button does nothing.
		/// </summary>
		private void ForceUpdateAPK(byte[] bs){
			AndroidForceUpdateAddressPropertyMgr rpm = 
				new AndroidForceUpdateAddressPropertyMgr(new MemoryStream(bs));
			
			string SdkName = "NONE";
			string sdkInfo = Launcher.callSdkApi<string>("GetSdkInfo");
			Dictionary<string, string> keyValueDicSdkInfo = Launcher.SplitStringToDic(sdkInfo);	
			SdkName = keyValueDicSdkInfo["SdkName"];

			mForceUpdateAPKURL = rpm.GetURL(SdkName);
			if(mForceUpdateAPKURL != null){
				mForceUpdateOperState = 1;
				mForceUpdateMsgBoxObj.SetActive(true);
				mForceUpdateMsgBoxObj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
					FontTextPropertyMgr.GetStr(4500023);
				SetLableWhitShadow(mForceUpdateMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", 
					FontTextPropertyMgr.GetStr(4500009));
			}else{
				mForceUpdateOperState = 2;
				mForceUpdateMsgBoxObj.SetActive(true);
				mForceUpdateMsgBoxObj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
					FontTextPropertyMgr.GetStr(4500024);
				SetLableWhitShadow(mForceUpdateMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", 
					FontTextPropertyMgr.GetStr(4500009));
			}
		}
		
		/// <summary>
		/// Opens the address only in state 1 and then moves to 3, so later clicks do nothing and
		/// the update goes no further than this box.
		/// </summary>
		private void ForceUpdateMsgBoxConfirmButtonOnClick(GameObject obj){
			if(mForceUpdateOperState == 1){
				mForceUpdateMsgBoxObj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
					FontTextPropertyMgr.GetStr(4500025);				
				SetLableWhitShadow(mForceUpdateMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", 
					FontTextPropertyMgr.GetStr(4500009));
				Application.OpenURL(mForceUpdateAPKURL);
				mForceUpdateOperState = 3;
			}
		}
		
		
		/// <summary>
		/// The version text is one '|'-separated line: field 0 is the version file host, 1 the
		/// increment pack host, 2 the dotted version and 5 the forced update address; fields 3 and
		/// 4 are not read. The full text is kept in mText so downLoadAssets can write it back as
		/// the new local version file.
		/// </summary>
		private void parseVersionFile(string text, ref VersionFile file)
		{
			file.mText = text;
			
			string[] segs = text.Split('|');
			file.mServerVersionFileIP = segs[0];
			file.mServerIncrementPackIP = segs[1];
			file.mVersion = segs[2];
			file.mForceUpdateURL = segs[5];
		}
		
		/// <summary>
		/// Compares three integer parts. A higher first part on the server means an app update;
		/// with equal first parts, a higher second or third part means an asset update. For local
		/// 1.2.3: server 2.0.0 gives eUpdateApk; 1.3.0 and 1.2.4 give eUpdateAsset; 1.2.3, 1.2.1
		/// and 0.9.9 give eNotNeedUpdate. Each version needs at least three numeric parts for
		/// Convert.
		/// </summary>
		private EUpdateFlag CheckVersion(VersionFile local, VersionFile server)
		{
			string[] localGroup = local.mVersion.Split('.');
			string[] serverGroup = server.mVersion.Split('.');
			int lv1,lv2,lv3;
			int sv1,sv2,sv3;
			lv1 = Convert.ToInt32(localGroup[0]);
			lv2 = Convert.ToInt32(localGroup[1]);
			lv3 = Convert.ToInt32(localGroup[2]);
			sv1 = Convert.ToInt32(serverGroup[0]);
			sv2 = Convert.ToInt32(serverGroup[1]);
			sv3 = Convert.ToInt32(serverGroup[2]);
			
			if(sv1 > lv1)
				return EUpdateFlag.eUpdateApk;
			
			if(sv1 == lv1 && sv2 > lv2)
				return EUpdateFlag.eUpdateAsset;
			
			if(sv1 == lv1 && sv2 == lv2)
			{
				if(sv3 > lv3)
					return EUpdateFlag.eUpdateAsset;
				else if(sv3 == lv3)
					return EUpdateFlag.eNotNeedUpdate;
				else
					return EUpdateFlag.eNotNeedUpdate;
			}
			
			return EUpdateFlag.eNotNeedUpdate;
		}
		
		/// <summary>
		/// Fetches one changed file per call and calls itself from the completion callback, so
		/// files arrive one after another in list order. When the list is empty, it writes the
		/// server MD5 list and version text to the persistent data path. mComplete is set only if
		/// both writes succeed; otherwise the failure prompt shows.
		/// </summary>
		private void downLoadAssets()
		{	
			if(mUpdateAssets.Count == 0)
			{
				bool result = true;
				result = result && ReplaceLocalRes(SZMD5FilePath + mServerFileSuffix, mServerPathMD5.mBytes);
				result = result && ReplaceLocalRes(SZVersionFile, Encoding.Default.GetBytes(mServerVersionFile.mText));

				mComplete = result;
				
				if(mComplete){
					SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500018));
				}else{
					SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500019));
				}
				return;
			}
			
			string url = string.Empty;
			try{
				// Removing the first element by value removes that same first element, so both
				// lists advance in step.
				url = mUpdateAssets[0];
				mUpdateAssets.Remove(mUpdateAssets[0]);
				mCurrentDownLoadCount++;

				mCurDownLoadAssetBytes = mUpdateAssetsSize[0];
				mUpdateAssetsSize.Remove(mUpdateAssetsSize[0]);
				
			}catch(Exception ex) {
				mCurError = ex.Message;
			}
				
			string urlFile = ServerRootPahtCareVersion + "/" + url;
			
			List<object> param = new List<object>();
			param.Add(urlFile);
			
			HandleFinishDownload handleFinishDown = delegate() 
			{
					// The file is stored at the same relative path under the persistent data path
					// as on the server, and its folder is created first.
					string file = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, 
						url);
					
					CheckFolder(getPath(file));
					SevenZipTool.DecompressStreamLZMA(mCurWWW.bytes, file);
					
					// Counts the file's size from the MD5 list rather than the bytes received, and
					// resets the in-file progress before the next file starts.
					mCurrentDownLoadBytes += mCurDownLoadAssetBytes;
					mCurDownLoadAssetProgress = 0.0f;
					mCurWWW.Dispose();
					mCurWWW = null;
				
				// Runs after mCurWWW is cleared, so the next request can take its place.
				downLoadAssets();
			};
			param.Add(handleFinishDown);
			
			StartCoroutine("_downLoad", param);
		}	
		
		/// <summary>
		/// Writes data to the relative path under the persistent data path, replacing any existing
		/// file and creating missing folders. It returns false on IOException, which also raises
		/// the disk-full box.
		/// </summary>
		private bool ReplaceLocalRes(string file, byte[] data){
			bool ok = true;
			string url = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, 
				file);
			
			FileStream fs = null;
			try{
				CheckFolder(getPath(url));
				fs = new FileStream(url, FileMode.Create);
				fs.Write(data, 0, data.Length);
				fs.Flush();
			}catch(IOException e){
				Debug.LogWarning(e.ToString());
				ok = false;
				DiskFullOper();
				
				
			} finally{
				if(fs != null){
					fs.Close();
				}
			}
			
			return ok;
		}

		/// <summary>
		/// Shows a separate box, built once, whose button quits the application, and stops every
		/// coroutine on this component so no request or callback continues.
		/// </summary>
		private void DiskFullOper(){
			if(mDiskFullOperHandle)  return;
			
			GameObject obj = (GameObject)Instantiate(Launcher.GetPrefab(mMsgBoxPrefab));
			obj.GetComponent<UIPanel>().depth = 20;
			obj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
				FontTextPropertyMgr.GetStr(4500020);
			SetLableWhitShadow(obj, mMsgBoxConfirmButtonLebel, "Shadow", 
				FontTextPropertyMgr.GetStr(4500009));
			AddChild(GameObject.Find("UI Root"), obj);
			UIEventListener.Get(obj.transform.Find(mMsgBoxConfirmButton).gameObject).onClick += ExitGame;
			
			StopAllCoroutines();
			
			mDiskFullOperHandle = true;
		}
		
		private void GameErrorOper(){
			if(mGameErrorOperHandle)  return;
			
			GameObject obj = (GameObject)Instantiate(Launcher.GetPrefab(mMsgBoxPrefab));
			// Uses a higher panel depth than the disk-full box (40 against 20), so it draws above
			// that box if both appear.
			obj.GetComponent<UIPanel>().depth = 40;
			obj.transform.Find(mMsgBoxMsg).gameObject.GetComponent<UILabel>().text = 
				FontTextPropertyMgr.GetStr(4500021);
			SetLableWhitShadow(obj, mMsgBoxConfirmButtonLebel, "Shadow", 
				FontTextPropertyMgr.GetStr(4500009));
			AddChild(GameObject.Find("UI Root"), obj);
			UIEventListener.Get(obj.transform.Find(mMsgBoxConfirmButton).gameObject).onClick += ExitGame;
			
			StopAllCoroutines();
			
			mGameErrorOperHandle = true;
		}

		
		private void ExitGame(GameObject obj){
			Application.Quit();
		}
		
		/// <summary>
		/// Runs one request. param must be a List&lt;object&gt; with the URL at index 0 and a
		/// HandleFinishDownload at index 1; the list is stored so Update can restart it. On error
		/// it marks a retry and reports the URL. On success it resets the restart count, clears the
		/// stored request and calls the callback.
		/// </summary>
		private IEnumerator _downLoad(object param){ 
		
			mCurrentDownLoadParam = param;
			List<object> paramList = param as List<object>;
			string url = paramList[0] as string;
			HandleFinishDownload finishFun = paramList[1] as HandleFinishDownload;
			
			mCurWWW = new WWW(checkUrl(url));
			BeginCount_yield_return_www_Time();
			// Stall timing in Update runs only across this yield.
			yield return mCurWWW;
			EndCount_yield_return_www_Time();
			if(mCurWWW != null && mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error)){
				mCurError = mCurWWW.error;
				Debug.LogWarning(mCurError);
				if(mCurWWW.url != null){
					Debug.LogWarning(mCurWWW.url);
				}
				mCurWWW.Dispose();
				mCurWWW = null;
				mNeedRetryDownLoad = true;
				
				string orlurl = "null";
				if(mCurrentDownLoadParam != null){
					List<object> paramList2 = mCurrentDownLoadParam as List<object>;
					orlurl = paramList2[0] as string;
				}
				CommonInfoUpload.BadConnect(mCurError + " and the url is : " + orlurl);
			}else if(mCurWWW != null){
				mContinueDownLoadSameAssetTime = 0;
				mCurrentDownLoadParam = null;
				
				if(finishFun != null){
					finishFun();
				}
			}
		}
		
		
		/// <summary>
		/// Encodes only spaces, so "a b.txt" becomes "a%20b.txt"; the builder is sized for the
		/// longer result.
		/// </summary>
		private string checkUrl(string url){
			StringBuilder sb = new StringBuilder(url.Length * 2);
			for(int i = 0; i < url.Length; i++){
				if(url[i] == ' '){
					sb.Append("%20");
				}else{
					sb.Append(url[i]);
				}
			}
			return sb.ToString();
		}
			
		private void BeginCount_yield_return_www_Time(){
			mCountYieldReturnWWW = true; mYieldReturnWWWWaitTimeDelta = 0.0f;
		}
		
		private void EndCount_yield_return_www_Time(){
			mCountYieldReturnWWW = false; mYieldReturnWWWWaitTimeDelta = 0.0f;
		}
				
		/// <summary>
		/// Returns the part after the last slash, with backslashes counted as slashes; without
		/// suffix it also drops everything from the last dot. "a\b/c.txt" gives "c.txt" with suffix
		/// and "c" without. A path without a slash throws, and so does one without a dot when the
		/// suffix is dropped.
		/// </summary>
		public static string getFileName(string filePath, bool suffix){
			if(!suffix){
				string file = filePath.Replace("\\", "/");
				int index = file.LastIndexOf("/");
				if(index == -1){
					throw new System.Exception("can not find .!!!");		
				}
				int dot = file.LastIndexOf(".");
				if(dot == -1){
					throw new System.Exception("can not find /!!!");		
				}
				return file.Substring(index + 1, (dot - index - 1));
			}else{
				string file = filePath.Replace("\\", "/");
				int index = file.LastIndexOf("/");
				if(index == -1){
					throw new System.Exception("can not find /!!!");		
				}
				return file.Substring(index + 1, (file.Length - index - 1));
			}
			
		}

		public static void CheckFolder(string path) {
			if(!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
		}
		
		/// <summary>
		/// Returns the folder part, e.g. "x\y/z.bytes" gives "x/y"; a path without a slash throws.
		/// </summary>
		public static string getPath(string filePath){
			string file = filePath.Replace("\\", "/");
			int index = file.LastIndexOf("/");
			if(index == -1){
				throw new System.Exception("can not find /!!!");		
			}
			return file.Substring(0, index);
		}
		
		/// <summary>
		/// Sets a label found relative to parent, and its shadow child if present, to the same
		/// text; the label itself must exist.
		/// </summary>
		public static void SetLableWhitShadow(GameObject parent, string path, string shadowName, string text){
			parent.transform.Find(path).GetComponent<UILabel>().text = text;
			Transform shadow = parent.transform.Find(path + "/" + shadowName);
			if(null != shadow){
				shadow.GetComponent<UILabel>().text = text;
			}
		}
		
		/// <summary>
		/// Same, but finds the label by scene path with GameObject.Find, which reaches only active
		/// objects.
		/// </summary>
		public static void SetLableWhitShadow(string path, string shadowName, string text){
			GameObject.Find(path).GetComponent<UILabel>().text = text;
			GameObject shadow = GameObject.Find(path + "/" + shadowName);
			if(null != shadow){
				shadow.GetComponent<UILabel>().text = text;
			}
		}
		
		/// <summary>
		/// Puts child under parent with local position zero and scale one.
		/// </summary>
		public static void AddChild(GameObject parent, GameObject child)
		{
			child.transform.parent = parent.gameObject.transform;
			child.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			child.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
		
		public static UnityEngine.Object LoadResource(string path)
		{
			return Resources.Load(path);
		}
		
		/// <summary>
		/// Reads &lt;persistent&gt;/&lt;path&gt;.bytes when it exists, else the resource at path. A
		/// read failure returns null and leaves the message in mCurError.
		/// </summary>
		public static string OpenText(string path)
		{
			string text = string.Empty;
			string file = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, 
				path + mServerFileSuffix);
		
			if(!File.Exists(file)) {
				TextAsset t  = Resources.Load(path) as TextAsset; 
				text = t.text;
			} else {		
				FileStream fs = null;
				StreamReader reader = null;
				try {
					fs =File.Open(file, FileMode.Open ,FileAccess.Read, FileShare.Read);
					
					reader = new StreamReader(fs, Encoding.Default);
					
					text = reader.ReadToEnd();
				}catch(System.Exception ex) {
					mCurError = ex.Message;
					return null;
				}finally {
					if(reader != null){
						reader.Close();
					}
					if(fs != null){
						fs.Close();
					}
				}
			}
			return text;
		}
		
		/// <summary>
		/// Loads the bundle &lt;path&gt;.bytes from the persistent data path, else from streaming
		/// assets, and takes the asset named by the file name with extension, e.g. "cfg/a.txt"
		/// gives "a.txt". Unload(false) frees the bundle but keeps the loaded asset usable.
		/// </summary>
		public static TextAsset OpenTextWithAssetBundle(string path){
			AssetBundle ab = null;
			string file = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, 
				path + mServerFileSuffix);
			if(!File.Exists(file)) {
				file = System.IO.Path.Combine(Application.streamingAssetsPath, path + mServerFileSuffix);
				ab = AssetBundle.LoadFromFile(file);
			} else {		
				try {
					ab = AssetBundle.LoadFromFile(file);
					
				}catch(System.Exception ex) {
					mCurError = ex.Message;
					return null;
				}
			}	
			
			UnityEngine.Object p = ab.LoadAsset(getFileName(path, true));
			
			ab.Unload(false);
			return p as TextAsset;
		}
		
		/// <summary>
		/// Adds each server entry whose path is missing locally or whose MD5 differs to update, its
		/// size to updateSize, and that size to the total. Entries found only locally are ignored.
		/// The total is added onto the caller's value, which ClearState sets to zero.
		/// </summary>
		public static void CompareMD5File(MD5File local, MD5File server, List<string> update, 
		List<int> updateSize, ref int allNeedDownLoadBytes)
		{
			foreach(var pair in server.mPathMD5)
			{
				if(local.mPathMD5.ContainsKey(pair.Key))
				{
					if(local.mPathMD5[pair.Key] != pair.Value)
					{
						update.Add(pair.Key);
						allNeedDownLoadBytes += server.mSize[pair.Key];
						updateSize.Add(server.mSize[pair.Key]);
					}
				}else
				{
					update.Add(pair.Key);
					allNeedDownLoadBytes += server.mSize[pair.Key];
					updateSize.Add(server.mSize[pair.Key]);
				}
			}
		}
		
		/// <summary>
		/// Reads an XML list whose root children each carry fpath, md5 and size attributes, filling
		/// path-to-MD5 and path-to-size entries. A null XmlResolver keeps external resources from
		/// being fetched while loading.
		/// </summary>
		public static void parseMD5File(string text, ref MD5File file)
		{
			file.mText = text;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(text);
			
			XmlElement root = doc.DocumentElement;
			IEnumerator enumerator = root.GetEnumerator();
			
			while(enumerator.MoveNext())
			{
				XmlElement ele = enumerator.Current as XmlElement;
				
				file.mPathMD5.Add(ele.GetAttribute("fpath"), ele.GetAttribute("md5"));
				file.mSize.Add(ele.GetAttribute("fpath"), Convert.ToInt32(ele.GetAttribute("size")));
			}
		}
		
		internal byte[] LoadFile(string filename, ref XmlDocument xmlheader, byte[] allData) {
			string[] names = filename.Split(new char[] {'\\', '/'});
	        string loadname = "/File[@Name=\"" + names[names.Length - 1] + "\"]";
	       	string xp = "/AllText";
			for(int i = 0; i < names.Length - 1; ++i) {
				xp += "/Directory[@Name=\"" + names[i] + "\"]";			
			}
	        XmlNode node = xmlheader.SelectSingleNode(xp + loadname);
	        if(node == null) {			
	            return null;
	        }
	        int pos = Convert.ToInt32(node.Attributes["StartPos"].Value);
	        int len = Convert.ToInt32(node.Attributes["Length"].Value);
	        // A range that runs past the end of allData is logged with the file name, start and
	        // length.
	        if(allData.Length < pos + len) {
				string msg = string.Format("{0}, {1}-{2}, out of range", filename, pos, len);
	            Debug.LogError(msg);
			}
	        byte[] fileData = new byte[len];
	        Array.Copy(allData, pos, fileData, 0, len);
			
	        return fileData;
	    }
	}
}
