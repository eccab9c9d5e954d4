/*
 * Tracks one file download described by a DownloadInfo: a WWW request does the transfer, and the
 * result goes to the info's OnLoaded callback. Start and finish times encode the state: a start
 * time of 0 means not yet handled, a positive start time with no finish time means running, and a
 * finish time means done. IsDone is what records the finish time, so the state only advances while
 * callers poll it. GetErrorType turns the request's error text into a category, and
 * FreeWWWComponent releases the request.
 */
using UnityEngine;
using System;
using System.IO;

public class DownloadingProcess
{    
    private DownloadInfo _info;
    private WWW _wwwComponent;
    private float _startDownloadingTime;
    private float _finishDownloadingTime;
    private WWWErrorType _errorType = WWWErrorType.None;
    /// <summary>
    /// Chooses how FreeWWWComponent unloads a downloaded bundle; values other than UnloadUnuse and
    /// UnloadAll leave the bundle open.
    /// </summary>
    AssetbundleReleaseType releaseFunction;

    public DownloadingProcess(DownloadInfo info)
    {
        _info = info;
        _startDownloadingTime = 0f;
        _finishDownloadingTime = 0f;
    }
    public DownloadingProcess(DownloadInfo info, AssetbundleReleaseType releaseFunc) : this(info)
    {
        releaseFunction = releaseFunc;
    }
    public int Priority
    {
        // Returns 0 if reading the priority throws.
        get { try { return _info.Priority; } catch { return 0; } }
        set { _info.Priority = value; }
    }

    public bool IsWorking
    {
        get
        {
            // True once the process has started and before IsDone has recorded a finish time.
            if (_startDownloadingTime > 0.0f && _finishDownloadingTime == 0f)
            {
                return true; /// 真正處理中        
            }
            return false;
        }
    }

    public int VersionNumber
    { 
        get { return Info.Version; }
    }


    /// <summary>
    /// 是否處理過，已經開始下載了
    /// </summary>
    public bool AlreadyWorked
    { 
        get 
        {
            if (_startDownloadingTime > 0.0f)
            {
                return true; /// 真正處理中        
            }

            return false; 
        } 
    } 

    /// <summary>
    /// 設定處理中的flag(起始下載時間)
    /// </summary>
    public void SetHandlingFlag()
    {
        // The extra second keeps the mark above zero even when Time.time is 0, because zero means
        // not started.
        _startDownloadingTime = 1.0f + Time.time;
    }
    /// <summary>
    /// 起始下載
    /// </summary>
    public void Work()
    {
        CommonFunction.DebugMsg( " 下載開始  Work() : " + URL);
        // The request starts when the WWW is constructed; URL carries a fresh time stamp every
        // time it is read.
        _wwwComponent = new WWW(URL);
    }
    
    /// <summary>
    /// 判斷下載是否完成
    /// </summary>
    public bool IsDone
    {
        get
        {
            try
            {
                // Once a finish time is recorded, the process stays done.
                if (CommonFunction.ValueEqual(_finishDownloadingTime, 0.0f) == false)
                {
                    return true; /// 已經完成
                }

                if (_wwwComponent == null)
                {
                    /// AccessFailed, 無法讀取WebFileServer
                    return false; 
                }
                
                if (_wwwComponent.isDone == false)
                {
                    return false;
                }               

                // A request with no error counts as finished only at full progress; a failed one
                // counts as finished as soon as WWW reports done.
                if (string.IsNullOrEmpty(_wwwComponent.error) == true && CommonFunction.ValueEqual(1.0f, _wwwComponent.progress) == false)
                {
                    return false; 
                }

                // The first true result stamps the finish time, which IsWorking then reads.
                _finishDownloadingTime = Time.time;
                return true;
            }
            catch (System.Exception e)
            {
                CommonFunction.DebugError("ResourceProcess.IsDone, " + e.Message);
                return false;
            }
        }
    }

    public DownloadInfo Info
    { 
        get { return _info; } 
    }

