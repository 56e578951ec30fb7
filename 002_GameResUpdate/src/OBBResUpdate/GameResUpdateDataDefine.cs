/*
 * Holds parsed update metadata: VersionFile keeps fields split from a '|'-separated version text,
 * and FileSize maps each piece path to its byte size along with the raw text it came from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBBResUpdate
{
    class VersionFile
    {
        //VersionFile 服务器文件路径 版本文件 到放置obb的文件夹目录下  用于检测版本 加载obb
        public string mText;
        public string mServerVersionFileIP;
        public string mServerIncrementPackIP;
        public string mVersion;
        public string mForceUpdateURL;
    }

    public class FileSize
    {
        public string mText;
        public Dictionary<string, int> mSize;

        public FileSize()
        {
            mSize = new Dictionary<string, int>();
        }
    }
}
