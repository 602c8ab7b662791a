// Stand-in for the local-notification wrapper over VoxelBusters Cross Platform Native Plugins
// (global NotificationManager). Nothing is delivered: the scheduled notifications are kept in a
// list that can be read, and logged.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>A local notification waiting to be delivered.</summary>
public sealed class ScheduledNotification
{
    public string Id { get; }
    public string Title { get; }
    public string Message { get; }

    /// <summary>Seconds from the moment it was scheduled.</summary>
    public int Seconds { get; }

    public eNotificationRepeatInterval Repeat { get; }

    public ScheduledNotification(string id, string title, string message, int seconds, eNotificationRepeatInterval repeat)
    {
        Id = id;
        Title = title;
        Message = message;
        Seconds = seconds;
        Repeat = repeat;
    }
}

public static class NotificationManager
{
    static readonly List<ScheduledNotification> s_scheduled = new List<ScheduledNotification>();

    /// <summary>The notifications scheduled and not cancelled, in scheduling order.</summary>
    public static IReadOnlyList<ScheduledNotification> Scheduled { get { return s_scheduled; } }

    /// <summary>Logs only (iOS would ask the player).</summary>
    public static void RequestPermissions()
    {
        Debug.Log("Notifications: permissions requested");
    }

    /// <summary>Keeps the notification; one scheduled earlier with the same id is replaced.</summary>
    public static void ScheduleLocalNotification(string id, string title, string message, int secondsFromNow, IDictionary userInfo, eNotificationRepeatInterval repeat)
    {
        s_scheduled.RemoveAll(n => n.Id == id);
        s_scheduled.Add(new ScheduledNotification(id, title, message, secondsFromNow, repeat));
        Debug.Log("Notification scheduled: " + id + " in " + secondsFromNow + " s: " + title + " / " + message);
    }

    /// <summary>Empties the list.</summary>
    public static void CancelAllLocalNotifications()
    {
        s_scheduled.Clear();
        Debug.Log("Notifications: all cancelled");
    }
}
