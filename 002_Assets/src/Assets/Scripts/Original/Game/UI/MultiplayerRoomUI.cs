/*
 * Room lobby view with up to MaxPlayersPerRoom player spots, each holding a name, profile icon,
 * character sprite, GUID and colored platform. Disabling the view resets every spot, the start
 * button and the chat display. The four ShowUserInfo handlers open the profile stored in spots 0
 * to 3.
 */
using UnityEngine;

public class MultiplayerRoomUI : MonoBehaviour
{
    public GameObject StartButton;
    public UITextList lastChatText;
    public UITextList lastChatExpressionText;

    public UISprite lastChatPlayerIcon;

    /// <summary>
    /// Each of these arrays is sized to MaxPlayersPerRoom, so index i refers to the same spot in
    /// every one of them.
    /// </summary>
    public GameObject[] PlayerRoots = new GameObject[MultiplayerManager.MaxPlayersPerRoom];

    public UILabel[] PlayerNames = new UILabel[MultiplayerManager.MaxPlayersPerRoom];
    public FBIconDisplayer[] PlayerIcons = new FBIconDisplayer[MultiplayerManager.MaxPlayersPerRoom];
    public UI2DSprite[] TempCharacterSprites = new UI2DSprite[MultiplayerManager.MaxPlayersPerRoom];

    public string[] PlayerGUID = new string[MultiplayerManager.MaxPlayersPerRoom];

    public UI2DSprite[] ColorPlatformBases = new UI2DSprite[MultiplayerManager.MaxPlayersPerRoom];
    public UI2DSprite[] ColorLamps = new UI2DSprite[MultiplayerManager.MaxPlayersPerRoom];

    void OnEnable()
    {
        AudioController.PlayBGM(ResourceCenter.Load("Sound/sr_room") as AudioClip);
    }

    void OnDisable()
    {
        // Spot 0 is skipped; for each other spot, the parent of its player root is deactivated if
        // it is currently active.
        for (int i = 0; i < PlayerRoots.Length; i++)
        {
            if (i == 0)
                continue;

            if (PlayerRoots[i].transform.parent.gameObject.activeSelf)
                PlayerRoots[i].transform.parent.gameObject.SetActive(false);
        }

        for (int i = 0; i < PlayerIcons.Length; ++i)
        {
            ClearSpot(i);
        }

        StartButton.SetActive(false);
        lastChatPlayerIcon.gameObject.SetActive(false);
        lastChatText.Clear();
        lastChatExpressionText.Clear();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void EnableStartButton()
    {
        StartButton.SetActive(true);
    }

    /// <summary>
    /// Resets one spot to its empty look: no name, a hidden default picture, an empty GUID and the
    /// default platform base and lamp sprites.
    /// </summary>
    public void ClearSpot(int idx)
    {
        PlayerNames[idx].text = string.Empty;
        PlayerIcons[idx].GetDefaultPic();
        PlayerIcons[idx].gameObject.SetActive(false);
        PlayerGUID[idx] = string.Empty;
        ColorPlatformBases[idx].sprite2D = SpriteResourceLoader.GetPlatformColorSprite("small_base");
        ColorLamps[idx].sprite2D = SpriteResourceLoader.GetPlatformColorSprite("lamp_W");
    }

    /// <summary>
    /// Each handler passes the GUID of its spot, which is empty after ClearSpot.
    /// </summary>
    public void ShowUserInfo_1()
    {
        UnitySingleton<GameManager>.Instance.ShowUserInfo(PlayerGUID[0]);
    }

    public void ShowUserInfo_2()
    {
        UnitySingleton<GameManager>.Instance.ShowUserInfo(PlayerGUID[1]);
    }
    public void ShowUserInfo_3()
    {
        UnitySingleton<GameManager>.Instance.ShowUserInfo(PlayerGUID[2]);
    }
    public void ShowUserInfo_4()
    {
        UnitySingleton<GameManager>.Instance.ShowUserInfo(PlayerGUID[3]);
    }
}
