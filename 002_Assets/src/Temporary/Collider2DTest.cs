/*
 * Logs 2D trigger and collision entries with both object names and the other side's Rigidbody2D.
 * For triggers it prints both GetComponent and attachedRigidbody, which differ when the rigidbody
 * sits on a parent object.
 */
using UnityEngine;

public class Collider2DTest : MonoBehaviour
{

	void OnTriggerEnter2D(Collider2D other)
	{
		Debug.LogWarning("TriggerEnter");
		Debug.Log("This : " + name);
		Debug.Log("Other : " + other.name);
		Debug.Log("Other Rigidbody : " + other.GetComponent<Rigidbody2D>());
		Debug.Log("Other Attached Rigidbody : " + other.attachedRigidbody);
		Debug.LogWarning("====================");
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
		Debug.LogWarning("CollisionEnter");
		Debug.Log("This : " + name);
		Debug.Log("Other : " + coll.collider.name);
		Debug.Log("Other Rigidbody : " + coll.rigidbody);
		Debug.LogWarning("====================");
	}
}
