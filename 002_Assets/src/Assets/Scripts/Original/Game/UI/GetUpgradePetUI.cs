using UnityEngine;

// The "your pet levelled up" panel (a pet already owned was drawn again).
public class GetUpgradePetUI : MonoBehaviour
{
	public Skateboard Skateboard;

	public void SetSkateboard(Skateboard skateboard)
	{
		Skateboard = skateboard;
	}
}
