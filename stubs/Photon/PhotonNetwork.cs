// Stand-in for Photon PUN's PhotonNetwork: one room server inside this process; callbacks are queued and delivered in
// PhotonHandler.Update (paused while isMessageQueueRunning is false) by a message to every active MonoBehaviour, as PUN does;
// there too, at the send rate, own views' observed components write their updates (OnPhotonSerializeView).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;
	const string HandlerName = "PhotonMono";
	const float SerializeInterval = 0.1f; // PUN's default sendRateOnSerialize: 10 a second

	class State
	{
		public GameObject handler;
		public ConnectionState connectionState = ConnectionState.Disconnected;
		public bool offlineMode;
		public bool isMessageQueueRunning = true;
		public bool autoCleanUpPlayerObjects = true;
		public bool automaticallySyncScene;
		public PhotonPlayer player = new PhotonPlayer(true, -1, string.Empty);
		public Room room;
		public readonly List<Room> rooms = new List<Room>();
		public readonly Queue<KeyValuePair<float, Action>> incoming = new Queue<KeyValuePair<float, Action>>();
		public readonly HashSet<int> allocatedViewIds = new HashSet<int>();
		public readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
		public int lastRoundTripMs;
		public float nextSerializeTime;
		public int checkedFrame = -1;
	}

	static State s = new State();

	// A fresh state after UnityEngine.EngineLoop.Reset(): PUN's handler object was destroyed with the scene
	// (or, made during the reset, is no longer in the scene).
	static State S
	{
		get
		{
			if (s.handler == null || ((s.checkedFrame != Time.frameCount || Time.frameCount == 0) && !ReferenceEquals(GameObject.Find(HandlerName), s.handler)))
			{
				if (!ReferenceEquals(s.handler, null)) s = new State();
				s.handler = new GameObject(HandlerName);
				UnityEngine.Object.DontDestroyOnLoad(s.handler);
				s.handler.AddComponent<PhotonHandler>();
			}
			s.checkedFrame = Time.frameCount;
			return s;
		}
	}

	public static ConnectionState connectionState { get { return S.offlineMode ? ConnectionState.Connected : S.connectionState; } }
	public static bool connected { get { return connectionState == ConnectionState.Connected; } }
	public static PhotonPlayer player { get { return S.player; } }
	public static Room room { get { return S.room; } }
	/// <summary>
	/// This reads the local clock: game time offline and real time otherwise. PUN's value is the
	/// server's time, which every client shares.
	/// </summary>
	public static double time { get { return S.offlineMode ? Time.time : Time.realtimeSinceStartup; } }
	public static bool autoCleanUpPlayerObjects { get { return S.autoCleanUpPlayerObjects; } set { S.autoCleanUpPlayerObjects = value; } }
	public static bool automaticallySyncScene { get { return S.automaticallySyncScene; } set { S.automaticallySyncScene = value; } }
	public static bool isMessageQueueRunning { get { return S.isMessageQueueRunning; } set { S.isMessageQueueRunning = value; } }

	public static PhotonPlayer[] playerList
	{
		get { return S.room == null ? new PhotonPlayer[0] : S.room.players.ToArray(); }
	}

	public static bool isMasterClient
	{
		get { return S.offlineMode || (S.room != null && S.room.masterClientId == S.player.ID); }
	}

	public static bool offlineMode
	{
		get { return S.offlineMode; }
		set
		{
			if (value == S.offlineMode) return;
			if (S.connectionState != ConnectionState.Disconnected && value)
			{
				Debug.LogError("offlineMode can only be set while disconnected.");
				return;
			}
			S.offlineMode = value;
			if (value) Post(() => SendMonoMessage("OnConnectedToMaster", null));
			else LeaveRoomLocally();
		}
	}

	/// <summary>
	/// This gives how many milliseconds the last dispatched message waited in the queue after Post.
	/// PUN measures the round trip to the server.
	/// </summary>
	public static int GetPing() { return S.lastRoundTripMs; }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (S.connectionState != ConnectionState.Disconnected || S.offlineMode)
		{
			Debug.LogWarning("ConnectUsingSettings() failed: already connected or connecting.");
			return false;
		}
		S.connectionState = ConnectionState.Connecting;
		Post(() =>
		{
			if (s.connectionState != ConnectionState.Connecting) return;
			s.connectionState = ConnectionState.Connected;
			SendMonoMessage("OnConnectedToPhoton", null);
			SendMonoMessage("OnJoinedLobby", null);
		});
		return true;
	}

	public static void Disconnect()
	{
		if (S.offlineMode)
		{
			offlineMode = false;
			Post(() => SendMonoMessage("OnDisconnectedFromPhoton", null));
			return;
		}
		if (S.connectionState == ConnectionState.Disconnected) return;
		S.connectionState = ConnectionState.Disconnecting;
		Post(() =>
		{
			bool wasInRoom = s.room != null;
			LeaveRoomLocally();
			s.connectionState = ConnectionState.Disconnected;
			if (wasInRoom) SendMonoMessage("OnLeftRoom", null);
			SendMonoMessage("OnDisconnectedFromPhoton", null);
		});
	}

	public static bool JoinRandomRoom()
	{
		if (!CanUseLobby("JoinRandomRoom")) return false;
		Post(() =>
		{
			Room found = s.offlineMode ? null : s.rooms.FirstOrDefault(r => r.open && r.visible && !r.IsFull);
			if (found == null)
			{
				if (s.offlineMode) { EnterRoom(CreateServerRoom(null, new RoomOptions()), true); return; }
				SendMonoMessage("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
				return;
			}
			EnterRoom(found, false);
		});
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		// typedLobby is ignored here, and every room goes into the one list, while PUN keeps room
		// lists per lobby.
		if (!CanUseLobby("CreateRoom")) return false;
		Post(() =>
		{
			if (roomName != null && FindRoom(roomName) != null)
			{
				SendMonoMessage("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
				return;
			}
			EnterRoom(CreateServerRoom(roomName, roomOptions ?? new RoomOptions()), true);
		});
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!CanUseLobby("JoinOrCreateRoom")) return false;
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinOrCreateRoom failed. A roomname is required.");
			return false;
		}
		Post(() =>
		{
			Room found = FindRoom(roomName);
			if (found == null)
			{
				EnterRoom(CreateServerRoom(roomName, roomOptions ?? new RoomOptions()), true);
				return;
			}
			if (!found.open || found.IsFull)
			{
				SendMonoMessage("OnPhotonJoinRoomFailed", new object[] { (short)32765, found.open ? "Game full" : "Game closed" });
				return;
			}
			EnterRoom(found, false);
		});
		return true;
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		// A null table clears nothing here, while PUN's null removes every custom property of the
		// local player.
		if (customProperties == null) customProperties = new Hashtable();
		S.player.SetCustomProperties(customProperties);
	}

	public static void UnAllocateViewID(int viewID)
	{
		if (!S.allocatedViewIds.Remove(viewID))
			Debug.LogWarning("UnAllocateViewID() called for a view id that was not allocated: " + viewID);
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
	{
		if (!connected || S.room == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		return InstantiateFor(S.player, prefabName, position, rotation, data);
	}

	public static void Destroy(GameObject targetGo)
	{
		if (targetGo == null) return;
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if (view != null && !view.isMine && !isMasterClient)
		{
			Debug.LogError("Failed to Destroy " + targetGo.name + ": only the owner or the master client may destroy it.");
			return;
		}
		if (view != null) ForgetView(view);
		// This only destroys the local object, while PUN also tells the other clients to destroy
		// theirs.
		UnityEngine.Object.Destroy(targetGo);
	}

	// ---- Test-facing: remote players of the in-process room server ----

	// A remote player joins the named room (created with `options` when missing, the remote then its master).
	// Returns null when the room is closed or full.
	public static PhotonPlayer AddRemotePlayer(string roomName, Hashtable properties, RoomOptions options = null)
	{
		Room r = FindRoom(roomName) ?? CreateServerRoom(roomName, options ?? new RoomOptions());
		if (!r.open || r.IsFull) return null;
		PhotonPlayer p = new PhotonPlayer(false, r.nextActorID++, "Remote");
		if (properties != null) MergeInto(p.customProperties, properties);
		if (p.customProperties[(object)"NM"] != null) p.name = p.customProperties[(object)"NM"].ToString();
		p.room = r;
		if (r.players.Count == 0) r.masterClientId = p.ID;
		r.players.Add(p);
		if (r == S.room) Post(() => SendMonoMessage("OnPhotonPlayerConnected", p));
		return p;
	}

	public static void RemoveRemotePlayer(PhotonPlayer remote)
	{
		Room r = remote.room;
		if (r == null || remote.isLocal) return;
		r.players.Remove(remote);
		remote.room = null;
		if (r.players.Count == 0) { S.rooms.Remove(r); return; }
		if (r != S.room) { if (r.masterClientId == remote.ID) r.masterClientId = r.players.Min(x => x.ID); return; }
		if (S.autoCleanUpPlayerObjects)
			foreach (PhotonView v in S.views.Values.Where(v => v.ownerId == remote.ID).ToList())
				UnityEngine.Object.Destroy(v.gameObject);
		Post(() => SendMonoMessage("OnPhotonPlayerDisconnected", remote));
		if (r.masterClientId == remote.ID) SwitchMaster(r, r.players.Min(x => x.ID));
	}

	// An Instantiate event sent by a remote player: builds its object here, owned by that player.
	public static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
	{
		if (owner.room == null || owner.room != S.room) return null;
		GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
			return null;
		}
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
		// A prefab without a PhotonView gets one added here, while PUN refuses to instantiate it
		// and logs an error.
		PhotonView view = go.GetComponent<PhotonView>() ?? go.AddComponent<PhotonView>();
		view.ownerId = owner.ID;
		view.viewID = AllocateViewID(owner.ID);
		view.instantiationData = data;
		S.views[view.viewID] = view;
		go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(owner, time, view), SendMessageOptions.DontRequireReceiver);
		return go;
	}

	// A view update sent by a remote player: at the next dispatch its view here reads what the owner wrote.
	public static void SerializeFor(PhotonPlayer owner, PhotonView view, object[] data)
	{
		Post(() => SerializeView(view, new PhotonStream(false, data), owner));
	}

	// ---- view updates ----

	// At the send rate own views write; the update goes to the other players' clients, none of which runs in this process.
	internal static void RunViewUpdate()
	{
		if (s.room == null || s.offlineMode || !s.isMessageQueueRunning || Time.realtimeSinceStartup < s.nextSerializeTime) return;
		s.nextSerializeTime = Time.realtimeSinceStartup + SerializeInterval;
		foreach (PhotonView v in s.views.Values.ToList())
			if (v != null && v.isMine) SerializeView(v, new PhotonStream(true, null), s.player);
	}

	static void SerializeView(PhotonView view, PhotonStream stream, PhotonPlayer sender)
	{
		if (view == null || view.observed == null) return;
		MethodInfo m = view.observed.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (m != null) m.Invoke(view.observed, new object[] { stream, new PhotonMessageInfo(sender, time, view) });
	}

	// ---- RPCs ----

	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
	{
		if (!connected)
		{
			Debug.LogError("Could not execute RPC " + methodName + ". Need to be connected.");
			return;
		}
		PhotonMessageInfo info = new PhotonMessageInfo(S.player, time, view);
		// Buffered targets are not stored for players who join later, as they are in PUN. Targets
		// other than All, AllBuffered and AllViaServer run nothing.
		switch (target)
		{
			case PhotonTargets.All:
			case PhotonTargets.AllBuffered:
				ExecuteRpc(view, methodName, parameters, info);
				break;
			case PhotonTargets.AllViaServer:
				Post(() => ExecuteRpc(view, methodName, parameters, new PhotonMessageInfo(info.sender, time, view)));
				break;
		}
	}

	static void ExecuteRpc(PhotonView view, string methodName, object[] parameters, PhotonMessageInfo info)
	{
		if (view == null) return;
		parameters = parameters ?? new object[0];
		bool found = false;
		foreach (UnityEngine.MonoBehaviour b in view.GetComponents<UnityEngine.MonoBehaviour>())
		{
			for (Type t = b.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || !m.IsDefined(typeof(RPC), true)) continue;
					object[] args = RpcArguments(m.GetParameters(), parameters, info);
					if (args == null) continue;
					found = true;
					try { m.Invoke(b, args); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				}
			}
		}
		if (!found) Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [RPC] attribute that takes " + parameters.Length + " argument(s).");
	}

	static object[] RpcArguments(ParameterInfo[] ps, object[] parameters, PhotonMessageInfo info)
	{
		bool withInfo = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != parameters.Length && !withInfo) return null;
		object[] args = new object[ps.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			Type pt = ps[i].ParameterType;
			if (parameters[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(parameters[i])) return null;
			args[i] = parameters[i];
		}
		if (withInfo) args[ps.Length - 1] = info;
		return args;
	}

	// ---- internals of the in-process room server ----

	internal static void Post(Action message)
	{
		S.incoming.Enqueue(new KeyValuePair<float, Action>(Time.realtimeSinceStartup, message));
	}

	internal static void DispatchIncoming()
	{
		while (s.isMessageQueueRunning && s.incoming.Count > 0)
		{
			KeyValuePair<float, Action> m = s.incoming.Dequeue();
			s.lastRoundTripMs = (int)((Time.realtimeSinceStartup - m.Key) * 1000f);
			m.Value();
		}
	}

	internal static void SendMonoMessage(string methodName, object parameter)
	{
		HashSet<GameObject> done = new HashSet<GameObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
		{
			GameObject go = ((UnityEngine.MonoBehaviour)o).gameObject;
			if (go != null && done.Add(go)) go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}
	}

	internal static void MergeInto(Hashtable target, Hashtable changes)
	{
		foreach (KeyValuePair<object, object> kv in changes)
		{
			if (kv.Value == null) target.Remove(kv.Key);
			else target[kv.Key] = kv.Value;
		}
	}

	internal static void ForgetView(PhotonView view)
	{
		if (view.viewID != 0 && s.views.TryGetValue(view.viewID, out PhotonView known) && ReferenceEquals(known, view))
		{
			s.views.Remove(view.viewID);
			s.allocatedViewIds.Remove(view.viewID);
		}
	}

	static bool CanUseLobby(string operation)
	{
		if (!connected || S.room != null)
		{
			Debug.LogError(operation + " failed. Client is not connected to the lobby, or already in a room.");
			return false;
		}
		return true;
	}

	static Room FindRoom(string roomName)
	{
		return S.rooms.FirstOrDefault(r => r.name == roomName);
	}

	static Room CreateServerRoom(string roomName, RoomOptions options)
	{
		Room r = new Room(roomName ?? Guid.NewGuid().ToString(), options);
		S.rooms.Add(r);
		return r;
	}

	static void EnterRoom(Room r, bool created)
	{
		s.player.actorID = r.nextActorID++;
		s.player.room = r;
		if (r.players.Count == 0) r.masterClientId = s.player.ID;
		r.players.Add(s.player);
		s.room = r;
		if (created) SendMonoMessage("OnCreatedRoom", null);
		SendMonoMessage("OnJoinedRoom", null);
	}

	static void LeaveRoomLocally()
	{
		Room r = s.room;
		if (r == null) return;
		r.players.Remove(s.player);
		if (r.players.Count == 0) s.rooms.Remove(r);
		else if (r.masterClientId == s.player.ID) r.masterClientId = r.players.Min(x => x.ID);
		if (s.autoCleanUpPlayerObjects)
			foreach (PhotonView v in s.views.Values.ToList())
				if (v != null) UnityEngine.Object.Destroy(v.gameObject);
		s.views.Clear();
		s.allocatedViewIds.Clear();
		s.room = null;
		s.player.room = null;
		s.player.actorID = -1;
	}

	static void SwitchMaster(Room r, int newMasterId)
	{
		r.masterClientId = newMasterId;
		PhotonPlayer master = r.players.First(p => p.ID == newMasterId);
		Post(() => SendMonoMessage("OnMasterClientSwitched", master));
	}

	static int AllocateViewID(int ownerId)
	{
		int owner = Math.Max(ownerId, 0);
		for (int i = 1; i < MAX_VIEW_IDS; i++)
		{
			int id = owner * MAX_VIEW_IDS + i;
			if (S.allocatedViewIds.Add(id)) return id;
		}
		throw new Exception("AllocateViewID() failed. User " + ownerId + " is out of view ids.");
	}
}

// Stand-in for PUN's PhotonHandler: the hidden object whose Update delivers what the room server sent and sends own views' updates.
public class PhotonHandler : UnityEngine.MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.DispatchIncoming();
		PhotonNetwork.RunViewUpdate();
	}
}
