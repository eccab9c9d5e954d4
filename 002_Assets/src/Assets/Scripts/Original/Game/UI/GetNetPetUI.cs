using UnityEngine;

// The "you got a new pet" panel.
public class GetNetPetUI : MonoBehaviour
{
	public Skateboard Skateboard;

	public void SetSkateboard(Skateboard skateboard)
	{
		Skateboard = skateboard;
	}
}
