using UnityEngine;

/// <summary>
/// A pickup on the track: the local player who touches it gains it and it is put away.
/// </summary>
public class Collectable : MonoBehaviour
{
    public LevelControl.CollectionTypes Type;
    public float Value;
    public Transform Effect;

    protected virtual void Gain(LevelControl level, PlayerControl player)
    {
        level.GainObject(player, Type, Value);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        PlayerControl player = other.GetComponent<PlayerControl>();
        LevelControl level = GameManager.Instance.MainLevelControl;
        if (!player || !level || !player.IsSelf)
            return;
        Gain(level, player);
        gameObject.SetActive(false);
    }

    public void ResetEffectPosition()
    {
        gameObject.SetActive(true);
        if (Effect)
            Effect.localPosition = Vector3.zero;
    }
}
