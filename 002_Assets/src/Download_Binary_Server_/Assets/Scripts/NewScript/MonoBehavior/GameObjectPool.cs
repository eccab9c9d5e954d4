/*
 * Pools inactive GameObjects in per-ID lists. GetGameObjectInstance reuses the most recently
 * recycled live one, or builds a new one through GameObjectLoadAction and tags it with a
 * GameObjectInstance holding the ID. RecycleInstance deactivates an object, parents it under the
 * pool and files it by that tag, or by its name when untagged. m_Created tracks objects created or
 * recycled here so OnDestroy can destroy them when DestroyPoolWhenClear is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps inactive instances by ID and hands them out again; new ones come from GameObjectLoadAction.
/// </summary>
public class GameObjectPool : MonoBehaviour
{
    public Func<string, GameObject> GameObjectLoadAction;
    public bool DestroyPoolWhenClear;

    private Dictionary<string, List<GameObject>> m_Pool = new Dictionary<string, List<GameObject>>();
    private List<GameObject> m_Created = new List<GameObject>();

    public GameObject GetGameObjectInstance(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;
        List<GameObject> list;
        if (m_Pool.TryGetValue(id, out list))
        {
            while (list.Count > 0)
            {
                // Taking from the end avoids shifting the list; entries destroyed while pooled are
                // dropped and the loop tries the next.
                GameObject go = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                if (go)
                {
                    // Detached from the pool's transform before it is handed out.
                    go.transform.parent = null;
                    go.SetActive(true);
                    return go;
                }
            }
        }
        if (GameObjectLoadAction == null)
            return null;
        GameObject newGO = GameObjectLoadAction(id);
        if (newGO)
        {
            GameObjectInstance instance = newGO.GetComponent<GameObjectInstance>();
            if (!instance)
                instance = newGO.AddComponent<GameObjectInstance>();
            instance.ID = id;
            m_Created.Add(newGO);
        }
        return newGO;
    }

    public void RecycleInstance(GameObject go)
    {
        if (!go)
            return;
        GameObjectInstance instance = go.GetComponent<GameObjectInstance>();
        // Untagged objects are filed under their name, which GetGameObjectInstance only matches if
        // a caller asks for that exact name as the ID.
        string id = instance ? instance.ID : go.name;
        List<GameObject> list;
        if (!m_Pool.TryGetValue(id, out list))
        {
            list = new List<GameObject>();
            m_Pool.Add(id, list);
        }
        go.SetActive(false);
        go.transform.parent = transform;
        // Guards against duplicates, so recycling the same object twice cannot hand it out twice.
        if (!list.Contains(go))
            list.Add(go);
        if (!m_Created.Contains(go))
            m_Created.Add(go);
    }

    public void RecycleInstance(GameObject go, float delay)
    {
        StartCoroutine(DelayRecycle(go, delay));
    }

    public bool HasGameObjectInstance(string id)
    {
        List<GameObject> list;
        return m_Pool.TryGetValue(id, out list) && list.Exists(g => g);
    }

    private IEnumerator DelayRecycle(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        RecycleInstance(go);
    }

    void OnDestroy()
    {
        if (!DestroyPoolWhenClear)
            return;
        foreach (GameObject go in m_Created)
        {
            if (go)
                Destroy(go);
        }
        m_Created.Clear();
        m_Pool.Clear();
    }
}
