// Stand-in for the ads part of the game maker's framework "G" (G.Ads: rewarded, interstitial,
// banner and Ogury ads). Nothing is shown: a rewarded ad reports that it was watched to the end,
// the others log and finish.
using System;
using System.Collections;
using UnityEngine;

public static partial class G
{
    public static class Ads
    {
        /// <summary>Rewarded video ads.</summary>
        public static class RewardAd
        {
            /// <summary>After a frame, reports that the ad was watched to the end.</summary>
            public static IEnumerator ProcessShow(Action<RewardAdResult> callback, string placement)
            {
                Debug.Log("RewardAd shown: " + placement);
                yield return null;

                if (callback != null)
                {
                    callback(new RewardAdResult { IsSuccess = true });
                }
            }
        }

        /// <summary>Full-screen ads between scenes.</summary>
        public static class InterstitialAd
        {
            /// <summary>Logs and finishes after a frame.</summary>
            public static IEnumerator ProcessShow(string placement)
            {
                Debug.Log("InterstitialAd shown: " + placement);
                yield return null;
            }
        }

        /// <summary>The banner at the bottom of the screen.</summary>
        public static class BannerAd
        {
            /// <summary>Logs only.</summary>
            public static void Start()
            {
                Debug.Log("BannerAd started");
            }
        }

        /// <summary>Ogury full-screen ads.</summary>
        public static class OguryAd
        {
            /// <summary>After a frame, reports that the ad played.</summary>
            public static IEnumerator ProcessPlay(string placement, Action<bool> callback)
            {
                Debug.Log("OguryAd played: " + placement);
                yield return null;

                if (callback != null)
                {
                    callback(true);
                }
            }
        }
    }
}
