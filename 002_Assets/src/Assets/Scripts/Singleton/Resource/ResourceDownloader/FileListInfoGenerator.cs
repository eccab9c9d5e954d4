/// <summary>
/// 檔案資訊清單 (update_info.xml) 的資料
/// </summary>
public class FileListInfoGenerator
{
    public enum eFileDataState
    {
        Normal,
        Lost,
    }

    /// <summary>
    /// 一個遊戲檔案: 名稱(不含副檔名), 相對路徑("/"開頭), 版本, 大小, 狀態
    /// </summary>
    public class FileInfoData
    {
        public string Name;
        public string RelatedPath;
        public int Version;
        public long Size;
        public eFileDataState FileState;
    }
}
