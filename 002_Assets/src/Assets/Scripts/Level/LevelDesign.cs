/*
 * Each chunk joins a static list on Awake and leaves it on destroy. Awake also snaps the chunk to
 * LevelManager's root position and makes it the current root. The static helpers find the chunk
 * with the smallest x and destroy it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The root of one level chunk: placed at the level root position when it arrives, removed when all players are past it.
/// </summary>
public class LevelDesign : MonoBehaviour
{
    internal static List<LevelDesign> All = new List<LevelDesign>();

    public Transform LevelObstacleRoot;

    public static float AllLevelDesignMinX
    {
        get
        {
            // Drops destroyed entries first, so their positions are never read.
            All.RemoveAll(d => !d);
            // With no chunks the result stays negative infinity.
            float minX = float.NegativeInfinity;
            foreach (LevelDesign d in All)
            {
                if (float.IsNegativeInfinity(minX) || d.transform.position.x < minX)
                    minX = d.transform.position.x;
            }
            return minX;
        }
    }

    public static void RemoveMostFrontLevelDesignObject()
    {
        float minX = AllLevelDesignMinX;
        // Exact equality works because minX was read from one of these same positions; with an
        // empty list Find returns null and nothing is removed.
        LevelDesign front = All.Find(d => d.transform.position.x == minX);
        if (front)
        {
            All.Remove(front);
            Destroy(front.gameObject);
        }
    }

    void Awake()
    {
        if (!LevelObstacleRoot)
            LevelObstacleRoot = transform;
        transform.position = LevelManager.Instance.LevelRootPos;
        LevelManager.Instance.SetCurrentLevelRoot(gameObject);
        All.Add(this);
    }

    void OnDestroy()
    {
        All.Remove(this);
    }
}
