// Stand-in for Photon PUN's PhotonPlayer and Room: the in-process room server's records.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public readonly bool isLocal;
	internal int actorID = -1;
	internal Room room;

	public PhotonPlayer(bool isLocal, int actorID, string name)
	{
		this.isLocal = isLocal;
		this.actorID = actorID;
		this.name = name;
		customProperties = new Hashtable();
	}

	public int ID { get { return actorID; } }
	public string name { get; set; }
	public Hashtable customProperties { get; internal set; }

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		PhotonNetwork.MergeInto(customProperties, propertiesToSet);
		if (room != null && room == PhotonNetwork.room)
			PhotonNetwork.Post(() => PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet }));
	}

	public override string ToString()
	{
		return string.Format("#{0:00} '{1}'", actorID, name);
	}
}

public class Room
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int masterClientId;
	internal int nextActorID = 1;

	internal Room(string name, RoomOptions options)
	{
		this.name = name;
		maxPlayers = options.maxPlayers;
		open = true;
		visible = options.isVisible;
		customProperties = new Hashtable();
	}

	public string name { get; private set; }
	/// <summary>
	/// Setting open, visible or maxPlayers only changes the property here, while PUN's setters also
	/// send the change to the server.
	/// </summary>
	public bool open { get; set; }
	public bool visible { get; set; }
	public int maxPlayers { get; set; }
	public Hashtable customProperties { get; private set; }

	internal bool IsFull { get { return maxPlayers > 0 && players.Count >= maxPlayers; } }

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		PhotonNetwork.MergeInto(customProperties, propertiesToSet);
		if (this == PhotonNetwork.room)
			PhotonNetwork.Post(() => PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet));
	}
}
