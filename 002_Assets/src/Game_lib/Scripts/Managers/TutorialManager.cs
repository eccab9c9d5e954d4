using ExitGames.Client.Photon;
using UnityEngine;

// Runs the first-time tutorial: a new player is sent to the tutorial level; ending it marks it done.
public class TutorialManager : UnitySingleton<TutorialManager>
{
	public bool IsInTutorial { get; private set; }

	// A single-player race, as the race code runs one: Photon's offline mode and a room of one, whose OnJoinedRoom
	// (MultiplayerManager) creates the player.
	public void StartTutorial()
	{
		IsInTutorial = true;
		PhotonNetwork.offlineMode = true;
		PhotonNetwork.JoinRandomRoom();
	}

	// The room holds what the level loading reads from it; then the tutorial level.
	void OnJoinedRoom()
	{
		if (!IsInTutorial)
			return;
		PhotonNetwork.room.SetCustomProperties(new Hashtable { { MultiplayerManager.RoomProperties.Background, 1 }, { MultiplayerManager.RoomProperties.SceneOrder, new int[0] } });
		UnitySingleton<GameManager>.Instance.ChangeToScene(UnitySingleton<GameManager>.Instance.TutorialLevelName);
	}

	public void EndTutorial()
	{
		IsInTutorial = false;
		PlayerPrefs.SetInt("tutorial_done", 1);
	}
}
