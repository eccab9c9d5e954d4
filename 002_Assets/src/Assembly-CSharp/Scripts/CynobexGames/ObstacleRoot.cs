using UnityEngine;

/// <summary>
/// Marks the collider of an obstacle; Root is the whole obstacle object.
/// </summary>
public class ObstacleRoot : MonoBehaviour
{
	public GameObject Root;

	void Awake()
	{
		if (!Root)
			Root = gameObject;
	}
}
