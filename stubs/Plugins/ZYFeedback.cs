// Stand-in for the ZYFeedback SDK's feedback screen: the call is only logged.
using UnityEngine;

public static class ZYFeedback
{
    public static void ShowFeedback() => Debug.Log("[ZYFeedback] ShowFeedback()");
}
