//更新流程标记 三个GameResUpdateMng共用
public enum EUpdateFlag
{
    /// <summary>
    /// It is listed first, so its value is 0, which is the default of any new field of this type.
    /// </summary>
    eNone,
    eNotNeedUpdate,
    eUpdateAsset,
    eUpdateApk,
    eDecompressAsset,
}
