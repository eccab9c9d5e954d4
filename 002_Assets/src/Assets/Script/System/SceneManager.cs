/*
 * Loads scenes behind a black fade, as a small state machine driven from Update. StartLoadingScene
 * enters FadeOutToBlack; once the fader is fully dark, Loading prepares pools and the background
 * and starts an async load coroutine. When the load finishes, the coroutine sets FadeInToWhite,
 * which clears the fader at once and returns to Normal. For the start and tutorial levels, it
 * reads background and scene order from MultiplayerManager's room properties and creates the
 * LevelControl after the load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cynelor;

public class SceneManager : UnitySingleton<SceneManager>
{
    #region enums

    public enum LoadSceneState
    {
        FadeOutToBlack,
        Loading,
        FadeInToWhite,
        Normal
    }

    #endregion enums

    #region main functions

    private float screenFaderAlpha = 0f;
    private bool m_isLoadingScene = false;
    /// <summary>
    /// Normal is idle; Update does nothing until StartLoadingScene changes the state.
    /// </summary>
    private LoadSceneState m_currentLoadSceneState = LoadSceneState.Normal;
    private string m_currentLoadingSceneName = string.Empty ;
    
    public LoadSceneState CurrentLoadSceneState
    {
        get
        {
            return m_currentLoadSceneState;
        }        
    }

    /// <summary>
    /// Holds the last requested scene, which may still be loading.
    /// </summary>
    public string CurrentSceneName
    {
        get { return m_currentLoadingSceneName; }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (m_currentLoadSceneState == LoadSceneState.FadeOutToBlack)
        {
            UnitySingleton<UIManager>.Instance.BlackFader.SetAlpha(screenFaderAlpha);
            // Alpha rises by one per second, so the fade takes about a second at any frame rate.
            // It is applied before the increment, so the last value shown is just under 1.
            screenFaderAlpha += Time.deltaTime * 1f;
            if (screenFaderAlpha > 1f)
            {
                m_currentLoadSceneState = LoadSceneState.Loading;
            }
        }
        else if (m_currentLoadSceneState == LoadSceneState.Loading)
        {
            // The coroutine sets this flag before its first yield, so this branch starts one load
            // and then waits instead of running every frame.
            if (!m_isLoadingScene)
            {
                GameObjectPoolManager<CollectablesManager>.Instance.RecycleAllGameObjectsInScene();
                if (m_currentLoadingSceneName == UnitySingleton<GameManager>.Instance.StartLevelName || 
                    m_currentLoadingSceneName == UnitySingleton<GameManager>.Instance.TutorialLevelName)
                {
                    GameObjectPoolManager<CollectablesManager>.Instance.Init();
                    GameObjectPoolManager<EffectManager>.Instance.Init();                    
                    if (UnitySingleton<LevelManager>.Instance.TestScene == true)
                    {
                        UnitySingleton<BackgroundManager>.Instance.LoadPicImmediately((ushort)UnitySingleton<LevelManager>.Instance.TestBackground);
                    }
                    else
                    {
                        // In a room, background and scene order come from the room properties the
                        // master set in OnStartGame; offline, background 1 is used.
                        if (PhotonNetwork.connected)
                        {
                            int backgroundId = (int)PhotonNetwork.room.customProperties[MultiplayerManager.RoomProperties.Background];
                            UnitySingleton<BackgroundManager>.Instance.LoadPicImmediately((ushort)backgroundId);
                            
                            int[] order = (int[])PhotonNetwork.room.customProperties[MultiplayerManager.RoomProperties.SceneOrder];
                            UnitySingleton<LevelManager>.Instance.SetSceneOrder(order);
                        }
                        else
                        {
                            UnitySingleton<BackgroundManager>.Instance.LoadPicImmediately(1);
                        }
                        UnitySingleton<BackgroundManager>.Instance.StopScroll();

                    }
                }
                StartCoroutine(loadScene(m_currentLoadingSceneName));
            }
        }
        else if (m_currentLoadSceneState == LoadSceneState.FadeInToWhite)
        {
            // There is no gradual fade in: the fader is cleared in one frame, and alpha is reset
            // for the next load.
            UnitySingleton<UIManager>.Instance.BlackFader.SetAlpha(0f);
            screenFaderAlpha = 0f;
            m_currentLoadSceneState = LoadSceneState.Normal;

            // LevelControl and game music are set up only after the start or tutorial level has
            // finished loading.
            if (m_currentLoadingSceneName == UnitySingleton<GameManager>.Instance.StartLevelName ||
                m_currentLoadingSceneName == UnitySingleton<GameManager>.Instance.TutorialLevelName)
            {
                InitLevelControl();
                AudioController.PlayBGM(ResourceCenter.Load("Sound/Music_Game") as AudioClip);
            }
        }
    }

    /// <summary>
    /// Starts the loading scene.
    /// </summary>
    /// <param name="sceneName">Scene name.</param>
    public void StartLoadingScene(string sceneName)
    {
        // Only sets the state; Update does the work over the following frames, starting from the
        // alpha that the last FadeInToWhite reset to 0.
        m_currentLoadSceneState = LoadSceneState.FadeOutToBlack;
        m_currentLoadingSceneName = sceneName;
    }

    #endregion main functions

    #region inner functions

    private IEnumerator loadScene(string sceneName)
    {
        m_isLoadingScene = true;

        //load level
        PhotonNetwork.isMessageQueueRunning = false;
        // Photon messages stay paused during the load so none are handled before the new scene is
        // in place; MultiplayerManager.OnLevelWasLoaded resumes them.
        yield return ResourceCenter.LoadLevelAsync(sceneName);
        

        m_currentLoadSceneState = LoadSceneState.FadeInToWhite;
        m_isLoadingScene = false;
		
        Debug.Log(sceneName + ": Loading complete");
        // The server is told the level is ready once loading completes, closing the EnterLevel
        // request that OnStartGame sent.
        UnitySingleton<ServerRequest>.Instance.FinishEnterLevel();
    }

    private void InitLevelControl()
    {
        Debug.Log("init level");
        GameObject levelControlObj = new GameObject("LevelControl");
        UnitySingleton<GameManager>.Instance.MainLevelControl = levelControlObj.AddComponent<LevelControl>();
    }

    #endregion inner functions
}
