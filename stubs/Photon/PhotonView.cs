// Stand-in for Photon PUN's PhotonView: a networked object's id and owner; RPCs and the observed component's updates go through PhotonNetwork.
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	[SerializeField] int viewIdField;
	public int ownerId;
	public object[] instantiationData;
	public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;
	public Component observed;

	public int viewID
	{
		get { return viewIdField; }
		set { viewIdField = value; }
	}

	public bool isMine
	{
		get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); }
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, parameters);
	}

	public void RequestOwnership()
	{
		if (ownershipTransfer == OwnershipOption.Fixed)
		{
			Debug.LogWarning("Ownership of " + name + " is fixed; request ignored.");
			return;
		}
		ownerId = PhotonNetwork.player.ID;
	}

	void OnDestroy()
	{
		PhotonNetwork.ForgetView(this);
	}
}
