/*
 * Each physics step finds the nearest ObstacleRoot strictly ahead of the running player, within
 * Speed times ReactTime but at least one unit (Speed 10 and ReactTime 0.3 give 3 units). It reacts
 * once per obstacle. With probability reactChance it slides under an obstacle whose collider
 * bottom is more than 0.5 above the player, and otherwise it jumps. A slide is held until the
 * nearest obstacle changes, none is left ahead, or the component is disabled. Create it through
 * CreateAutoControl, because FixedUpdate returns while player is unset.
 */
using UnityEngine;

/// <summary>
/// AI控制: 看到前方的障礙物時跳過或滑過 (AIData.AI_Chances 為反應成功的機率, 百分比).
/// </summary>
public class AutoControl : MonoBehaviour
{
    public float ReactTime = 0.3f;

    private PlayerControl player;
    private ObstacleRoot lastObstacle;
    private bool sliding;
    private float reactChance = 1f;

    public AIData AIExtraEffectData
    {
        set
        {
            if (value != null && value.AI_Chances > 0f)
            {
                // Converts the percent to a fraction: 80 gives 0.8. A null value or a chance of
                // zero or less keeps the current value.
                reactChance = value.AI_Chances * 0.01f;
            }
        }
    }

    public static AutoControl CreateAutoControl(PlayerControl player)
    {
        AutoControl control = player.gameObject.AddComponent<AutoControl>();
        control.player = player;
        return control;
    }

    void FixedUpdate()
    {
        if (!player || !player.IsRunning || player.IsDead)
        {
            return;
        }
        float x = player.transform.position.x;
        float reach = x + Mathf.Max(1f, player.Speed * ReactTime);
        ObstacleRoot next = null;
        foreach (ObstacleRoot obstacle in FindObjectsOfType<ObstacleRoot>())
        {
            float ox = obstacle.transform.position.x;
            if (ox > x && ox <= reach && (!next || ox < next.transform.position.x))
            {
                next = obstacle;
            }
        }
        if (sliding && (!next || next != lastObstacle))
        {
            sliding = false;
            player.Slide(false);
        }
        if (!next || next == lastObstacle)
        {
            return;
        }
        // The obstacle is recorded before the roll, so a failed roll is not retried on the same
        // obstacle.
        lastObstacle = next;
        if (Random.value > reactChance)
        {
            return;
        }
        Collider2D col = next.GetComponent<Collider2D>();
        // 懸空的障礙物用滑的, 其他用跳的
        if (col && col.bounds.min.y > player.transform.position.y + 0.5f)
        {
            sliding = true;
            player.Slide(true);
        }
        else
        {
            player.Jump(true);
        }
    }

    void OnDisable()
    {
        if (sliding && player)
        {
            sliding = false;
            player.Slide(false);
        }
    }
}
