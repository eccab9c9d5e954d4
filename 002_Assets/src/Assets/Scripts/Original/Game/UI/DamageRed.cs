using UnityEngine;

// The red screen flash when the player is hit; fades out over half a second.
public class DamageRed : MonoBehaviour
{
	public float Alpha;

	public void TriggerEffect()
	{
		Alpha = 1f;
	}

	void Update()
	{
		Alpha = Mathf.Max(0f, Alpha - Time.deltaTime * 2f);
	}
}
