// Stand-in for VoxelBusters Cross Platform Native Plugins (namespace VoxelBusters.NativePlugins):
// NPBinding.UI.ShowToast and the enums the game names. Toasts are logged.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    /// <summary>How long a toast stays on screen.</summary>
    public enum eToastMessageLength
    {
        SHORT
    }

    /// <summary>How often a local notification repeats.</summary>
    public enum eNotificationRepeatInterval
    {
        NONE
    }

    /// <summary>Entry point to the native features.</summary>
    public static class NPBinding
    {
        static readonly UI s_ui = new UI();

        /// <summary>Native UI: toasts.</summary>
        public static UI UI { get { return s_ui; } }
    }

    /// <summary>Native UI; toasts are logged instead of shown.</summary>
    public class UI
    {
        /// <summary>Logs the toast.</summary>
        public void ShowToast(string message, eToastMessageLength length)
        {
            Debug.Log("Toast (" + length + "): " + message);
        }
    }
}
