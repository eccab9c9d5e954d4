/// <summary>
/// 下載完成釋放WWW時, assetbundle的釋放方式 (None: 不釋放)
/// </summary>
public enum AssetbundleReleaseType
{
    None,
    UnloadUnuse,
    UnloadAll,
}
