/*
 * Picks a display language once, mapping Chinese system locales to "SimplifiedChinese" and all
 * others to "English", then letting the twelfth line of user.txt override it. GetStr calls
 * GetLauStr on first use and builds a key-to-text cache from the tab-separated FontText resource,
 * using the column for that language. Later lookups come from the cache, so language changes after
 * the first lookup don't reload text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using UnityEngine;

public class FontTextPropertyMgr
{
    public static string mLanguage;
    /// <summary>
    /// Set after the first detection, even when reading user.txt failed, so the locale and file are
    /// checked only once.
    /// </summary>
    private static bool mCheckUserCfg = false;

    private static Dictionary<uint, string> propertyCfgList = null;

    public FontTextPropertyMgr()
    {
    }

    public static void GetLauStr()
    {
        if (!mCheckUserCfg)
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    mLanguage = "SimplifiedChinese";
                    break;
                default:
                    mLanguage = "English";
                    break;
            }
            Debug.Log("SYSTEM LANGUAGE :  " + FontTextPropertyMgr.mLanguage);
            try
            {
                string userCfgPathName = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientUserPersistentDataPath, "user.txt");

                if (File.Exists(userCfgPathName))
                {
                    StreamReader sr = new StreamReader(userCfgPathName);

                    // i goes from 1 to 11 before the test fails, skipping eleven lines, so the
                    // next read gets the twelfth; a shorter file yields null and keeps the
                    // locale-based choice.
                    int i = 1;
                    while (i++ < 12)
                        sr.ReadLine();
                    string line = sr.ReadLine();
                    if (line != null)
                        mLanguage = line;

                    sr.Close();
                }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.Message);
            }
            mCheckUserCfg = true;
        }
    }
    /// <summary>
    /// 根据键值返回当前语言的文本
    /// </summary>
    /// <returns></returns>
    public static string GetStr(uint key)
    {
        

        if (propertyCfgList == null)
        {
            propertyCfgList = new Dictionary<uint, string>();
            GetLauStr();
            TextAsset autotext = Resources.Load("SimplifiedChinese/FontText") as TextAsset;
            Stream s = new MemoryStream(autotext.bytes);
            StreamReader sr = new StreamReader(s, Encoding.UTF8); //读取文本信息  
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                char[] delimiterChars = { '\t' };
                // Empty fields are dropped, so consecutive tabs shift later columns left.
                string[] words = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                if (words.Length < 2)
                    continue;
                string Value = words[1];

                // Column 1 holds the Chinese text and column 2 the English; an English row with
                // only two fields, or any other language name, keeps column 1.
                switch (FontTextPropertyMgr.mLanguage)
                {
                    case "SimplifiedChinese":
                        if (words.Length >= 2)
                        {
                            Value = words[1];
                        }
                        break;
                    case "English":
                        if (words.Length >= 3)
                        {
                            Value = words[2];
                        }
                        break;
                }

                if (words.Length != 0)
                {

                    // Column 0 is parsed as the numeric key; a repeated key keeps the later row,
                    // and a literal backslash-n in the text becomes a newline.
                    propertyCfgList[Convert.ToUInt32(words[0])] = Value.Replace("\\n", "\n");//添加对应的dictionary
                }
                
            }
            sr.Close(); //文件关闭  
            sr.Dispose();
            s.Close();
            s.Dispose();
        }

        // Unknown keys return null.
        if (propertyCfgList.ContainsKey(key))
        {

            return propertyCfgList[key];
        }
        else
            return null;
    }
}
