/*
 * 3D counterpart of the 2D logger: it prints trigger and collision entries with both object names
 * and the other side's Rigidbody, framed by warnings so each event stands out in the console.
 */
using UnityEngine;

public class ColliderTest : MonoBehaviour
{

	void OnTriggerEnter(Collider other)
	{
		Debug.LogWarning("TriggerEnter");
		Debug.Log("This : " + name);
		Debug.Log("Other : " + other.name);
		Debug.Log("Other Rigidbody : " + other.GetComponent<Rigidbody>());
		Debug.LogWarning("====================");
	}

	void OnCollisionEnter(Collision coll)
	{
		Debug.LogWarning("CollisionEnter");
		Debug.Log("This : " + name);
		Debug.Log("Other : " + coll.collider.name);
		Debug.Log("Other Rigidbody : " + coll.rigidbody);
		Debug.LogWarning("====================");
	}
}
