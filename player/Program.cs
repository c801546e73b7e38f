// The host's part (Unity's): creates the scene roots and the start component, runs frames, takes typed commands.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Time step given to every Engine.RunFrame call; the wait command also counts time down in
    /// steps of this size.
    /// </summary>
    const float Frame = 1f / 30f;

    public static void Main()
    {
        Start();
        string line;
        // The loop ends at end of input, where ReadLine returns null, or on a line that trims to
        // quit.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                // Empty entries are dropped, so repeated spaces are harmless and a blank line
                // gives an empty array. A missing argument, a bad number or an unknown path
                // throws, and the catch prints the error and goes on to the next line.
                Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        Engine.Quit();
    }

    /// <summary>The scene roots the code finds by name, tag or place, and the object holding AppFacade.</summary>
    public static void Start()
    {
        var ui = new GameObject("UI");
        var canvas = new GameObject("Canvas");
        canvas.transform.SetParent(ui.transform);
        canvas.AddComponent<GraphicRaycaster>();
        var pops = new GameObject("Pops");
        pops.transform.SetParent(canvas.transform);
        pops.AddComponent<GraphicRaycaster>();
        var gui = new GameObject("GuiCamera");
        gui.tag = "GuiCamera";
        gui.AddComponent<Camera>();
        gui.transform.SetParent(ui.transform);
        var main = new GameObject("Main Camera");
        main.tag = "MainCamera";
        main.AddComponent<Camera>();
        new GameObject("GameManager").AddComponent<AppFacade>();
        // One frame runs before Main reads the first command.
        Engine.RunFrame(Frame);
    }

    static void Run(string[] a)
    {
        // A blank line does nothing, not even the trailing frame.
        if (a.Length == 0)
        {
            return;
        }
        switch (a[0])
        {
            case "click":
                // Down, Up and Click all go to the same object at the origin, with null as Up's
                // third argument.
                GameObject target = Find(a[1]);
                Pointer.Down(target, Vector2.zero);
                Pointer.Up(target, Vector2.zero, null);
                Pointer.Click(target, Vector2.zero);
                break;
            case "drag":
                GameObject from = Find(a[1]);
                Pointer.Down(from, Vector2.zero);
                Pointer.Move(from, Vector2.zero);
                // Unlike click, the release passes the object at the second path as Up's third
                // argument, and no Click is sent.
                Pointer.Up(from, Vector2.zero, Find(a[2]));
                break;
            case "down":
                Pointer.Down(Find(a[1]), Point(a, 2));
                break;
            case "move":
                Pointer.Move(Find(a[1]), Point(a, 2));
                break;
            case "up":
                Pointer.Up(Find(a[1]), Point(a, 2), null);
                break;
            case "tap":
                Input.Press(Point(a, 1));
                break;
            case "wait":
                // Frames run while the time left is above zero. wait 0.1 steps at 0.1, 0.067 and
                // 0.033, about three frames (float rounding may add one), before the usual frame
                // after the switch. Zero or a negative time runs none here.
                for (float t = float.Parse(a[1], CultureInfo.InvariantCulture); t > 0; t -= Frame)
                {
                    Engine.RunFrame(Frame);
                }
                break;
            case "show":
                Show(Find(a[1]).transform, "");
                break;
            default:
                Console.WriteLine("unknown command: " + a[0]);
                // An unknown command returns before the trailing frame, so no time passes.
                return;
        }
        // Every known command, show included, is followed by one frame before the next line is
        // read.
        Engine.RunFrame(Frame);
    }

    static GameObject Find(string path)
    {
        GameObject go = GameObject.FindPath(path);
        if (go == null)
        {
            throw new ArgumentException("no object at " + path);
        }
        return go;
    }

    static Vector2 Point(string[] a, int i)
    {
        // Both numbers are read with the invariant culture, so down Canvas/Btn 10.5 20 gives
        // (10.5, 20) on any locale.
        return new Vector2(float.Parse(a[i], CultureInfo.InvariantCulture), float.Parse(a[i + 1], CultureInfo.InvariantCulture));
    }

    /// <summary>Prints the active objects under tr that are not scaled to nothing, with their texts and the sprite names of their images.</summary>
    static void Show(Transform tr, string indent)
    {
        // Returning here skips the whole subtree, so the children of a hidden or zero-scaled
        // object are never printed.
        if (!tr.gameObject.activeSelf || tr.localScale == Vector3.zero)
        {
            return;
        }
        string line = indent + tr.name;
        // Only the first Text is shown, and only when its text is not null or empty; the same
        // holds for the first Image and its sprite.
        Text text = tr.gameObject.GetComponents<Text>().Length > 0 ? tr.gameObject.GetComponents<Text>()[0] : null;
        if (text != null && !string.IsNullOrEmpty(text.text))
        {
            line += " \"" + text.text + "\"";
        }
        Image image = tr.gameObject.GetComponents<Image>().Length > 0 ? tr.gameObject.GetComponents<Image>()[0] : null;
        if (image != null && image.sprite != null)
        {
            line += " [" + image.sprite.name + "]";
        }
        if (tr.localPosition != Vector3.zero)
        {
            // The position is printed only away from the origin, x and y with at most two
            // decimals: (1.5, -2.333) prints @1.5,-2.33. z is never printed.
            line += string.Format(CultureInfo.InvariantCulture, " @{0:0.##},{1:0.##}", tr.localPosition.x, tr.localPosition.y);
        }
        Console.WriteLine(line);
        foreach (Transform child in tr)
        {
            Show(child, indent + "  ");
        }
    }
}
