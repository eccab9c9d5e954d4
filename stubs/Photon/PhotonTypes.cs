// Stand-in for Photon PUN's small types: enums, RoomOptions, TypedLobby, the RPC attribute, Photon.MonoBehaviour, PhotonMessageInfo, PhotonStream.
using System;
using System.Collections.Generic;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }

public enum PhotonTargets { All, Others, AllBuffered, AllViaServer }

public enum OwnershipOption { Fixed, Takeover, Request }

public class RoomOptions
{
	public byte maxPlayers;
	public bool isVisible = true;
}

public class TypedLobby
{
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RPC : Attribute
{
}

public class PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
	{
		sender = player;
		this.timestamp = timestamp;
		photonView = view;
	}
}

public class PhotonStream
{
	readonly bool write;
	readonly List<object> data;
	int readIndex;

	public PhotonStream(bool write, object[] incomingData)
	{
		this.write = write;
		data = incomingData == null ? new List<object>() : new List<object>(incomingData);
	}

	public bool isWriting { get { return write; } }
	public int Count { get { return data.Count; } }

	public void SendNext(object obj)
	{
		if (!write) throw new InvalidOperationException("Reading stream: SendNext is only allowed when writing.");
		data.Add(obj);
	}

	public object ReceiveNext()
	{
		// A wrong-direction SendNext or ReceiveNext throws here, while PUN logs an error, and its
		// ReceiveNext then returns null.
		if (write) throw new InvalidOperationException("Writing stream: ReceiveNext is only allowed when reading.");
		return data[readIndex++];
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView
		{
			get { return GetComponent<PhotonView>(); }
		}
	}
}
