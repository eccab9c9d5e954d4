/*
 * Chooses one file host from a FileServerGroup. SetConfig keeps the GameFile hosts with the
 * smallest Order and picks one of them at random, and Find returns that host regardless of file
 * name or version. IsConfigReady is true only after a config containing at least one GameFile host
 * has been set.
 */
using System.Collections.Generic;

class ResourceProviderDispatcher
{
    private FileServerGroup _fileServerGroup;
    private FileHostInfo _defaultGameFile;


    public ResourceProviderDispatcher()
    {
        _defaultGameFile = null;
    }

    public FileHostInfo Find(string fileName, int version)
    {
        return _defaultGameFile;
    }

    internal void SetConfig(FileServerGroup config)
    {
        // A null config leaves any previous selection in place.
        if (config == null)
        {
            CommonFunction.DebugMsg("ResourceProviderDispatcher config = null");
            return;
        }
        _fileServerGroup = config;
        _defaultGameFile = null;

        List<FileHostInfo> defaultGameFileList = new List<FileHostInfo>();
        // For GameFile hosts A (Order 2), B (1) and C (1), the list ends as B, C: a lower Order
        // restarts the list, and an equal Order joins it.
        for (int i = 0; i < _fileServerGroup.ServerList.Count; i++)
        {
            if (_fileServerGroup.ServerList[i].Kind == FileHostKind.GameFile)
            {
                if (_defaultGameFile == null)
                {
                    _defaultGameFile = _fileServerGroup.ServerList[i];
                    defaultGameFileList.Clear();
                    defaultGameFileList.Add(_defaultGameFile);
                }
                else if (_defaultGameFile.Order > _fileServerGroup.ServerList[i].Order)
                {
                    _defaultGameFile = _fileServerGroup.ServerList[i];
                    defaultGameFileList.Clear();
                    defaultGameFileList.Add(_defaultGameFile);
                }
                else if (_defaultGameFile.Order == _fileServerGroup.ServerList[i].Order)
                {
                    defaultGameFileList.Add(_fileServerGroup.ServerList[i]);
                }
            }
        }
        // With no GameFile host the choice stays null, so IsConfigReady reports false.
        if (defaultGameFileList.Count == 0)
        {
            return;
        }
        // Integer Random.Range excludes its upper bound, so every index of the tied hosts can be
        // chosen.
        _defaultGameFile = defaultGameFileList[UnityEngine.Random.Range(0, defaultGameFileList.Count)];
        CommonFunction.DebugMsg("_defaultGameFile : "+ _defaultGameFile.Name);
    }

    public bool IsConfigReady
    {
        get { return (_fileServerGroup != null && _defaultGameFile != null); }
    }
}
