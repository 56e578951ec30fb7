/*
 * Downloads an OBB expansion file piece by piece and joins the pieces into one file. Start fetches
 * a server info file and compares its fourth '|' field with the GUID in the local OBBFileServer
 * resource. On a mismatch it only flags an APK update; on a match it fetches an XML size list,
 * queues every piece whose file or "_complete" marker is missing, and asks the user to confirm.
 * Confirming starts downLoadAssets, which fetches one piece at a time through the _downLoad
 * coroutine; each finish callback saves the piece and starts the next. Update polls the shared
 * mCurWWW, restarts stalled or failed requests with the saved mCurrentDownLoadParam and drives the
 * progress UI. When everything is downloaded it runs BuildOBBFile, which joins the pieces, deletes
 * them, writes the completion mark and offers a restart.
 */
using MobileGameDemo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using Time = UnityEngine.Time;

/// <summary>
/// OBB资源更新管理
/// </summary>
namespace OBBResUpdate
{
    public class GameResUpdateMng : MonoBehaviour
    {
        /// <summary>
        /// The first instance to run Awake becomes the singleton; later instances destroy their
        /// GameObject.
        /// </summary>
        private static GameResUpdateMng mInstance;  
        private string mCurDownLoadFile;         //当前下载的文件  
        /// <summary>
        /// Holds the most recent error message from WWW or file I/O; it is only stored, never
        /// shown.
        /// </summary>
        private static string mCurError;                                               //记录出现的错误
        public static string mMsgBoxPrefab = "MsgBox_Laun";
        public static string mMsgBoxMsg = "Msg";
        private static string mServerFileSuffix = ".bytes"; //服务器端文件后缀名，ios不能下载.bytes以外的格式
        /// <summary>
        /// These file names are requested from the server root with mServerFileSuffix appended, for
        /// example ServerRoot + "/OBBFileSize.txt.bytes".
        /// </summary>
        private const string SZMD5FileName = "OBBFileSize.txt"; 
        private const string OBBFileServerName = "OBBFileServer.txt";         //记录服务端OBB相关信息
        private FileSize mServerFileSize;                                       //服务器文件大小
        /// <summary>
        /// This list and mUpdateAssetsSize are parallel: entry i of the size list is the size of
        /// entry i here, and downLoadAssets removes the front of both together.
        /// </summary>
        private List<string> mUpdateAssets;                                    //好需要更新的资源列表
        private List<int> mUpdateAssetsSize;                                     //需要更新的资源大小
        private int mCurrentDownLoadCount;                                        //当前以及下载的数量
        /// <summary>
        /// Finished pieces add to mCurrentDownLoadBytes only when their callback succeeds; the
        /// piece in flight is counted separately through mCurDownLoadAssetProgress.
        /// </summary>
        private int mAllNeedDownLoadBytes;                                              //总共需要下载的字节数
        private int mCurrentDownLoadBytes;                                    //当前已经下载的数量
        private bool mDownLoadComplete;                                              //是否已经全部下载完成         
        /// <summary>
        /// A latch so Update starts BuildOBBFile only once; ClearState does not reset it.
        /// </summary>
        private bool mBuildOBBFileExcute;                                                        
        private bool mForceTermination = false;                                //强制停止更新
        /// <summary>
        /// Each retry in Update adds one, and success or any progress resets it to 0. The
        /// bad-connection label shows while it is above mContinueDownloadFailCount.
        /// </summary>
        private int mContinueDownLoadSameAssetTime = 0; //连续下载相同数据次数
        private bool mNeedRetryDownLoad = false;                                      //是否需要重新下载
        /// <summary>
        /// Seconds of unscaled time without a change in progress; it counts only while
        /// mCountYieldReturnWWW is true, which is between BeginCount and EndCount in _downLoad.
        /// </summary>
        private float mYieldReturnWWWWaitTimeDelta = 0f;     //数据返回等待时间
        private bool mCountYieldReturnWWW = false;                   //在yield retrun www过程中倒计时
        private bool mRetring = false;                                                                 //是否正在重试
        public EUpdateFlag mflag = EUpdateFlag.eNone;                  //更新状态   
        private int mAllNeedDecompressAssetCount = 0;                        //总共需要解压的资源
        private int mCurrentDecompressAssetCount = 0;
        private float mDownPointTimeDelta = 0f;                                      //用户界面小数点变化时间
        /// <summary>
        /// The four fields below are filled in Awake from the '|'-separated OBBFileServer resource,
        /// in order 0 to 3.
        /// </summary>
        private string ServerRootPahtCareVersion = string.Empty;
        private string OBBFileName = string.Empty;							//服务器OBB大文件名称
        private string OBBFolderName = string.Empty;						//服务器OBB大文件结尾名称
        private string OBBGuid = string.Empty;								//服务器更新标识，与本地标识一致才能算下载完成 
        private float mCurDownLoadAssetProgress = 0.0f;                      //当前下载项目收到大小
        private float mLastCurDownLoadAssetProgress = 0.0f;                  //上一次收到当前下载项目的大小
        /// <summary>
        /// The expected size of the current piece, taken from the size list rather than from the
        /// response.
        /// </summary>
        private int mCurDownLoadAssetBytes = 0;                              //当前需要下载的数据大小
        private bool mDownLoadServerMD5;                                     //是否正在下载服务器MD5文件
        private bool mDownLoadServerMD5Finish;                               //下载服务器MD5文件是否完成
        private GameObject mProgreeObj;                                     //更新进度条UI面板
        private UISlider mProgressSlider;                                    //更新进度条
        private UILabel mProgressLabel;                                      //更新进度文字说明
        private string mProgress = "Progress";
        private string mProgressText = "ProgressText";
        private string mProgressPrompt = "TiShi";
        private GameObject mMsgBoxObj;										//信息弹出框UI面板
        private string mMsgBoxConfirmButton = "Button3/Background";          //弹出框确认按钮
        private string mMsgBoxConfirmButtonLebel = "Button3/Background/Label"; //弹出框确认按钮文字
        /// <summary>
        /// The stall limit in seconds. SubUpdateResource lowers it to 6 for the small metadata
        /// files, and the server-info callback restores 150.
        /// </summary>
        private float mWaitSingleBytesDownLoadLimit = 150.0f;                //单字节下载最大时间
        /// <summary>
        /// Lowered to 1 for the metadata fetch and restored to 100 with the stall limit.
        /// </summary>
        private int mContinueDownloadFailCount = 100;                        //继续下载失败次数
        private GameObject mBadConnectObj;                                  //网络质量不好提示
        private string mPointStr = ".  ";                                    //文字小数点
        private int mDownPointCount = 1;                                     //文字小数点数据
        private bool mDiskFullOperHandle = false;                            //磁盘已经满忙操作
        private bool mGameErrorOperHandle = false;                           //游戏出现错误处理
        /// <summary>
        /// The List&lt;object&gt; {url, callback} of the request in flight; Update restarts
        /// _downLoad with it on retry, and a successful download clears it.
        /// </summary>
        private object mCurrentDownLoadParam = null;                         //当前要下载资源参数
        /// <summary>
        /// The single shared request. Finish callbacks read its text or bytes, so they must run
        /// before it is disposed or replaced.
        /// </summary>
        private WWW mCurWWW = null;                                          //当前WWW对象
        public GameResUpdateMng() 
        {
        }
        
