/*
 * Test loader that fetches URL with WWW each time the component is enabled and shows progress and
 * any text reply in OnGUI. If the download is an AssetBundle, it instantiates the main asset,
 * loads all assets, adds a SpriteRenderer object when the main asset is a Sprite, and collects
 * each distinct sprite texture into atlas. The bundle is then unloaded with false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimpleDownloader : MonoBehaviour
{
    public string URL = @"D:\Document(D)\SpeedRunning_Local\trunk\Client\Assets\Assetbundle\Textures\coin_silver1.unity3d";
    public List<Texture> atlas = new List<Texture>();
    public Object[] objects;
    private string WWWText = null;
	// Use this for initialization
	void Start () {
		
	}
	
	void OnEnable()
	{
        StartCoroutine(Download(URL));
	}

	// Update is called once per frame
	void Update () {
		
	}

    private WWW www;

	void OnGUI()
	{
        if (www != null)
        {
            GUILayout.Box(www.progress.ToString("p"));
        }
        if (!string.IsNullOrEmpty(WWWText))
        {
            GUILayout.Box(WWWText);
        }
    }

    IEnumerator Download(string url)
    {
        // Re-enabling mid-download disposes the previous request before starting a new one.
        if (www != null)
            www.Dispose();
        www = new WWW(url);
        yield return www;
        Debug.Log(www.error);
        WWWText = www.text;
        if (www.assetBundle)
        {
            Instantiate(www.assetBundle.mainAsset);
            objects = www.assetBundle.LoadAllAssets();
            if(www.assetBundle.mainAsset is Sprite)
            {
                SpriteRenderer sr = new GameObject(www.assetBundle.mainAsset.name).AddComponent<SpriteRenderer>();
                sr.sprite = www.assetBundle.mainAsset as Sprite;
            }
            foreach(Object o in objects)
            {
                if(o is Sprite)
                {
                    Debug.Log(o);
                    Debug.Log((o as Sprite).texture);
                    if (!atlas.Contains((o as Sprite).texture))
                        atlas.Add((o as Sprite).texture);
                }
            }
            // Unload(false) drops the bundle itself but leaves objects already loaded or
            // instantiated from it in place.
            www.assetBundle.Unload(false);
        }
    }

    /// <summary>
    /// Disposes the request so its resources are released along with the component.
    /// </summary>
    void OnDestroy()
    {
        if (www != null)
            www.Dispose();
    }
}
