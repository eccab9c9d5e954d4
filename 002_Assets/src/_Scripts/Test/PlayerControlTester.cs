/*
 * Drives a PlayerControl by hand: it starts running in Start, a left click jumps, and holding the
 * right button slides. The Inspector toggles call StartRunning, StopRunning or the speed boost
 * through OnValidate, so edits apply immediately.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerControl))]
public class PlayerControlTester : MonoBehaviour
{
    [SerializeField]
    private bool Run;
    [SerializeField]
    private bool Sprint;
    
    private PlayerControl _cached;
	void Start()
	{
        cached.StartRunning();
	}

    /// <summary>
    /// Lazy lookup so OnValidate, which can run before Start, still finds the component.
    /// </summary>
    PlayerControl cached
    {
        get
        {
            if (!_cached)
            {
                _cached = GetComponent<PlayerControl>();
            }
            return _cached;
        }
    }
	void Update()
	{
		if(Input.GetMouseButtonDown(0))
		{
			cached.Jump(true);
		}

		cached.Slide(Input.GetMouseButton(1));
	}

    void OnValidate()
    {
        if (Run)
        {
            cached.StartRunning();
        }
        else
        {
            cached.StopRunning();
        }
        if (Sprint)
        {
            cached.GetSpeedBoostItem();
        }
    }
}
