/// <summary>
/// 下載結果的錯誤類型
/// </summary>
public enum WWWErrorType
{
    None,
    AccessFailed,
    NotFound,
}
