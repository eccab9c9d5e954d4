using UnityEngine;

// A row of the invite-friends list; its invite button sends the app request and stays the clicked button
// until FBManager or InviteFriendResult disables it.
public class FriendInviteDisplayer : MonoBehaviour
{
    public static UIButton CurrentClickedButton;

    public UIButton InviteButton;
    public FriendInviteData Data;

    public void OnInviteClicked()
    {
        CurrentClickedButton = InviteButton;
        UnitySingleton<FBManager>.Instance.InviteFriendById(Data.ID);
    }
}
