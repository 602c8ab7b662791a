// Stand-in for the game maker's framework "G" (ads, billing, sign-in, build settings, event bus,
// Tapjoy offer wall). G is a static class, so the game's `G.Init()` compiles and its ads are
// imported with `using static G.Ads;`. This file: Init, BuildSettings, EventSystem, TapjoyManager.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static partial class G
{
    /// <summary>Starts the framework; the stand-in only logs.</summary>
    public static void Init()
    {
        Debug.Log("G.Init");
    }

    /// <summary>Plain build settings with neutral placeholder names and links.</summary>
    public static class BuildSettings
    {
        /// <summary>The publisher of this build: the environment variable G_PUBLISHER (a
        /// PublisherType name, case ignored), else PublisherType.None.</summary>
        public static PublisherType PublisherType
        {
            get
            {
                PublisherType type;
                string value = Environment.GetEnvironmentVariable("G_PUBLISHER");
                return Enum.TryParse(value, true, out type) && Enum.IsDefined(typeof(PublisherType), type) ? type : PublisherType.None;
            }
        }

        public static string ProductName { get { return "Game"; } }

        public static string UrlEncodedProductName { get { return Uri.EscapeDataString(ProductName); } }

        public static string ShareLink { get { return "https://example.com/share"; } }

        public static string PatchUrl_GOOGLE { get { return "https://example.com/patch"; } }

        public static string LinkUrl_Media_FACEBOOK { get { return "https://example.com/facebook"; } }

        public static string LinkUrl_Media_YOUTUBE { get { return "https://example.com/youtube"; } }
    }

    /// <summary>A typed event bus: listeners of T get every T raised.</summary>
    public static class EventSystem
    {
        static readonly Dictionary<Type, List<Delegate>> s_listeners = new Dictionary<Type, List<Delegate>>();

        /// <summary>Adds a listener for events of type T; an equal listener is added once.</summary>
        public static void RegisterListener<T>(Action<T> listener)
        {
            if (listener == null)
            {
                return;
            }

            List<Delegate> list;
            if (!s_listeners.TryGetValue(typeof(T), out list))
            {
                list = new List<Delegate>();
                s_listeners.Add(typeof(T), list);
            }

            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        /// <summary>Removes every listener whose delegate target is the owner.</summary>
        public static void UnregisterListenerAll(object owner)
        {
            foreach (List<Delegate> list in s_listeners.Values)
            {
                list.RemoveAll(d => ReferenceEquals(d.Target, owner));
            }
        }

        /// <summary>Delivers an event to the listeners of type T, in the order they registered.
        /// A listener whose target is a destroyed Unity object is dropped instead of called.</summary>
        public static void Raise<T>(T e)
        {
            List<Delegate> list;
            if (!s_listeners.TryGetValue(typeof(T), out list))
            {
                return;
            }

            foreach (Delegate listener in list.ToArray())
            {
                UnityEngine.Object target = listener.Target as UnityEngine.Object;
                if (!ReferenceEquals(target, null) && target == null)
                {
                    list.Remove(listener);
                    continue;
                }

                ((Action<T>)listener)(e);
            }
        }
    }

    /// <summary>Tapjoy offer wall: like the rewarded ad, an offer is always completed.</summary>
    public static class TapjoyManager
    {
        /// <summary>The balance one completed offer earns.</summary>
        public const int OfferBalance = 20;

        /// <summary>Logs, and after a frame raises OnSpendTapjoyCurrency with the balance earned.</summary>
        public static IEnumerator ProcessShowPlacement(Transform parent)
        {
            Debug.Log("Tapjoy: placement shown, offer completed: " + OfferBalance);
            yield return null;

            EventSystem.Raise(new OnSpendTapjoyCurrency { Balance = OfferBalance });
        }
    }
}
