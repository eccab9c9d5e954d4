/*
 * Remembers the file names already requested from the file server so the same file is not recorded
 * twice. AddItem compares by file name only and returns false on a repeat, and Clear empties the
 * record.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 下載紀錄器
/// 紀錄已經往FileServer送過request下載檔案
/// </summary>
public class DownloadingRecorder
{
    private List<string> _items;

    public DownloadingRecorder()
    {
        _items = new List<string>();
    }

    public bool AddItem(DownloadingProcess item)
    {
        string path = item.Info.FileName;
        if (_items.Contains(path))
        {
            CommonFunction.DebugMsg("重複紀錄下載檔案 : " + path);
            return false;
        }

        _items.Add(path);

        return true;
    }

    public int ItemNum
    {
        get { if (_items == null) return 0; else return _items.Count; }
    }

    /// <summary>
    /// 清單清空
    /// </summary>
    public void Clear()
    {
        _items.Clear();
    }
}
