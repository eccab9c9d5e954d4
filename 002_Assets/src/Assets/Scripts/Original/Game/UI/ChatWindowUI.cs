using UnityEngine;

/// <summary>
/// The room chat window: the chat lines, the input field and the list of players in the room.
/// </summary>
public class ChatWindowUI : MonoBehaviour
{
    /// <summary>
    /// NGUI colour codes of the player colours 1..4 (red, yellow, green, blue).
    /// </summary>
    public static string[] ColorCodes = new string[] { "[ff0000]", "[ffff00]", "[00ff00]", "[0000ff]" };

    [SerializeField]
    private UITextList chatTextList;
    [SerializeField]
    private UIInput chatInput;
    [SerializeField]
    private UILabel[] playerNameLabels = new UILabel[MultiplayerManager.MaxPlayersPerRoom];

    /// <summary>
    /// Submit handler of the chat input: sends the typed line to the room.
    /// </summary>
    public void OnSubmit()
    {
        if (chatInput == null)
        {
            return;
        }
        string text = chatInput.value.Trim();
        if (text.Length == 0)
        {
            return;
        }
        MultiplayerManager.Instance.SubmitChatText(text);
        chatInput.value = string.Empty;
    }

    public void UpdateTextList(string message)
    {
        if (chatTextList)
        {
            chatTextList.Add(message);
        }

        MultiplayerRoomUI roomUI = UnitySingleton<UIManager>.Instance.MultiplayerRoomUI.GetComponent<MultiplayerRoomUI>();
        if (roomUI && roomUI.lastChatText)
        {
            roomUI.lastChatText.Clear();
            roomUI.lastChatText.Add(message);
        }
    }

    public void RefreshPlayerList()
    {
        for (int i = 0; i < playerNameLabels.Length; i++)
        {
            if (playerNameLabels[i] == null)
            {
                continue;
            }
            if (i < MultiplayerManager.NetworkPlayers.Count)
            {
                PlayerControl player = MultiplayerManager.NetworkPlayers[i];
                int colorIdx = player.ColorIdx - 1;
                string code = colorIdx >= 0 && colorIdx < ColorCodes.Length ? ColorCodes[colorIdx] : string.Empty;
                playerNameLabels[i].text = code + player.PlayerName + (code.Length > 0 ? "[-]" : string.Empty);
            }
            else
            {
                playerNameLabels[i].text = string.Empty;
            }
        }
    }

    public void ClearChatText()
    {
        if (chatTextList)
        {
            chatTextList.Clear();
        }
        if (chatInput)
        {
            chatInput.value = string.Empty;
        }
    }
}
