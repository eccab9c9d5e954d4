/*
 * Loads game assets through one persistent component, looking first in a weak-reference cache,
 * then in downloaded asset bundles under the persistent data folder, then in the built-in
 * Resources folder. Downloaded files are found only through a name-keyed table that LoadFileList
 * fills from a local update_info.xml. Until StartUpdate or LoadFileList has run, bundle and text
 * lookups find nothing, and names missing from the table fall back to Resources. Async requests
 * are queued per name and drained by a single coroutine that first waits out any running update.
 * Shared and scene bundles stay in their own tables until they are cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SpeedRunning;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 資源管理中心, 單機版
/// </summary>
public class ResourceCenter : MonoBehaviour
{
	#region -- Static Member (Constant) --
	private const string EDITOR_GAMEFILE_PATH = "Assets/GameFile";
	public const string PROTOCOL_FILE = "file:///";
	public const string DIR_XML = "xml/";	// xml Path			
	public const string AssetbundleUrl = "http://203.0.113.10/GameFiles/com.cynelor.speedrunning_global/android/";

	public const string FILENAME_XML_FILESERVERLIST = "filehostlist";
	public const string FILENAME_XML_UPDATEINFO = "update_info";
	public const string FILEPATH_XML_UPDATEINFO = "xml/update_info.xml";

	// 副檔名
	public const string EXT_ASSETBUNDLE = ".unity3d";
	public const string EXT_JSON = ".mp4";
	public const string EXT_BYTES = ".bytes";
	public const string EXT_ASSET = ".asset";
	public const string EXT_XML = ".xml";

	/// <summary>
	/// Number of failed attempts an async request survives: the fourth failure for a name drops it
	/// without calling any of its callbacks.
	/// </summary>
	private const int LOADING_COUNT = 3;
	#endregion

	#region -- Static Member (Variable) --
	/// <summary>
	/// Set by the first Awake and used by every static method that needs a component; any later
	/// component removes itself.
	/// </summary>
	private static ResourceCenter instance;
	#endregion

	#region -- Public Static Method --
	/// <summary>
	/// False while no component exists; after that it mirrors the updater's state.
	/// </summary>
	public static bool IsNeedToUpdate
	{
		get
		{
			if(null == instance)
			{
				return false;
			}
			return ResourceCenter.IsUpdating;
		}
	}
	public static int UpdatingFileCount
	{
		get
		{
			return ResourceUpdater.UpdatingFileCount;
		}
	}
	public static bool IsUpdating
	{
		get
		{
			return ResourceUpdater.IsUpdating;
		}
	}

	/// <summary>
	/// The configured file server URL wins over the argument, which is used only when that setting
	/// is null.
	/// </summary>
	public static void InitialInstance(string url)
	{
		DefaultUpdateURL = SpeedRunning.Config.GameConfig.FileServerUrl ?? url;
		InitialInstance();
	}

	public static void InitialInstance()
	{
		// Combining with a space and then trimming the space leaves a trailing directory
		// separator, so a URL ending in "dir" ends in "dir/" where the separator is '/', and
		// relative paths can be appended directly later.
		if (DefaultUpdateURL.EndsWith("\\") == false && DefaultUpdateURL.EndsWith("/") == false)
		{
			DefaultUpdateURL = Path.Combine(DefaultUpdateURL, " ").TrimEnd();
		}

		// AddComponent runs Awake at once, so instance is already set when this returns, which
		// callers that dereference instance right after this call depend on.
		if (null == instance)
		{
			GameObject g = new GameObject(typeof(ResourceCenter).ToString());
			g.AddComponent<ResourceCenter>();
		}
		else
		{
			return;
		}
	}
	#endregion

	#region -- Unity Method --
	void Awake()
	{
		if (null == instance)
		{
			instance = this;
			// Keeps the component, and the coroutines it runs, alive across scene loads.
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			// Removes only the duplicate component, not its GameObject.
			DestroyImmediate(this);
			return;
		}
	}

	void OnDestroy()
	{
		if(Loading)
		{
			StopAllCoroutines();
		}
	}
	#endregion

	#region -- StartCoroutine For Static --
	/// <summary>
	/// Lets static code run coroutines on the singleton; logs an error and returns null when no
	/// component exists.
	/// </summary>
	public static Coroutine Instance_StartCoroutine(IEnumerator routine)
	{
		if (instance != null)
		{
			return instance.StartCoroutine(routine);
		}
		else
		{
			Debug.LogError("Instance_StartCoroutine Error, instance is null");
			return null;
		}
	}
	#endregion

	#region -- Load Local File --
	/// <summary>
	/// Drops every weak cache entry and asks Unity to unload unreferenced assets; bundles in the
	/// shared and scene tables are left untouched.
	/// </summary>
	public static void ClearAll()
	{
		resourcesCache.Clear();
		Resources.UnloadUnusedAssets();
	}
	/// <summary>
	/// Unloads every shared bundle together with the objects loaded from it, so anything still
	/// using those assets loses them; null entries left by failed loads are simply removed.
	/// </summary>
	public static void ClearSharedAsset()
	{
		foreach (AssetBundle ab in _sharedAsset.Values)
		{
			if (ab != null)
			{
				// Unload(true)  destroys all the memories of the sting asset bundle
				ab.Unload(true);
			}
		}

		_sharedAsset.Clear();
	}
	/// <summary>
	/// The cache key is the lower-cased file name without folder or extension, so "UI/Icons/Sword"
	/// is stored as "sword". Same-named files in different folders therefore share one entry, and
	/// the first one loaded is kept.
	/// </summary>
	public static Object LoadFromResources(string resourcesPath)
	{
		if (string.IsNullOrEmpty(resourcesPath)) return null;

		Object cacheObject = GetResource(resourcesPath);
		if (cacheObject != null) return cacheObject;

		Object resourceObj = Resources.Load(resourcesPath);

		// A texture imported as a sprite loads as a Texture by default; when a Sprite exists at
		// the same path, the Sprite is returned instead.
		if (resourceObj is Texture)
		{
			Object spriteObject = Resources.Load(resourcesPath, typeof(Sprite));

			if (spriteObject != null)
			{
				resourceObj = spriteObject;
			}
		}

		if (resourceObj != null)
		{
			string resourceName = Path.GetFileNameWithoutExtension(resourcesPath).ToLower();
			if (!resourcesCache.ContainsKey(resourceName))
			{
				// Weak references still let Unity unload the asset; GetResource drops entries
				// whose target is gone.
				resourcesCache.Add(resourceName, new WeakReference(resourceObj));
			}
		}

		return resourceObj;
	}
	/// <summary>
	/// Caches the same way as the untyped overload, but without the null-path check or the sprite
	/// substitution; a cache hit is returned even when its type differs from the one requested.
	/// </summary>
	public static Object LoadFromResources(string resourcesPath, Type type)
	{
		Object cacheObject = GetResource(resourcesPath);
		if (cacheObject != null) return cacheObject;

		Object resourceObj = Resources.Load(resourcesPath, type);
		if (resourceObj != null)
		{
			string resourceName = Path.GetFileNameWithoutExtension(resourcesPath).ToLower();
			if (!resourcesCache.ContainsKey(resourceName))
			{
				resourcesCache.Add(resourceName, new WeakReference(resourceObj));
			}
		}

		return resourceObj;
	}
	/// <summary>
	/// A cached object of another type comes back as null through the as cast.
	/// </summary>
	public static T LoadFromResources<T>(string resourcesPath) where T : UnityEngine.Object
	{
		Object cacheObject = GetResource(resourcesPath);
		if (cacheObject != null) return cacheObject as T;

		Object resourceObj = Resources.Load<T>(resourcesPath);

		resourcesCache.Add(Path.GetFileNameWithoutExtension(resourcesPath).ToLower(), new WeakReference(resourceObj));

		return resourceObj as T;
	}
	/// <summary>
	/// Reduces any path to the lower-cased file name and returns the live target; a missing or
	/// collected entry is removed and null is returned.
	/// </summary>
	private static Object GetResource(string resourceName)
	{
		resourceName = Path.GetFileNameWithoutExtension(resourceName).ToLower();
		if (string.IsNullOrEmpty(resourceName))
		{
			return null;
		}

		WeakReference reference;
		if (resourcesCache.TryGetValue(resourceName, out reference) == true &&
		    reference.IsAlive == true)
		{
			return reference.Target as UnityEngine.Object;
		}

		resourcesCache.Remove(resourceName);
		return null;
	}

	/// <summary>
	/// 載入local的assetbundle, 將主要asset存進快取
	/// </summary>
	/// <param name="resourceName"></param>
	private static void LoadLocalAssetBundleIntoList(string resourceName)
	{
		if (string.IsNullOrEmpty(resourceName))
		{
			return;
		}
		AssetBundle ab = LoadLocalAssetBundle(resourceName);
		// Only files in the file list are read. The bundle's main asset is cached under the given
		// name, and Unload(false) then frees the bundle while keeping the objects already loaded
		// from it.
		if (ab != null && ab.mainAsset != null)
		{
			if (!resourcesCache.ContainsKey(resourceName.ToLower()))
			{
				resourcesCache.Add(resourceName.ToLower(), new WeakReference(ab.mainAsset));
			}

			// Each bundled material's shader is replaced with the shader of the same name that
			// Shader.Find locates in the running player.
			foreach (Material generateMaterial in ab.LoadAllAssets(typeof(Material)))
			{
				if (generateMaterial.shader)
				{
					generateMaterial.shader = Shader.Find(generateMaterial.shader.name);
				}
			}

			ab.Unload(false);
		}
	}
	private static AssetBundle LoadLocalAssetBundle(string resourceName)
	{
		string filePath = GetFilePath(resourceName);
		if (!string.IsNullOrEmpty(filePath) &&
		    File.Exists(filePath))
		{
			// Reads the whole file into memory and builds the bundle synchronously, blocking the
			// calling frame.
			return AssetBundle.CreateFromMemoryImmediate(File.ReadAllBytes(filePath));
		}
		else
		{
			return null;
		}
	}
	#endregion

	#region -- Blocking Loading Asset Method --
	/// <summary>
	/// Tries the cache, then a listed local bundle, then Resources. The second cache check picks up
	/// the main asset the bundle step just stored, so Load("Prefabs/Hero") checks "hero", then a
	/// bundle listed as "hero", then Resources.Load("Prefabs/Hero").
	/// </summary>
	public static Object Load(string resourceName)
	{
		Object resource = GetResource(resourceName);
		if (resource != null)
		{
			return resource;
		}
		LoadLocalAssetBundleIntoList(Path.GetFileNameWithoutExtension(resourceName).ToLower());
		resource = GetResource(resourceName);
		if (resource != null)
		{
			return resource;
		}
		return LoadFromResources(resourceName);
	}

	/// <summary>
	/// Skips downloaded bundles entirely: tries the cache, then Resources.
	/// </summary>
	public static Object LoadFromAssetDatabase(string resourceName)
	{
		Object resource = GetResource(resourceName);
		if (resource != null)
		{
			return resource;
		}
		return LoadFromResources(resourceName);
	}

	/// <summary>
	/// Each name is loaded at most once. A failed load is still recorded as null, so later calls
	/// skip that name until ClearSharedAsset runs.
	/// </summary>
	public static void LoadShearedAssetBundle(string resourceName)
	{
		resourceName = Path.GetFileNameWithoutExtension(resourceName).ToLower();

		if (_sharedAsset.ContainsKey(resourceName) == true)
		{
			return;
		}

		AssetBundle ab = LoadLocalAssetBundle(resourceName);

		if ( ab != null)
		{
			// Loads every asset up front while the bundle itself stays open in the shared table.
			ab.LoadAllAssets();
		}

		_sharedAsset.Add(resourceName, ab);
	}

	/// <summary>
	/// 取得文字格式資料
	/// Client已經判斷文件版本與遠端差異, 在這裡只需要檢查本地檔案, 若檔案不存在, 則認定檔案名稱錯誤
	/// </summary>
	/// <param name="resourcePath"></param>
	/// <returns>return string text</returns>
	public static string LoadText(string resourcePath)
	{
		return LoadLocalText(resourcePath);
	}
	/// <summary>
	/// 載入Local端Text資料
	/// </summary>
	/// <param name="resourceName"></param>
	/// <returns>return string</returns>
	private static string LoadLocalText(string resourceName)
	{
		if (string.IsNullOrEmpty(resourceName) == true)
		{
			return string.Empty;
		}

		// Looks up only the bare file name, so "xml/update_info.xml" is looked up as
		// "update_info". An unlisted or missing file gives an empty string, never null.
		string filePath = GetFilePath(Path.GetFileNameWithoutExtension(resourceName));
		if (string.IsNullOrEmpty(filePath) == false &&
		    File.Exists(filePath) == true)
		{
			return File.ReadAllText(filePath, System.Text.Encoding.UTF8);
		}
		else
		{
			return string.Empty;
		}
	}
	#endregion

	#region -- Async Resource Loading Method --
	/// <summary>
	/// 以非阻塞方式非同步載入檔案
	/// 此Method，
	/// 會先查詢記憶體內有沒有現成的檔案可以用
	/// 若本地有更新過的檔案，
	///  會使用WWW方式讀取AssetBundle檔案，取出主要asset。
	/// 否則，
	///  會從Resources資料夾非同步讀取。
	/// 若成功，
	///  會紀錄進快取，並完成被呼叫之事件。
	/// 若多次失敗，
	///  會放棄該檔案，不呼叫完成事件。
	/// </summary>
	/// <param name="resourceName">Resource name.</param>
	/// <param name="callBack">Call back.</param>
	/// <param name="tag">Tag.</param>
	public static void LoadAsync(string resourceName, Action<string, int, Object> callBack)
	{
		LoadAsync(resourceName, callBack, 0);
	}
	/// <summary>
	/// Creates the singleton on demand. StartAsyncLoad ignores a null or empty name, so that name's
	/// callback never runs.
	/// </summary>
	public static void LoadAsync(string resourceName, Action<string, int, Object> callBack, int tag)
	{
		if (instance == null)
		{
			InitialInstance();
		}

		instance.StartAsyncLoad(resourceName, callBack, tag);
	}

	/// <summary>
	/// Pending requests, keyed by lower-cased name, each with the callback/tag pairs waiting on it;
	/// an entry leaves the table only when it is called back or abandoned.
	/// </summary>
	private Dictionary<string, List<CallBackTagPair>> asyncLoadRequire = new Dictionary<string, List<CallBackTagPair>>();
	/// <summary>
	/// True while AsyncLoading is draining the queue, so at most one drain loop runs at a time.
	/// </summary>
	private bool asyncLoading = false;
	private void StartAsyncLoad(string resourceName, Action<string, int, Object> callBack, int tag)
	{
		// Check
		if (string.IsNullOrEmpty(resourceName))
		{
			return;
		}
		resourceName = resourceName.ToLower();

		// Add To Wait List
		CallBackTagPair needToLoadData = new CallBackTagPair(callBack, tag);
		List<CallBackTagPair> tagList;
		// A new list already holds the pair, so the Contains check below then skips it; the same
		// callback and tag for the same name is queued only once.
		if (asyncLoadRequire.TryGetValue(resourceName, out tagList) == false)
		{
			tagList = new List<CallBackTagPair>();
			tagList.Add(needToLoadData);
			asyncLoadRequire.Add(resourceName, tagList);
		}

		if (tagList.Contains(needToLoadData) == false)
		{
			tagList.Add(needToLoadData);
		}

		// Call Loading
		if (asyncLoading == false)
		{
			// StartCoroutine runs AsyncLoading up to its first yield at once, which sets
			// asyncLoading before returning, so requests made later in the same frame join the
			// running loop.
			StartCoroutine(AsyncLoading());
		}
	}
	private IEnumerator AsyncLoading()
	{
		asyncLoading = true;
		// Waiting one frame lets further requests from the current frame gather before loading
		// starts.
		yield return null;

		// Nothing is loaded while the updater reports that it is running.
		while (IsUpdating)
		{
			yield return null;
		}

		// Failure counts per name for this run only; a new run starts again from zero.
		Dictionary<string, int> retryCount = new Dictionary<string, int>();

		while (asyncLoadRequire.Count > 0)
		{
			string rName = string.Empty;
			// Takes whichever key the dictionary enumerates first, which may be the same failing
			// name again.
			foreach (string n in asyncLoadRequire.Keys)
			{
				rName = n;
				break;
			}			

			Object resource = GetResource(rName);
			List<CallBackTagPair> tempList;
			if (resource != null && asyncLoadRequire.TryGetValue(rName, out tempList))
			{
				foreach (var cb in tempList)
				{
					// A null Target means a static method. Equals(null) is true for a destroyed
					// Unity object, so callbacks on destroyed components are skipped.
					if (cb.CallBack != null && (cb.CallBack.Target == null || !cb.CallBack.Target.Equals(null)))
						cb.CallBack(rName, cb.Tag, resource);
				}
				asyncLoadRequire.Remove(rName);
				continue;
			}

			// A name absent from the file list gives an empty path, which fails File.Exists and
			// sends the request to Resources.
			string filePath = GetFilePath(Path.GetFileNameWithoutExtension(rName));
			if (File.Exists(filePath) == true)
			{
				filePath = PROTOCOL_FILE + filePath;
				WWW www = new WWW(filePath);
				yield return www;
				// Another load may have filled the cache during the yield, in which case that
				// cached object is delivered instead.
				resource = GetResource(rName);
				if (resource != null)
				{
					www.Dispose();
					SendAsyncLoadCallBack(rName, resource);
					continue;
				}
				if (string.IsNullOrEmpty(www.error))
				{
					if (www.assetBundle != null)
					{
						resource = www.assetBundle.mainAsset;

						// Cached under the asset's own name, which may differ from the requested
						// name; callbacks still go to the requested name below.
						if (resource != null && !resourcesCache.ContainsKey(resource.name.ToLower()))
						{
							resourcesCache.Add(resource.name.ToLower(), new WeakReference(resource));
						}

						foreach (Material generateMaterial in www.assetBundle.LoadAllAssets(typeof(Material)))
						{
							if (generateMaterial.shader)
							{
								generateMaterial.shader = Shader.Find(generateMaterial.shader.name);
							}
						}

						www.assetBundle.Unload(false);
					}
				}
				else
				{
					Debug.LogWarning(www.error);
				}
				www.Dispose();
			}
			else
			{
				ResourceRequest rq = Resources.LoadAsync(rName);
				yield return rq;
				resource = GetResource(rName);
				if (resource != null)
				{
					SendAsyncLoadCallBack(rName, resource);
					continue;
				}
				if (rq.isDone)
				{
					resource = rq.asset;
				}
				if (resource != null && !resourcesCache.ContainsKey(resource.name.ToLower()))
				{
					resourcesCache.Add(resource.name.ToLower(), new WeakReference(resource));
				}
			}

			if (resource != null)
			{
				SendAsyncLoadCallBack(rName, resource);
			}
			else
			{
				// A name that keeps failing is counted 1, 2 and 3, then removed on its fourth
				// failure with none of its callbacks invoked.
				retryCount[rName] = retryCount.ContainsKey(rName) ? retryCount[rName] + 1 : 1;
				if (retryCount[rName] > LOADING_COUNT)
				{
					asyncLoadRequire.Remove(rName);
				}
			}
		}
		asyncLoading = false;
	}
	
	/// <summary>
	/// Invokes every waiting pair for the name and then removes the name; a name that is no longer
	/// queued is ignored.
	/// </summary>
	private void SendAsyncLoadCallBack(string resourceName, Object resource)
	{
		resourceName = resourceName.ToLower();

		List<CallBackTagPair> tempList;
		if (asyncLoadRequire.TryGetValue(resourceName, out tempList))
		{
			foreach (var cb in tempList)
			{
				if (cb.CallBack != null && (cb.CallBack.Target == null || !cb.CallBack.Target.Equals(null)))
					cb.CallBack(resourceName, cb.Tag, resource);
			}

			asyncLoadRequire.Remove(resourceName);
		}
	}
	#endregion

	#region -- AsyncLoadShearedAssetBundle 
	/// <summary>
	/// Runs the static loader on the singleton, then calls back with the name as given, whether or
	/// not the bundle loaded.
	/// </summary>
	public static Coroutine AsyncLoadShearedAssetBundle(string resourceName, Action<string, int> callBack, int tag)
	{
		if (instance == null)
		{
			InitialInstance();
		}

		return Instance_StartCoroutine(instance.AsyncLoadShearedAssetBundle_Corutine(resourceName , callBack , tag));
	}
	private IEnumerator AsyncLoadShearedAssetBundle_Corutine(string resourceName, Action<string, int> callBack, int tag)
	{
		yield return StartCoroutine(AsyncLoadShearedAssetBundle_Corutine(resourceName));
		if (callBack != null && (callBack.Target == null || !callBack.Target.Equals(null)))
			callBack(resourceName, tag);
	}
	public static IEnumerator AsyncLoadShearedAssetBundle_Corutine(string resourceName)
	{
		resourceName = resourceName.ToLower();
		if (_sharedAsset.ContainsKey(resourceName) == false)
		{
			string filePath = GetFilePath(resourceName);
			filePath = PROTOCOL_FILE + filePath;
			WWW www = new WWW(filePath);
			DateTime dt = DateTime.Now;
			yield return www;
			Debug.Log((DateTime.Now-dt).TotalSeconds);
			// Checked again after the yield because another coroutine may have added the same name
			// meanwhile. A failed load records nothing, so that name can be tried again later.
			if (_sharedAsset.ContainsKey(resourceName) == false)
			{
				if (string.IsNullOrEmpty(www.error))
				{
					if (www.assetBundle != null)
					{
						_sharedAsset.Add(resourceName, www.assetBundle);
						www.assetBundle.LoadAllAssets();
					}
				}
				else
				{
					Debug.LogWarning(resourceName);
					Debug.LogWarning(www.error);
				}
			}
			www.Dispose();
		}
	}
	#endregion

	#region -- Update File Method --
	/// <summary>
	/// Does nothing while an update is running. Otherwise it rereads the file list so the updater
	/// starts from the local entries, and registers UpdateFinished to run when the update
	/// completes.
	/// </summary>
	public static void StartUpdate()
	{
		if (instance == null)
		{
			InitialInstance();
		}

		if (!IsUpdating)
		{
			LoadFileList();
			ResourceUpdater.UpdateFile(DefaultUpdateURL, _fileInfoData);
			ResourceUpdater.AddFinishAction(instance.UpdateFinished);
		}
	}
	/// <summary>
	/// Reloads the data tables and unregisters itself, so it runs once per StartUpdate. It then
	/// copies constant rows 1 to 3 into the maximum character, skateboard and treasure levels
	/// before flagging the update as finished.
	/// </summary>
	private void UpdateFinished()
	{
		/// Reload data table when update
		DataTableManager.Instance.ReloadAllData();
		ResourceUpdater.DelFinishAction(UpdateFinished);
		UnitySingleton<GameManager>.Instance.InitLinkUrls();
		/// Init Game Config data 
		SpeedRunning.Config.GameConfig.MaxCharacterLevel = ((ConstantData)DataTableManager.GetData(EnumDataTables.Constant, 1)).Numerical;
		SpeedRunning.Config.GameConfig.MaxSkateBoardLevel = ((ConstantData)DataTableManager.GetData(EnumDataTables.Constant, 2)).Numerical;
		SpeedRunning.Config.GameConfig.MaxTreasureLevel = ((ConstantData)DataTableManager.GetData(EnumDataTables.Constant, 3)).Numerical;

		UnitySingleton<GameManager>.Instance.IsFileUpdateFinished = true;
	}
	#endregion

	#region -- Local File List --
	/// <summary>
	/// 檔案資訊清單：版本號碼, 大小
	/// </summary>
	private static Dictionary<string, FileListInfoGenerator.FileInfoData> _fileInfoData = new Dictionary<string, FileListInfoGenerator.FileInfoData>();
	
	public static string LocalUpdateInfoPath = Path.Combine(Application.persistentDataPath, "update_info.xml");
	public static string LocalGameFilePath = Path.Combine(Application.persistentDataPath, "GameFile");
	private static string DefaultUpdateURL = "http://203.0.113.20/GameFiles/com.cynelor.speedrunning/android/";

	public static void  LoadFileList()
	{
		// The table is replaced, not merged; without a local update_info.xml it stays empty and
		// every lookup falls back to Resources.
		_fileInfoData = new Dictionary <string, FileListInfoGenerator.FileInfoData> ();
		
		if (File.Exists (LocalUpdateInfoPath)) {
			string xmlString = File.ReadAllText (LocalUpdateInfoPath, Encoding.UTF8);
			FileListInfoGenerator.FileInfoData[] fileInfoList = 
				DataUtility.DeserializeObject<FileListInfoGenerator.FileInfoData[]> (xmlString);
			foreach (FileListInfoGenerator.FileInfoData fileData in fileInfoList) {
				/// 若檔案遺失, 不加入fileInfoList
				if (fileData.FileState == FileListInfoGenerator.eFileDataState.Lost) {
					continue;
				}

				if (!_fileInfoData.ContainsKey (fileData.Name.ToLower ())) {
					_fileInfoData.Add (fileData.Name.ToLower (), fileData);
				}
			}
		}
	}
	#endregion

	#region -- SceneAsset --
	/// <summary>
	/// Loads the scene's bundle first, if needed, so the scene can be loaded by name from it.
	/// </summary>
	public static void LoadLevel(string name)
	{
		LoadSceneAssetBundle(name);
		Application.LoadLevel(name);
	}
	public static void LoadLevelAdditive(string name)
	{
		LoadSceneAssetBundle(name);
		Application.LoadLevelAdditive(name);
	}

	public static Coroutine LoadLevelAsync(string name)
	{
		if (instance == null)
		{
			InitialInstance();
		}
		return Instance_StartCoroutine(LoadLevelAsync_Coroutine(name));
	}
	/// <summary>
	/// Waits for the bundle coroutine to finish before starting the scene load.
	/// </summary>
	public static IEnumerator LoadLevelAsync_Coroutine(string name)
	{
		yield return Instance_StartCoroutine(LoadSceneAssetBundleAsync(name));
		yield return Application.LoadLevelAsync(name);
	}
	public static Coroutine LoadLevelAdditiveAsync(string name)
	{
		if (instance == null)
		{
			InitialInstance();
		}
		return Instance_StartCoroutine(LoadLevelAdditiveAsync_Coroutine(name));
	}
	public static IEnumerator LoadLevelAdditiveAsync_Coroutine(string name)
	{
		yield return Instance_StartCoroutine(LoadSceneAssetBundleAsync(name));
		yield return Application.LoadLevelAdditiveAsync(name);
	}

	private static void LoadSceneAssetBundle(string name)
	{
		name = name.ToLower();
		// A scene already in the build or in a loaded bundle needs no bundle.
		if (Application.CanStreamedLevelBeLoaded(name))
		{
			return;
		}
		if (!_sceneAsset.ContainsKey(name))
		{
			AssetBundle ab = LoadLocalAssetBundle(name);
			if (ab != null)
			{
				_sceneAsset.Add(name, ab);
			}
		}
	}
	private static IEnumerator LoadSceneAssetBundleAsync(string name)
	{
		name = name.ToLower();
		if (Application.CanStreamedLevelBeLoaded(name))
		{
			yield break;
		}
		if (!_sceneAsset.ContainsKey(name))
		{
			string filePath = GetFilePath(name);
			filePath = PROTOCOL_FILE + filePath;
			WWW www = new WWW(filePath);
			yield return www;
			// On error the bundle is not kept, so a later call tries again.
			if (string.IsNullOrEmpty(www.error) && !_sceneAsset.ContainsKey(name))
			{
				_sceneAsset.Add(name, www.assetBundle);
			}
			else
			{
				Debug.LogError(www.error);
			}
			www.Dispose();
		}
	}
	/// <summary>
	/// Unloads every scene bundle together with all objects loaded from it.
	/// </summary>
	public static void ClearSceneAssetBundle()
	{
		foreach (AssetBundle ab in _sceneAsset.Values)
		{
			if (ab)
			{
				// Unload(true)  destroys all the memories of the sting asset bundle
				ab.Unload(true);
			}
		}

		_sceneAsset.Clear();
	}
	public static void RemoveSceneAssetBundle(string name)
	{
		AssetBundle ab;
		// Lower-cased to match the keys the load methods store.
		if (_sceneAsset.TryGetValue(name.ToLower(), out ab))
		{
			// Unload(true)  destroys all the memories of the sting asset bundle
			ab.Unload(true);
			_sceneAsset.Remove(name.ToLower());
		}
	}
	#endregion

	#region -- private --
	/// <summary>
	/// Bundles kept open until ClearSharedAsset runs; a null value marks a name whose file was not
	/// found.
	/// </summary>
	private static Dictionary<string, AssetBundle> _sharedAsset = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Scene bundles kept open so their scenes stay loadable until they are cleared or removed.
	/// </summary>
	private static Dictionary<string, AssetBundle> _sceneAsset = new Dictionary<string, AssetBundle>();	
	/// <summary>
	/// Maps each lower-cased file name to a weak reference to the loaded object.
	/// </summary>
	private static Dictionary<string, WeakReference> resourcesCache = new Dictionary<string, WeakReference>();
	private bool Loading = false;
	#endregion

	/// <summary>
	/// RelatedPath is appended with no separator added, so "/ui/main.unity3d" gives
	/// LocalGameFilePath followed by "/ui/main.unity3d". An unlisted name gives an empty string.
	/// </summary>
	private static string GetFilePath(string resourceName)
	{
		FileListInfoGenerator.FileInfoData infoData;
		if (_fileInfoData.TryGetValue(resourceName.ToLower(), out infoData))
		{			
			return LocalGameFilePath + infoData.RelatedPath;
		}
		else
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Returns the listed size, or 0 for an unlisted name.
	/// </summary>
	public static long GetFileSize(string resourceName)
	{
		FileListInfoGenerator.FileInfoData infoData;
		if (_fileInfoData.TryGetValue(resourceName.ToLower(), out infoData))
		{			
			return infoData.Size;
		}
		else
		{
			return 0;
		}
	}
}

/// <summary>
/// Pairs a callback with its tag; equality on both lets the async queue skip identical requests.
/// </summary>
internal struct CallBackTagPair
{
	public Action<string, int, Object> CallBack;
	public int Tag;
	public CallBackTagPair(Action<string, int, Object> callBack, int tag)
	{
		CallBack = callBack;
		Tag = tag;
	}
	public override bool Equals(object obj)
	{
		if (obj is CallBackTagPair)
		{
			CallBackTagPair c = (CallBackTagPair)obj;
			// Delegates compare equal when they share the same method and target, so the same
			// handler with a different tag is a separate entry.
			return object.Equals(CallBack, c.CallBack) && Tag.Equals(c.Tag);
		}
		return base.Equals(obj);
	}
	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
[Serializable]
public class PreDownloadList
{
	public List<PreDownloadItem> Items = new List<PreDownloadItem>();
}
[Serializable]
public class PreDownloadItem
{
	/// <summary> 加上版號時的檔名 </summary>
	public string File = string.Empty;
}
