using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the editor's inspector does for the scenes built in code: objects, components with their
/// values, UI pieces, and blank placeholders for the art that is not here.
/// </summary>
public static class Build
{
    public const int CharacterLayer = 8, VehicleLayer = 9, WheelLayer = 10, CarBodyLayer = 11;
    public const int HitMask = (1 << 0) | (1 << CharacterLayer) | (1 << CarBodyLayer);

    public static readonly Sprite Blank = new Sprite { name = "blank" };
    public static AudioClip Clip() { return new AudioClip { name = "blank" }; }

    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static T Add<T>(this GameObject go, Action<T> init = null) where T : Component
    {
        var c = go.AddComponent<T>();
        if (init != null) init(c);
        return c;
    }

    /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
    public static void Private(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        return go.Add<BoxCollider>(b => { b.center = center; b.size = size; b.isTrigger = trigger; });
    }

    public static GameObject UI(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static Text Label(Transform parent, string name, string text = "") { return UI(name, parent).Add<Text>(t => t.text = text); }
    public static Image Img(Transform parent, string name) { return UI(name, parent).Add<Image>(i => i.sprite = Blank); }

    public static Button Btn(Transform parent, string name, string caption)
    {
        var b = UI(name, parent).Add<Button>();
        Label(b.transform, "Text", caption);
        return b;
    }

    /// <summary>A pedal or button of the car panel: a Button the RCCUIController ramps while pressed.</summary>
    public static RCCUIController Pedal(Transform parent, string name)
    {
        var go = UI(name, parent);
        go.Add<Button>();
        return go.Add<RCCUIController>();
    }
}
