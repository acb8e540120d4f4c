// Stand-in for the Facebook Unity SDK: only app events are used, for analytics. There is no
// Facebook here, so the SDK counts as initialised at once and events go nowhere.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized => true;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }
    }
}
