/*
 * Owns the single on-screen parallax background and swaps it either through a timed fade or at
 * once. StartLoadingPic and NextBackground only set state. Update then raises the BlackFader alpha
 * to black, calls loadPicture to replace the prefab, and lowers the alpha again, so a faded swap
 * takes a little over two seconds of game time. LoadPicImmediately skips the fade-out and starts
 * scrolling straight away. The scroll methods forward to whichever ParallaxScrollingControl was
 * loaded last.
 */
using UnityEngine;

public class BackgroundManager : UnitySingleton<BackgroundManager> {

    public ParallaxScrollingControl BackgroundPrefab;
    public BlackFader BlackFader;

    enum LoadPicState{
        FadeOutToBlack,
        Loading,
        FadeInToWhite,
        Normal,
    }
    /// <summary>
    /// Normal is the idle state; Update does nothing until StartLoadingPic moves it to
    /// FadeOutToBlack.
    /// </summary>
    LoadPicState m_currentLoadPicState = LoadPicState.Normal;
    string m_currentLoadingPicName = string.Empty;
    bool m_isLoadingPic = false;
  
    private const int totalBackgroundCount = 12;
    /// <summary>
    /// Row id into the ObstacleDebut table; NextBackground cycles it through 1 to
    /// totalBackgroundCount.
    /// </summary>
    private ushort currentBackgroundIndex = 0;
    private float screenFaderAlpha = 0.0f;


    /// <summary>
    /// Makes sure a BlackFader exists before Update first calls SetAlpha on it.
    /// </summary>
    void Awake () { if (this.BlackFader == null) this.BlackFader = this.gameObject.AddComponent<BlackFader>(); }

	// Use this for initialization
	void Start () {
        this.currentBackgroundIndex = 0;
	}

    /// <summary>
    /// Holds the requested name, which is set as soon as a fade starts, so it can name a picture
    /// that is not on screen yet.
    /// </summary>
    public string CurrentBackground { get { return this.m_currentLoadingPicName; } }
	
	// Update is called once per frame
	void Update () {
        
        if (this.m_currentLoadPicState == LoadPicState.FadeOutToBlack) {
            this.BlackFader.SetAlpha(this.screenFaderAlpha);
            // Alpha rises by one per second, so with 0.016 s frames it passes 1 after 63 frames at
            // 1.008. It is applied before the increment, so that overshoot is carried into the
            // fade-in.
            this.screenFaderAlpha += Time.deltaTime * 1.0f;
            if (this.screenFaderAlpha > 1.0f) {
                this.m_currentLoadPicState = LoadPicState.Loading;  
            }
        } else if (this.m_currentLoadPicState == LoadPicState.Loading) {
            if (!this.m_isLoadingPic) {
                this.loadPicture(this.m_currentLoadingPicName);
            }
        } else if (this.m_currentLoadPicState == LoadPicState.FadeInToWhite) {
            this.BlackFader.SetAlpha(this.screenFaderAlpha);
            this.screenFaderAlpha -= Time.deltaTime * 1.0f;
            if (this.screenFaderAlpha < 0.0f) {
                this.m_currentLoadPicState = LoadPicState.Normal;
                this.screenFaderAlpha = 0.0f;
            }
        }
	}

    public void StartLoadingPic(string picName) {
        this.m_currentLoadPicState = LoadPicState.FadeOutToBlack;
        this.m_currentLoadingPicName = picName;
    }

    public void LoadPicImmediately(ushort backgroundID)
    {
        ObstacleDebutData data = DataTableManager.GetData(EnumDataTables.ObstacleDebut, backgroundID) as ObstacleDebutData;
        string background = data.backgroundID;
        // Reloads only when the table row names a different picture. loadPicture also sets
        // FadeInToWhite; when no fade is running alpha is 0, so the next Update sets 0 and returns
        // to Normal.
        if (string.IsNullOrEmpty (this.m_currentLoadingPicName) || this.m_currentLoadingPicName != background) {
            currentBackgroundIndex = backgroundID;
            this.m_currentLoadingPicName = background;
            loadPicture(this.m_currentLoadingPicName);
        }
        StartScroll();
    }
    private void loadPicture(string picName) {
        this.m_isLoadingPic = true;
        if (this.BackgroundPrefab != null) {
            // The previous background is destroyed first, so only one instance stays under this
            // manager.
            GameObject.Destroy(this.BackgroundPrefab.gameObject);
        }
        GameObject pic = GameObject.Instantiate(ResourceCenter.Load("Prefabs/BackgroundLayer/" + picName)) as GameObject;
        pic.transform.parent = this.gameObject.transform;
        Vector3 pos = Vector3.zero;
        pos.z = 10.0f;
        pic.transform.localPosition = pos;
        this.BackgroundPrefab = pic.GetComponent<ParallaxScrollingControl>();
        // Adds the scroll component if the prefab lacks one, so the scroll forwarders always have
        // a target after a load.
        if (this.BackgroundPrefab == null) this.BackgroundPrefab = pic.AddComponent<ParallaxScrollingControl>();
        this.m_currentLoadPicState = LoadPicState.FadeInToWhite;
        this.m_isLoadingPic = false;
    }

    public void StopScroll()
    {
        // The forwarders need BackgroundPrefab set, either in the Inspector or by loadPicture.
        this.BackgroundPrefab.StopScroll();
    }
    public void StartScroll()
    {
        this.BackgroundPrefab.StartScroll();
    }
    public void ScrollSpeedRateChange(float rate)
    {
        this.BackgroundPrefab.ScrollSpeedRateChange(rate);
    }

    public void NextBackground()
    {
        this.currentBackgroundIndex++;
        // Wraps after the last background: 12 becomes 13, which resets to 1. The first call from
        // the initial 0 gives 1.
        if (this.currentBackgroundIndex > totalBackgroundCount)
        {
            this.currentBackgroundIndex = 1;
        }
        ObstacleDebutData data = DataTableManager.GetData(EnumDataTables.ObstacleDebut, this.currentBackgroundIndex) as ObstacleDebutData;
        // An unknown row leaves the current background and fade state untouched.
        if (data != null)
            this.StartLoadingPic(data.backgroundID);
    }

}
