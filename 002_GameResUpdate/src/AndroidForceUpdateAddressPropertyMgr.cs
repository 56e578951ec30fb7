/*
 * Builds a dictionary from SDK name to URL out of a UTF-8 stream, all in the constructor. Closing
 * the reader there also closes the caller's stream. GetURL afterwards only looks names up.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

//强制更新地址表 每行: SdkName<TAB>apk下载地址
public class AndroidForceUpdateAddressPropertyMgr
{
    private Dictionary<string, string> addressList = new Dictionary<string, string>();

    public AndroidForceUpdateAddressPropertyMgr(Stream s)
    {
        StreamReader sr = new StreamReader(s, Encoding.UTF8);
        string line;
        while ((line = sr.ReadLine()) != null)
        {
            char[] delimiterChars = { '\t' };
            // Runs of tabs count as one separator, so "a\t\tb" maps a to b. Extra columns are
            // ignored, and a repeated name keeps the URL from its last line.
            string[] words = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            if (words.Length < 2)
                continue;

            addressList[words[0]] = words[1];
        }
        sr.Close();
    }

    /// <summary>
    /// 返回该SDK的下载地址 没有则返回null
    /// </summary>
    public string GetURL(string sdkName)
    {
        string url;
        return addressList.TryGetValue(sdkName, out url) ? url : null;
    }
}
