using UnityEngine;

/// <summary>
/// Tags a pooled object with the key of its pool (the prefab name).
/// </summary>
public class GameObjectInstance : MonoBehaviour
{
    public string ID;
}
