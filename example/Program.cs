/*
 * Runs the game without a window. Main creates the Resources folder, registers and loads the menu
 * scene, and runs one frame. After that it reads commands from standard input, one per line, and
 * prints each result. Run splits a command on single spaces. A few commands act on input or on the
 * whole screen; the rest first look up a GameObject by the path in the second word and then act on
 * its components. Show and Value print an object's components, with their public fields and
 * properties, as indented text. If a command throws, the exception is logged and the loop goes on
 * to the next line, without printing a reply for that line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: registers the two scenes, loads scene 0 as the player does, then runs frames and
/// reads one command a line from standard input (see README) until quit, end of input or
/// Application.Quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Scenes.RelationTable checks for Resources/Relations.bytes under this folder.
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
        Scenes.Register();
        Host.LoadScene(0);
        Host.Frames(1);
        string line;
        // The loop also ends when the game requests a quit itself, for example through the menu's
        // exit.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            if (line.Trim().Length == 0) continue;
            try { Console.WriteLine(Run(line.Trim())); }
            catch (Exception e) { Debug.LogException(e); }
        }
        Host.Quit();
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>An active object by name or "Parent/Child" path; the last part may be inactive.</summary>
    public static GameObject Find(string path)
    {
        var go = GameObject.Find(path);
        // cut > 0 leaves out a path that has no slash or starts with one. If the whole path fails,
        // the part before the last slash is looked up again the same way, so for
        // "Canvas/SettingsPanel" Canvas is found and the inactive SettingsPanel is then taken with
        // FindChild.
        int cut = path.LastIndexOf('/');
        if (go == null && cut > 0)
        {
            var parent = Find(path.Substring(0, cut));
            var child = parent == null ? null : parent.transform.FindChild(path.Substring(cut + 1));
            go = child == null ? null : child.gameObject;
        }
        return go;
    }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    public static string Run(string line)
    {
        // The line is split on single spaces, so a double space gives an empty word and moves the
        // later arguments along.
        var a = line.Split(' ');
        string cmd = a[0];
        if (cmd == "frames") { Host.Frames(int.Parse(a[1])); return "ok"; }
        if (cmd == "key") { Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1])); return "ok"; }
        // The axis name can contain spaces: "axis Mouse X 0.5" gives the name "Mouse X" and the
        // value 0.5.
        if (cmd == "axis") { Host.SetAxis(string.Join(" ", a.Skip(1).Take(a.Length - 2)), F(a[a.Length - 1])); return "ok"; }
        // Any word other than "on" turns the button off.
        if (cmd == "button") { Host.SetButton(a[1], a[2] == "on"); return "ok"; }
        if (cmd == "screen")
            return string.Join("\n", Object.FindObjectsOfType(typeof(Text)).Cast<Text>().Select(t => PathOf(t.transform) + ": " + t.text));
        // Every command from here on needs a target path. A line with only a command word, or a
        // path that is not found, returns "not found".
        var go = a.Length > 1 ? Find(a[1]) : null;
        if (go == null) return "not found: " + line;
        switch (cmd)
        {
            case "click":
                if (!go.activeInHierarchy) return "inactive: " + a[1];
                go.GetComponent<Button>().onClick.Invoke();
                return "ok";
            case "press":
                // Each handler is called with a new, empty PointerEventData, which has no position
                // or button data.
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData());
                return "ok";
            case "release":
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData());
                return "ok";
            case "set":
                string v = string.Join(" ", a.Skip(2));
                // The set value is everything after the path, joined again with spaces. The
                // components are tried in this order: slider, toggle, dropdown, and then
                // InputField as the fallback, where onEndEdit is also fired so listeners react as
                // they would to typed input.
                if (go.GetComponent<Slider>() != null) go.GetComponent<Slider>().value = F(v);
                else if (go.GetComponent<Toggle>() != null) go.GetComponent<Toggle>().isOn = bool.Parse(v);
                else if (go.GetComponent<Dropdown>() != null) go.GetComponent<Dropdown>().value = int.Parse(v);
                else { var field = go.GetComponent<InputField>(); field.text = v; field.onEndEdit.Invoke(v); }
                return "ok";
            case "send":
                object arg = null;
                int i;
                float f;
                // Only the fourth word is used. "5" is sent as an int, "0.5" as a float, and
                // anything else as a string. Without a fourth word the message is sent with no
                // argument.
                if (a.Length > 3) arg = int.TryParse(a[3], out i) ? (object)i : float.TryParse(a[3], NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (object)f : a[3];
                if (arg == null) go.SendMessage(a[2], SendMessageOptions.DontRequireReceiver);
                else go.SendMessage(a[2], arg, SendMessageOptions.DontRequireReceiver);
                return "ok";
            case "param":
                go.GetComponent<Animator>().SetFloat(a[2], F(a[3]));
                return "ok";
            case "move":
                var delta = new Vector3(F(a[2]), F(a[3]), F(a[4]));
                var animator = go.GetComponent<Animator>();
                // An object with an Animator is moved through its root motion; other objects have
                // their position shifted directly.
                if (animator != null) animator.SetRootMotion(delta);
                else go.transform.position += delta;
                return "ok";
            case "state":
                go.GetComponent<Animator>().SetState(a[2], a.Length > 3 ? a[3] : null);
                return "ok";
            case "velocity":
                go.GetComponent<Rigidbody>().velocity = new Vector3(F(a[2]), F(a[3]), F(a[4]));
                return "ok";
            case "show":
                return Show(go, a.Length > 2 ? a[2] : null);
        }
        return "unknown command: " + line;
    }

    static string Show(GameObject go, string component)
    {
        var lines = new System.Collections.Generic.List<string> { PathOf(go.transform) + " active=" + go.activeInHierarchy + " position=" + go.transform.position };
        // Passing a component type name, such as "Rigidbody", limits the listing to components
        // with exactly that class name.
        foreach (var c in go.GetComponents<Component>().Where(c => component == null || c.GetType().Name == component))
        {
            lines.Add("  " + c.GetType().Name);
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                lines.Add("    " + f.Name + " = " + Value(f.GetValue(c)));
            // Fields include inherited public ones. Properties are limited to those declared on
            // the component's own class that can be read and take no index.
            foreach (var p in c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                lines.Add("    " + p.Name + " = " + Value(p.GetValue(c)));
        }
        return string.Join("\n", lines);
    }

    static string Value(object v)
    {
        // Strings and Unity objects are enumerable but are printed as single values. Any other
        // collection is printed in brackets, with its items formatted the same way, one after
        // another.
        if (v is System.Collections.IEnumerable e && !(v is string) && !(v is Object)) return "[" + string.Join(", ", e.Cast<object>().Select(Value)) + "]";
        // A Unity object prints its name. A destroyed object compares as false and prints "null",
        // the same as a missing reference.
        return v is Object o ? (o ? o.name : "null") : v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
