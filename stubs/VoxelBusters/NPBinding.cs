// Stand-in for VoxelBusters Cross Platform Native Plugins (namespace VoxelBusters.NativePlugins):
// NPBinding.UI.ShowToast and the enums the game names. Toasts are recorded and logged.
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    /// <summary>How long a toast stays on screen.</summary>
    public enum eToastMessageLength
    {
        SHORT,
        LONG
    }

    /// <summary>How often a local notification repeats.</summary>
    public enum eNotificationRepeatInterval
    {
        NONE,
        MINUTE,
        HOUR,
        DAY,
        WEEK
    }

    /// <summary>Entry point to the native features.</summary>
    public static class NPBinding
    {
        static readonly UI s_ui = new UI();

        /// <summary>Native UI: toasts.</summary>
        public static UI UI { get { return s_ui; } }
    }

    /// <summary>Native UI; toasts are recorded instead of shown.</summary>
    public class UI
    {
        readonly List<(string Message, eToastMessageLength Length)> m_toasts = new List<(string Message, eToastMessageLength Length)>();

        /// <summary>Toasts shown, in call order.</summary>
        public IReadOnlyList<(string Message, eToastMessageLength Length)> Toasts { get { return m_toasts; } }

        /// <summary>Records and logs the toast.</summary>
        public void ShowToast(string message, eToastMessageLength length)
        {
            m_toasts.Add((message, length));
            Debug.Log("Toast (" + length + "): " + message);
        }
    }
}
