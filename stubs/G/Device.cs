// Stand-in for the native share sheet of the game maker's framework (global Device): the shared
// texts are logged.
using UnityEngine;

public static class Device
{
    /// <summary>Logs the text instead of opening the share sheet.</summary>
    public static void ShareText(string subject, string text)
    {
        Debug.Log("ShareText: " + subject + "\n" + text);
    }
}
