using System.IO;
using SpeedRunning.Config;

// Puts the game back as freshly installed: no downloaded game files, the shipped data tables and their max levels.
// A login or an update downloads the file server's tables, which would otherwise stay for the tests after it.
static class FreshInstall
{
    public static void Restore()
    {
        // File.Delete ignores a missing file, but Directory.Delete throws on one, hence the check.
        File.Delete(ResourceCenter.LocalUpdateInfoPath);
        if (Directory.Exists(ResourceCenter.LocalGameFilePath)) Directory.Delete(ResourceCenter.LocalGameFilePath, true);
        // The file list is reloaded before the caches are cleared and the tables reread. The
        // tables then come from the shipped data, and the max levels from constant rows 1 to 3.
        ResourceCenter.LoadFileList();
        ResourceCenter.ClearAll();
        DataTableManager.Instance.ReloadAllData();
        GameConfig.MaxCharacterLevel = DataTableManager.GetConstantValue(1);
        GameConfig.MaxSkateBoardLevel = DataTableManager.GetConstantValue(2);
        GameConfig.MaxTreasureLevel = DataTableManager.GetConstantValue(3);
    }
}
