// Stand-in for the native share sheet of the game maker's framework (global Device): the shared
// texts are recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class Device
{
    static readonly List<(string Subject, string Text)> s_shared = new List<(string Subject, string Text)>();

    /// <summary>Texts shared, in call order.</summary>
    public static IReadOnlyList<(string Subject, string Text)> SharedTexts { get { return s_shared; } }

    /// <summary>Records and logs the text instead of opening the share sheet.</summary>
    public static void ShareText(string subject, string text)
    {
        s_shared.Add((subject, text));
        Debug.Log("ShareText: " + subject + "\n" + text);
    }
}
