/*
 * Plain holders for update data: MD5File starts with empty per-path MD5 and size maps beside its
 * raw text and bytes, and VersionFile carries the version string and server addresses as text.
 */
using System.Collections.Generic;

namespace GameResUpdate
{
    public class MD5File
    {
        public string mText;
        public byte[] mBytes;
        public Dictionary<string, string> mPathMD5;
        public Dictionary<string, int> mSize;
        public MD5File()
        {
            mPathMD5 = new Dictionary<string, string>();
            mSize = new Dictionary<string, int>();
        }
    }

    class VersionFile
    {
        public string mText;
        public string mServerVersionFileIP;
        public string mServerIncrementPackIP;
        public string mVersion;
        public string mForceUpdateURL;
    }
}
