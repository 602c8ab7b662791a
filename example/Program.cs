// The host's part of running the game: Unity would run the frames and deliver the touches and keys
// of the device; here this program steps the stand-in engine's frames with the game's start and
// reads typed commands, then prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

static class Program
{
    const string Help = @"commands:
  tap <Script>[:n].<Method> [args]
                                 call what a button calls, on the newest active script of that
                                 type (or the n-th, counting from 0 in the order they were made);
                                 a single text argument may hold spaces
  back                           the back key
  type <text>                    type into the newest active input field
  press|drag|release <x> <y>     a touch at a screen point (pixels, 720x1280, origin bottom left)
  pause | resume                 the app goes to the background and comes back
  wait <seconds>                 let time pass
  show                           print the screen again
  quit";

    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        GameStart.Load("CiScene");
        Engine.Run(2f);
        Show();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            if (words[0] == "quit") break;
            try
            {
                if (Run(words)) Show();
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            if (Application.quitRequested)
            {
                Console.WriteLine("[the game quit]");
                break;
            }
        }
    }

    static bool Run(string[] w)
    {
        switch (w[0])
        {
            case "tap":
                Tap(w[1], w.Skip(2).ToArray());
                break;
            case "type":
                UnityEngine.Object.FindObjectsOfType<UIInput>().Last().value = string.Join(" ", w.Skip(1));
                break;
            case "back":
                Input.ReleaseKey(KeyCode.Escape);
                break;
            case "press":
                UICamera.Press(Point(w));
                break;
            case "drag":
                UICamera.Drag(Point(w));
                break;
            case "release":
                UICamera.Release(Point(w));
                break;
            case "pause":
            case "resume":
                Engine.Pause(w[0] == "pause");
                break;
            case "wait":
                Engine.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture));
                return true;
            case "show":
                return true;
            default:
                Console.WriteLine(Help);
                return false;
        }
        Engine.Run(1f);
        return true;
    }

    static bool OnScreen(Transform t)
    {
        Vector3 p = t.position * (GlobalDefine.ScreenHeight / 2f);
        return Math.Abs(p.x) <= GlobalDefine.ScreenWidth / 2f && Math.Abs(p.y) <= GlobalDefine.ScreenHeight / 2f;
    }

    static Vector3 Point(string[] w)
    {
        return new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0);
    }

    /// <summary>Calls the method on the newest active script of the named type, as its button would.</summary>
    static void Tap(string target, string[] args)
    {
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        int index = -1;
        if (typeName.Contains(":"))
        {
            index = int.Parse(typeName.Substring(typeName.IndexOf(':') + 1));
            typeName = typeName.Substring(0, typeName.IndexOf(':'));
        }
        var scripts = Active().SelectMany(go => go.GetComponents<MonoBehaviour>()).Where(c => c.GetType().Name == typeName).ToList();
        MonoBehaviour script = index < 0 ? scripts.LastOrDefault() : scripts.ElementAtOrDefault(index);
        if (script == null) throw new ArgumentException("no active " + typeName);
        var methods = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == methodName).ToList();
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length);
        if (method == null && args.Length > 1)
        {
            // One text with spaces, such as a chapter name chosen in a list.
            method = methods.FirstOrDefault(m => m.GetParameters().Length == 1);
            args = new[] { string.Join(" ", args) };
        }
        if (method == null) throw new ArgumentException("no " + typeName + "." + methodName + " taking " + args.Length + " argument(s)");
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        method.Invoke(script, values);
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(GameObject)) return Active().Last(go => go.name == text);
        return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    static IEnumerable<GameObject> Active()
    {
        return UnityEngine.Object.FindObjectsOfType<GameObject>();
    }

    /// <summary>The scene, the open popups and the texts of the labels on screen (what a scroll
    /// view has moved off the 720x1280 screen is not shown).</summary>
    static void Show()
    {
        var controller = UnityEngine.Object.FindObjectOfType<SceneController>();
        Console.WriteLine("[" + (controller != null ? controller.CurrentScene.ToString() : "MainTestScene") + "] " + Time.time.ToString("0.0") + "s");
        foreach (var popup in Active().Where(go => go.GetComponent<UIPanel>() != null && go.name.EndsWith("(Clone)")))
        {
            Console.WriteLine("  popup " + popup.name.Replace("(Clone)", ""));
        }
        var labels = Active().Select(go => go.GetComponent<UILabel>()).Where(l => l != null && !string.IsNullOrEmpty(l.text) && OnScreen(l.transform));
        Console.WriteLine("  " + string.Join(" | ", labels.Select(l => l.name + ": " + l.text.Replace("\r\n", " ").Replace("\n", " "))));

        // The board: where the cells of the map and of each piece are on the screen.
        foreach (var pieces in UnityEngine.Object.FindObjectsOfType<BlockController>())
        {
            var cells = pieces.GetComponentsInChildren<HexaBlock>().Where(b => b.gameObject.activeInHierarchy).ToList();
            if (cells.Count == 0) continue;
            Console.WriteLine("  " + pieces.CurrentType + (pieces.Id >= 0 ? " piece " + pieces.Id : "") + ": "
                + string.Join(" ", cells.Select(b => Screen(b.transform.position) + (b.CurrentColor == GlobalDefine.BlockColor.Blocked_Block ? "#" : ""))));
        }
    }

    static string Screen(Vector3 world)
    {
        Vector3 p = world * (GlobalDefine.ScreenHeight / 2f);
        return "(" + Math.Round(p.x + GlobalDefine.ScreenWidth / 2f) + "," + Math.Round(p.y + GlobalDefine.ScreenHeight / 2f) + ")";
    }
}
