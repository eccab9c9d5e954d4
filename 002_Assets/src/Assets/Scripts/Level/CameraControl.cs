/*
 * Each LateUpdate, after the target has moved, sets the camera x to the target's x plus Offset.x
 * and pins y and z to Offset. Shake only arms a countdown that LateUpdate spends.
 */
using UnityEngine;

/// <summary>
/// The level camera: follows the target's x (keeping its start offset) and shakes on damage.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public Vector3 Offset = new Vector3(4f, 0f, -10f);
    public float ShakeDuration = 0.3f;
    public float ShakeAmount = 0.2f;

    private Transform m_target;
    private float m_shakeTime;

    public Transform Target
    {
        get { return m_target; }
        set { m_target = value; }
    }

    public void Shake()
    {
        m_shakeTime = ShakeDuration;
    }

    void LateUpdate()
    {
        if (!m_target)
            return;
        Vector3 pos = transform.position;
        pos.x = m_target.position.x + Offset.x;
        pos.y = Offset.y;
        pos.z = Offset.z;
        if (m_shakeTime > 0)
        {
            m_shakeTime -= Time.deltaTime;
            // The sign flips every 0.01 s of remaining time: 0.295 gives 29.5 % 2 = 1.5, so down;
            // 0.285 gives 0.5, so up.
            pos.y += (m_shakeTime * 100f % 2f < 1f ? 1f : -1f) * ShakeAmount;
        }
        transform.position = pos;
    }
}
