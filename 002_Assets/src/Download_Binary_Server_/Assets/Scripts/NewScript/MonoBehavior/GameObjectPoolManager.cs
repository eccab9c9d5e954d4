/*
 * Base for singleton pool managers. Start builds a child holding a GameObjectPool whose loader
 * instantiates prefabs from prefabPath through ResourceCenter.Load; SpawnGameObject takes from
 * that pool, places and activates the object and records it as spawned, and RecycleGameObject
 * returns it after BeforeRecycle. Subclasses supply Init, BeforeRecycle and AfterObjSetup, and
 * managerName and prefabPath must be set before the pool is built.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A pool of prefabs under Resources/prefabPath, kept across scene loads.
/// </summary>
public abstract class GameObjectPoolManager<T> : UnitySingleton<T> where T : GameObjectPoolManager<T>
{
    protected string managerName;
    protected string prefabPath;
    protected GameObjectPool m_Pool;
    private List<GameObject> m_Spawned = new List<GameObject>();

    public bool HasInit { get; protected set; }

    protected virtual void Start()
    {
        if (m_Pool != null)
            return;
        GameObject root = new GameObject(managerName);
        root.transform.parent = transform;
        m_Pool = root.AddComponent<GameObjectPool>();
        m_Pool.GameObjectLoadAction = name => LoadGameObject(name, null);
    }

    public abstract void Init();

    protected GameObject LoadGameObject(string name, Transform parent)
    {
        // Each entry point builds the pool on demand, so calls made before Unity runs Start still
        // work.
        if (m_Pool == null)
            Start();
        // The path is prefabPath, a slash and the name: prefabPath Effects with name Spark loads
        // Effects/Spark.
        GameObject go = GameObject.Instantiate(ResourceCenter.Load(prefabPath + "/" + name)) as GameObject;
        if (!go)
            return null;
        GameObjectInstance instance = go.GetComponent<GameObjectInstance>();
        if (!instance)
            instance = go.AddComponent<GameObjectInstance>();
        instance.ID = name;
        go.transform.parent = parent;
        AfterObjSetup(go);
        return go;
    }

    protected GameObject SpawnGameObject(string name, Vector3 position, Transform parent)
    {
        if (m_Pool == null)
            Start();
        GameObject go = m_Pool.GetGameObjectInstance(name);
        if (!go)
            return null;
        go.transform.parent = parent;
        go.transform.position = position;
        go.SetActive(true);
        AfterObjSetup(go);
        m_Spawned.Add(go);
        return go;
    }

    protected void RecycleGameObject(GameObject go)
    {
        if (!go)
            return;
        if (m_Pool == null)
            Start();
        BeforeRecycle(go);
        m_Pool.RecycleInstance(go);
        m_Spawned.Remove(go);
    }

    public void RecycleAllGameObjectsInScene()
    {
        // Iterates a copy because RecycleGameObject removes each entry from m_Spawned.
        foreach (GameObject go in m_Spawned.ToArray())
        {
            RecycleGameObject(go);
        }
        m_Spawned.Clear();
    }

    protected abstract void BeforeRecycle(GameObject go);

    protected abstract void AfterObjSetup(GameObject go);
}
