using UnityEngine;

/// <summary>
/// The character-skill gauge over the player: FillValue 0..1 stretches the Fill child.
/// </summary>
public class SkillMeterEffect : MonoBehaviour
{
    public Transform Fill;

    private float m_fillValue;

    public float FillValue
    {
        get { return m_fillValue; }
        set
        {
            m_fillValue = Mathf.Clamp01(value);
            if (Fill)
            {
                Vector3 scale = Fill.localScale;
                scale.x = m_fillValue;
                Fill.localScale = scale;
            }
        }
    }
}
