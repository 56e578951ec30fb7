/*
 * Reports update network problems with a GET request to a URL read from the version text. The WWW
 * object is never kept, so the server's reply and any failure go unseen. Nothing is sent until
 * that URL has been parsed.
 */
using System.Collections.Generic;
using UnityEngine;

//把更新过程中的网络问题上报到版本文件第4段的地址
public class CommonInfoUpload
{
    private static string mUpLoadUrl = null;
    private static List<string> mLongConnectUrls = new List<string>();

    public static void ParseUpLoadUrlFromVersionFile(string text)
    {
        // Text with fewer than four |-separated fields throws here.
        mUpLoadUrl = text.Split('|')[3];
    }

    public static void BadConnect(string msg)
    {
        UpLoad("BadConnect", msg);
    }

    //下载卡住时每帧都会调用 每个url只上报一次
    public static void LongConnect(string url)
    {
        if (mLongConnectUrls.Contains(url))
            return;
        mLongConnectUrls.Add(url);
        UpLoad("LongConnect", url);
    }

    private static void UpLoad(string type, string msg)
    {
        if (string.IsNullOrEmpty(mUpLoadUrl))
            return;
        new WWW(mUpLoadUrl + "?type=" + type + "&msg=" + WWW.EscapeURL(msg));
    }
}
