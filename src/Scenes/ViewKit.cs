/*
 * Builds the views by plain code: the objects, components and field values the game's scripts
 * read. Art is a blank placeholder named as the code asks for it.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Helpers that build views in code, all resting on Node, which creates a GameObject with the given
/// components and parents it while keeping its local transform. Panel and Canvas stretch a
/// RectTransform to fill its parent, and Canvas also scales the panel to fit the camera's view.
/// Labels and pictures are made not to catch raycasts, while buttons and toggles get an Image that
/// does. Blank and Clip return placeholder assets carrying only a name, and OnPointer adds entries
/// to a single EventTrigger per object. SetSerialized writes a field found by reflection anywhere
/// in the target's class chain.
/// </summary>
public static class ViewKit
{
    public static GameObject Node(string name, Transform parent = null, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        if (parent != null)
        {
            // Passing false keeps the new node's local position, rotation and scale, so it sits at
            // the parent's origin instead of keeping its world placement.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent, typeof(T)).GetComponent<T>();
    }

    public static RectTransform Panel(string name, Transform parent, params Type[] components)
    {
        GameObject go = Node(name, parent, typeof(RectTransform));
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        // Zero offsets with anchors at 0 and 1 make the panel fill its parent exactly.
        return Stretch(go.transform as RectTransform);
    }

    public static RectTransform Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    public static Canvas Canvas(string name, Transform parent, Camera camera)
    {
        RectTransform rt = Panel(name, parent, typeof(Canvas), typeof(CanvasScaler));
        Canvas canvas = rt.GetComponent<Canvas>();
        canvas.worldCamera = camera;
        if (camera != null)
        {
            // A camera canvas maps the screen's pixels onto the camera's view.
            float scale = camera.orthographicSize * 2f / Screen.height;
            // With an orthographic size of 6.4 and a screen 1280 pixels high, the scale is 12.8 /
            // 1280 = 0.01. Screen.height is read only once, at build time.
            rt.localScale = new Vector3(scale, scale, 1f);
        }
        return canvas;
    }

    public static Camera Camera(string name, Transform parent, bool main)
    {
        Camera camera = Add<Camera>(name, parent);
        camera.orthographic = true;
        // A size of 6.4 is half the view's height, so the view is 12.8 units tall. A z of -10 puts
        // the camera in front of objects at z 0.
        camera.orthographicSize = 6.4f;
        camera.transform.localPosition = new Vector3(0, 0, -10);
        if (main)
        {
            camera.tag = "MainCamera";
        }
        return camera;
    }

    public static Text Label(string name, Transform parent, string text = "")
    {
        Text label = Add<Text>(name, parent);
        label.text = text;
        // Labels ignore raycasts, so taps pass through to whatever is beneath them.
        label.raycastTarget = false;
        return label;
    }

    public static Image Picture(string name, Transform parent, string sprite = null)
    {
        Image image = Add<Image>(name, parent);
        // A null name leaves the image with no sprite. Any name gets a new blank, so two calls
        // with the same name give two separate sprites.
        image.sprite = sprite == null ? null : Blank(sprite);
        image.raycastTarget = false;
        return image;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick, string label = null)
    {
        // The Image added here is what makes the button a raycast target.
        Button button = Node(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        button.onClick.AddListener(onClick);
        if (label != null)
        {
            Label("Text", button.transform, label);
        }
        return button;
    }

    public static Toggle Toggle(string name, Transform parent, UnityAction<bool> onChanged, bool isOn = true)
    {
        Toggle toggle = Node(name, parent, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
        toggle.isOn = isOn;
        // isOn is set before the listener is added, so the initial value does not call onChanged.
        // A null onChanged adds no listener.
        if (onChanged != null)
        {
            toggle.onValueChanged.AddListener(onChanged);
        }
        return toggle;
    }

    public static void OnPointer(GameObject go, EventTriggerType type, UnityAction<BaseEventData> call)
    {
        // An existing trigger is reused, so repeated calls on one object append entries to the
        // same list.
        EventTrigger trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        entry.callback.AddListener(call);
        trigger.triggers.Add(entry);
    }

    public static Sprite Blank(string name)
    {
        // Each call makes a new 4x4 texture, with the pivot at the sprite's center.
        Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    public static AudioClip Clip(string name)
    {
        AudioClip clip = new AudioClip();
        clip.name = name;
        return clip;
    }

    public static AudioSource Music(GameObject go, string clip)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip);
        source.loop = true;
        source.playOnAwake = true;
        return source;
    }

    // A serialized field that the inspector sets on a prefab and code never assigns.
    public static void SetSerialized(object target, string field, object value)
    {
        // The search walks from the runtime type up through its base types, using DeclaredOnly at
        // each level so private fields of base classes are found. The most derived match is set,
        // and MissingFieldException is thrown if no class in the chain declares the field.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
