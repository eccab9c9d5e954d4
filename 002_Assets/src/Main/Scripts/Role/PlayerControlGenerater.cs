using UnityEngine;

/// <summary>
/// Builds player objects: the player prefab gets the components PlayerControl needs, then it is
/// instantiated over Photon (own player, NPCs) or locally.
/// </summary>
public static class PlayerControlGenerater
{
    public const string PlayerPrefabName = "Prefabs/Role/Player";

    /// <summary>
    /// Instantiates the local player over the network; PlayerControl.OnPhotonInstantiate reads the player's properties.
    /// </summary>
    public static PlayerControl GetCurrentPlayerOverNetwork()
    {
        // Must run first so the prefab PhotonNetwork.Instantiate loads by name already carries the
        // added components.
        PreparePrefab();
        GameObject go = PhotonNetwork.Instantiate(PlayerPrefabName, Vector3.zero, Quaternion.identity, 0, null);
        return go ? go.GetComponent<PlayerControl>() : null;
    }

    /// <summary>
    /// Instantiates an NPC over the network; its data is read back in PlayerControl.OnPhotonInstantiate.
    /// </summary>
    public static PlayerControl GetNPCOverNetwork(int playerId, int characterId, int skateboardId, int colorId, int aiSettingId)
    {
        PreparePrefab();
        // This order must match the order in which OnPhotonInstantiate reads the data.
        object[] data = new object[] { playerId, characterId, skateboardId, colorId, aiSettingId };
        GameObject go = PhotonNetwork.Instantiate(PlayerPrefabName, Vector3.zero, Quaternion.identity, 0, data);
        return go ? go.GetComponent<PlayerControl>() : null;
    }

    /// <summary>
    /// A local (not networked) player object owned by this client; the caller gives it its attribute.
    /// </summary>
    public static PlayerControl GetPlayer(Character character, Skateboard skateboard)
    {
        // character and skateboard must not be null, since their IDs name the object.
        GameObject go = Object.Instantiate(PreparePrefab()) as GameObject;
        go.name = string.Format("Player {0} {1}", character.ID, skateboard.ID);
        PhotonView view = go.GetComponent<PhotonView>();
        // Marks the local object as owned by this client.
        view.ownerId = PhotonNetwork.player.ID;
        return go.GetComponent<PlayerControl>();
    }

    private static GameObject PreparePrefab()
    {
        GameObject prefab = Resources.Load(PlayerPrefabName, typeof(GameObject)) as GameObject;
        // The components are added to the loaded prefab itself, so only the first call changes it.
        if (prefab.GetComponent<PlayerControl>() == null)
        {
            prefab.AddComponent<BoxCollider2D>();
            prefab.AddComponent<PhotonView>();
            PlayerControl player = prefab.AddComponent<PlayerControl>();
            // GetComponent returns the first collider, the one added above, before the slide
            // collider exists.
            player.StandCollider = prefab.GetComponent<BoxCollider2D>();
            player.SlideCollider = prefab.AddComponent<BoxCollider2D>();
            player.SlideCollider.enabled = false;
            player.OtherPlayerTriggerReceiver = prefab.AddComponent<TriggerEnter2DReceiver>();
            prefab.GetComponent<PhotonView>().observed = player;
            // The character-skill gauge: a child (Awake hides it, the race shows it) whose Fill child shows the charge;
            // kept over scene loads, as the prefab is.
            player.MainSkillMeter = new GameObject("SkillMeter").AddComponent<SkillMeterEffect>();
            // Called while the object is still a root, which Unity requires, and only then
            // parented.
            Object.DontDestroyOnLoad(player.MainSkillMeter.gameObject);
            player.MainSkillMeter.transform.parent = prefab.transform;
            player.MainSkillMeter.Fill = new GameObject("Fill").transform;
            player.MainSkillMeter.Fill.parent = player.MainSkillMeter.transform;
        }
        return prefab;
    }
}
