/*
 * Logs each enable and disable of its component to trace activation order.
 */
using UnityEngine;

public class EnableTest : MonoBehaviour
{

	void OnEnable()
	{
		Debug.Log ("OnEnable");
	}

	void OnDisable()
	{
		Debug.Log ("OnDisable");
	}
	
}
