/*
 * Tests resource loading, file updates, downloads and scene changes by driving the engine's frame
 * loop until a flag changes or a limit runs out. Every test starts from a reset EngineLoop and a
 * restored install, and Dispose closes any server the test opened and restores the install again.
 * Update tests go through one of two helpers: one runs ResourceCenter's whole update against the
 * configured file server, the other runs ResourceUpdater.UpdateFile against the nested FileServer.
 * The nested FileServer is created on first use through the Server property, and tests read its
 * per-path request counts to check retries and skipped downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Cynelor.Treenet;
using GameServerStandIn;
using SpeedRunning.Config;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using FileInfoData = FileListInfoGenerator.FileInfoData;

// Resources, downloads and scenes (issue 6). The update through ResourceCenter uses the file server that the
// setting names (CI: python's http.server over stubs/FileServer/www on 127.0.0.1:8000; unset, this file's own server
// over that folder at the default address); the download rules always use this file's own server, which counts requests and can refuse a file.
public class ResourcesTests : IDisposable
{
    /// <summary>
    /// Stays null until the Server property or an update helper creates it, so tests that never
    /// touch the network open no listener.
    /// </summary>
    private FileServer m_server;

    public ResourcesTests()
    {
        // xUnit builds a new instance of this class for each test, so this reset and restore run
        // before every test.
        EngineLoop.Reset();
        FreshInstall.Restore();
    }

    public void Dispose()
    {
        if (m_server != null) m_server.Dispose();
        // Dispose runs even when a test fails, so the listener is closed and the install restored
        // either way.
        FreshInstall.Restore();
    }

    /// <summary>
    /// The first access starts a listener on a free port; later accesses return that same instance,
    /// so Url and Hits refer to one server.
    /// </summary>
    private FileServer Server { get { return m_server ?? (m_server = new FileServer()); } }

    private void UpdateFromFileServer()
    {
        // An own server is started only when no external server is named and none exists yet; a
        // second listener on the same prefix could not start.
        if (Environment.GetEnvironmentVariable("SPEEDRUNNING_FILES") == null && m_server == null) m_server = new FileServer(GameConfig.FileServerUrl);
        ResourceCenter.InitialInstance(GameConfig.FileServerUrl);
        ResourceCenter.StartUpdate();
        // IsUpdating must already be true straight after StartUpdate; the loop is then pumped
        // until it clears, and the test fails if that does not happen within the 2000 limit.
        Assert.True(ResourceCenter.IsUpdating);
        Assert.True(EngineLoop.RunUntil(() => !ResourceCenter.IsUpdating, 2000));
    }

    private Dictionary<string, FileInfoData> UpdateFromOwnServer(Dictionary<string, FileInfoData> files)
    {
        // The dictionary passed in is handed to the updater and returned, so the caller sees which
        // entries the update filled, kept or left out.
        ResourceCenter.InitialInstance();
        ResourceUpdater.UpdateFile(Server.Url, files);
        Assert.True(EngineLoop.RunUntil(() => !ResourceUpdater.IsUpdating, 2000));
        return files;
    }

    [Fact]
    public void InitialInstance_KeepsOneResourceCenterAcrossScenes()
    {
        // A ResourceCenter is created with a URL, requested again without one, added by hand as a
        // scene object, and then a level is loaded; two frames later only one may remain.
        ResourceCenter.InitialInstance("http://127.0.0.1:1/GameFiles");
        ResourceCenter.InitialInstance();
        new GameObject("a scene's ResourceCenter").AddComponent<ResourceCenter>();
        Application.LoadLevel("StartScreen");
        EngineLoop.Run(2);
        Assert.Single(Object.FindObjectsOfType(typeof(ResourceCenter)));
    }

    [Fact]
    public void StartUpdate_DownloadsTheServerFiles_ThenReloadsTablesLinksAndMaxLevels()
    {
        UpdateFromFileServer();

        // The expected numbers and texts match the stub files under stubs/FileServer/www that the
        // update downloads.
        Assert.True(UnitySingleton<GameManager>.Instance.IsFileUpdateFinished);
        Assert.Equal(30, GameConfig.MaxCharacterLevel);
        Assert.Equal("http://127.0.0.1:8000/global/notice.html", UnitySingleton<GameManager>.Instance.GameNoticeUrl);
        Assert.Equal(221, ResourceCenter.GetFileSize("speedline"));
        Assert.Contains("\"Numerical\":30", ResourceCenter.LoadText("Data/constant.json"));
        Assert.Contains("speedline", File.ReadAllText(ResourceCenter.LocalUpdateInfoPath));
    }

    [Fact]
    public void LoginWithAnOldFileVersion_TheNoticeUpdatesTheFiles_ThenTheNextLoginPasses()
    {
        GameServer game = new GameServer();
        game.Start(0);
        TreenetService.Instance.Setup(new ClientConfig { Address = "127.0.0.1", Port = game.Port, BufferSize = 8192 });
        // Without an external file server, the file update started by the login notice needs this
        // file's own server at the configured address.
        if (Environment.GetEnvironmentVariable("SPEEDRUNNING_FILES") == null) m_server = new FileServer(GameConfig.FileServerUrl);
        try
        {
            GameManager gm = UnitySingleton<GameManager>.Instance;
            ServerRequest.Instance.GuestLogin();
            // The first guest login is answered with an old file version, which shows a shared
            // message; confirming it starts the file update.
            Assert.True(EngineLoop.RunUntil(() => SharedMsgUI.Instance.IsShowing, 3000));
            SharedMsgUI.Instance.Confirm();
            Assert.True(EngineLoop.RunUntil(() => gm.IsFileVersionChecked, 3000));
            Assert.Equal(game.FileVersion, PlayerPrefs.GetInt("fver"));
            Assert.Equal("http://127.0.0.1:8000/global/notice.html", gm.GameNoticeUrl);

            ServerRequest.Instance.GuestLogin();
            Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty(gm.PlayerAccessToken), 3000));
        }
        finally
        {
            game.Stop();
        }
    }

    [Fact]
    public void Load_CacheFirst_ThenTheDownloadedBundleOnceTheCacheIsCleared()
    {
        // Loaded before any update, so this is the built-in asset, and it stays cached.
        Object builtIn = ResourceCenter.Load("Prefabs/Effect/speedline");
        UpdateFromFileServer();
        // The update does not replace an asset that is already cached; Load still returns the same
        // object.
        Assert.Same(builtIn, ResourceCenter.Load("Prefabs/Effect/speedline"));

        // Only after the cache is cleared does Load pick up the downloaded bundle, giving a
        // different object with the same name.
        ResourceCenter.ClearAll();
        Object downloaded = ResourceCenter.Load("Prefabs/Effect/speedline");
        Assert.IsType<GameObject>(downloaded);
        Assert.NotSame(builtIn, downloaded);
        Assert.Equal("speedline", downloaded.name);
    }

    [Fact]
    public void LoadAsync_CallsBackOnceForAnAssetAlreadyCached()
    {
        Object prefab = ResourceCenter.Load("Prefabs/Effect/hit");
        List<Object> calls = new List<Object>();
        // The tag 7 is passed through; running five frames afterwards checks that the callback
        // fires exactly once, with the cached prefab.
        ResourceCenter.LoadAsync("Prefabs/Effect/hit", (name, tag, asset) => calls.Add(asset), 7);
        EngineLoop.Run(5);
        Assert.Equal(new[] { prefab }, calls);
    }

    [Fact]
    public void LoadAsync_PreloadsTheDownloadedBundleRatherThanTheBuiltInAsset()
    {
        UpdateFromFileServer();
        ResourceCenter.ClearAll();
        Object loaded = null;
        ResourceCenter.LoadAsync("Prefabs/Effect/speedline", (name, tag, asset) => loaded = asset);
        Assert.True(EngineLoop.RunUntil(() => loaded != null, 200));
        // Resources.Load with the lowercase path gives the built-in asset, which must differ from
        // the preloaded bundle asset.
        Assert.NotSame(Resources.Load("prefabs/effect/speedline"), loaded);
        Assert.Same(loaded, ResourceCenter.Load("Prefabs/Effect/speedline"));
    }

    [Fact]
    public void LoadFileList_IndexesTheDownloadedFilesButNotLostOnes()
    {
        // The update info file is written directly, so LoadFileList reads a known list: one Normal
        // entry and one Lost entry.
        File.WriteAllText(ResourceCenter.LocalUpdateInfoPath, "<ArrayOfFileInfoData>" +
            "<FileInfoData><Name>Constant</Name><RelatedPath>/data/constant.json</RelatedPath><Size>10</Size><FileState>Normal</FileState></FileInfoData>" +
            "<FileInfoData><Name>linkurl</Name><RelatedPath>/data/linkurl.json</RelatedPath><Size>5</Size><FileState>Lost</FileState></FileInfoData>" +
            "</ArrayOfFileInfoData>");
        ResourceCenter.LoadFileList();
        // The entry named "Constant" is found under lowercase "constant" with its size of 10; the
        // Lost entry is not indexed, so its size reads 0.
        Assert.Equal(10, ResourceCenter.GetFileSize("constant"));
        Assert.Equal(0, ResourceCenter.GetFileSize("linkurl"));
    }

    [Fact]
    public void AsyncLoadShearedAssetBundle_LoadsTheDownloadedBundleThenCallsBack()
    {
        UpdateFromFileServer();
        string called = null;
        // The callback gets the bundle name and the tag, so "speedline" with tag 3 gives
        // "speedline3".
        ResourceCenter.AsyncLoadShearedAssetBundle("speedline", (name, tag) => called = name + tag, 3);
        Assert.True(EngineLoop.RunUntil(() => called != null, 200));
        Assert.Equal("speedline3", called);
        ResourceCenter.ClearSharedAsset();
    }

    [Fact]
    public void SpriteResourceLoader_TurnsAResourcesTextureIntoACachedSprite()
    {
        // The resource texture is 2 pixels wide, and the sprite built from it is also cached under
        // its ResourceCenter path.
        Sprite lamp = SpriteResourceLoader.GetPlatformColorSprite("lamp_W");
        Assert.Equal("lamp_W", lamp.name);
        Assert.Equal(2, lamp.texture.width);
        Assert.Same(lamp, ResourceCenter.Load("UI/MultiplayerRoom/lamp_W"));
        // A null input gives a null sprite.
        Assert.Null(SpriteResourceLoader.CreateCharacter2DSprite(null));
    }

    [Fact]
    public void SpriteCollection_FindsASpriteOfTheSheetByName()
    {
        // The sheet under UI/MultiplayerRoom holds a sprite named small_base whose texture is 4
        // pixels wide.
        Sprite sprite = new SpriteCollection("UI/MultiplayerRoom").GetSprite("small_base");
        Assert.Equal(4, sprite.texture.width);
    }

    [Fact]
    public void SceneManager_ChangesSceneBehindABlackFade()
    {
        GameManager game = UnitySingleton<GameManager>.Instance;
        // One frame after GameManager is created, SceneManager is already fading out towards
        // LoginScreen.
        EngineLoop.Run(1);
        SceneManager scenes = SceneManager.Instance;
        Assert.Equal(SceneManager.LoadSceneState.FadeOutToBlack, scenes.CurrentLoadSceneState);
        Assert.Equal("LoginScreen", scenes.CurrentSceneName);
        // After ten more frames the black fader's renderer is visible with some opacity.
        EngineLoop.Run(10);
        SpriteRenderer overlay = UnitySingleton<UIManager>.Instance.BlackFader.GetComponent<SpriteRenderer>();
        Assert.True(overlay.enabled && overlay.color.a > 0f);

        // When the state returns to Normal, the level has loaded, the fader is hidden and the
        // login screen has no MainLevelControl.
        Assert.True(EngineLoop.RunUntil(() => scenes.CurrentLoadSceneState == SceneManager.LoadSceneState.Normal, 500));
        Assert.Equal("LoginScreen", Application.loadedLevelName);
        Assert.False(overlay.enabled);
        Assert.Null(game.MainLevelControl);
    }

    [Fact]
    public void SceneManager_PreparesTheRunLevel()
    {
        GameManager game = UnitySingleton<GameManager>.Instance;
        EngineLoop.Run(1);
        // Changing to the start level must leave a MainLevelControl once loading settles.
        game.ChangeToScene(game.StartLevelName);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.Instance.CurrentLoadSceneState == SceneManager.LoadSceneState.Normal, 500));
        Assert.Equal(game.StartLevelName, Application.loadedLevelName);
        Assert.NotNull(game.MainLevelControl);
    }

    [Fact]
    public void SimpleDownloader_DownloadsABundleAndListsItsAssets()
    {
        GameObject go = new GameObject("SimpleDownloader");
        // The object is inactive while the component is added, so its startup code is deferred
        // until activation and sees the URL already set.
        go.SetActive(false);
        SimpleDownloader downloader = go.AddComponent<SimpleDownloader>();
        downloader.URL = Server.Url + "bundle/speedline.unity3d";
        go.SetActive(true);
        Assert.True(EngineLoop.RunUntil(() => downloader.objects != null, 500));
        Assert.Equal("speedline", downloader.objects[0].name);
    }

    [Fact]
    public void ShowSpriteTexture_AClickedRendererButtonShowsItsTexture()
    {
        ShowSpriteTexture viewer = new GameObject("Viewer").AddComponent<ShowSpriteTexture>();
        // Two renderers, each with a 4x4 sprite; the viewer shows nothing until one of their
        // buttons is clicked.
        viewer.renderers = new[] { "Coin", "Orb" }.Select(name =>
        {
            SpriteRenderer r = new GameObject(name).AddComponent<SpriteRenderer>();
            r.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            return r;
        }).ToArray();
        EngineLoop.Run(1);
        Assert.Null(viewer.spriteTexture);
        // Clicking the button labelled "Orb" must show the texture of the second renderer.
        EngineLoop.ClickGUIButton("Orb");
        EngineLoop.Run(1);
        Assert.Same(viewer.renderers[1].sprite.texture, viewer.spriteTexture);
    }

    [Fact]
    public void DownloadingProcess_ReportsTheFileOrNotFound()
    {
        List<string> results = new List<string>();
        // Each result is the error type and the length of the text, or 0 when the request reported
        // an error; for example, a found file gives "None:203" and a missing one gives
        // "NotFound:0".
        Action<WWW, WWWErrorType, DownloadInfo> onLoaded = (www, error, info) => results.Add(error + ":" + (www.error == null ? www.text.Length : 0));
        DownloadingProcess found = new DownloadingProcess(new DownloadInfo { RootPath = Server.Url, FileName = "data/constant.json", OnLoaded = onLoaded });
        DownloadingProcess missing = new DownloadingProcess(new DownloadInfo { RootPath = Server.Url, FileName = "data/none.json", OnLoaded = onLoaded });
        found.Work();
        missing.Work();
        // Both downloads run at the same time; callbacks fire only on NotifyCallers, so the result
        // order is fixed at found, then missing.
        Assert.True(EngineLoop.RunUntil(() => found.IsDone && missing.IsDone, 500));
        found.NotifyCallers();
        missing.NotifyCallers();
        Assert.Equal(new[] { "None:203", "NotFound:0" }, results);
    }

    [Fact]
    public void Update_RetriesAFailedDownloadThenReportsIt()
    {
        // The refused path answers 500. Console output is captured so the logged failure can be
        // checked, and the original writer is put back in finally.
        Server.Refused.Add("/data/linkurl.json");
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        Dictionary<string, FileInfoData> files;
        try { files = UpdateFromOwnServer(new Dictionary<string, FileInfoData>()); }
        finally { Console.SetOut(console); }

        // One first attempt plus three retries reach the server before the updater gives up on the
        // file.
        Assert.Equal(1 + 3, Server.Hits("/data/linkurl.json"));
        Assert.Contains("Error: ResourceUpdater: download failed data/linkurl.json (AccessFailed)", log.ToString());
        // A failed file gets no entry, while the other files still do.
        Assert.False(files.ContainsKey("linkurl"));
        Assert.True(files.ContainsKey("constant"));
    }

    [Fact]
    public void Update_DownloadsOnlyFilesWhoseVersionDiffers()
    {
        // The first update downloads every file; lowering constant's version to 1 makes only that
        // entry differ from the server list.
        Dictionary<string, FileInfoData> files = UpdateFromOwnServer(new Dictionary<string, FileInfoData>());
        files["constant"].Version = 1;
        UpdateFromOwnServer(files);

        // The list is fetched on both updates (2), constant again (2), and linkurl only once (1);
        // afterwards constant holds the server's version 2.
        Assert.Equal(2, Server.Hits("/xml/update_info.xml"));
        Assert.Equal(2, Server.Hits("/data/constant.json"));
        Assert.Equal(1, Server.Hits("/data/linkurl.json"));
        Assert.Equal(2, files["constant"].Version);
    }

    [Fact]
    public void Update_AFileThatCannotBeWrittenIsSkipped_AndTheUpdateFinishes()
    {
        // A directory at the file's target path makes the write fail, so that file gets no entry
        // while the rest of the update still finishes.
        Directory.CreateDirectory(ResourceCenter.LocalGameFilePath + "/data/constant.json");
        Dictionary<string, FileInfoData> files = UpdateFromOwnServer(new Dictionary<string, FileInfoData>());
        Assert.False(files.ContainsKey("constant"));
        Assert.True(files.ContainsKey("linkurl"));
    }

    [Fact]
    public void Dispatcher_PicksTheNewConfigsServer_AndIsNotReadyWithoutAGameFileServer()
    {
        // The dispatcher type is reached by reflection from the assembly that holds
        // FileServerGroup, and SetConfig is a non-public instance method.
        Type type = typeof(FileServerGroup).Assembly.GetType("ResourceProviderDispatcher");
        object dispatcher = Activator.CreateInstance(type);
        Action<FileHostInfo> setConfig = host => type.GetMethod("SetConfig", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(dispatcher, new object[] { new FileServerGroup { ServerList = host == null ? new List<FileHostInfo>() : new List<FileHostInfo> { host } } });
        FileHostInfo second = new FileHostInfo { Name = "b", Order = 2 };
        setConfig(new FileHostInfo { Name = "a", Order = 1 });
        // The second config replaces the first, so Find returns host "b".
        setConfig(second);
        Assert.Same(second, type.GetMethod("Find").Invoke(dispatcher, new object[] { "constant", 2 }));
        // An empty server list leaves no host to find, and the dispatcher is not ready.
        setConfig(null);
        Assert.Null(type.GetMethod("Find").Invoke(dispatcher, new object[] { "constant", 2 }));
        Assert.False((bool)type.GetProperty("IsConfigReady").GetValue(dispatcher));
    }

    [Fact]
    public void DownloadingRecorder_RefusesAFileAlreadyRequested()
    {
        DownloadingRecorder recorder = new DownloadingRecorder();
        // Both processes have the same root and file name; the second is refused, and only one
        // item is kept.
        Assert.True(recorder.AddItem(new DownloadingProcess(new DownloadInfo { RootPath = "http://127.0.0.1:1/", FileName = "data/constant.json" })));
        Assert.False(recorder.AddItem(new DownloadingProcess(new DownloadInfo { RootPath = "http://127.0.0.1:1/", FileName = "data/constant.json" })));
        Assert.Equal(1, recorder.ItemNum);
    }

    // Serves stubs/FileServer/www on a free 127.0.0.1 port, counting the requests per path; refused paths answer 500.
    private sealed class FileServer : IDisposable
    {
        /// <summary>
        /// All requests are served by one background thread; m_hits is read by tests on other
        /// threads, so every access to it takes a lock.
        /// </summary>
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_root;
        private readonly Dictionary<string, int> m_hits = new Dictionary<string, int>();
        public readonly HashSet<string> Refused = new HashSet<string>();
        public readonly string Url;

        public FileServer(string url = null)
        {
            // Walks up from the test binaries' folder until one of its ancestors holds
            // stubs/FileServer/www; if none does, dir becomes null at the root and Path.Combine
            // throws.
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "FileServer", "www"))) dir = Path.GetDirectoryName(dir);
            m_root = Path.Combine(dir, "stubs", "FileServer", "www");
            if (url == null)
            {
                // Port 0 lets the system pick a free port; the probe is stopped so HttpListener
                // can take that port, and the prefix ends in "/", as HttpListener prefixes must.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
            }
            Url = url;
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            // A background thread does not keep the test process alive once the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Hits(string path)
        {
            // Monitor locks are reentrant, so Serve can call this inside its own lock on m_hits.
            lock (m_hits) { int n; return m_hits.TryGetValue(path, out n) ? n : 0; }
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning ends the
                // serving thread.
                try { context = m_listener.GetContext(); } catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                // Refused and missing paths are counted too, which is what lets the retry test see
                // 1 + 3 requests.
                lock (m_hits) m_hits[path] = Hits(path) + 1;
                // A request for /data/constant.json maps to data/constant.json under the www
                // folder.
                string file = Path.Combine(m_root, path.TrimStart('/'));
                if (Refused.Contains(path)) context.Response.StatusCode = 500;
                else if (File.Exists(file)) { byte[] body = File.ReadAllBytes(file); context.Response.OutputStream.Write(body, 0, body.Length); }
                else context.Response.StatusCode = 404;
                // Closing the response sends it; when no status was set, it keeps the default 200.
                context.Response.Close();
            }
        }

        public void Dispose() { m_listener.Close(); }
    }
}