    /// <summary>
    /// 取得下載程序的錯誤狀態
    /// </summary>
    public WWWErrorType GetErrorType
    {
        get
        {
            try
            {
                // Null and empty error text both mean success; text containing "404" or "Couldn't
                // open file" maps to NotFound, and any other text, or no request at all, maps to
                // AccessFailed.
                if (_wwwComponent == null)
                {
                    /// AccessFailed, 無法讀取WebFileServer
                    _errorType = WWWErrorType.AccessFailed;
                }
                else if (_wwwComponent.error == null)
                {
                    _errorType = WWWErrorType.None;
                }
                else if (_wwwComponent.error == string.Empty)
                {
                    _errorType = WWWErrorType.None;
                }
                else if (_wwwComponent.error.Contains("404"))
                {
                    _errorType = WWWErrorType.NotFound;
                }
                else if (_wwwComponent.error.Contains("Couldn't open file"))
                {
                    _errorType = WWWErrorType.NotFound;
                }                
                else
                {
                    _errorType = WWWErrorType.AccessFailed;
                }
            }
            catch
            {
                _errorType = WWWErrorType.AccessFailed;
            }

            return _errorType;
        }
    }

    /// <summary>
    /// WWW Component
    /// 取出下載來的檔案內容
    /// </summary>
    public WWW WWWComponent
    {
        get { return _wwwComponent; }
    }

    /// <summary>
    /// 釋放WWWComponent
    /// </summary>
    public void FreeWWWComponent()
    {
        try
        {
            if (_wwwComponent == null)
            {
                return;
            }

            // A bundle is released only after an error-free download, using the mode given at
            // construction.
            if (_wwwComponent.error == null)
            {
                /// 檢查有load進來的assetbundle是否有用WWW.Unload(true)來釋放物件
                if (_wwwComponent.assetBundle != null)
                {
                    switch (releaseFunction)
                    {
                        case AssetbundleReleaseType.UnloadUnuse:
                            _wwwComponent.assetBundle.Unload(false);
                            break;
                        case AssetbundleReleaseType.UnloadAll:
                            _wwwComponent.assetBundle.Unload(true);
                            break;
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            CommonFunction.DebugWarning(string.Format("try to unload assetbundle {0} error!!\n{1}\n{2}", _wwwComponent.url, e.Message, e.StackTrace));
        }
        finally
        {
            // Dispose runs only when there was no error, but the reference is always dropped, so
            // later calls return at once.
            if (_wwwComponent != null &&
                string.IsNullOrEmpty(_wwwComponent.error) == true)
            {
                _wwwComponent.Dispose();
            }
            _wwwComponent = null;
        }
    }

    public string URL
    { 
        get { return _info.RootPath + RelatedPath; } 
    }

    public string RelatedPath
    { 
        get { return GetRelatedPath(_info.FileName); } 
    }

    /// <summary>
    /// 加上版控時間的 filename
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static string GetRelatedPath(string fileName)
    { 
        // Appends the current time as a query value so each request URL differs: "a.unity3d"
        // becomes "a.unity3d?tizfile=" followed by the ToBinary number. URL and RelatedPath
        // recompute it on every read.
        return fileName + string.Format("?tizfile={0}", System.DateTime.Now.ToBinary()); 
    }

    /// <summary>
    /// 作品已經下載完成，要通知call方檔案已經下載完成了
    /// </summary>
    public void NotifyCallers()
    {
        // Without OnLoaded the outcome is only logged as an error, and no caller is told.
        if (Info.OnLoaded == null)
        {
            CommonFunction.DebugError("Info.OnLoaded == null");
            return;
        }

        /// 下載完成事件通知
        Info.OnLoaded(WWWComponent, GetErrorType, Info);
    }

    /// <summary>
    /// 取得不包含副檔名的檔名
    /// </summary>
    public string NoExtFileName
    {
        get
        {
            return Path.GetFileNameWithoutExtension(_info.FileName);
        }
    }

    public void SetVersion(int version)
    {
        _info.Version = version;
    }
}
