/*
 * Runs the multiplayer session on Photon. ConnectToPhoton starts the connection, and PUN callbacks
 * then join a named room or a random one, publish the local player's custom properties and show
 * the room UI. The master client starts a race through the StartGame RPC, optionally filling empty
 * slots with NPCs first. It also writes start time, background and scene order as room properties,
 * which the scene loader reads. PlayerControl objects register through AddToNetworkPlayers, which
 * places them on room UI platforms and records their slot in PlayerSpot. Goal arrivals are ranked
 * through a server-routed RPC, and chat lines travel as buffered RPCs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using ExitGames.Client.Photon;

/// <summary>
/// Manager that handle overall game flow in multiplayer mode
/// </summary>
public class MultiplayerManager : Photon.MonoBehaviour 
{
	/// <summary>
	/// Short keys for the player custom properties written in SetPlayerProperties and read back by
	/// clients, as GetAvailableColorID does with ColorID.
	/// </summary>
	public class PlayerProperties
	{
		public const string CharacterID = "CI";
		public const string PetID = "PI";
		public const string Name = "NM";
		public const string FBID = "FB";
		public const string ColorID = "CL";
		public const string GUID = "ID";
	}
	/// <summary>
	/// Keys for room custom properties set by the master in OnStartGame; SceneManager reads
	/// Background and SceneOrder from the room when it loads the start level.
	/// </summary>
	public class RoomProperties
	{
		public const string StartTime = "ST";
		public const string Background = "BG";
		public const string SceneOrder = "SO";
	}

	//sound effect
	private const string TELEPORT_SOUND_EFFECT = "Sound/sr_room_convey";
	/// <summary>
	/// Prepended to a requested room name, so the name "42" becomes "ROOM42" on the server; quick
	/// join does not use it.
	/// </summary>
	private const string ROOM_PREFIX = "ROOM";

	/// <summary>
	/// Assigned in Awake with no duplicate check, so Instance returns whichever manager woke last.
	/// </summary>
	private static MultiplayerManager m_instance;
	
	public static MultiplayerManager Instance
	{
		get{
			return m_instance;
		}
	}
    /// <summary>
    /// Caps the room size at creation, bounds the NPC fill loop and bounds the UI slot search;
    /// AvailableColors and SortingOrders have four entries, matching this value.
    /// </summary>
    public static int MaxPlayersPerRoom = 4;

	private ChatWindowUI chatWindowUI;
	private MultiplayerRoomUI multiplayerRoomUI;
	/// <summary>
	/// Background id for the next race; OnStartGame on the master advances it 1, 2, 3, 4, then back
	/// to 1.
	/// </summary>
	private int currentBackgroundId = 1;
	
	/// <summary>
	/// Set when a race starts and cleared by GameSessionEnd. It keeps the start button from
	/// launching a second race and keeps a new master from re-enabling the button mid race.
	/// </summary>
	private bool gameStarted;
	/// <summary>
	/// Empty means quick join, so OnJoinedLobby calls JoinRandomRoom; it is cleared once a race
	/// starts.
	/// </summary>
	private string roomName = string.Empty;
    /// <summary>
    /// Static, so the list outlives any one manager instance. It is cleared on connect, on leaving
    /// the room and on disconnect, and this class adds entries only through AddToNetworkPlayers.
    /// </summary>
    private static List<PlayerControl> networkPlayers = new List<PlayerControl>();
    public static List<PlayerControl> NetworkPlayers
    {
        get { return networkPlayers; }
    }

    /// <summary>
    /// Color ids tried in this order; the first one nobody uses is handed out.
    /// </summary>
    private int[] AvailableColors = new int[4] { 1, 2, 3, 4 };

    /// <summary>
    /// Sorting order per room UI slot, indexed like PlayerSpot values: slots 0 and 1 get 3, slots 2
    /// and 3 get 2.
    /// </summary>
    private int[] SortingOrders = new int[] { 3, 3, 2, 2 };


	/// <summary>
	/// Number of arrivals so far this race, so the next arrival's rank is this value plus one.
	/// </summary>
	private int m_rank = 0;
	/// <summary>
	/// IDs that already reached the goal, so a repeated OnReachedGoal for the same ID takes no
	/// second rank; both fields reset in OnStartGame.
	/// </summary>
	private List<int> m_rankID = new List<int>();

    /// <summary>
    /// Maps a Photon player ID to its room UI slot, 0 for the local player and 1 to 3 for others.
    /// It is used to color the platform and to clear the slot on disconnect.
    /// </summary>
    private Dictionary<int, int> PlayerSpot = new Dictionary<int,int>();

    private PlayerControl myPlayer;
    public PlayerControl MyPlayer
    {
        get { return myPlayer; }
    }

	#region Public Funcs

	private void Awake()
	{
		m_instance = this;
        // With this off, PUN leaves a departed player's networked objects in place, and
        // OnPhotonPlayerDisconnected removes them itself.
        PhotonNetwork.autoCleanUpPlayerObjects = false;
	}

	// Use this for initialization
	private void Start () 
	{
		// Both UI references are resolved here, after Awake has already published Instance.
		multiplayerRoomUI = UnitySingleton<UIManager>.Instance.MultiplayerRoomUI.GetComponent<MultiplayerRoomUI>();
		chatWindowUI = UnitySingleton<UIManager>.Instance.ChatWindowUI.GetComponent<ChatWindowUI>();
	}

	// Update is called once per frame
	private void Update () 
	{
	}

    /// <summary>
    /// Starts a connection only from the Disconnected state. A call in any other state is ignored,
    /// and the stored room name is left as it was. The actual join happens later in OnJoinedLobby.
    /// </summary>
    public void ConnectToPhoton(string newRoomName)
    {        
        if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
            return;
        
        // Each client loads the level itself when the StartGame RPC arrives, instead of following
        // the master's scene.
        PhotonNetwork.automaticallySyncScene = false;

        roomName = newRoomName;
        NetworkPlayers.Clear();
        
        try
        {
            SharedMsgUI.Instance.ShowLoading(true);
            // Photon only matches clients that connect with the same version string. The loading
            // overlay stays up until OnJoinedRoom or a failure callback hides it.
            PhotonNetwork.ConnectUsingSettings("0.1");
        }
        catch
        {
            Debug.LogError("couldn't connect to Photon Server!");
        }
    }

    /// <summary>
    /// Publishes the local player's character, skateboard, name, color, FBManager user ID and GUID
    /// as Photon custom properties so every client in the room can read them.
    /// </summary>
    private void SetPlayerProperties()
    {

        string charaID, petID, name; int colorID;

        charaID = UnitySingleton<GameManager>.Instance.CurrentCharacter.ID.ToString();
        petID = UnitySingleton<GameManager>.Instance.CurrentSkateboard.ID.ToString();
        name = UnitySingleton<FBManager>.Instance.Username;
        // Without a FBManager username, the player's PlayerQuickID is shown as the name.
        if (string.IsNullOrEmpty(name))
        {
            name = UnitySingleton<GameManager>.Instance.PlayerQuickID.ToString();
        }
        // The color is picked against the players already in the room, so this must run after
        // joining, as OnJoinedRoom does.
        colorID = GetAvailableColorID();

        // create hashtable for setting value
        ExitGames.Client.Photon.Hashtable playerHash = new ExitGames.Client.Photon.Hashtable();
		playerHash.Add(PlayerProperties.CharacterID, charaID);
		playerHash.Add(PlayerProperties.PetID, petID);
		playerHash.Add(PlayerProperties.Name, name);
		playerHash.Add(PlayerProperties.ColorID, colorID);
        playerHash.Add(PlayerProperties.FBID, UnitySingleton<FBManager>.Instance.UserID);
        playerHash.Add(PlayerProperties.GUID, UnitySingleton<GameManager>.Instance.PlayerGUID);

        PhotonNetwork.SetPlayerCustomProperties(playerHash);
    }

    /// <summary>
    /// Returns the first id in AvailableColors that no Photon player's ColorID property and no
    /// PlayerControl in NetworkPlayers uses. Example: others hold 1 and 3, so 1 is skipped and 2 is
    /// returned. If all four are taken, the loop ends on the last entry and 4 is returned anyway.
    /// </summary>
    private int GetAvailableColorID()
    {
        int outputColorId = 1;

        bool isTaken = false;
        for (int i = 0; i < AvailableColors.Length; i++)
        {
            outputColorId = AvailableColors[i];
            isTaken = false;
            for (int n = 0; n < PhotonNetwork.playerList.Length; n++)
            {
                PhotonPlayer p = PhotonNetwork.playerList[n];
                // A player whose ColorID is not set yet, such as the local player before
                // SetPlayerProperties, converts to 0 here, which matches no color id.
                int cID = System.Convert.ToInt32(p.customProperties[PlayerProperties.ColorID]);
                if (outputColorId == cID)
                {
                    isTaken = true;
                    break;
                }
            }

            for (int n = 0; n < NetworkPlayers.Count; n++)
            {
                PlayerControl p = NetworkPlayers[n];
                if (p.ColorIdx == outputColorId)
                {
                    isTaken = true;
                    break;
                }
            }
            if (isTaken == false)
            {
                break;
            }
        }

        return outputColorId;
    }

    /// <summary>
    /// Does nothing when not connected. Otherwise it empties the local player's property table,
    /// resets session state and chat, then disconnects; OnDisconnectedFromPhoton does the object
    /// cleanup.
    /// </summary>
    public void Disconnect()
    {
        if (!PhotonNetwork.connected)
        {
            return;
        }
        PhotonNetwork.player.customProperties.Clear();
        GameSessionEnd();
        PhotonNetwork.Disconnect();
    }

	#endregion

	#region IPunCallbacks

    private void OnConnectedToPhoton()
    {
    }

    /// <summary>
    /// Runs after connecting. With no room name it tries a random visible room; otherwise it joins
    /// the named room or creates it if it does not exist.
    /// </summary>
    private void OnJoinedLobby()
    {
        if (string.IsNullOrEmpty(roomName))
        {
            // Quick join
            Debug.Log("JoinRandom");
            PhotonNetwork.JoinRandomRoom();
        }
        else
        {
            Debug.Log("Join Room: " + ROOM_PREFIX + roomName);
            // Create a room in case it doesn't exist
            RoomOptions roomOptions = new RoomOptions() { maxPlayers = (byte)MaxPlayersPerRoom, isVisible = false};
            PhotonNetwork.JoinOrCreateRoom(ROOM_PREFIX + roomName, roomOptions, null);
        }
    }

    /// <summary>
    /// Create and join failures both hide the loading overlay, show a message with a localized
    /// button label and disconnect, so ConnectToPhoton will run again.
    /// </summary>
    private void OnPhotonCreateRoomFailed()
    {
        Debug.LogError("OnPhotonCreateRoomFailed");
        SharedMsgUI.Instance.ShowLoadingToMainThread(false);
        string oK = DataTableManager.GetString(5068);
        SharedMsgUI.Instance.ShowMsg("Create Room Failed! Please try again later!", oK, null);
        Disconnect();
    }

    private void OnPhotonJoinRoomFailed()
    {
        Debug.LogError("OnPhotonJoinRoomFailed");
        SharedMsgUI.Instance.ShowLoadingToMainThread(false);
        string oK = DataTableManager.GetString(5068);
        SharedMsgUI.Instance.ShowMsg("Join Room Failed! Please try again later!", oK, null);
        Disconnect();
    }

    /// <summary>
    /// No visible room with space was found, so this client opens a new one. A null name lets the
    /// server assign one, and the room stays visible so later quick joins can find it.
    /// </summary>
    private void OnPhotonRandomJoinFailed()
    {
        // Create Room
        RoomOptions roomOptions = new RoomOptions()
        {
            maxPlayers = (byte)MaxPlayersPerRoom
        };
        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

	/// <summary>
	/// Runs whether the room was created or joined. The room UI and the start button are skipped in
	/// offline mode; only the master gets the start button, and OnMasterClientSwitched can grant it
	/// later.
	/// </summary>
	private void OnJoinedRoom()
	{
        if (PhotonNetwork.offlineMode == false)
        {
            UnitySingleton<UIManager>.Instance.ShowUI(UIType.MultiplayerRoom);
        }
        SetPlayerProperties();
        myPlayer = PlayerControlGenerater.GetCurrentPlayerOverNetwork();

        if (PhotonNetwork.offlineMode == false)
        {
            if (PhotonNetwork.isMasterClient)
            {
                multiplayerRoomUI.EnableStartButton();
            }
        }

        SharedMsgUI.Instance.ShowLoadingToMainThread(false);
    }

    /// <summary>
    /// Objects are destroyed here because automatic cleanup is off, and the static list is emptied
    /// so stale entries do not carry into the next room.
    /// </summary>
    private void OnLeftRoom()
    {
        foreach (PlayerControl player in NetworkPlayers)
        {
            Destroy(player.gameObject);
        }
        NetworkPlayers.Clear();
    }

    /// <summary>
    /// Same cleanup as on leaving a room; a race in progress is also ended through its level
    /// control.
    /// </summary>
    private void OnDisconnectedFromPhoton()
    {
        foreach (PlayerControl player in NetworkPlayers)
        {
           Destroy(player.gameObject);
        }
        NetworkPlayers.Clear();

        if (UnitySingleton<GameManager>.Instance.MainLevelControl)
        {
            UnitySingleton<GameManager>.Instance.MainLevelControl.LeaveStage(0f);
        }
    }

    /// <summary>
    /// Master only. It fills every slot from the current player count up to MaxPlayersPerRoom with
    /// an NPC drawn from the AI settings table. Each AI type is picked with weight AI_Chances and
    /// may be used at most AI_maximum times.
    /// </summary>
    private void CreateNPC()
    {
        if (PhotonNetwork.isMasterClient == false)
        {
            return;
        }
        List<AIData> list = DataTableManager.GetAllDataOfOneType(EnumDataTables.AISettingData).Cast<AIData>().ToList<AIData>();
        // NPC IDs start at 10001 and increase by one for each NPC spawned.
        int playerId = 10000 + 1;
        List<int> numbers = new List<int>();
        foreach (AIData i in list)
        {
            numbers.Add(i.AI_maximum);
        }
        float totalChance = 0f;
        //accumulate all chances
        for (int i = 0; i < list.Count; i++)
        {
            totalChance += list[i].AI_Chances;
        }
        // With two players in a four-player room, this runs for slots 2 and 3.
        for (int i = NetworkPlayers.Count; i < MultiplayerManager.MaxPlayersPerRoom; i++)
        {            
            int characterID = 0;
            int skateboardID = 0;
            AIData data = null;
            // Weighted pick: r lands in one type's band of the total. Example with chances 1 and
            // 3: r = 2.5 is not under 1, so it becomes 1.5, which is under 3, and the second type
            // is chosen if its count allows.
            float r = UnityEngine.Random.Range(0f, totalChance);
            for (int c = 0; c < list.Count; c++)
            {
                // A type whose count is used up passes its band on, so r can run past every type
                // and leave data null.
                if (r < list[c].AI_Chances && numbers[c] > 0)
                {
                    numbers[c]--;
                    data = list[c];
                    break;
                }
                else
                {
                    r = r - list[c].AI_Chances;
                }
            }
            // No type was picked, so this slot gets no NPC.
            if (data == null)
            {
                continue;
            }
            
            // Only IDs present in the Character table are candidates. One is picked at random, or
            // the table's first character is used if none of the five exist.
            List<ushort> candidate = new List<ushort>();
            if (DataTableManager.ContainData(EnumDataTables.Character, data.Human_ID_1))
            {
                candidate.Add(data.Human_ID_1);
            }
            if (DataTableManager.ContainData(EnumDataTables.Character, data.Human_ID_2))
            {
                candidate.Add(data.Human_ID_2);
            }
            if (DataTableManager.ContainData(EnumDataTables.Character, data.Human_ID_3))
            {
                candidate.Add(data.Human_ID_3);
            }
            if (DataTableManager.ContainData(EnumDataTables.Character, data.Human_ID_4))
            {
                candidate.Add(data.Human_ID_4);
            }
            if (DataTableManager.ContainData(EnumDataTables.Character, data.Human_ID_5))
            {
                candidate.Add(data.Human_ID_5);
            }
            if (candidate.Count > 0)
            {
                characterID = candidate[UnityEngine.Random.Range(0, candidate.Count)];
            }
            else
            {
                characterID = (DataTableManager.GetAllDataOfOneType(EnumDataTables.Character).ElementAt(0) as CharacterData).ID;
            }

            // Same selection for skateboards, reusing the emptied list.
            candidate.Clear();
            if (DataTableManager.ContainData(EnumDataTables.Skateboard, data.Skateboard_ID_1))
            {
                candidate.Add(data.Skateboard_ID_1);
            }
            if (DataTableManager.ContainData(EnumDataTables.Skateboard, data.Skateboard_ID_2))
            {
                candidate.Add(data.Skateboard_ID_2);
            }
            if (DataTableManager.ContainData(EnumDataTables.Skateboard, data.Skateboard_ID_3))
            {
                candidate.Add(data.Skateboard_ID_3);
            }
            if (DataTableManager.ContainData(EnumDataTables.Skateboard, data.Skateboard_ID_4))
            {
                candidate.Add(data.Skateboard_ID_4);
            }
            if (DataTableManager.ContainData(EnumDataTables.Skateboard, data.Skateboard_ID_5))
            {
                candidate.Add(data.Skateboard_ID_5);
            }
            if (candidate.Count > 0)
            {
                skateboardID = candidate[UnityEngine.Random.Range(0, candidate.Count)];
            }
            else
            {
                skateboardID = (DataTableManager.GetAllDataOfOneType(EnumDataTables.Skateboard).ElementAt(0) as SkateboardData).ID;
            }
            // playerId increments after the call, so the next NPC gets the next ID.
            PlayerControlGenerater.GetNPCOverNetwork(playerId++, characterID, skateboardID, GetAvailableColorID(), data.ID);
        }
    }
	#endregion

	#region Button Funcs

	/// <summary>
	/// When start button clicked.
	/// </summary>
    public void OnStartGameButtonClicked()
    {
        // Only the master can start, once per session, and at least one registered player is
        // required.
        if (PhotonNetwork.isMasterClient && !gameStarted && NetworkPlayers.Count >= 1)
        {
            // A room with empty slots asks first: one button adds NPCs, the other starts with
            // players only.
            if (NetworkPlayers.Count < MaxPlayersPerRoom)
            {
                SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(7834), DataTableManager.GetString(5068), DataTableManager.GetString(5067), StartGame_AddNPC, StartGame_NoNPC);
            }
            else
            {
                StartGame();
                gameStarted = true;
                // Closing the room stops new joins, and making it invisible drops it from the
                // random-join pool.
                PhotonNetwork.room.open = false; // No need to let player join
                PhotonNetwork.room.visible = false; // Disable where room is listed
                roomName = string.Empty;

            }
        }
    }
    private void StartGame_NoNPC()
    {
        // Starting without NPCs needs at least two players, so a lone player who picks this gets
        // nothing.
        if (NetworkPlayers.Count <= 1)
        {
            return;
        }
        StartGame();
        gameStarted = true;
        PhotonNetwork.room.open = false; // No need to let player join
        PhotonNetwork.room.visible = false; // Disable where room is listed
        roomName = string.Empty;
    }
    /// <summary>
    /// The room is closed before NPCs are requested, and NPCs are requested before StartGame runs.
    /// </summary>
    private void StartGame_AddNPC()
    {
        gameStarted = true;
        PhotonNetwork.room.open = false; // No need to let player join
        PhotonNetwork.room.visible = false; // Disable where room is listed
        CreateNPC();
        StartGame();
        roomName = string.Empty;
    }
	
	/// <summary>
	/// Button on the top of the room ui clicked.
	/// </summary>
	public void OnBackButtonClicked()
	{
        // Leaving the room UI restores the title music, hides the room and chat windows and drops
        // the connection.
        AudioController.PlayBGM(ResourceCenter.Load("Sound/Music_Title") as AudioClip);
        UnitySingleton<UIManager>.Instance.HideUI(UIType.MultiplayerRoom);
        UnitySingleton<UIManager>.Instance.HideUI(UIType.ChatWindowUI);
        Disconnect();
	}

	#endregion

	#region START Actual Game API

    /// <summary>
    /// Called locally by the master and remotely through the RPC. OnStartGame runs first, so on the
    /// master the room properties are set before other clients are told to start. Only the view's
    /// owner broadcasts, so receivers do not echo the RPC.
    /// </summary>
    [RPC]
	/// <summary>
	/// Sends start game all over network and locally
	/// </summary>
	public void StartGame()
	{
		OnStartGame();
		//send start game to other players
		if(photonView.isMine)
		{
			photonView.RPC("StartGame", PhotonTargets.Others);
		}
	}
	
	/// <summary>
	/// Receive start game signal from host
	/// </summary>
	private void OnStartGame()
    {
        // The master draws the scene order and publishes it with the start time and background as
        // room properties. The start time is ten seconds ahead on the shared PhotonNetwork.time
        // clock.
        if (PhotonNetwork.isMasterClient == true)
        {
            int[] sceneOrder = UnitySingleton<LevelManager>.Instance.InitRandomScene();

            // Set Starttime
            ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
			customProperties.Add(RoomProperties.StartTime,PhotonNetwork.time + 10);
			customProperties.Add(RoomProperties.Background,currentBackgroundId);
			customProperties.Add(RoomProperties.SceneOrder,sceneOrder);          
            PhotonNetwork.room.SetCustomProperties(customProperties);
            // Example: 4 becomes 5, which wraps back to 1.
            currentBackgroundId++;
            if (currentBackgroundId > 4)
            {
                currentBackgroundId = 1;
            }
        }

		// Every client resets its ranking before loading the start level.
		m_rank = 0;
		m_rankID.Clear();
		UnitySingleton<LevelManager>.Instance.ResetBeginScene();
		UnitySingleton<GameManager>.Instance.ChangeToScene(UnitySingleton<GameManager>.Instance.StartLevelName);

        // sends enter level request event
        UnitySingleton<ServerRequest>.Instance.EnterLevel();
    }

    /// <summary>
    /// Unity calls this after a scene loads. In the start level, every registered PlayerControl
    /// switches from the room UI to play mode, and the room and chat windows close.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        Debug.Log("OnLevelWasLoaded: " + Application.loadedLevelName);
        // in the game level now, init network players
        if (Application.loadedLevelName == UnitySingleton<GameManager>.Instance.StartLevelName)
        {
            foreach (PlayerControl player in NetworkPlayers)
            {
                player.SetToPlayMode();
            }
            UnitySingleton<UIManager>.Instance.HideUI(UIType.MultiplayerRoom);
            UnitySingleton<UIManager>.Instance.HideUI(UIType.ChatWindowUI);
        }
        // Resumes the Photon message processing that SceneManager paused before the load; this
        // runs for every level.
        PhotonNetwork.isMessageQueueRunning = true;
    }

	#endregion

	#region Other Photon Callbacks   
	public void OnPhotonPlayerConnected(PhotonPlayer player)
	{
        Debug.Log("OnPhotonPlayerConnected: " + player);
	}

    /// <summary>
    /// Since automatic cleanup is off, the departed player's PlayerControl objects are handled
    /// here. They are dropped from the list, their view IDs released, their UI slot cleared and
    /// their objects destroyed.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        Debug.Log("OnPhotonPlayerDisconnected: " + player);

        // A copy is taken before RemoveAll so the removed controls can still be reached below.
        List<PlayerControl> playerToBeRemove = new List<PlayerControl>(networkPlayers.FindAll(disconnected => disconnected.ID == player.ID));
        networkPlayers.RemoveAll(disconnected => disconnected.ID == player.ID);
        playerToBeRemove.ForEach(p => PhotonNetwork.UnAllocateViewID(p.photonView.viewID));
        if (PlayerSpot.ContainsKey(player.ID))
        {
            multiplayerRoomUI.ClearSpot(PlayerSpot[player.ID]);
        }
        PlayerSpot.Remove(player.ID);
        chatWindowUI.RefreshPlayerList();

        foreach(PlayerControl p in playerToBeRemove)
        {
            PhotonNetwork.Destroy(p.gameObject);
        }
    }

	public void OnMasterClientSwitched()
	{
        Debug.Log("OnMasterClientSwitched");
        // A new master gets the start button only while the room UI is open and no race has
        // started.
        if (gameStarted == false
            && multiplayerRoomUI.gameObject.activeSelf == true
            && PhotonNetwork.isMasterClient == true)
        {
            multiplayerRoomUI.EnableStartButton();
        }

        //take ai control
        if (PhotonNetwork.isMasterClient == true && UnitySingleton<GameManager>.Instance.MainLevelControl)
        {
            UnitySingleton<GameManager>.Instance.MainLevelControl.TakeAIControl();
        }
    }
	#endregion

	#region API
	
	/// <summary>
	/// Called from Disconnect.
	/// </summary>
	private void GameSessionEnd()
	{
		gameStarted = false;

        chatWindowUI.ClearChatText();
	}

	/// <summary>
	/// The local player's arrival uses its Photon ID, and the overload below reports an NPC by its
	/// own ID. AllViaServer routes the RPC through the server to every client, the sender included,
	/// so all clients see arrivals in the same order and give out the same ranks.
	/// </summary>
	public void ReachedGoal()
	{
		photonView.RPC("OnReachedGoal", PhotonTargets.AllViaServer, PhotonNetwork.player.ID);
	}
	
	public void ReachedGoal(int npcID)
	{
		photonView.RPC("OnReachedGoal", PhotonTargets.AllViaServer, npcID);
	}
	
	/// <summary>
	/// Ranks arrivals in the order the RPCs are received. The finish time is the RPC's send
	/// timestamp when message info is present; otherwise it is the current network time.
	/// </summary>
	[RPC]
	private void OnReachedGoal(int playerId, PhotonMessageInfo info)
	{
		double finalTime = PhotonNetwork.time;
		if (info != null)
		{
			finalTime = info.timestamp;
		}
        
        if (m_rankID.Contains(playerId))
        {
            return;
        }
		m_rankID.Add(playerId);
		m_rank++;
		
		// An ID with no matching PlayerControl still gets a rank below; it only skips ReachedGoal.
		PlayerControl player = networkPlayers.Find(p => p.ID == playerId);
		if (player)
		{
			player.ReachedGoal();
		}
		
		Debug.Log("Player " + playerId + " is rank " + m_rank);

		UnitySingleton<GameManager>.Instance.MainLevelControl.SetPlayerRank(playerId, m_rank);

		// Only the client whose own Photon ID arrived computes its score and leaves the stage.
		if (PhotonNetwork.player.ID == playerId)
		{
			UnitySingleton<GameManager>.Instance.MainLevelControl.CalculateFinalScore(finalTime);
            UnitySingleton<GameManager>.Instance.MainLevelControl.LeaveStage();
		}
	}
	
	/// <summary>
	/// Registers a PlayerControl once and places it on a room UI platform. The local player always
	/// takes slot 0, and others take the first slot from 1 up whose root has no child. The slot is
	/// stored in PlayerSpot and then used to color the platform.
	/// </summary>
	public void AddToNetworkPlayers(PlayerControl newPlayer)
	{
		if (networkPlayers == null)
		{
			return;
		}

		if (networkPlayers.Contains(newPlayer) == false)
		{
			networkPlayers.Add(newPlayer);
            if (newPlayer.ID == PhotonNetwork.player.ID)
            {
                newPlayer.SetToUIMode(SortingOrders[0]);
				newPlayer.gameObject.transform.parent = multiplayerRoomUI.PlayerRoots[0].transform;
				multiplayerRoomUI.PlayerNames[0].text = newPlayer.PlayerName;
                multiplayerRoomUI.PlayerIcons[0].GetDefaultPic();
                multiplayerRoomUI.PlayerIcons[0].SetFBID(newPlayer.PlayerFBID);
				multiplayerRoomUI.PlayerGUID[0] = newPlayer.PlayerGUID;
                if (PlayerSpot.ContainsKey(newPlayer.ID) == false)
                {
                    PlayerSpot.Add(newPlayer.ID, 0);
                }
                else
                {
                    PlayerSpot[newPlayer.ID] = 0;
                }
            }
            else
            {
                GameObject teleportObj = null;
                // Example: slots 1 and 3 hold players and slot 2's root is empty, so the newcomer
                // goes to slot 2.
                for (int i = 1; i < MaxPlayersPerRoom; i++)
                {
                    if (multiplayerRoomUI.PlayerRoots[i].transform.childCount == 0)
                    {
                        newPlayer.SetToUIMode(SortingOrders[i]);
                        newPlayer.gameObject.transform.parent = multiplayerRoomUI.PlayerRoots[i].transform;
                        multiplayerRoomUI.PlayerNames[i].text = newPlayer.PlayerName;
                        multiplayerRoomUI.PlayerIcons[i].GetDefaultPic();
                        multiplayerRoomUI.PlayerIcons[i].SetFBID(newPlayer.PlayerFBID);
                        multiplayerRoomUI.TempCharacterSprites[i].sprite2D = SpriteResourceLoader.CreateCharacter2DSprite(newPlayer.PlayerCharacter);
						multiplayerRoomUI.PlayerGUID[i] = newPlayer.PlayerGUID;
                        teleportObj = multiplayerRoomUI.PlayerRoots[i];
                        if (PlayerSpot.ContainsKey(newPlayer.ID) == false)
                        {
                            PlayerSpot.Add(newPlayer.ID, i);
                        }
                        else
                        {
                            PlayerSpot[newPlayer.ID] = i;
                        }
                        break;
                    }
                }
                //teleport effect
                if (teleportObj && teleportObj.transform.parent.gameObject.activeSelf == false)
                {
                    // A platform's parent object is shown the first time a remote player lands on
                    // it, with a teleport sound.
                    teleportObj.transform.parent.gameObject.SetActive(true);
                    AudioController.PlaySE2D(ResourceCenter.Load(TELEPORT_SOUND_EFFECT) as AudioClip);
                }
            }
            // Reset after reparenting so the player sits at the root's origin at unit scale.
            newPlayer.gameObject.transform.localPosition = Vector3.zero;
            newPlayer.gameObject.transform.localScale = Vector3.one;
            SetPlayerColor(PlayerSpot[newPlayer.ID], newPlayer.ColorIdx);

            chatWindowUI.RefreshPlayerList();
		}
	}

    /// <summary>
    /// Color ids 1 to 4 each pick their own base and lamp sprite pair; any other value uses the
    /// pair for id 1.
    /// </summary>
    private void SetPlayerColor(int platformIdx, int colorId)
    {
        string baseSprite = string.Empty;
        string lampSprite = string.Empty;
        switch (colorId)
        {
            case 1:
                baseSprite = "small_base_R";
                lampSprite = "lamp_R";
                break;
            case 2:
                baseSprite = "small_base_Y";
                lampSprite = "lamp_Y";
                break;
            case 3:
                baseSprite = "small_base_G";
                lampSprite = "lamp_G";
                break;
            case 4:
                baseSprite = "small_base_B";
                lampSprite = "lamp_B";
                break;
            default:
                baseSprite = "small_base_R";
                lampSprite = "lamp_R";
                break;
        }

        multiplayerRoomUI.ColorPlatformBases[platformIdx].sprite2D = SpriteResourceLoader.GetPlatformColorSprite(baseSprite);
        multiplayerRoomUI.ColorLamps[platformIdx].sprite2D = SpriteResourceLoader.GetPlatformColorSprite(lampSprite);
    }

	/// <summary>
	/// Sends the local player's name, character ID and color along with the message. Nothing is
	/// sent when disconnected or when the local player is not registered yet. AllBuffered keeps the
	/// RPC on the server, so players who join later also receive earlier messages.
	/// </summary>
	public void SubmitChatText(string currentMessage)
	{
        if (PhotonNetwork.connected == false)
        {
            return;
        }

        PlayerControl localPlayer = networkPlayers.Find(p=>p.ID == PhotonNetwork.player.ID);
        if (localPlayer == null)
        {
            return;
        }
        string charID = localPlayer.CharID.ToString();
        string playerName = localPlayer.PlayerName.ToString() ;
        photonView.RPC("OnChatTextSubmit", PhotonTargets.AllBuffered, playerName, charID, localPlayer.ColorIdx, currentMessage);
	}

	#endregion;

	#region RPCs

	[RPC]
	private void OnChatTextSubmit(string playerName, string charID, int color, string currentMessage)
	{
        string message = playerName.ToString() + ":" + currentMessage;
        // Color ids start at 1 while ColorCodes is zero-based; an out-of-range color leaves the
        // line uncolored.
        int colorIdx = color-1;
        if (colorIdx < ChatWindowUI.ColorCodes.Length && colorIdx >= 0)
        {
            message = ChatWindowUI.ColorCodes[colorIdx] + message + "[-]";
        }
        chatWindowUI.UpdateTextList(message);
        // The last speaker's icon is a sprite name built from the character ID.
        multiplayerRoomUI.lastChatPlayerIcon.spriteName = "icon_status_chara" + charID;
        if (multiplayerRoomUI.lastChatPlayerIcon.gameObject.activeSelf == false)
        {
            multiplayerRoomUI.lastChatPlayerIcon.gameObject.SetActive(true);
        }
	}

	#endregion
}
