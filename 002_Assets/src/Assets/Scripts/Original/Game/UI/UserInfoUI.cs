using UnityEngine;

// A player's profile card.
public class UserInfoUI : MonoBehaviour
{
	public UserInfoData Info;
}
