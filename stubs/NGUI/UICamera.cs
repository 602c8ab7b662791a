// Stand-in for NGUI (Tasharen Entertainment's UI library): UICamera, which turns touches into
// messages to the object under the finger. The game only reads and writes currentTouch. Press,
// Drag and Release are not NGUI members: they are the host's entry (the example and the
// tests) for delivering a touch the way NGUI's UICamera would.
using System;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>The objects a touch concerns.</summary>
    public class MouseOrTouch
    {
        /// <summary>The object under the touch.</summary>
        public GameObject current;

        /// <summary>The object being dragged.</summary>
        public GameObject dragged;

        /// <summary>The object the touch was pressed on; the release goes to it.</summary>
        public GameObject pressed;
    }

    /// <summary>The touch being handled.</summary>
    public static MouseOrTouch currentTouch = new MouseOrTouch();

    static Vector3 s_lastPoint;

    static MouseOrTouch Touch
    {
        get
        {
            if (currentTouch == null) currentTouch = new MouseOrTouch();
            return currentTouch;
        }
    }

    /// <summary>Host: a finger goes down at a screen point. The front-most collider there (the
    /// smallest world z; on a tie the deepest in the hierarchy, then the latest created) becomes
    /// the touch's current, pressed and dragged object and is sent OnPress(true).</summary>
    public static void Press(Vector3 screenPoint)
    {
        Input.mousePosition = screenPoint;
        s_lastPoint = screenPoint;
        GameObject hit = Pick(screenPoint);
        MouseOrTouch touch = Touch;
        touch.current = hit;
        touch.pressed = hit;
        touch.dragged = hit;
        if (hit != null) hit.SendMessage("OnPress", true);
    }

    /// <summary>Host: the finger moves to a screen point; the pressed object is sent
    /// OnDrag(delta in pixels).</summary>
    public static void Drag(Vector3 screenPoint)
    {
        Vector2 delta = screenPoint - s_lastPoint;
        Input.mousePosition = screenPoint;
        s_lastPoint = screenPoint;
        GameObject pressed = Touch.pressed;
        if (pressed != null) pressed.SendMessage("OnDrag", delta);
    }

    /// <summary>Host: the finger lifts at a screen point. The pressed object (which the game may
    /// have replaced) is sent OnPress(false), then OnClick when the point is still over it.</summary>
    public static void Release(Vector3 screenPoint)
    {
        Input.mousePosition = screenPoint;
        s_lastPoint = screenPoint;
        MouseOrTouch touch = Touch;
        GameObject pressed = touch.pressed;
        if (pressed != null) pressed.SendMessage("OnPress", false);
        GameObject under = Pick(screenPoint);
        if (pressed != null && under == pressed) pressed.SendMessage("OnClick");
        touch.current = under;
        touch.pressed = null;
        touch.dragged = null;
    }

    /// <summary>The front-most collider's object at a screen point, or null.</summary>
    static GameObject Pick(Vector3 screenPoint)
    {
        Camera cam = Camera.main;
        Vector3 world = cam != null ? cam.ScreenToWorldPoint(screenPoint) : screenPoint;
        world.z = -1e4f;
        RaycastHit[] hits = Physics.RaycastAll(world, Vector3.forward);
        GameObject best = null;
        float bestZ = 0f;
        int bestDepth = 0;
        foreach (var hit in hits)
        {
            GameObject go = hit.collider.gameObject;
            float z = go.transform.position.z;
            int depth = Depth(go.transform);
            if (best == null || z < bestZ || z == bestZ && depth >= bestDepth)
            {
                best = go;
                bestZ = z;
                bestDepth = depth;
            }
        }
        return best;
    }

    static int Depth(Transform t)
    {
        int depth = 0;
        for (Transform p = t.parent; p != null; p = p.parent) depth++;
        return depth;
    }
}
