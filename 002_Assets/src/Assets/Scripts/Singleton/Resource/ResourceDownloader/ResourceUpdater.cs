/*
 * Updates the game's files on a coroutine hosted by ResourceCenter. It fetches the file server
 * list and the remote file list from rootUrl, then queues one download for each listed file that
 * is not already current on disk. It runs up to MAX_WORKING downloads at once, highest priority
 * first. Each downloaded file is written under LocalGameFilePath and its entry is put into the
 * caller's local dictionary, which is saved to LocalUpdateInfoPath at the end. Failed downloads
 * are queued again with a lower priority until RETRY_COUNT is exceeded. All state is static and is
 * reset by UpdateFile, so only one update runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// 遊戲檔案更新: 讀取檔案伺服器的清單, 下載版本不同的檔案, 寫回本地的 update_info.xml
/// </summary>
public static class ResourceUpdater
{
    private const int RETRY_COUNT = 3;
    private const int MAX_WORKING = 4;

    private static bool _isUpdating = false;
    /// <summary>
    /// Holds the ResourceCenter found at start. If that object is destroyed, Unity's null
    /// comparison makes IsUpdating false, so a new UpdateFile can start.
    /// </summary>
    private static ResourceCenter _host;
    private static List<Action> _finishActions = new List<Action>();
    private static List<DownloadingProcess> _waiting = new List<DownloadingProcess>();
    private static List<DownloadingProcess> _working = new List<DownloadingProcess>();
    /// <summary>
    /// Only processes that AddItem accepts are queued and registered in _remoteFiles.
    /// </summary>
    private static DownloadingRecorder _recorder = new DownloadingRecorder();
    /// <summary>
    /// This is the caller's own dictionary, keyed by lower-cased Name. It is changed in place as
    /// files arrive.
    /// </summary>
    private static Dictionary<string, FileListInfoGenerator.FileInfoData> _localFiles;
    /// <summary>
    /// Keyed by DownloadInfo.FileName, which is the RelatedPath without its leading '/'.
    /// OnFileLoaded uses it to find a download's list entry.
    /// </summary>
    private static Dictionary<string, FileListInfoGenerator.FileInfoData> _remoteFiles = new Dictionary<string, FileListInfoGenerator.FileInfoData>();
    private static Dictionary<string, int> _retryCount = new Dictionary<string, int>();

    public static int UpdatingFileCount
    {
        // Counts both queued and running downloads. The main loop in Updating runs until this
        // reaches zero.
        get { return _waiting.Count + _working.Count; }
    }

    public static bool IsUpdating
    {
        get { return _isUpdating && _host != null; }
    }

    public static void AddFinishAction(Action action)
    {
        if (!_finishActions.Contains(action))
        {
            _finishActions.Add(action);
        }
    }

    public static void DelFinishAction(Action action)
    {
        _finishActions.Remove(action);
    }

    /// <summary>
    /// 開始更新 (非同步, 在 ResourceCenter 上執行; 它被銷毀時更新也結束): localFiles 會被更新為下載後的清單
    /// </summary>
    public static void UpdateFile(string rootUrl, Dictionary<string, FileListInfoGenerator.FileInfoData> localFiles)
    {
        if (IsUpdating)
        {
            return;
        }
        _isUpdating = true;
        _localFiles = localFiles;
        _host = (ResourceCenter)UnityEngine.Object.FindObjectOfType(typeof(ResourceCenter));
        _waiting.Clear();
        _working.Clear();
        _recorder.Clear();
        _remoteFiles.Clear();
        _retryCount.Clear();

        // A null result means no coroutine was started. Finish clears the flag and runs the finish
        // actions so that listeners are not left waiting.
        if (ResourceCenter.Instance_StartCoroutine(Updating(rootUrl)) == null)
        {
            Finish();
        }
    }

    private static IEnumerator Updating(string rootUrl)
    {
        string hostListText = null;
        string fileListText = null;
        // The two fetches run one after the other, each waiting for its download. A failed fetch
        // leaves its text null.
        yield return Fetch(rootUrl, ResourceCenter.DIR_XML + ResourceCenter.FILENAME_XML_FILESERVERLIST + ResourceCenter.EXT_XML, text => hostListText = text);
        yield return Fetch(rootUrl, ResourceCenter.FILEPATH_XML_UPDATEINFO, text => fileListText = text);

        FileListInfoGenerator.FileInfoData[] remoteList = null;
        if (!string.IsNullOrEmpty(fileListText))
        {
            remoteList = DataUtility.DeserializeObject<FileListInfoGenerator.FileInfoData[]>(fileListText);
        }
        // Without a usable file list the update ends here. The local list is not saved in this
        // case.
        if (remoteList == null)
        {
            CommonFunction.DebugError("ResourceUpdater: no file list from " + rootUrl);
            Finish();
            yield break;
        }

        ResourceProviderDispatcher dispatcher = new ResourceProviderDispatcher();
        dispatcher.SetConfig(GetHostList(rootUrl, hostListText));

        foreach (FileListInfoGenerator.FileInfoData data in remoteList)
        {
            // Entries marked Lost are never downloaded, and neither are entries IsCurrent accepts.
            if (data.FileState == FileListInfoGenerator.eFileDataState.Lost || IsCurrent(data))
            {
                continue;
            }
            DownloadInfo info = new DownloadInfo();
            info.RootPath = dispatcher.Find(data.Name, data.Version).RootPath;
            // For example, "/bundle/a" becomes "bundle/a", and that is also the key used in
            // _remoteFiles.
            info.FileName = data.RelatedPath.TrimStart('/');
            info.Version = data.Version;
            info.OnLoaded = OnFileLoaded;
            DownloadingProcess process = new DownloadingProcess(info, AssetbundleReleaseType.UnloadAll);
            if (_recorder.AddItem(process))
            {
                _remoteFiles[info.FileName] = data;
                _waiting.Add(process);
            }
        }

        while (UpdatingFileCount > 0)
        {
            // Sorts in descending order of priority, so a retry (its priority lowered) falls
            // behind a fresh file of equal priority.
            _waiting.Sort((a, b) => b.Priority.CompareTo(a.Priority));
            while (_working.Count < MAX_WORKING && _waiting.Count > 0)
            {
                DownloadingProcess process = _waiting[0];
                _waiting.RemoveAt(0);
                process.SetHandlingFlag();
                process.Work();
                _working.Add(process);
            }
            // Waits one frame before checking which downloads have finished.
            yield return null;
            // Iterates backwards so that RemoveAt does not skip entries.
            for (int i = _working.Count - 1; i >= 0; i--)
            {
                DownloadingProcess process = _working[i];
                if (process.IsDone)
                {
                    _working.RemoveAt(i);
                    // Retries queued by OnFileLoaded go into _waiting and keep UpdatingFileCount
                    // above zero, so the outer loop picks them up.
                    process.NotifyCallers();
                    Free(process);
                }
            }
        }

        // Files that failed keep their old entries, so the saved list still marks them as out of
        // date for the next update.
        SaveFileList();
        Finish();
    }

    private static IEnumerator Fetch(string rootUrl, string fileName, Action<string> onText)
    {
        DownloadInfo info = new DownloadInfo();
        info.RootPath = rootUrl;
        info.FileName = fileName;
        info.OnLoaded = (www, error, i) =>
        {
            if (error == WWWErrorType.None)
                onText(www.text);
            else
                CommonFunction.DebugWarning(string.Format("ResourceUpdater: {0} {1} {2}", error, i.FileName, www != null ? www.error : ""));
        };
        DownloadingProcess process = new DownloadingProcess(info, AssetbundleReleaseType.UnloadAll);
        process.SetHandlingFlag();
        process.Work();
        while (!process.IsDone)
        {
            yield return null;
        }
        process.NotifyCallers();
        Free(process);
    }

    /// <summary>
    /// 釋放下載: 只有 assetbundle 需要 Unload (其他檔案不是 assetbundle)
    /// </summary>
    private static void Free(DownloadingProcess process)
    {
        // Only names ending in the asset bundle extension are freed this way.
        if (process.Info.FileName.EndsWith(ResourceCenter.EXT_ASSETBUNDLE))
        {
            process.FreeWWWComponent();
        }
    }

    /// <summary>
    /// 檔案伺服器清單; 相對路徑以更新網址為基準, 沒有清單時使用更新網址
    /// </summary>
    private static FileServerGroup GetHostList(string rootUrl, string text)
    {
        FileServerGroup group = string.IsNullOrEmpty(text) ? null : DataUtility.DeserializeObject<FileServerGroup>(text);
        // Falls back to a single GameFile host named after rootUrl when the list is missing, can't
        // be read, or has no GameFile host.
        if (group == null || !group.ServerList.Exists(h => h.Kind == FileHostKind.GameFile))
        {
            group = new FileServerGroup();
            FileHostInfo host = new FileHostInfo();
            host.Name = rootUrl;
            host.Kind = FileHostKind.GameFile;
            group.ServerList.Add(host);
        }
        foreach (FileHostInfo host in group.ServerList)
        {
            // An absolute RootPath is kept. A relative one is resolved against rootUrl, and a null
            // one becomes rootUrl itself.
            host.RootPath = new Uri(new Uri(rootUrl), host.RootPath ?? string.Empty).ToString();
        }
        return group;
    }

    private static bool IsCurrent(FileListInfoGenerator.FileInfoData data)
    {
        FileListInfoGenerator.FileInfoData local;
        // A file counts as current only if its lower-cased name is known, its version matches
        // exactly and the file exists on disk. A version that differs in either direction triggers
        // a download.
        return _localFiles.TryGetValue(data.Name.ToLower(), out local) && local.Version == data.Version &&
            File.Exists(ResourceCenter.LocalGameFilePath + local.RelatedPath);
    }

    private static void OnFileLoaded(WWW www, WWWErrorType error, DownloadInfo info)
    {
        FileListInfoGenerator.FileInfoData data = _remoteFiles[info.FileName];
        if (error == WWWErrorType.None)
        {
            string path = ResourceCenter.LocalGameFilePath + data.RelatedPath;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                byte[] bytes = www.bytes;
                File.WriteAllBytes(path, bytes);
                // Size is set to the bytes actually received. The remote entry then replaces the
                // local one.
                data.Size = bytes.Length;
                _localFiles[data.Name.ToLower()] = data;
            }
            catch (Exception e)
            {
                // A write failure is logged and not retried, and the local entry keeps its old
                // version.
                CommonFunction.DebugError("ResourceUpdater: can't write " + path + ", " + e.Message);
            }
            return;
        }

        int count;
        _retryCount.TryGetValue(info.FileName, out count);
        // The count rises on each failure. With RETRY_COUNT 3, failures one to three requeue the
        // file and the fourth gives up, which makes four attempts in all.
        _retryCount[info.FileName] = ++count;
        if (count <= RETRY_COUNT)
        {
            CommonFunction.DebugWarning(string.Format("ResourceUpdater: retry {0} ({1}) {2}", info.FileName, error, count));
            // Changes the shared DownloadInfo, so each retry sorts lower than the one before.
            info.Priority--;
            _waiting.Add(new DownloadingProcess(info, AssetbundleReleaseType.UnloadAll));
        }
        else
        {
            CommonFunction.DebugError(string.Format("ResourceUpdater: download failed {0} ({1})", info.FileName, error));
        }
    }

    private static void SaveFileList()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ResourceCenter.LocalUpdateInfoPath));
            using (StreamWriter writer = new StreamWriter(ResourceCenter.LocalUpdateInfoPath))
            {
                // Writes the dictionary's values as an array, in the dictionary's enumeration
                // order.
                new XmlSerializer(typeof(FileListInfoGenerator.FileInfoData[])).Serialize(writer, new List<FileListInfoGenerator.FileInfoData>(_localFiles.Values).ToArray());
            }
        }
        catch (Exception e)
        {
            CommonFunction.DebugError("ResourceUpdater: can't write " + ResourceCenter.LocalUpdateInfoPath + ", " + e.Message);
        }
    }

    private static void Finish()
    {
        _isUpdating = false;
        // Iterates over a copy, so an action may call DelFinishAction on itself.
        foreach (Action action in new List<Action>(_finishActions))
        {
            action();
        }
    }
}
