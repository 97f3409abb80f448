// Stand-in for the Umeng analytics SDK: each call is only logged.
using UnityEngine;

namespace Umeng
{
    public static class Analytics
    {
        public static void Start() => Debug.Log("[Umeng] Analytics.Start()");
        public static void SetLogEnabled(bool enabled) => Debug.Log("[Umeng] Analytics.SetLogEnabled(" + enabled + ")");
    }
}
