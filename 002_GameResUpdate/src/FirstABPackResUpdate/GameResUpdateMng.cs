/*
 * Downloads the first asset-bundle pack from a server and unpacks it into the persistent data
 * folder, then hands control to GameResUpdate.GameResUpdateMng. Start runs UpdateResource and
 * SubUpdateResource, which fetch a server info file and compare its pack id with the local one; on
 * a match they fetch an XML size list and queue every file that has no _DecompressComplete marker.
 * Confirming the message box starts two decompress threads and downLoadAssets, which downloads one
 * file at a time through the _downLoad coroutine, marks it _DownLoadComplete and puts it on the
 * shorter queue. The threads LZMA-decompress each archive and split the container into individual
 * resources. Update polls the WWW, detects stalls, restarts downloads and drives the UI; once
 * downloads are done and both queues are empty it runs BuildFirstABPack, which deletes markers and
 * writes the completion file.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Security.Cryptography;
using GameResUpdate;
using MobileGameDemo;
using SevenZip;
using FileSize = OBBResUpdate.FileSize;
using Time = UnityEngine.Time;

namespace FirstABPackResUpdate
{
    /// <summary>
    /// MonoBehaviour that runs the whole first-pack flow on the main thread, except the two worker
    /// loops that drain the decompress queues.
    /// </summary>
    public class GameResUpdateMng : UnityEngine.MonoBehaviour
    {
        #region 静态变量
		#region 获取实例
		/// <summary>
		/// Set by the first Awake; any later instance destroys its own GameObject, so GetSingleton
		/// returns null until an Awake has run.
		/// </summary>
		private static GameResUpdateMng mInstance;
        public static GameResUpdateMng GetSingleton()
        {
            return mInstance;
        }
		#endregion
		#region 弹框
		/// <summary>
		/// Prefab name given to Launcher.GetPrefab, for the main message box and for the disk-full
		/// and error boxes.
		/// </summary>
		public static string mMsgBoxPrefab = "MsgBox_Laun";
        /// <summary>
        /// Child path of the message label inside a message box instance.
        /// </summary>
        public static string mMsgBoxMsg = "Msg";
		#endregion
		#region 下载文件相关
		//当前下载到的文件名
		private string mCurDownLoadFile;
		//错误信息
		private static string mCurError;
		#endregion
		#region 解压相关			
		//文件尾压缩参数
		public static string compressedKey = "LZAMCompressed";
		#endregion
		#region 常量
		/// <summary>
		/// Appended to the server info and size-list file names only; pack file URLs in
		/// downloadAssets get no suffix.
		/// </summary>
		private static string mServerFileSuffix = ".bytes";
        //MD5文件名
        private const string SZMD5FileName = "FirstABPackSize.txt";
        //第一次分包服务器信息文件名
        private const string FirstABPackFileServerName = "FirstABPackServer.txt";
		#endregion
		#endregion	
		#region 变量
		//当前路径最新MD5相当于当前正在下载的分包版本
		private string ServerRootPahtCareVersion = string.Empty;
		//服务器上的第一次分包的ID，每次出服都会更新
		private string FirstABPackGuid = string.Empty;
		#endregion
		#region 服务器上的文件MD5编码队列
		/// <summary>
		/// Filled by parseFileSize from the server size list. BuildFirstABPack iterates its keys to
		/// remove leftover files, and ClearState replaces it with a new instance.
		/// </summary>
		FileSize mServerFileSize;
		#endregion
		#region 需要更新的文件队列，和对应的size队列
		/// <summary>
		/// Files still to be processed. The matching size list below is not index-aligned with it,
		/// because a size is added only for files that are not yet downloaded.
		/// </summary>
		List<string> mUpdateAssets;
		/// <summary>
		/// Example: files A (already downloaded) and B (not) give update [A, B] and sizes [sizeB];
		/// downLoadAssets pops a size only when the _DownLoadComplete marker is missing, so B gets
		/// sizeB.
		/// </summary>
		List<int> mUpdateAssetsSize;
		#endregion
		#region 用于下载进度条的变量
		#region 已下载文件数
		/// <summary>
		/// Incremented once per file taken from mUpdateAssets.
		/// </summary>
		private int mCurrentDownLoadCount = 0;
		#endregion
		#region 需要下载的总字节数
		/// <summary>
		/// Sum of the sizes of files that still need downloading; used as the denominator of
		/// Prograss.
		/// </summary>
		private int mAllNeedDownLoadBytes = 0;
		#endregion
		#region 当前已下载完成的总字节数
		/// <summary>
		/// Bytes of fully downloaded files, credited in the download callback after the marker file
		/// is written.
		/// </summary>
		private int mCurrentDownLoadBytes = 0;
		#endregion
		#region 下载完成标识
		/// <summary>
		/// Set when mUpdateAssets runs empty or nothing needs updating. Update then waits for both
		/// decompress queues before finishing.
		/// </summary>
		private bool mDownLoadComplete = false;
		#endregion
		#endregion
		//生成DownLoadCache的标记
		private bool mBuildFirstABPackExcute = false;
		#region 正在下载的时候用户点击确认按钮强行终止下载的标记
		/// <summary>
		/// When true, Update stops all coroutines, resets state through ClearState and shows the
		/// retry box.
		/// </summary>
		private bool mForceTermination = false;
		#endregion
		#region 同一文件重复下载的标记
		/// <summary>
		/// Consecutive restarts of the current download. Reset when progress moves or a download
		/// succeeds; once it exceeds mContinueDownloadFailCount, Update shows the bad-connection
		/// label.
		/// </summary>
		private int mContinueDownLoadSameAssetTime = 0;
		/// <summary>
		/// Seconds of unchanged progress before Update abandons the request and restarts it.
		/// SubUpdateResource lowers this to 6 for the small server info file, and the info callback
		/// restores it to 150.
		/// </summary>
		private float mWaitSingleBytesDownLoadLimit = 150.0f;
		/// <summary>
		/// Retry threshold for the bad-connection label. It is 1 while the info file is fetched, so
		/// the label appears on the second restart, and 100 afterwards.
		/// </summary>
		private int mContinueDownloadFailCount = 100;
        #endregion
        #region 下载是否失败需要重试
        /// <summary>
        /// Set by a WWW error or a stall. Update consumes it by restarting _downLoad with
        /// mCurrentDownLoadParam.
        /// </summary>
        private bool mNeedRetryDownLoad = false;
		#endregion
		#region 用于检查每1字节下载的时间，因为要突破1M/s的下载瓶颈，所以将下载请求换成http请求，加入检查下载超时时间的变量
		/// <summary>
		/// Accumulated unscaled seconds during which mCurDownLoadAssetProgress has not changed.
		/// </summary>
		private float mYieldReturnWWWWaitTimeDelta = 0.0f;
		/// <summary>
		/// True only between BeginCount_yield_return_www_Time and EndCount_yield_return_www_Time,
		/// i.e. while a WWW is being awaited.
		/// </summary>
		private bool mCountYieldReturnWWW = false;
		#endregion
		#region 重试脚本
		/// <summary>
		/// Set when the forced-termination box is shown. The next confirm click then reruns
		/// SubUpdateResource instead of starting the threads.
		/// </summary>
		private bool mRetring = false;
		#endregion
		#region 更新流程标记
		/// <summary>
		/// eUpdateAsset drives the download and decompress UI in Update; eUpdateApk is set when the
		/// server pack id differs from the local one.
		/// </summary>
		public EUpdateFlag mflag = EUpdateFlag.eNone;
        #endregion	
		#region 解压的过程中的需要用到的变量
		#region 第一个流程需要解压流程的总文件数
		/// <summary>
		/// Entry counts of the container currently being unpacked by thread 1. They are reset per
		/// container, written on the worker thread and read on the main thread for display.
		/// </summary>
		private int mAllNeedDecompressAssetCount1 = 0;
		#endregion
		#region 第一个流程已经解压完成的文件数
		private int mCurrentDecompressAssetCount1 = 0;
		#endregion
		#region 第二个流程需要解压流程的总文件数
		/// <summary>
		/// Same as the thread 1 counters, for the container currently being unpacked by thread 2.
		/// </summary>
		private int mAllNeedDecompressAssetCount2 = 0;
		#endregion
		#region 第二个流程已经解压完成的文件数
		private int mCurrentDecompressAssetCount2 = 0;
		#endregion
		#region 下载点计数器
		/// <summary>
		/// Drives the animated dots: once per second of unscaled time, mPointStr cycles through
		/// one, two and three dots.
		/// </summary>
		private float mDownPointTimeDelta = 0.0f;
        private string mPointStr = ".  ";
        private int mDownPointCount = 1;
		#endregion
		#endregion
		#region 用于下载进度条的变量
		#region 当前下载文件的下载进度
		/// <summary>
		/// Progress (0 to 1) of the current WWW, copied each frame in Update;
		/// mLastCurDownLoadAssetProgress holds the last value seen, for stall detection.
		/// </summary>
		private float mCurDownLoadAssetProgress = 0.0f;
		private float mLastCurDownLoadAssetProgress = 0.0f;
		#endregion
		#region 当前下载需要的字节大小
		/// <summary>
		/// Size of the file being downloaded. Multiplied by its progress, it gives the partial
		/// bytes added to the progress bar.
		/// </summary>
		private int mCurDownLoadAssetBytes = 0;
		#endregion
		#endregion
		#region 是否通过http下载服务器上的md5标记，并对应 md5显示弹框
		/// <summary>
		/// True while the server info or size-list file is being fetched, which shows a percentage
		/// prompt. mDownLoadServerMD5Finish shows the ready prompt until the confirm click clears
		/// it.
		/// </summary>
		private bool mDownLoadServerMD5 = false;
		private bool mDownLoadServerMD5Finish = false;
        #endregion
        #region 场景中的解压进度条
        /// <summary>
        /// One bar per decompress queue.
        /// </summary>
        private GameObject mDecompressProgress1, mDecompressProgress2;
        #endregion
        #region 用于显示解压/下载进度的进度条
        /// <summary>
        /// Shared bar for download progress, found under "UI Root" in Awake.
        /// </summary>
        private GameObject mProgreeObj;
		private string mProgress = "Progress";
		private string mProgressText = "ProgressText";
        private UISlider mProgressSlider;
        private UILabel mProgressLabel;
        #endregion
        #region 解压线程
        /// <summary>
        /// Worker threads created on the first confirm click; each polls its own queue.
        /// </summary>
        Thread decompressThread1, decompressThread2;
        #endregion	
		#region 资源数据
		/// <summary>
		/// Filled on the main thread and drained by the workers. An item is Peeked and dequeued
		/// only after it has been processed, so Count includes the container being unpacked, and
		/// Update's completion check waits for it.
		/// </summary>
		private Queue<DecompressData> compressBytes1 = new Queue<DecompressData>();	//解压流程1的数据
		private Queue<DecompressData> compressBytes2 = new Queue<DecompressData>();	//解压流程2的数据
		/// <summary>
		/// localPath is where the decompressed container goes; the downloaded archive sits at
		/// localPath + "CompressTemp".
		/// </summary>
		class DecompressData
		{
			public string localPath;
        }
        #endregion
        #region 下载完成回调
        /// <summary>
        /// Run by _downLoad after a successful request; implementations read mCurWWW and then
        /// dispose it and set it to null.
        /// </summary>
        private delegate void HandleFinishDownload();
        #endregion
        #region 场景中的提示信息
        /// <summary>
        /// Name of the prompt label found globally through GameObject.Find.
        /// </summary>
        private string mProgressPrompt = "TiShi";
        #endregion
        #region 提示框
        /// <summary>
        /// Main confirm box, created in Awake and destroyed in BuildFirstABPack.
        /// </summary>
        private GameObject mMsgBoxObj;
		private string mMsgBoxConfirmButton = "Button3/Background";
		private string mMsgBoxConfirmButtonLebel = "Button3/Background/Label";
		#endregion
		#region 网络差显示框
		GameObject mBadConnectObj;
		#endregion
		#region 操作完后的退出
		/// <summary>
		/// Guards so that the disk-full and game-error boxes are each created only once.
		/// </summary>
		private bool mDiskFullOperHandle = false;
		private bool mGameErrorOperHandle = false;
		//解压线程出错，交给主线程弹出磁盘满提示框
		private volatile bool mDecompressError = false;
		#endregion
		#region 当前下载参数
		/// <summary>
		/// A List&lt;object&gt; of [url, callback] for the request in flight, kept so that Update
		/// can restart it; it is cleared on success.
		/// </summary>
		private object mCurrentDownLoadParam;
		#endregion
		#region http下载
		/// <summary>
		/// One request at a time. Update, _downLoad and the callbacks all dispose it and set it to
		/// null, so each of them checks it for null.
		/// </summary>
		private WWW mCurWWW;
		#endregion
		#region 锚点
		/// <summary>
		/// Sets up the singleton and the UI references, builds the confirm box, and reads the local
		/// pack info before Start runs.
		/// </summary>
		void Awake()
		{
			if(mInstance == null)
			{
				mInstance = this;
			}
			else if (mInstance != this)
			{
				Destroy(gameObject);
			}
			
			// Keeps the screen on during long downloads.
			Screen.sleepTimeout=SleepTimeout.NeverSleep; //设置为常亮
			////找出Root下的ProgressBar
			mProgreeObj = GameObject.Find("UI Root").transform.Find(mProgress).gameObject;
			//提取找到的ProgressBar中的组件
			mProgressSlider = mProgreeObj.GetComponent<UISlider>();
			//提取子物体的Label组件，并给改组件赋值
			mProgressLabel = mProgreeObj.transform.Find(mProgressText).GetComponent<UILabel>();
			//隐藏进度条
			mProgreeObj.SetActive(false);
								
			//实例化提示框
			mMsgBoxObj = GameObject.Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;

			// AddChild also resets the local position and scale, so the instantiated box lines up
			// under the UI root.
			AddChild(GameObject.Find("UI Root"), mMsgBoxObj);
			//找到确认按钮，并绑定回调函数MsgBoxConfirmButtonOnClick
			UIEventListener uiListener = UIEventListener.Get(mMsgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject);
			// Assigning (not adding) replaces any earlier handler on the button.
			uiListener.onClick = MsgBoxConfirmButtonOnClick;
			//隐藏提示框
			mMsgBoxObj.SetActive(false);

			//网络差显示框
			mBadConnectObj = GameObject.Find("UI Root").transform.Find("BadConnect").gameObject;

			mDecompressProgress1 = GameObject.Find("UI Root").transform.Find("DecompressProgress1").gameObject;
			mDecompressProgress2 = GameObject.Find("UI Root").transform.Find("DecompressProgress2").gameObject;

			// Display strings come from FontTextPropertyMgr by numeric id.
			mBadConnectObj.GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500001);
			SetLableWhitShadow(mMsgBoxObj, "Title", "Shadow", FontTextPropertyMgr.GetStr(4500002));
			SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));

			// The resource holds "root|id". The root is the prefix of every server URL, and the id
			// is compared with the server's and written to the completion file; at least two
			// fields are required, or indexing throws.
			TextAsset firstABPackServerInfo = Resources.Load("FirstABPackServer") as TextAsset;
			string[] serverInfo = firstABPackServerInfo.text.Split('|');
            ServerRootPahtCareVersion = serverInfo[0];
            FirstABPackGuid = serverInfo[1];
            Resources.UnloadAsset(firstABPackServerInfo);
        }

        /// <summary>
        /// Drops the last path segment. Example: "/data/AB" gives "/data". A path with no '/' makes
        /// Substring(0, -1) throw.
        /// </summary>
        public static string GetFirstABPackCompleteRootPath()
        {
            //把文件存储到AB包真实的存取路径下的上一级，这样不会影响热更新时对文件大小的统计
            return PublicInfo.ClientABsPersistentDataPath.Substring(0, PublicInfo.ClientABsPersistentDataPath.LastIndexOf('/'));
        }

        /// <summary>
        /// Re-reads the local id from resources and returns true only when the completion file
        /// exists and its whole text equals that id. A build with a new id therefore makes this
        /// false again.
        /// </summary>
        public static bool FirstABPackComplete()
        {
            bool ret = false;
            //读取本地的第一次分包ID
            TextAsset firstABPackServerInfo = Resources.Load("FirstABPackServer") as TextAsset;
            string[] serverInfo = firstABPackServerInfo.text.Split('|');
            string FirstABGuid = serverInfo[1];

            // Same path that MarkFirstABPackComplete writes.
            string path = string.Format("{0}/{1}", GetFirstABPackCompleteRootPath(), "FirstABPackComplete.txt");
            if (File.Exists(path))
            {
                FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] markBytes = new byte[fs.Length];
                fs.Read(markBytes, 0, (int)fs.Length);
                StreamReader sr = new StreamReader(new MemoryStream(markBytes), Encoding.Default);
                string temp = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                if (temp.Equals(FirstABGuid))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so the file ends up holding only the
        /// current FirstABPackGuid.
        /// </summary>
        private void MarkFirstABPackComplete()
        {
            FileStream fs = new FileStream(string.Format("{0}/{1}", GetFirstABPackCompleteRootPath(), "FirstABPackComplete.txt"), FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            //开始写入
            sw.Write(FirstABPackGuid);
            //清空缓冲区
            sw.Close();
            //关闭流
            fs.Close();
        }
        #endregion

        #region 返回下载进度0-100
        /// <summary>
        /// Download percent. Example: total 1000 bytes, 400 completed, current file 200 bytes at
        /// progress 0.5 gives (400 + 100) / 1000 * 100 = 50.
        /// </summary>
        public int Prograss
		{
			get
			{
				if(mDownLoadComplete)
				{
					return 100;
				}
				// Multiplying by the float progress makes the division floating point; it returns
				// 0 while the total is 0.
				return mAllNeedDownLoadBytes==0?0:(int)(((mCurrentDownLoadBytes+mCurDownLoadAssetBytes*mCurDownLoadAssetProgress)/mAllNeedDownLoadBytes)*100);
			}
		}
		/// <summary>
		/// Same byte count as Prograss, formatted as done/total in whole KB using integer division.
		/// </summary>
		public string ProgressStr
		{
			get
			{
				if(mDownLoadComplete)
				{
					return string.Format(FontTextPropertyMgr.GetStr(4500050),mAllNeedDownLoadBytes/1024,mAllNeedDownLoadBytes/1024);
				}
				
				return string.Format(FontTextPropertyMgr.GetStr(4500050),(int)((mCurrentDownLoadBytes+mCurDownLoadAssetBytes*mCurDownLoadAssetProgress)/1024),mAllNeedDownLoadBytes/1024);
			}
		}
		#endregion
		#region 返回解压进度0-100
		/// <summary>
		/// The float cast avoids integer division. Example: 3 of 8 entries gives 37.
		/// </summary>
		public int DecompressPrograss1
		{
			get
			{
				return (int)(mAllNeedDecompressAssetCount1 == 0 ? 0 : ((float)mCurrentDecompressAssetCount1 / mAllNeedDecompressAssetCount1) * 100);
			}
		}
		public string DecompressPrograssStr1
		{
			get
			{
				return mCurrentDecompressAssetCount1 + "/" + mAllNeedDecompressAssetCount1;
			}
		}
		public int DecompressPrograss2
		{
			get
			{
				return (int)(mAllNeedDecompressAssetCount2 == 0 ? 0 : ((float)mCurrentDecompressAssetCount2 / mAllNeedDecompressAssetCount2) * 100);
			}
		}
		public string DecompressPrograssStr2
		{
			get
			{
				return mCurrentDecompressAssetCount2 + "/" + mAllNeedDecompressAssetCount2;
			}
		}
		#endregion
		#region 回调函数
		/// <summary>
		/// The first click starts the decompress threads and the download chain. After a forced
		/// termination (mRetring) the click reruns SubUpdateResource instead.
		/// </summary>
		private void MsgBoxConfirmButtonOnClick(GameObject obj)
		{
			mDownLoadServerMD5Finish = false;
			if (!mRetring)
			{
				mProgreeObj.SetActive(true);

				//开启解压线程
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004));
				// The threads are started before downLoadAssets because that method can enqueue
				// already-downloaded files synchronously. Background threads do not keep the
				// process alive.
				decompressThread1 = new Thread(DecompressThread1);
				decompressThread1.IsBackground = true;
				decompressThread1.Priority = System.Threading.ThreadPriority.Highest;
				decompressThread1.Start();

				decompressThread2 = new Thread(DecompressThread2);
				decompressThread2.IsBackground = true;
				decompressThread2.Priority = System.Threading.ThreadPriority.Highest;
				decompressThread2.Start();

				downLoadAssets();
			}
			else
			{
				// ClearState already ran in Update when the retry box was shown, so the flow
				// restarts from the server info fetch.
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500005));
				StartCoroutine(SubUpdateResource());
				mRetring = false;
			}

			mMsgBoxObj.SetActive(false);
        }
		/// <summary>
		/// Calls the static getInstance of an Android Java class with this GameObject's name, then
		/// restart(1000) on the returned object.
		/// </summary>
		private void Restar(GameObject obj)
		{
			//重开游戏
			AndroidJavaClass javaClass = new AndroidJavaClass("com.tool.restartgame.Restart");
			AndroidJavaObject activity = javaClass.CallStatic<AndroidJavaObject>("getInstance", gameObject.name);
			activity.Call("restart", 1000);
		}
		#endregion
		#region 外部调用接口
		//脚本启动
		public void Start()
		{
			// UpdateResource resets state and starts the server info fetch.
			StartCoroutine(UpdateResource());
        }
		//每帧执行的函数
		public void Update()
		{
			// Worker threads cannot call engine APIs, so they only set the volatile flag. From
			// then on Update shows the box and returns every frame, which freezes the rest of the
			// flow.
			if (mDecompressError)
			{
				//引擎接口只能在主线程调用，流程暂停
				DiskFullOper();
				return;
			}
			// Both queues must be empty. Because workers dequeue after processing, this waits for
			// the last container to finish unpacking.
			if (mDownLoadComplete && compressBytes1.Count == 0 && compressBytes2.Count == 0)
			{
				mBadConnectObj.SetActive(false);

				// The flag makes BuildFirstABPack start only once, and the worker loops also read
				// it to abort themselves.
				if (!mBuildFirstABPackExcute)
				{
					//清理临时文件并标记第一次分包完成，然后交给热更新流程
					StartCoroutine(BuildFirstABPack());

					mBuildFirstABPackExcute = true;
				}
				return;
			}
			// Polls the request each frame, so errors are seen without waiting for the yield in
			// _downLoad.
			if (mCurWWW != null)
			{
				//处理网络报错的逻辑
				if (mCurWWW.error != null && !String.IsNullOrEmpty(mCurWWW.error))
				{
					// Disposing here makes _downLoad skip both branches when it resumes, because
					// mCurWWW is null; the retry comes from mNeedRetryDownLoad.
					mCurError = mCurWWW.error;
					Debug.LogWarning(mCurError + " and the url is : " + mCurWWW.url);
					mCurWWW.Dispose();
					mCurWWW = null;
					mNeedRetryDownLoad = true;
					EndCount_yield_return_www_Time();
				}
				else
				{
					mCurDownLoadAssetProgress = mCurWWW.progress;
				}
			}
			// Stall detection. Example: with the limit at 6, a request whose progress value stays
			// the same for more than 6 unscaled seconds is disposed and flagged for retry.
			if (!mForceTermination && mCountYieldReturnWWW)
			{
				// Any change in progress resets the timer and the consecutive-retry count.
				if (mLastCurDownLoadAssetProgress == mCurDownLoadAssetProgress)
				{
					mYieldReturnWWWWaitTimeDelta += Time.unscaledDeltaTime;
					if (mYieldReturnWWWWaitTimeDelta > mWaitSingleBytesDownLoadLimit)
					{
						mCurWWW.Dispose();
						mCurWWW = null;
						mNeedRetryDownLoad = true;
						mYieldReturnWWWWaitTimeDelta = 0.0f;
						mCountYieldReturnWWW = false;
					}
				}
				else
				{
					mLastCurDownLoadAssetProgress = mCurDownLoadAssetProgress;
					mYieldReturnWWWWaitTimeDelta = 0.0f;
					mContinueDownLoadSameAssetTime = 0;
				}
			}
			// Progress is reset so the bar does not count the partial bytes of the abandoned
			// attempt.
			if (!mForceTermination && mNeedRetryDownLoad)
			{
				mCurDownLoadAssetProgress = 0.0f;
				mContinueDownLoadSameAssetTime++;
				// _downLoad is always started by name, so StopCoroutine with the string can stop
				// the previous instance before it is restarted with the same [url, callback] list.
				StopCoroutine("_downLoad");
				StartCoroutine("_downLoad", mCurrentDownLoadParam);
				mNeedRetryDownLoad = false;
			}
			// The ClearState below empties the update lists, so the retry path in
			// MsgBoxConfirmButtonOnClick rebuilds them from the server.
			if (mForceTermination && !mRetring)
			{
				//强制停止下载，如果流程完成说明报错弹出的确认框也点击了，不再弹出提示框了
				StopAllCoroutines();
				ClearState();
				mRetring = true;
				mMsgBoxObj.SetActive(true);
				mMsgBoxObj.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500008);
				SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
			}
			switch (mflag)
			{
				case EUpdateFlag.eUpdateAsset:
					#region 文件更新操作
					// Cycles the dots once per second: count 1 gives one dot, 2 gives two, 3 gives
					// three, and then it wraps back to 1.
					mDownPointTimeDelta += Time.unscaledDeltaTime;
					if (mDownPointTimeDelta > 1)
					{
						if (mDownPointCount == 1)
						{
							mPointStr = ".  ";
						}
						else if (mDownPointCount == 2)
						{
							mPointStr = ".. ";
						}
						else if (mDownPointCount == 3)
						{
							mPointStr = "...";
						}
						mDownPointCount++;
						if (mDownPointCount > 3)
						{
							mDownPointCount = 1;
						}
						mDownPointTimeDelta = 0;
					}
					SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004) + mPointStr);
					mProgressLabel.text = ProgressStr;
					mProgressSlider.value = Prograss / 100f;

					SetLableWhitShadow(mDecompressProgress1, "TiShi", "Shadow", FontTextPropertyMgr.GetStr(4500049) + mPointStr);
					// Shows the entries done/total of the current container, with the queue length
					// (including the container in progress) in parentheses.
					mDecompressProgress1.transform.Find("ProgressText").GetComponent<UILabel>().text = DecompressPrograssStr1 + " (" +  compressBytes1.Count.ToString() + ")";
					mDecompressProgress1.GetComponent<UISlider>().value = DecompressPrograss1 / 100f;


					SetLableWhitShadow(mDecompressProgress2, "TiShi", "Shadow", FontTextPropertyMgr.GetStr(4500049) + mPointStr);
					mDecompressProgress2.transform.Find("ProgressText").GetComponent<UILabel>().text = DecompressPrograssStr2 + " (" + compressBytes2.Count.ToString() + ")";
                    mDecompressProgress2.GetComponent<UISlider>().value = DecompressPrograss2 / 100f;
					#endregion
					break;
				case EUpdateFlag.eUpdateApk:
					#region 热更找到匹配的客户端包，给出提示
					SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500011));
					#endregion
					break;
			}
			#region 驱动进度条
			// Runs after the switch, so during the info and size-list fetch this percentage text
			// overrides the prompt.
			if (mDownLoadServerMD5)
			{
				SetLableWhitShadow(mProgressPrompt, "Shadow", string.Format(FontTextPropertyMgr.GetStr(4500013), (mCurDownLoadAssetProgress * 100f).ToString("F1")));
			}
			#endregion
			//稍微做下优化，准备工作完成后再显示文字
			if (mDownLoadServerMD5Finish)
			{
				// Set when the size list has been handled, and cleared on the confirm click.
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500014));
			}
			//网络差显示界面
			if (mContinueDownLoadSameAssetTime > mContinueDownloadFailCount)
			{
				// Example: with a threshold of 100, the label appears on the 101st consecutive
				// restart without progress.
				mBadConnectObj.SetActive(true);
			}
			else
			{
				mBadConnectObj.SetActive(false);
			}

			// Overrides the progress text and bar while the retry box is waiting for a click.
			if (mRetring)
			{
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500015));

				mProgressLabel.text = "0KB/0KB";
				mProgressSlider.value = 0f;
			}
		}
        #endregion

        #region 核心逻辑
        /// <summary>
        /// Runs once after everything is unpacked. It disables this component, removes the box,
        /// deletes the per-file leftovers, writes the completion file, then enables
        /// GameResUpdate.GameResUpdateMng and calls its postAwake.
        /// </summary>
        IEnumerator BuildFirstABPack()
		{
			#region 销毁一些东西
			// Resources extracted by the workers are not touched here; only the container, its
			// markers and the temp archive for each listed key are deleted.
			mDecompressProgress1.SetActive(false);
			mDecompressProgress2.SetActive(false);
			//赋值可能会出现的重新执行逻辑，否则重新执行不了逻辑
			gameObject.GetComponent<GameResUpdateMng>().enabled = false;
			//销毁提示框
			DestroyImmediate(mMsgBoxObj);
			#endregion

			#region 删除已解压的文件标识
			// Iterates the server size list, so every file of the pack is covered, including files
			// that were skipped as already done in this run.
			foreach (var item in mServerFileSize.mSize)
			{
				//删除无压缩文件
				string abBundle = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, item.Key);
				if (File.Exists(abBundle))
				{
					File.Delete(abBundle);
				}

				//删除下载完成标识
				abBundle = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, item.Key + "_DownLoadComplete");
				if (File.Exists(abBundle))
				{
					File.Delete(abBundle);
				}

				//删除解压完成标识
				abBundle = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, item.Key + "_DecompressComplete");
				if (File.Exists(abBundle))
				{
					File.Delete(abBundle);
				}

				//删除压缩文件
				abBundle = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, item.Key + "CompressTemp");
				if (File.Exists(abBundle))
				{
					File.Delete(abBundle);
				}
			}
			#endregion

			// Written after cleanup; FirstABPackComplete reads it on later launches.
			MarkFirstABPackComplete();

			gameObject.GetComponent<GameResUpdate.GameResUpdateMng>().enabled = true;

			gameObject.GetComponent<GameResUpdate.GameResUpdateMng>().postAwake();

			yield return null;
		}
		#endregion

		#region 辅助函数
		/// <summary>
		/// Picks a unit by strict comparison. Example: 1536 gives "1.5KB", 2097152 gives "2M", and
		/// exactly 1024 gives "1024b" because 1.0 is not &gt; 1.
		/// </summary>
		private string GetSizeStr(int size)
		{
			float MBtype = size / 1048576.0f;
			float KBtype = size / 1024.0f;
			// The "0.#" format keeps at most one decimal and drops a trailing ".0".
			if (MBtype > 1)
			{
				return string.Format("{0:0.#}M", MBtype);
			}
			else if (KBtype > 1)
			{
				return string.Format("{0:0.#}KB", KBtype);
			}
			else
			{
				return size + "b";
			}
		}
		#region 每次重新下载之前的数据清除
		/// <summary>
		/// Resets download, progress and flag state. It does not touch the queues, the threads,
		/// mRetring, mDecompressError, the box guards or mBuildFirstABPackExcute.
		/// </summary>
		private void ClearState()
		{
			mServerFileSize = new FileSize();
			mUpdateAssets = new List<string>();
			mUpdateAssetsSize = new List<int>();
			mCurrentDownLoadCount = 0;
			mAllNeedDownLoadBytes = 0;
			mCurrentDownLoadBytes = 0;
			mDownLoadComplete = false;
			mForceTermination = false;
			mContinueDownLoadSameAssetTime = 0;
			mNeedRetryDownLoad = false;
			mYieldReturnWWWWaitTimeDelta = 0;
			mCountYieldReturnWWW = false;
			mCurrentDownLoadParam = null;
			mflag = EUpdateFlag.eNone;
			mAllNeedDecompressAssetCount1 = 0;
			mCurrentDecompressAssetCount1 = 0;
			mAllNeedDecompressAssetCount2 = 0;
			mCurrentDecompressAssetCount2 = 0;
            mPointStr = ".  ";
            mDownPointCount = 1;
            mDownPointTimeDelta = 0;
            mCurDownLoadAssetProgress = 0;
			mLastCurDownLoadAssetProgress = 0;
			mCurDownLoadAssetBytes = 0;
			mDownLoadServerMD5 = false;
			mDownLoadServerMD5Finish = false;
			mCurWWW = null;
        }
        #endregion
        #endregion
        #region 热更新启动前必要检查
        public IEnumerator UpdateResource()
		{
			// Starts from clean lists and counters before any server file is read.
			ClearState();
			#region 热更新准备工作
			#region 将提示信息隐藏
			mProgreeObj.SetActive(false);
			#endregion
			#endregion
			yield return StartCoroutine(SubUpdateResource());
		}
		#endregion
		#region 流程处理
		/// <summary>
		/// Chains two downloads through nested callbacks: the info file, then, if the ids match,
		/// the size list. The coroutine itself returns after one frame; the work continues in the
		/// named _downLoad coroutines.
		/// </summary>
		private IEnumerator SubUpdateResource()
		{
			// Tighter limits for the small info file: a restart after 6 seconds without progress,
			// and the bad-connection label after the second restart.
			mWaitSingleBytesDownLoadLimit = 6.0f;
			mContinueDownloadFailCount = 1;
			#region 拉取服务器上的第一次分包相关的通知
			string firstABPackServerInfo = ServerRootPahtCareVersion + "/" + FirstABPackFileServerName + mServerFileSuffix;
			List<object> serverVersionParam = new List<object>();
			serverVersionParam.Add(firstABPackServerInfo);
			mDownLoadServerMD5 = true;
            HandleFinishDownload serverVersionHandleFinishDown = delegate ()
            {
                mDownLoadServerMD5 = false;
                mWaitSingleBytesDownLoadLimit = 150.0f;
                mContinueDownloadFailCount = 100;
                // The server info text is split on '|', and index 1 is the server pack id; fewer
                // than two fields makes the indexing throw.
                string[] serverVersionInfo = mCurWWW.text.Split('|');
                mCurWWW.Dispose();
                mCurWWW = null;
                // Equal ids mean this build matches the server pack. Otherwise mflag becomes
                // eUpdateApk and only a prompt is shown.
                if (serverVersionInfo[1].Equals(FirstABPackGuid))
                {
                    string serverMD5Path = ServerRootPahtCareVersion + "/" + SZMD5FileName + mServerFileSuffix;
                    List<object> serverMD5Param = new List<object>();
                    serverMD5Param.Add(serverMD5Path);
                    mDownLoadServerMD5 = true;
                    HandleFinishDownload serverMD5HandleFinishDown = delegate ()
                    {
                        mDownLoadServerMD5 = false;
                        mServerFileSize.mText = mCurWWW.text;
                        mCurWWW.Dispose();
                        mCurWWW = null;
                        if (mServerFileSize.mText != null)
                        {
                            // Fills mServerFileSize.mSize from the XML, then derives the update
                            // lists and the byte total from the local marker files.
                            parseFileSize(mServerFileSize.mText, ref mServerFileSize);
                            GetNeedDownLoadSubFirstABPackFile(mServerFileSize, mUpdateAssets, mUpdateAssetsSize, ref mAllNeedDownLoadBytes);
                            // Files remain: show the box with the total size. None remain: mark
                            // download complete so that Update moves to BuildFirstABPack once the
                            // queues are empty.
                            if (mUpdateAssets.Count > 0)
                            {
                                mflag = EUpdateFlag.eUpdateAsset;
                                mMsgBoxObj.SetActive(true);
                                SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500046));
                                mMsgBoxObj.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = String.Format(FontTextPropertyMgr.GetStr(4500047), GetSizeStr(mAllNeedDownLoadBytes));
                            }
                            else
                            {
                                mDownLoadComplete = true;
                            }

                            mDownLoadServerMD5Finish = true;
                        }
                        else
                        {
                            Debug.LogError("服务器MD5文件读取错误");
                        }
                    };
                    serverMD5Param.Add(serverMD5HandleFinishDown);
                    // Started by name so that Update can stop and restart it.
                    StartCoroutine("_downLoad", serverMD5Param);
                }
                else
                {
                    mflag = EUpdateFlag.eUpdateApk;
                }
            };
            serverVersionParam.Add(serverVersionHandleFinishDown);
            StartCoroutine("_downLoad", serverVersionParam);
			#endregion

			yield return null;
		}
		/// <summary>
		/// Needs at least six '|' fields; fields 3 and 4 are not read.
		/// </summary>
		void parseVersionFile(string text, ref VersionFile file)
		{
			file.mText = text;
			string[] TotalContent = text.Split(new char[] { '|' });
			file.mServerVersionFileIP = TotalContent[0];
			file.mServerIncrementPackIP = TotalContent[1];
			file.mVersion = TotalContent[2];
			file.mForceUpdateURL = TotalContent[5];
		}
		/// <summary>
		/// Processes the head of mUpdateAssets and recurses. An undownloaded file recurses from its
		/// download callback; a downloaded file is enqueued and recurses at once, so a run of
		/// downloaded files is handled within a single call.
		/// </summary>
		private void downLoadAssets()
		{
			#region 标记下载完成
			// The prompt reflects that downloading is over while the queues may still be
			// unpacking.
			if (mUpdateAssets.Count == 0)
			{
				mDownLoadComplete = true;
				SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500048));
				return;
			}
			#endregion
			#region 取出文件名
			string file = String.Empty;
			string localPath = String.Empty;
			try
			{
				// If this block throws, the message is stored and processing continues with
				// whatever file and localPath were set by then.
				file = mUpdateAssets[0];
				mUpdateAssets.RemoveAt(0);
				localPath = String.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file);
				mCurrentDownLoadCount++;
				if (!File.Exists(localPath + "_DownLoadComplete"))
				{
					// Sizes are popped only for files without a _DownLoadComplete marker, matching
					// how GetNeedDownLoadSubFirstABPackFile added them.
					mCurDownLoadAssetBytes = mUpdateAssetsSize[0];
					mUpdateAssetsSize.RemoveAt(0);
				}
			}
			catch (Exception E)
			{
				mCurError = E.Message;
			}
			#endregion

			mDecompressProgress1.SetActive(true);
			mDecompressProgress2.SetActive(true);

			#region 未下载的文件先下载，已下载的直接加入解压队列
			if (!File.Exists(localPath + "_DownLoadComplete"))
			{
				// Pack URL: the server root plus the relative path, with no suffix.
				string server = ServerRootPahtCareVersion + "/" + file;
				List<object> serverParam = new List<object>();
				serverParam.Add(server);
				HandleFinishDownload serverHandleFinishDown = delegate ()
				{
					// ReplaceLocalRes prefixes the persistent data path itself, so only the
					// relative name plus "CompressTemp" is passed.
					bool saved = ReplaceLocalRes(file + "CompressTemp", mCurWWW.bytes);
					mCurWWW.Dispose();
					mCurWWW = null;
					// Without the marker, the file counts as not downloaded on the next run.
					if (!saved)
					{
						//磁盘满，流程暂停，不标记下载完成
						return;
					}

					//标记该文件已经下载
					FileStream fs = new FileStream(localPath + "_DownLoadComplete", FileMode.Create);
					fs.Close();
					// Counts the full size once the file is done, and resets the partial progress
					// so it is not counted twice.
					mCurrentDownLoadBytes += mCurDownLoadAssetBytes;
					mCurDownLoadAssetProgress = 0;
					DecompressData data = new DecompressData();
					data.localPath = localPath;
					// Goes to queue 2 only when queue 1 is strictly longer. Example: counts 2 and
					// 2 go to queue 1; counts 3 and 2 go to queue 2.
					if (compressBytes1.Count > compressBytes2.Count)
					{
						//加入解压队列
						lock (compressBytes2)
						{
							compressBytes2.Enqueue(data);
						}
						//开始下一个文件的下载
						downLoadAssets();
					}
					else
					{
						//加入解压队列
						lock (compressBytes1)
						{
							compressBytes1.Enqueue(data);
						}
						//开始下一个文件的下载
						downLoadAssets();
					}
				};
				serverParam.Add(serverHandleFinishDown);
				StartCoroutine("_downLoad", serverParam);
			}
			else
			{
				// Already downloaded: no request is made, and the worker decompresses the temp
				// archive if it exists, otherwise it reuses the container already at localPath.
				DecompressData data = new DecompressData();
				data.localPath = localPath;
				if (compressBytes1.Count > compressBytes2.Count)
				{
					//加入解压队列
					lock (compressBytes2)
					{
						compressBytes2.Enqueue(data);
					}
					//开始下一个文件的下载
					downLoadAssets();
				}
				else
				{
					//加入解压队列
					lock (compressBytes1)
					{
						compressBytes1.Enqueue(data);
					}
					//开始下一个文件的下载
					downLoadAssets();
				}
			}
			#endregion
		}
		#endregion
		#region 解压过程
		#region 分配给线程执行的解压方法
		//专门处理第1个队列的解压线程
		public void DecompressThread1()
		{
			// Polls without sleeping until it aborts itself after BuildFirstABPack has started.
			while (true)
			{
				if (compressBytes1.Count > 0)
				{
					try
					{
						DecompressData data;
						lock (compressBytes1)
						{
							// Peek rather than Dequeue keeps the item counted in the queue while
							// it is processed.
							data = compressBytes1.Peek();
						}
						CheckFolder(getPath(data.localPath));
						// If only the container is left from an earlier run, the LZMA step is
						// skipped and the existing container is split.
						if (File.Exists(data.localPath + "CompressTemp"))
						{
							SevenZipTool.DecompressFileLZMA(data.localPath + "CompressTemp", data.localPath);
						}


						DecompressFirstABPackFile1(data.localPath);

						// The temp archive is deleted only after the container has been split and
						// marked.
						File.Delete(data.localPath + "CompressTemp");
					}
					catch (Exception E)
					{
						Debug.LogWarning(E.ToString());
						// The item is still dequeued below. No _DecompressComplete marker was
						// written, so a later run lists the file again.
						mDecompressError = true;
					}
					lock (compressBytes1)
					{
						compressBytes1.Dequeue();
					}
				}

				// Thread.Abort on its own thread reference ends the loop.
				if (mBuildFirstABPackExcute)
				{
					//主线程解压完，销毁子线程
					decompressThread1.Abort();
				}

			}
		}
		//专门处理第2个队列的解压线程
		public void DecompressThread2()
		{
			// Same loop as DecompressThread1, draining compressBytes2 and using the second set of
			// counters.
			while (true)
			{
				if (compressBytes2.Count > 0)
				{
					try
					{
						DecompressData data;
						lock (compressBytes2)
						{
							data = compressBytes2.Peek();
						}
						CheckFolder(getPath(data.localPath));
						if (File.Exists(data.localPath + "CompressTemp"))
						{
							SevenZipTool.DecompressFileLZMA(data.localPath + "CompressTemp", data.localPath);
						}

						DecompressFirstABPackFile2(data.localPath);

						File.Delete(data.localPath + "CompressTemp");
					}
					catch (Exception E)
					{
						Debug.LogWarning(E.ToString());
						mDecompressError = true;
					}
					lock (compressBytes2)
					{
						compressBytes2.Dequeue();
					}
				}

				if (mBuildFirstABPackExcute)
				{
					//主线程解压完，销毁子线程
					decompressThread2.Abort();
				}
			}
		}
		//处理第1个队列中分包的解压
		private void DecompressFirstABPackFile1(string localPath)
		{
			// Counters are per container, so the bar shows the progress within the current
			// container only.
			mAllNeedDecompressAssetCount1 = 0;
			mCurrentDecompressAssetCount1 = 0;
			XmlDocument xml = null;
			byte[] buffer = null;

			FileStream fs = File.Open(localPath, FileMode.Open);
			byte[] bytes = new byte[fs.Length];
			fs.Read(bytes, 0, (int)fs.Length);
			fs.Close();

			//读取文件头
			string decryptHead = Encoding.UTF8.GetString(bytes, 0, 10);
			// Container layout: 10 bytes of decimal text giving the XML header length, then the
			// header, then the data blob. Example: "0000000512" means header bytes 10 to 521 and
			// data starting at 522.
			int xmlLength = Convert.ToInt32(decryptHead);
			xml = new XmlDocument();
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.IgnoreComments = true;
			XmlReader xmlReader = XmlReader.Create(new MemoryStream(bytes, 10, xmlLength), xmlReaderSettings);
			xml.Load(xmlReader);
			xmlReader.Close();
			// The data blob is copied out so that LoadFile offsets are relative to its start.
			int contentLength = bytes.Length - 10 - xmlLength;
			buffer = new byte[contentLength];
			Array.Copy(bytes, xmlLength + 10, buffer, 0, contentLength);
			bytes = null;

			// The children of the first document node are the entries; each Name attribute is a
			// resource path.
			XmlNode xmlNode = xml.ChildNodes[0];
			mAllNeedDecompressAssetCount1 = xmlNode.ChildNodes.Count;
			for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
			{
				XmlNode node = xmlNode.ChildNodes[i];
				string resName = node.Attributes["Name"].Value;
				// LoadFile receives the raw Name. The "-|+" to "/" replacement applies only to the
				// output path.
				byte[] content = LoadFile(resName, ref xml, buffer);

				//写入本地文件
				ReplaceLocalRes(resName.Replace("-|+", "/"), content);
				mCurrentDecompressAssetCount1++;
			}

			//标记该文件已经解压完成
			FileStream fs1 = new FileStream(localPath + "_DecompressComplete", FileMode.Create);
			// The _DecompressComplete marker makes GetNeedDownLoadSubFirstABPackFile skip this
			// file on later runs.
			fs1.Close();

			//删除已经解压掉的文件
			File.Delete(localPath);
		}
		//处理第2个队列中分包的解压
		private void DecompressFirstABPackFile2(string localPath)
		{
			// Same format and steps as DecompressFirstABPackFile1, updating the second queue's
			// counters.
			mAllNeedDecompressAssetCount2 = 0;
			mCurrentDecompressAssetCount2 = 0;
			XmlDocument xml = null;
			byte[] buffer = null;

			FileStream fs = File.Open(localPath, FileMode.Open);
			byte[] bytes = new byte[fs.Length];
			fs.Read(bytes, 0, (int)fs.Length);
			fs.Close();

			//读取文件头
			string decryptHead = Encoding.UTF8.GetString(bytes, 0, 10);
			int xmlLength = Convert.ToInt32(decryptHead);
			xml = new XmlDocument();
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.IgnoreComments = true;
			XmlReader xmlReader = XmlReader.Create(new MemoryStream(bytes, 10, xmlLength), xmlReaderSettings);
			xml.Load(xmlReader);
			xmlReader.Close();
			int contentLength = bytes.Length - 10 - xmlLength;
			buffer = new byte[contentLength];
			Array.Copy(bytes, xmlLength + 10, buffer, 0, contentLength);
			bytes = null;

			XmlNode xmlNode = xml.ChildNodes[0];
			mAllNeedDecompressAssetCount2 = xmlNode.ChildNodes.Count;
			for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
			{
				XmlNode node = xmlNode.ChildNodes[i];
				string resName = node.Attributes["Name"].Value;
				byte[] content = LoadFile(resName, ref xml, buffer);

				//写入本地文件
				ReplaceLocalRes(resName.Replace("-|+", "/"), content);
				mCurrentDecompressAssetCount2++;
			}

			//标记该文件已经解压完成
			FileStream fs1 = new FileStream(localPath + "_DecompressComplete", FileMode.Create);
			fs1.Close();

			//删除已经解压掉的文件
			File.Delete(localPath);
		}
		#endregion
		#region 解压过程中个磁盘满的处理逻辑
		/// <summary>
		/// Writes under the persistent data path, creating parent folders and truncating any
		/// existing file. An IOException returns false and triggers the disk-full box; other
		/// exceptions propagate to the caller.
		/// </summary>
		private bool ReplaceLocalRes(string file, byte[] data)
		{
			bool bReplaceSuccess = true;
			string path = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file);
			FileStream fs = null;

			try
			{
				CheckFolder(getPath(path));
				fs = new FileStream(path, FileMode.Create);
				fs.Write(data, 0, data.Length);
				fs.Flush();
			}
			catch (IOException E)
			{
				Debug.LogWarning(E.ToString());
				bReplaceSuccess = false;
				DiskFullOper();
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}

			return bReplaceSuccess;
		}
		/// <summary>
		/// Shows a separate box at depth 20 whose confirm quits the app, and stops all coroutines
		/// so that the download chain halts. Later calls return early.
		/// </summary>
		private void DiskFullOper()
		{
			//磁盘满异常
			if (mDiskFullOperHandle)
			{
				return;
			}

			GameObject diskFullMsg = GameObject.Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
			diskFullMsg.GetComponent<UIPanel>().depth = 20;

			diskFullMsg.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500020);
			SetLableWhitShadow(diskFullMsg, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
			AddChild(GameObject.Find("UI Root"), diskFullMsg);
			//找到确认按钮，并绑定回调函数ExitGame
			UIEventListener uiListener = UIEventListener.Get(diskFullMsg.transform.Find(mMsgBoxConfirmButton).gameObject);
			uiListener.onClick += ExitGame;

			//流程暂定
			StopAllCoroutines();

			mDiskFullOperHandle = true;
		}
		/// <summary>
		/// Same as DiskFullOper, with a different message and depth 40.
		/// </summary>
		private void GameErrorOper()
		{
			//内部错误
			if (mGameErrorOperHandle)
			{
				return;
			}

			GameObject gameErrorMsg = GameObject.Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
			gameErrorMsg.GetComponent<UIPanel>().depth = 40;

			gameErrorMsg.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500021);
			SetLableWhitShadow(gameErrorMsg, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
			AddChild(GameObject.Find("UI Root"), gameErrorMsg);
			//找到确认按钮，并绑定回调函数ExitGame
			UIEventListener uiListener = UIEventListener.Get(gameErrorMsg.transform.Find(mMsgBoxConfirmButton).gameObject);
			uiListener.onClick += ExitGame;

			//流程暂定
			StopAllCoroutines();

			mGameErrorOperHandle = true;
		}
		private void ExitGame(GameObject obj)
		{
			Application.Quit();
		}
		#endregion
		#endregion
		#region http下载通用，使用时候需传入需要下载的资源地址，和下载完成之后的处理函数
		/// <summary>
		/// Expects [url, HandleFinishDownload]. It stores the list for restarts, waits for the
		/// request, and then either flags a retry or resets the retry count and runs the callback.
		/// </summary>
		private IEnumerator _downLoad(object param)
		{
			mCurrentDownLoadParam = param;
			List<object> paramList = param as List<object>;
			string url = paramList[0] as string;
			HandleFinishDownload finishFun = paramList[1] as HandleFinishDownload;
			mCurWWW = new WWW(checkUrl(url));
			BeginCount_yield_return_www_Time();

			yield return mCurWWW;
			EndCount_yield_return_www_Time();

			// mCurWWW may already be null if Update disposed it during the wait; both branches
			// then skip, and Update's retry takes over.
			if (mCurWWW != null && (mCurWWW.error != null && !String.IsNullOrEmpty(mCurWWW.error)))
			{
				mCurError = mCurWWW.error;
				mCurWWW.Dispose();
				mCurWWW = null;
				mNeedRetryDownLoad = true;
			}
			else if (mCurWWW != null)
			{
				// Clearing the parameter marks that there is nothing to restart.
				mContinueDownLoadSameAssetTime = 0;
				mCurrentDownLoadParam = null;
				if (finishFun != null)
				{
					finishFun();
				}
			}
		}
        #endregion

        #region 网络头空格处理
        /// <summary>
        /// Only spaces are encoded. Example: "a b/c" gives "a%20b/c".
        /// </summary>
        private string checkUrl(string url)
        {
            StringBuilder sb = new StringBuilder(url.Length * 2);
            for (int i = 0; i < url.Length; i++)
            {
                if (url[i] == ' ')
                {
                    sb.Append("%20");
                }
                else
                {
                    sb.Append(url[i]);
                }
            }

            return sb.ToString();
        }

        #region 检查每个字节下载的时间，解决每秒1000KB的瓶颈问题
        private void BeginCount_yield_return_www_Time()
		{
			mCountYieldReturnWWW = true;
			mYieldReturnWWWWaitTimeDelta = 0;
		}
		private void EndCount_yield_return_www_Time()
		{
			mCountYieldReturnWWW = false;
			mYieldReturnWWWWaitTimeDelta = 0;
        }
        #endregion
        #endregion
        #region 解析md5文件
        /// <summary>
        /// Each child element of the root supplies an fpath key and an integer size. XmlResolver is
        /// null, so external entities are not resolved.
        /// </summary>
        public static void parseFileSize(string text, ref FileSize file)
        {
            file.mText = text;

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(text);
            XmlElement xmlRoot = xml.DocumentElement;
            IEnumerator enumerator = xmlRoot.GetEnumerator();
            while (enumerator.MoveNext())
            {
                XmlElement element = enumerator.Current as XmlElement;
                // Convert.ToInt32 throws if the size attribute is missing or not numeric.
                file.mSize.Add(element.GetAttribute("fpath"), Convert.ToInt32(element.GetAttribute("size")));
            }
        }
        #endregion
        #region 根据md5文件判断需要下载的记下
        /// <summary>
        /// A file is queued when it has no _DecompressComplete marker. Its size is added to the
        /// list and the byte total only when it also has no _DownLoadComplete marker, so
        /// already-downloaded files cost no bytes.
        /// </summary>
        public static void GetNeedDownLoadSubFirstABPackFile(FileSize server, List<string> update, List<int> updateSize, ref int allNeedDownLoadBytes)
		{
			#region 遍历服务器上的md5文件
			foreach (var item in server.mSize)
			{
				string fileLocalFullPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, item.Key);

				#region 没有_DecompressComplete，说明文件需要更新
				if (!File.Exists(fileLocalFullPath + "_DecompressComplete"))
				{
					//添加到更新列表
					update.Add(item.Key);
					if (!File.Exists(fileLocalFullPath + "_DownLoadComplete"))
					{
						allNeedDownLoadBytes += server.mSize[item.Key];
						updateSize.Add(server.mSize[item.Key]);
					}
				}
                #endregion
            }
			#endregion
		}
        #endregion
        #region 查找某文件是否存在
        //把带有后缀名的文件路径传进来
        public static string getFileName(string filePath, bool suffix)
        {
            // Example: "dir\\name.ext" gives "name" when suffix is false, and "name.ext" when
            // suffix is true. A path without '/' throws.
            if (!suffix)
            {
                string str = filePath.Replace("\\", "/");
                int startPos = str.LastIndexOf("/");
                if (startPos == -1)
                {
                    throw new Exception("can not find /!!!");
                }

                int endPos = str.LastIndexOf(".");
                if (endPos == -1)
                {
                    throw new Exception("can not find .!!!");
                }

                return str.Substring(startPos + 1, endPos - startPos - 1);

            }
            else
            {
                string str = filePath.Replace("\\", "/");
                int startPos = str.LastIndexOf("/");
                if (startPos == -1)
                {

                    throw new Exception("can not find /!!!");
                }

                return str.Substring(startPos + 1, str.Length - startPos - 1);
            }
        }

        public static void CheckFolder(string path)
        {
            //判断文件夹是否存在，如果不存在创建文件
            if (!Directory.Exists(path))
            {
                // Creates every missing level of the path.
                Directory.CreateDirectory(path);
            }
        }

        //传如带有文件名的完整文件路径，去掉其中的文件名，只留有完整文件路径信息
        public static string getPath(string filePath)
        {
            // Backslashes are normalized first. Example: "a\\b/c.txt" gives "a/b".
            string str = filePath.Replace("\\", "/");
            int startPos = str.LastIndexOf("/");
            if (startPos == -1)
            {

                throw new Exception("can not find /!!!");
            }

            return str.Substring(0, startPos);
        }
        #endregion
        #region 给UI粒子设置阴影
        /// <summary>
        /// Sets the label and its child shadow label to the same text.
        /// </summary>
        public static void SetLableWhitShadow(GameObject parent,string path,string shadowName, string text)
		{
			parent.transform.Find(path).GetComponent<UILabel>().text = text;
			parent.transform.Find(path+"/"+ shadowName).GetComponent<UILabel>().text = text;
		}
		/// <summary>
		/// Finds both labels by global path; GameObject.Find only returns active objects.
		/// </summary>
		public static void SetLableWhitShadow(string path, string shadowName, string text)
		{
			GameObject.Find(path).GetComponent<UILabel>().text = text;
			GameObject.Find(path + "/" + shadowName).GetComponent<UILabel>().text = text;
		}
        #endregion
        #region 设置父物体
        public static void AddChild(GameObject parent, GameObject child)
		{
			// Setting the parent keeps the world transform, so the local position and scale are
			// reset afterwards.
			child.transform.parent = parent.gameObject.transform;
			child.transform.localPosition = new Vector3(0, 0, 0);
			child.transform.localScale = new Vector3(1, 1, 1);
        }
        #endregion
        #region 解压过程中加载单个资源
        internal byte[] LoadFile(string filename, ref XmlDocument xmlheader, byte[] allData)
        {
            string[] dirs = filename.Split('\\', '/');
            string fileSearch = "/File[@Name=\"" + dirs[dirs.Length - 1] + "\"]";
            string dirSearch = "/AllText";
            for (int i = 0; i < dirs.Length - 1; i++)
            {
                dirSearch += "/Directory[@Name=\"" + dirs[i] + "\"]";
            }

            XmlNode fileNode = xmlheader.SelectSingleNode(dirSearch + fileSearch);
            if (fileNode == null)
            {
                return null;
            }
            else
            {
                int startPos = Convert.ToInt32(fileNode.Attributes["StartPos"].Value);
                int length = Convert.ToInt32(fileNode.Attributes["Length"].Value);
                // An out-of-range entry is logged, and Array.Copy below then throws, which ends up
                // in the worker's catch.
                if (allData.Length < startPos + length)
                {
                    string msg = string.Format("{0}, {1}-{2}, out of range", filename, startPos, length);
                    Debug.LogError(msg);
                }
                byte[] fileData = new byte[length];
                Array.Copy(allData, startPos, fileData, 0, length);
                return fileData;
            }
        }
        #endregion
    }
}
