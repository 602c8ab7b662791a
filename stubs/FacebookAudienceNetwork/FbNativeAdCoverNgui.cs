// Stand-in for the Facebook Audience Network native-ad view drawn with NGUI (FbNativeAdCoverNgui).
// The game only declares a field of this type; no ad is loaded or drawn.
using UnityEngine;

/// <summary>Placeholder for the native-ad cover; it does nothing.</summary>
public class FbNativeAdCoverNgui : MonoBehaviour
{
}
