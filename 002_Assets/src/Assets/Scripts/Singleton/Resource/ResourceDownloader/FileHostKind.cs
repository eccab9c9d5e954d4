/// <summary>
/// 檔案伺服器種類
/// </summary>
public enum FileHostKind
{
    GameFile,
}
