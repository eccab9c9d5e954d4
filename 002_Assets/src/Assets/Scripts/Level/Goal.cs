using UnityEngine;

/// <summary>
/// The finish line of the last level chunk: the owner of a player who crosses it reports the goal.
/// </summary>
public class Goal : MonoBehaviour
{
    public static Goal FinalGoal;

    void Awake()
    {
        FinalGoal = this;
    }

    void OnDestroy()
    {
        if (FinalGoal == this)
            FinalGoal = null;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        PlayerControl player = other.GetComponent<PlayerControl>();
        if (!player || player.HasReachedGoal || !player.photonView.isMine)
            return;
        if (player.IsNPC)
            MultiplayerManager.Instance.ReachedGoal(player.ID);
        else
            MultiplayerManager.Instance.ReachedGoal();
    }
}
