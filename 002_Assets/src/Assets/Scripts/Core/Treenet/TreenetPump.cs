using UnityEngine;

namespace Cynelor.Treenet
{
    // The service's presence in the scene: hands socket events to the observers each frame, on the main thread.
    public class TreenetPump : MonoBehaviour
    {
        void Update()
        {
            TreenetService.Instance.Pump();
        }

        void OnDestroy()
        {
            TreenetService.Instance.Shutdown();
        }
    }
}