        public static GameResUpdateMng GetSingleton()
        {
            return mInstance;
        }

        void Awake()
        {
            // Keeps one manager; a duplicate destroys its own GameObject.
            if (mInstance == null)
                mInstance = this;
            else if (mInstance != this)
                Destroy(gameObject);
            // Stops the screen from sleeping while the update runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //更新进度条初始化
            mProgreeObj = GameObject.Find("UI Root").transform.Find(mProgress).gameObject;
            mProgressSlider = mProgreeObj.GetComponent<UISlider>();
            mProgressLabel = mProgreeObj.transform.Find(mProgressText).GetComponent<UILabel>();
            mProgreeObj.SetActive(false);

            //提示框初始化
            mMsgBoxObj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            AddChild(GameObject.Find("UI Root"),mMsgBoxObj);
            UIEventListener uiListener = UIEventListener.Get(mMsgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject);
            uiListener.onClick = MsgBoxConfirmButtonOnClick;
            mMsgBoxObj.SetActive(false);

            //网络质量不好提示初始化
            mBadConnectObj = GameObject.Find("UI Root").transform.Find("BadConnect").gameObject;
            mBadConnectObj.GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500001);
            SetLableWhitShadow(mMsgBoxObj, "Title", "Shadow", FontTextPropertyMgr.GetStr(4500002));
            SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));

            //服务器资源获取路径
            TextAsset fileServer_textAsset = Resources.Load("OBBFileServer") as TextAsset;
            // Needs at least four '|' fields: server root, OBB file name, OBB folder name and
            // GUID.
            string[] fileServer_text = fileServer_textAsset.text.Split('|');
            ServerRootPahtCareVersion = fileServer_text[0];
            OBBFileName = fileServer_text[1];
            OBBFolderName = fileServer_text[2];
            OBBGuid = fileServer_text[3];
            Resources.UnloadAsset(fileServer_textAsset);
        }
        /// <summary>
        /// OBB文件路径
        /// </summary>
        public static string GetOBBFileCompleteRootPath()
        {
            // Returns the parent directory of ClientABsPersistentDataPath; for "a/b/c" the result
            // is "a/b".
            return PublicInfo.ClientABsPersistentDataPath.Substring(0, PublicInfo.ClientABsPersistentDataPath.LastIndexOf('/'));
        }
        /// <summary>
        /// 判断OBB下载状态
        /// </summary>
        public static bool OBBFileComplete()
        {
            // Reloads the GUID from the resource on each call, so this static check does not need
            // an instance.
            bool result = false;
            TextAsset fileServer_textAsset = Resources.Load("OBBFileServer") as TextAsset;
            string[] fileServer_text = fileServer_textAsset.text.Split('|');
            string OBBGuid = fileServer_text[3];
            string OBBFileCompleteMark = string.Format("{0}/{1}", GetOBBFileCompleteRootPath(), "OBBFileComplete.txt");
            if (File.Exists(OBBFileCompleteMark))
            {
                FileStream fileStream = File.Open(OBBFileCompleteMark, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] resultByte = new byte[fileStream.Length];
                fileStream.Read(resultByte, 0, (int)fileStream.Length);
                StreamReader reader = new StreamReader(new MemoryStream(resultByte), Encoding.Default);
                string text = reader.ReadToEnd();
                reader.Close();
                fileStream.Close();
                // The result is true only when the whole file content equals the GUID exactly;
                // MarkOBBFileComplete writes the GUID with no newline so that this matches.
                if (text.Equals(OBBGuid))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 标识OBB文件下载完成
        /// </summary>
        private void MarkOBBFileComplete()
        {
            FileStream writeStream = new FileStream(string.Format("{0}/{1}", GetOBBFileCompleteRootPath(), "OBBFileComplete.txt"), FileMode.Create);
            StreamWriter writer = new StreamWriter(writeStream);
            // FileMode.Create overwrites any earlier mark.
            writer.Write(OBBGuid);
            writer.Close();
            writeStream.Close();
        }

        /**
         * 当前下载百分比 
         * */
        public int Prograss
        {
            get
            {
                if (mDownLoadComplete)
                    return 100;
                // The percentage includes the fraction of the piece in flight. Example: 300000
                // bytes total, 100000 finished, current piece 100000 at progress 0.5 gives (100000
                // + 50000) / 300000 * 100 = 50.
                if (mAllNeedDownLoadBytes == 0)
                    return 0;
                else
                    return (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / mAllNeedDownLoadBytes * 100f);
            }
        }

        /**
         * 当前下载大小字符串表述:kb
         */
        public string ProgressStr
        {
            get
            {
                // Both values are whole KB by integer division: 150000 bytes shows as 146.
                if (mDownLoadComplete)
                    return string.Format(FontTextPropertyMgr.GetStr(4500050), mAllNeedDownLoadBytes / 1024, mAllNeedDownLoadBytes / 1024);
                else
                    return string.Format(FontTextPropertyMgr.GetStr(4500050), (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / 1024f), mAllNeedDownLoadBytes / 1024);
            }
        }

        /**
         * 当前解压缩百分比 
         * */
        public int DecompressPrograss
        {
            get
            {
                // Returns 0 when the total is 0, so there is no division by zero.
                return (int)(mAllNeedDecompressAssetCount == 0 ? 0 : ((float)mCurrentDecompressAssetCount / mAllNeedDecompressAssetCount * 100));
            }
        }

        /// <summary>
        /// 提示框确认按钮
        /// </summary>
        private void MsgBoxConfirmButtonOnClick(GameObject obj)
        {
            // Clearing this stops Update from overwriting the prompt with the metadata-finished
            // text.
            mDownLoadServerMD5Finish = false;
            // The first confirmation starts downloading pieces. In retry mode it reruns the
            // metadata fetch and leaves retry mode.
            if (!mRetring)
            {
                mProgreeObj.SetActive(true);
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004));
                downLoadAssets();
            }
            else
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500005));
                StartCoroutine(SubUpdateResource());
                mRetring = false;
            }
            mMsgBoxObj.SetActive(false);
        }

        /// <summary>
        /// 重启游戏
        /// </summary>
        private void Restar(GameObject obj)
        {
            // Asks a Java helper, keyed by this object's name, to restart the game with the
            // argument 1000.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.tool.restartgame.Restart");
            AndroidJavaObject currentInstance = unityPlayer.CallStatic<AndroidJavaObject>("getInstance", gameObject.name);
            currentInstance.Call("restart", 1000);
        }

        public void Start()
        {
            StartCoroutine(UpdateResource());
        }

        /// <summary>
        /// The order matters: completion returns early, then error and stall checks may set the
        /// retry flag, which the retry step handles in the same frame, and the UI refresh comes
        /// last.
        /// </summary>
        public void Update()
        {
            //判断是否完成
            if (mDownLoadComplete)
            {
                mBadConnectObj.SetActive(false);
                // The latch makes BuildOBBFile start once, even though mDownLoadComplete stays
                // true on later frames.
                if (!mBuildOBBFileExcute)
                {
                    StartCoroutine(BuildOBBFile());
                    mBuildOBBFileExcute = true;
                }
                return;
            }

            //检查WWW
            if (mCurWWW != null)
            {
                // On a WWW error the request is dropped and the stall timer stopped; the retry
                // step below restarts it this same frame.
                if (mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error))
                {//下载出现问题,需要重新下载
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


            //单字节下载时间判断
            if (mForceTermination == false && mCountYieldReturnWWW)
            {
                // Progress is compared frame by frame. With the 6 s metadata limit, six seconds
                // with no change dispose the request and schedule a retry.
                if (mLastCurDownLoadAssetProgress == mCurDownLoadAssetProgress)
                {//说明此次文件下载失败了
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
                    // Any change in progress resets both the stall timer and the consecutive-retry
                    // counter.
                    mLastCurDownLoadAssetProgress = mCurDownLoadAssetProgress;
                    mYieldReturnWWWWaitTimeDelta = 0.0f;
                    mContinueDownLoadSameAssetTime = 0;
                }
            }

            //检查下载失败后重新下载
            if (mForceTermination == false && mNeedRetryDownLoad == true)
            {
                // StopCoroutine(string) can only stop coroutines started by name, which is why
                // every download is started with StartCoroutine("_downLoad", ...). The restart
                // reuses the saved {url, callback} list.
                mCurDownLoadAssetProgress = 0.0f;
                mContinueDownLoadSameAssetTime++;
                StopCoroutine("_downLoad");
                StartCoroutine("_downLoad", mCurrentDownLoadParam);
                mNeedRetryDownLoad = false;
            }

            //强制停止
            if (mForceTermination && !mRetring)
            {
                // Termination stops all coroutines and resets state, then puts the message box
                // into retry mode; the next confirmation reruns SubUpdateResource.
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
                   {
                        mDownPointTimeDelta += Time.unscaledDeltaTime;
                        // Each time more than one second passes, the trailing dots cycle ".  " →
                        // ".. " → "..." and back.
                        if (mDownPointTimeDelta > 1)
                        {
                            if (mDownPointCount == 1)
                                mPointStr = ".  ";
                            else if (mDownPointCount == 2)
                                mPointStr = ".. ";
                            else if (mDownPointCount == 3)
                                mPointStr = "...";
                            mDownPointCount++;
                            if (mDownPointCount > 3)
                                mDownPointCount = 1;
                            mDownPointTimeDelta = 0;
                        }
                        SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004) + mPointStr);
                        mProgressLabel.text = ProgressStr;
                        mProgressSlider.value = Prograss / 100f;
                        break;
                   }
                case EUpdateFlag.eUpdateApk:
                   {
                        SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500011));
                        break;
                   }
                default:
                    break;
            }
            if (mDownLoadServerMD5)
            {
                // The metadata download percentage is shown with one decimal: progress 0.4567
                // shows "45.7".
                SetLableWhitShadow(mProgressPrompt, "Shadow", string.Format(FontTextPropertyMgr.GetStr(4500013), (mCurDownLoadAssetProgress * 100).ToString("F1")));
            }
            if (mDownLoadServerMD5Finish)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500014));
            }
            // With a limit of 1 the label appears after two retries in a row; with 100 it appears
            // after 101.
            mBadConnectObj.SetActive(mContinueDownLoadSameAssetTime > mContinueDownloadFailCount);

            if (mRetring)
            {
                // In retry mode the prompt, the counter text and the slider are reset on every
                // frame.
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500015));                
                mProgressLabel.text = "0KB/0KB";
                mProgressSlider.value = 0;
            }
        }

        private string GetOBBPath()
        {
            // The trailing slash lets the caller append OBBFolderName directly.
            string ExternalFilePath = string.Empty;
            using (AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment"))
            {
                ExternalFilePath = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getPath");
            }
            Debug.Log("ExternalFilePath " + ExternalFilePath);
            return ExternalFilePath + "/Android/obb/";
        }

        /// <summary>
        /// 构建OBB文件
        /// </summary>
        private IEnumerator BuildOBBFile()
        {
            // Waits one frame before starting file work.
            yield return null;
            string OBBFilePath = GetOBBPath() + OBBFolderName + "/" + OBBFileName;
            // The target is recreated as an empty file, and each piece is then appended to it.
            if (File.Exists(OBBFilePath))
            {
                File.Delete(OBBFilePath);
            }
            CheckFolder(GetOBBPath() + OBBFolderName);
            FileStream completeOBBFile = new FileStream(OBBFilePath, FileMode.Create);
            completeOBBFile.Close();

            // Each piece is read fully into memory and appended, in the order
            // mServerFileSize.mSize enumerates them.
            foreach (var file in mServerFileSize.mSize)
            {
                string absPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key);
                FileStream itemStream = null;
                FileStream targetStream = null;
                try
                {
                    itemStream = File.Open(absPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    targetStream = File.Open(OBBFilePath, FileMode.Append, FileAccess.Write, FileShare.Write);
                    byte[] resultByte = new byte[itemStream.Length];
                    itemStream.Read(resultByte, 0, (int)itemStream.Length);
                    targetStream.Write(resultByte, 0, (int)itemStream.Length);
                }
                catch (Exception ex)
                {
                    // DiskFullOper calls StopAllCoroutines and shows an exit box; yield break also
                    // ends this coroutine at once.
                    mCurError = ex.Message;
                    Debug.LogWarning(ex.Message);
                    DiskFullOper();
                    //OBB不完整，保留已下载的分块，不标记完成
                    yield break;
                }
                finally
                {
                    if (itemStream != null)
                        itemStream.Close();
                    if (targetStream != null)
                        targetStream.Close();
                }
            }

            // Pieces and their "_complete" markers are deleted only after every piece has been
            // appended.
            foreach (var file in mServerFileSize.mSize)
            {
                string absPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key);
                File.Delete(absPath);
                absPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key + "_complete");
                File.Delete(absPath);
            }

            // The mark is written last, so OBBFileComplete returns true only after a full build.
            MarkOBBFileComplete();
            // Disabling this component stops Update from running again.
            gameObject.GetComponent<GameResUpdateMng>().enabled = false;
            mMsgBoxObj.SetActive(true);
            SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500043));
            mMsgBoxObj.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = string.Format(FontTextPropertyMgr.GetStr(4500044), GetSizeStr(mAllNeedDownLoadBytes));
            UIEventListener uiListener = UIEventListener.Get(mMsgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject);
            // The confirm handler is replaced, so the same button now restarts the game instead of
            // starting a download.
            uiListener.onClick = Restar;
            SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500045));

            yield return null;
        }

        /// <summary>
        /// 格式化大小
        /// </summary>
        private string GetSizeStr(int size)
        {
            //1M
            float M = size / (1024f * 1024f);
            //1KB
            float KB = size / 1024f;

            // The thresholds are strict: 1048576 bytes gives M = 1, so it prints "1024KB"; 1024
            // bytes prints "1024b"; 1536 bytes prints "1.5KB".
            if (M > 1)
            {
                return string.Format("{0:0.#}M",M);
            }
            else if (KB > 1)
            {
                return string.Format("{0:0.#}KB", KB);
            }
            else
            {
                return size + "b";
            }
        }

        /// <summary>
        /// 更新系统公共属性初始化
        /// </summary>
        private void ClearState()
        {
            // Resets download state. mRetring, mBuildOBBFileExcute, the error-handled latches and
            // the two retry limits are left unchanged.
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
            mYieldReturnWWWWaitTimeDelta = 0f;
            mCountYieldReturnWWW = false;
            mCurrentDownLoadParam = null;
            mflag = EUpdateFlag.eNone;
            mAllNeedDecompressAssetCount = 0;
            mCurrentDecompressAssetCount = 0;
            mPointStr = ".  ";
            mDownPointCount = 1;
            mDownPointTimeDelta = 0f;
            mCurDownLoadAssetProgress = 0.0f;
            mLastCurDownLoadAssetProgress = 0.0f;
            mCurDownLoadAssetBytes = 0;
            mDownLoadServerMD5 = false;
            mDownLoadServerMD5Finish = false;
            mCurWWW = null;
        }

        /// <summary>
        /// 资源下载
        /// </summary>
        public IEnumerator UpdateResource()
        {
            // Resets state and hides the progress bar before the metadata fetch.
            ClearState();
            mProgreeObj.SetActive(false);

            yield return StartCoroutine(SubUpdateResource());
        }

        private IEnumerator SubUpdateResource()
        {
            // Tighter limits apply while fetching the small server info file; its callback
            // restores them.
            mWaitSingleBytesDownLoadLimit = 6.0f;
            mContinueDownloadFailCount = 1;
            // For example: server root + "/OBBFileServer.txt.bytes".
            string OBBFileServerInfo = ServerRootPahtCareVersion + "/" + OBBFileServerName + mServerFileSuffix;
            List<object> serverVersionParam = new List<object>();
            serverVersionParam.Add(OBBFileServerInfo);
            mDownLoadServerMD5 = true;
            // Runs from _downLoad after a successful request. It reads mCurWWW before disposing
            // it, and field [3] of the response is the server GUID.
            HandleFinishDownload serverVersionHandleFinishDown = delegate()
            {
                mDownLoadServerMD5 = false;
                mWaitSingleBytesDownLoadLimit = 150.0f;
                mContinueDownloadFailCount = 100;
                string[] text = mCurWWW.text.Split('|');
                mCurWWW.Dispose();
                mCurWWW = null;
                //对比验证文件是否一致
                if (text[3].Equals(OBBGuid))
                {
                    // The GUID matches, so the next step is to fetch the XML size list.
                    string checkUrl = ServerRootPahtCareVersion + "/" + SZMD5FileName + mServerFileSuffix;
                    List<object> checkParam = new List<object>();
                    checkParam.Add(checkUrl);
                    mDownLoadServerMD5 = true;
                    HandleFinishDownload checkHandleFinishDown = delegate()
                    {
                        mDownLoadServerMD5 = false;
                        mServerFileSize.mText = mCurWWW.text;
                        mCurWWW.Dispose();
                        mCurWWW = null;

                        // When the text is null, the flow stops here after logging.
                        if (mServerFileSize.mText != null)
                        {
                            // This relies on ClearState having created a fresh FileSize, because
                            // parsing into a filled dictionary would throw on duplicate paths.
                            parseFileSize(mServerFileSize.mText, ref mServerFileSize);
                            GetNeedDownLoadSubOBBFile(mServerFileSize, mUpdateAssets, mUpdateAssetsSize, ref mAllNeedDownLoadBytes);
                            // When pieces are missing, the user is asked to confirm with the total
                            // size shown. When none are missing, the download is marked complete
                            // and Update builds the OBB on the next frame.
                            if (mUpdateAssets.Count > 0)
                            {
                                mflag = EUpdateFlag.eUpdateAsset;
                                mMsgBoxObj.SetActive(true);
                                SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500046));
                                mMsgBoxObj.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = string.Format(FontTextPropertyMgr.GetStr(4500047), GetSizeStr(mAllNeedDownLoadBytes));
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
                    checkParam.Add(checkHandleFinishDown);
                    // This nested download starts from inside the outer request's callback; see
                    // the note on clearing mCurrentDownLoadParam in _downLoad.
                    StartCoroutine("_downLoad", checkParam);
                }
                else
                {
                    // A different server GUID only sets the APK flag, which Update shows as a
                    // prompt; nothing further is downloaded.
                    mflag = EUpdateFlag.eUpdateApk;
                }
            };
            serverVersionParam.Add(serverVersionHandleFinishDown);
            StartCoroutine("_downLoad", serverVersionParam);
            // The method returns right after starting; the work continues in the _downLoad
            // callbacks.
            yield return null;
        }

        /// <summary>
        /// 将版本号码文件转换为类
        /// </summary>
        private void parseVersionFile(string text, ref VersionFile file)
        {
            // Needs at least six '|' fields; fields 3 and 4 are skipped.
            file.mText = text;
            string[] _strs = text.Split('|');
            file.mServerVersionFileIP = _strs[0];
            file.mServerIncrementPackIP = _strs[1];
            file.mVersion = _strs[2];
            file.mForceUpdateURL = _strs[5];
        }

        /// <summary>
        /// 检测版本
        /// </summary>
        private EUpdateFlag CheckVersion(VersionFile local, VersionFile server)
        {
            // Versions have four dot-separated numeric parts, and both must have all four.
            string[] _localVersion = local.mVersion.Split('.');
            string[] _serverVersion = server.mVersion.Split('.');

            int _local1 = Convert.ToInt32(_localVersion[0]);
            int _local2 = Convert.ToInt32(_localVersion[1]);
            int _local3 = Convert.ToInt32(_localVersion[2]);
            int _local4 = Convert.ToInt32(_localVersion[3]);

            int _server1 = Convert.ToInt32(_serverVersion[0]);
            int _server2 = Convert.ToInt32(_serverVersion[1]);
            int _server3 = Convert.ToInt32(_serverVersion[2]);
            int _server4 = Convert.ToInt32(_serverVersion[3]);

            //第一个大版本号判断
            if (_server1 > _local1 || (_server1 == _local1 && _server2 > _local2))
            {//强制更新
                return EUpdateFlag.eUpdateApk;
            }
            else if (_server1 == _local1 && _server2 == _local2)
            {//需要增量包                                
                if (_server3 > _local3 || (_server3 == _local3 && _server4 > _local4))
                {//需要更新
                    return EUpdateFlag.eUpdateAsset;
                }
                else if (_server3 == _local3 && _server4 == _local4)
                {
                    return EUpdateFlag.eNotNeedUpdate;
                }
                else
                {
                    return EUpdateFlag.eNotNeedUpdate;
                }
            }
            else
            {//不需要更新
                return EUpdateFlag.eNotNeedUpdate;
            }
        }

        /// <summary>
        /// 开始下载资源
        /// </summary>
        private void downLoadAssets()
        {
            // An empty queue marks the download complete, and Update then builds the OBB.
            if (mUpdateAssets.Count <= 0)
            {
                mDownLoadComplete = true;
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500048));
                return;
            }

            string file = string.Empty;
            try
            {
                // Both lists lose their front entry together, so sizes stay aligned with names.
                file = mUpdateAssets[0];
                mUpdateAssets.RemoveAt(0);
                mCurrentDownLoadCount++;
                mCurDownLoadAssetBytes = mUpdateAssetsSize[0];
                mUpdateAssetsSize.RemoveAt(0);
            }
            catch (Exception ex)
            {
                mCurError = ex.Message;
            }

            string url = ServerRootPahtCareVersion + "/" + file;
            List<object> param = new List<object>();
            param.Add(url);
            // Pieces download one after another: this callback saves the piece, adds its size to
            // the finished total and calls downLoadAssets for the next one. A failed save stops
            // the chain, since ReplaceLocalRes has already shown the disk-full box.
            HandleFinishDownload finishFun = delegate()
            {
                //保存下载文件，失败时流程暂停
                if (!ReplaceLocalRes(file, mCurWWW.bytes))
                {
                    mCurWWW.Dispose();
                    mCurWWW = null;
                    return;
                }
                //获取已经下载的数量
                mCurrentDownLoadBytes += mCurDownLoadAssetBytes;
                mCurDownLoadAssetProgress = 0;
                mCurWWW.Dispose();
                mCurWWW = null;
                downLoadAssets();                
            };
            param.Add(finishFun);
            StartCoroutine("_downLoad", param);
        }

        /// <summary>
        /// 替换本地资源
        /// </summary>
        private bool ReplaceLocalRes(string file, byte[] data)
        {
            // Returns false only when an IOException occurs while writing the piece or its marker.
            bool re = true;

            string absPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file);
            FileStream completeFile = null;
            FileStream writeAbsCompleteFile = null;
            try
            {
                CheckFolder(getPath(absPath));
                completeFile = new FileStream(absPath, FileMode.Create);
                completeFile.Write(data, 0, data.Length);
                completeFile.Flush();
                // The empty "_complete" marker is created only after the data has been written and
                // flushed. A piece interrupted earlier therefore lacks the marker and is queued
                // again by GetNeedDownLoadSubOBBFile.
                writeAbsCompleteFile = new FileStream(absPath + "_complete", FileMode.Create);
            }
            catch (IOException ex)
            {                
                Debug.LogWarning(ex.ToString());
                re = false;
                DiskFullOper();
            }
            finally
            {
                if (completeFile != null)
                    completeFile.Close();
                if (writeAbsCompleteFile != null)
                    writeAbsCompleteFile.Close();
            }

            return re;
        }

        /// <summary>
        /// 磁盘满出错处理
        /// </summary>
        private void DiskFullOper()
        {
            // The latch makes the box appear once, however many failures follow.
            if (mDiskFullOperHandle)
                return;
            GameObject msgBoxObj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            // The box is placed at panel depth 20, and clicking its button quits.
            // StopAllCoroutines halts any download in progress.
            msgBoxObj.GetComponent<UIPanel>().depth = 20;
            msgBoxObj.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500020);
            SetLableWhitShadow(msgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            AddChild(GameObject.Find("UI Root"), msgBoxObj);
            UIEventListener uiListener = UIEventListener.Get(msgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject);
            uiListener.onClick += ExitGame;
            StopAllCoroutines();
            mDiskFullOperHandle = true;
        }

        /// <summary>
        /// 游戏出现错误
        /// </summary>
        private void GameErrorOper()
        {
            // Same flow as DiskFullOper, with its own latch and a panel depth of 40.
            if (mGameErrorOperHandle)
                return;
            GameObject msgBoxObj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            UIPanel uiPanel = msgBoxObj.GetComponent<UIPanel>();
            uiPanel.depth = 40;
            msgBoxObj.transform.Find(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500021);
            SetLableWhitShadow(msgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));            
            AddChild(GameObject.Find("UI Root"), msgBoxObj);
            UIEventListener uiListener = UIEventListener.Get(msgBoxObj.transform.Find(mMsgBoxConfirmButton).gameObject);
            uiListener.onClick += ExitGame;
            StopAllCoroutines();
            mGameErrorOperHandle = true;
        }

        private void ExitGame(GameObject obj)
        {
            Application.Quit();
        }

        /// <summary>
        /// 下载主方法
        /// </summary>
        private IEnumerator _downLoad(object param)
        {
            // param must be a List<object> holding [0] the URL string and [1] a
            // HandleFinishDownload callback.
            mCurrentDownLoadParam = param;
            List<object> paramList = param as List<object>;

            string url = paramList[0] as string;
            HandleFinishDownload finishFun = paramList[1] as HandleFinishDownload;
            // Starts the stall timer that Update watches while the request is in flight.
            mCurWWW = new WWW(checkUrl(url));
            BeginCount_yield_return_www_Time();
            yield return mCurWWW;
            EndCount_yield_return_www_Time();
            // If Update already nulled mCurWWW for a stall or error, neither branch runs and
            // Update's retry handles recovery.
            if (mCurWWW != null && mCurWWW.error != null
                && !string.IsNullOrEmpty(mCurWWW.error))
            {
                mCurError = mCurWWW.error;
                mCurWWW.Dispose();
                mCurWWW = null;
                mNeedRetryDownLoad = true;
            }
            else if (mCurWWW != null)
            {
                mContinueDownLoadSameAssetTime = 0;
                // The parameter is cleared before the callback runs, because the callback may
                // start the next download, which stores its own parameter.
                mCurrentDownLoadParam = null;
                if (finishFun != null)
                    finishFun();
            }

        }

        /// <summary>
        /// 将URL中的<空格>转换成<%20>
        /// </summary>
        private string checkUrl(string url)
        {
            // Only spaces are encoded: "a b/c d" becomes "a%20b/c%20d".
            StringBuilder str_builder = new StringBuilder(url.Length * 2);
            for (int i = 0; i < url.Length; ++i)
            {
                char ch = url[i];
                if (ch == ' ')
                {
                    str_builder.Append("%20");
                }
                else
                {
                    str_builder.Append(url[i]);
                }
            }
            return str_builder.ToString();
        }

        /// <summary>
        /// 开始yield return wwww倒计时
        /// </summary>
        private void BeginCount_yield_return_www_Time()
        {
            // Update reads this flag to count stall time.
            mCountYieldReturnWWW = true;            
            mYieldReturnWWWWaitTimeDelta = 0f;
        }

        /// <summary>
        /// 停止yield return wwww倒计时
        /// </summary>
        private void EndCount_yield_return_www_Time()
        {
            mCountYieldReturnWWW = false;
            mYieldReturnWWWWaitTimeDelta = 0f;
        }

        /// <summary>
        /// 解析MD5文件
        /// </summary>
        public static void parseFileSize(string text, ref FileSize file)
        {
            // Each child element of the root gives one entry: fpath as the key and size as an int.
            // <r><f fpath="x" size="10"/></r> gives {x:10}.
            file.mText = text;
            //读取XML
            XmlDocument xml = new XmlDocument();
            // No external resolver is used, so DTDs and external entities are not fetched.
            xml.XmlResolver = null;
            xml.LoadXml(text);

            XmlElement root = xml.DocumentElement;
            var enumerator = root.GetEnumerator();
            while (enumerator.MoveNext())
            {
                XmlElement element = enumerator.Current as XmlElement;
                // A repeated fpath makes Dictionary.Add throw.
                file.mSize.Add(element.GetAttribute("fpath"), Convert.ToInt32(element.GetAttribute("size")));
            }
        }

        /// <summary>
        /// 获取需要下载的Assetbundle,文件大小和文件名
        /// </summary>
        /// PlayerSettings.persistentDataPath/files/assetbundles/playersettings.assetbundle
        public static void GetNeedDownLoadSubOBBFile(FileSize server, List<string> update, List<int> updateSize, ref int allNeedDownLoadBytes)
        {
            // Results are appended to the given lists and the byte total is added to, so callers
            // pass fresh lists and a zeroed total.
            foreach (var file in server.mSize)
            {
                string absPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key);
                // A piece counts as present only when both its file and its "_complete" marker
                // exist.
                if (!File.Exists(absPath) || !File.Exists(absPath + "_complete"))
                {
                    update.Add(file.Key);
                    allNeedDownLoadBytes += server.mSize[file.Key];
                    updateSize.Add(server.mSize[file.Key]);
                }
            }
        }
        
        /// <summary>
        /// 获取一个路径中的文件名
        /// </summary>
        public static string getFileName(string filePath, bool suffix)
        {
            // Backslashes are treated as slashes. Without the suffix the result is the text
            // between the last '/' and the last '.', so "a\\b/c.txt" gives "c"; with the suffix it
            // gives "c.txt".
            if (suffix == false)
            {//不带后缀
                string path = filePath.Replace("\\", "/");
                int startPos = path.LastIndexOf("/");
                int endPos = path.LastIndexOf(".");
                if (startPos == -1)
                    throw (new Exception("can not find .!!!"));
                if (endPos == -1)
                    throw (new Exception("can not find /!!!"));

                return path.Substring(startPos + 1, endPos - startPos - 1);
            }
            else
            {
                string path = filePath.Replace("\\", "/");
                int startPos = path.LastIndexOf("/");
                if (startPos == -1)
                    throw (new Exception("can not find /!!!"));

                return path.Substring(startPos + 1, path.Length - startPos - 1);
            }
        }

        /// <summary>
        /// 检测路径文件夹是否存在 ，不存在就创建
        /// </summary>
        public static void CheckFolder(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        /// <summary>
        /// LaunchAC/III/OCL/files/settings.assetbundle
        /// </summary>
        public static string getPath(string filePath)
        {
            // Returns everything before the last slash: "x/y/z.bin" gives "x/y".
            string path = filePath.Replace("\\", "/");
            int startPos = path.LastIndexOf("/");
            if (startPos == -1)
                throw (new Exception("can not find /!!!"));

            return path.Substring(0, startPos);
        }

        /// <summary>
        /// 设置标签文字
        /// </summary>
        public static void SetLableWhitShadow(GameObject parent, string path, string shadowName, string text)
        {
            // Finds the label by path under parent's transform.
            UILabel lable = parent.transform.Find(path).GetComponent<UILabel>();
            lable.text = text;
        }

        public static void SetLableWhitShadow(string path, string shadowName, string text)
        {
            // GameObject.Find searches the whole scene by name and only returns active objects.
            UILabel lable = GameObject.Find(path).GetComponent<UILabel>();
            lable.text = text;
        }

        public static void AddChild(GameObject parent, GameObject child)
        {
            // Resets local position to the origin and local scale to one, so the child sits at the
            // parent's origin at its native size.
            child.transform.parent = parent.gameObject.transform;
            child.transform.localPosition = new Vector3(0f, 0f, 0f);
            child.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        static public string compressedKey = "LZAMCompressed";
        delegate void HandleFinishDownload();
        internal byte[] LoadFile(string filename, ref XmlDocument xmlheader, byte[] allData)
        {
            // Both separators split the name. "a/b.txt" becomes the XPath
            // /AllText/Directory[@Name="a"]/File[@Name="b.txt"].
            string[] dirs = filename.Split('\\', '/');
            string fileSearch = "/File[@Name=\"" + dirs[dirs.Length - 1] + "\"]";
            string dirSearch = "/AllText";
            for (int i = 0; i < dirs.Length - 1; i++)
            {
                dirSearch += "/Directory[@Name=\"" + dirs[i] + "\"]";
            }
            // Returns null when the header has no node for that path.
            XmlNode fileNode = xmlheader.SelectSingleNode(dirSearch + fileSearch);
            if (null == fileNode)
            {
                return null;
            }
            int startPos = Convert.ToInt32(fileNode.Attributes["StartPos"].Value);
            int length = Convert.ToInt32(fileNode.Attributes["Length"].Value);
            // The node's StartPos and Length select a slice of allData; a range past the end is
            // logged and returns null.
            if (allData.Length < startPos + length)
            {
                string error = string.Format("{0}, {1}-{2}, out of range", filename, startPos, length);
                Debug.LogError(error);
                return null;
            }

            byte[] fileData = new byte[length];
            Array.Copy(allData, startPos, fileData, 0, length);

            return fileData;
        }
    }
}
