// Stands in for Unity Ads (UnityEngine.Advertisements: Advertisement, ShowOptions, ShowResult): a plain ad service
// with one local ad that is ready once initialised and plays to the end at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string appId, bool testMode = false)
        {
            Debug.Log("[Ads] Initialize " + appId + (testMode ? " (test mode)" : string.Empty));
            isInitialized = true;
        }

        public static bool IsReady(string placementId = null)
        {
            return isInitialized;
        }

        public static void Show(string placementId = null, ShowOptions options = null)
        {
            ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("[Ads] Show " + (placementId ?? "default") + ": " + result);
            if (options != null && options.resultCallback != null)
                options.resultCallback(result);
        }
    }
}
