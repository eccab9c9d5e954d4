using UnityEngine;

/// <summary>
/// A trigger kept behind the last player (the master moves it): level objects it touches are removed.
/// </summary>
public class Destroyer : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<PlayerControl>() || other.GetComponent<LevelDesign>())
            return;
        Destroy(other.gameObject);
    }
}
