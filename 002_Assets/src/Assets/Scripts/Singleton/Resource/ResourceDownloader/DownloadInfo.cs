using System;
using UnityEngine;

/// <summary>
/// 一個下載請求: 檔案伺服器根路徑, 檔名, 版本, 完成事件
/// </summary>
public class DownloadInfo
{
    public string RootPath;
    public string FileName;
    public Action<WWW, WWWErrorType, DownloadInfo> OnLoaded;

    public int Priority { get; set; }
    public int Version { get; set; }
}
