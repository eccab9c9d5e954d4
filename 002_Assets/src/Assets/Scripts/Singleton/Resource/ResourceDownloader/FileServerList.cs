/*
 * Serializable list of file hosts; ResourceProviderDispatcher picks its GameFile host from it
 * using Kind and Order.
 */
using System.Collections.Generic;

/// <summary>
/// 檔案伺服器(FileServers)清單
/// </summary>
[System.Serializable]
public class FileServerGroup
{
    public List<FileHostInfo> ServerList = new List<FileHostInfo>();
}

/// <summary>
/// 檔案伺服器資訊
/// </summary>
[System.Serializable]
public class FileHostInfo
{
    public string RootPath;
    public string Name;
    public int Order;
    public FileHostKind Kind;
    public int PingValue;
}
