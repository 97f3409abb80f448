// Stand-in for the iTween tweening plug-in (the project's build with delegate callbacks), advanced by the headless frames.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    public delegate void iTweenCallbackType(object param);

    public enum EaseType
    {
        linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine,
        easeOutExpo, easeInOutExpo, easeInBack, easeOutBack, easeOutElastic, spring
    }

    // Runtime state only: a copy made by Instantiate gets none and removes itself.
    [NonSerialized] private string _kind;
    [NonSerialized] private Hashtable _args;
    [NonSerialized] private int _bornFrame;
    [NonSerialized] private float _elapsed, _time, _delay;
    [NonSerialized] private bool _started, _done, _local;
    [NonSerialized] private float[] _from, _to;
    [NonSerialized] private Type _valueType;
    [NonSerialized] private Component[] _faded;
    [NonSerialized] private float[] _fadeFrom;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        // An odd trailing argument is dropped without a message, unlike iTween, which logs an
        // error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
            h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, "MoveTo");
    public static void MoveAdd(GameObject target, Hashtable args) => Launch(target, args, "MoveAdd");
    public static void MoveBy(GameObject target, Hashtable args) => Launch(target, args, "MoveBy");
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, "ScaleTo");
    public static void RotateTo(GameObject target, Hashtable args) => Launch(target, args, "RotateTo");
    public static void RotateAdd(GameObject target, Hashtable args) => Launch(target, args, "RotateAdd");
    public static void FadeTo(GameObject target, Hashtable args) => Launch(target, args, "FadeTo");
    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, args, "ValueTo");

    /// <summary>Removes every tween of the object without calling oncomplete.</summary>
    public static void Stop(GameObject target)
    {
        foreach (var t in target.GetComponents<iTween>())
            t.Dispose();
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (var t in target.GetComponents<iTween>())
            if (t._args != null && Equals(t._args["name"], name))
                t.Dispose();
    }

    // Keys are lower-cased and int/double/long values become float. A new tween of the same
    // method stops the running ones on the object that carry the same "conflict_id" (none = same).
    private static void Launch(GameObject target, Hashtable args, string kind)
    {
        var a = new Hashtable();
        foreach (DictionaryEntry e in args)
        {
            object v = e.Value;
            if (v is int || v is double || v is long)
                v = Convert.ToSingle(v);
            a[e.Key is string s ? s.ToLowerInvariant() : e.Key] = v;
        }
        foreach (var t in target.GetComponents<iTween>())
            if (t._kind == kind && t._args != null && Equals(t._args["conflict_id"], a["conflict_id"]))
                t.Dispose();
        var tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._args = a;
        tween._bornFrame = Time.frameCount;
        tween._delay = a["delay"] is float d ? d : 0f;
    }

    private void Dispose()
    {
        if (_done)
            return;
        _done = true;
        Destroy(this);
    }

    private void Update()
    {
        if (_args == null)
        {
            Destroy(this);
            return;
        }
        if (_done || Time.frameCount == _bornFrame)
            return;
        _elapsed += Time.deltaTime;
        float t = _elapsed - _delay;
        if (t < 0)
            return;
        if (!_started)
            Begin();
        if (t >= _time)
        {
            Apply(_to);
            if (_done)
                return;
            _done = true;
            Destroy(this);
            Call("oncomplete", _args["oncompleteparams"]);
            return;
        }
        float p = Ease(_args["easetype"], t / _time);
        var v = new float[_from.Length];
        for (int i = 0; i < v.Length; i++)
            v[i] = _from[i] + (_to[i] - _from[i]) * p;
        Apply(v);
    }

    // Start values are read when the tween begins (after its delay), as iTween does.
    private void Begin()
    {
        _started = true;
        _local = _args["islocal"] is bool l && l;
        Transform tr = transform;
        switch (_kind)
        {
            case "MoveTo":
            case "MoveAdd":
            case "MoveBy":
                Vector3 pos = _local ? tr.localPosition : tr.position;
                _from = Arr(pos);
                _to = Arr(_kind == "MoveTo" ? V3(_args["position"]) : pos + V3(_args["amount"]));
                break;
            case "ScaleTo":
                _from = Arr(tr.localScale);
                _to = Arr(V3(_args["scale"]));
                break;
            case "RotateTo":
            case "RotateAdd":
                Vector3 rot = _local ? tr.localEulerAngles : tr.eulerAngles;
                _from = Arr(rot);
                if (_kind == "RotateAdd")
                    _to = Arr(rot + V3(_args["amount"]));
                else
                {
                    // Each angle takes the shorter way round.
                    _to = Arr(V3(_args["rotation"]));
                    for (int i = 0; i < 3; i++)
                        _to[i] = _from[i] + ((_to[i] - _from[i]) % 360f + 540f) % 360f - 180f;
                }
                break;
            case "FadeTo":
                bool children = !(_args["includechildren"] is bool c) || c;
                var all = children ? GetComponentsInChildren<Component>(true) : GetComponents<Component>();
                _faded = Array.FindAll(all, x => x is Renderer || x is Graphic);
                _fadeFrom = Array.ConvertAll(_faded, x => GetAlpha(x));
                _from = new[] { _fadeFrom.Length > 0 ? _fadeFrom[0] : 1f };
                _to = new[] { (float)_args["alpha"] };
                break;
            case "ValueTo":
                _valueType = _args["from"].GetType();
                _from = Arr(_args["from"]);
                _to = Arr(_args["to"]);
                break;
        }
        if (_args["speed"] is float speed)
        {
            float sq = 0;
            for (int i = 0; i < _from.Length; i++)
                sq += (_to[i] - _from[i]) * (_to[i] - _from[i]);
            _time = sq == 0 ? 0 : (float)Math.Sqrt(sq) / speed;
        }
        else
            _time = _args["time"] is float time ? time : 1f;
    }

    private void Apply(float[] v)
    {
        Transform tr = transform;
        var vec = v.Length >= 3 ? new Vector3(v[0], v[1], v[2]) : Vector3.zero;
        switch (_kind)
        {
            case "MoveTo":
            case "MoveAdd":
            case "MoveBy":
                if (_local) tr.localPosition = vec; else tr.position = vec;
                break;
            case "ScaleTo":
                tr.localScale = vec;
                break;
            case "RotateTo":
            case "RotateAdd":
                if (_local) tr.localEulerAngles = vec; else tr.eulerAngles = vec;
                break;
            case "FadeTo":
                // Each renderer goes from its own start alpha to the target.
                float p = _to[0] == _from[0] ? 1f : (v[0] - _from[0]) / (_to[0] - _from[0]);
                for (int i = 0; i < _faded.Length; i++)
                    if (_faded[i] != null)
                        SetAlpha(_faded[i], _fadeFrom[i] + (_to[0] - _fadeFrom[i]) * p);
                break;
        }
        if (_args.ContainsKey("onupdate"))
            Call("onupdate", _kind == "ValueTo" ? Box(v) : _args["onupdateparams"]);
    }

    /// <summary>
    /// A callback given as a method-name string matches no case, so nothing is called. iTween
    /// instead sends that name as a message to the callback's target object.
    /// </summary>
    private void Call(string key, object param)
    {
        switch (_args[key])
        {
            case iTweenCallbackType cb: cb(param); break;
            case Action<object> action: action(param); break;
            case Delegate d: d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { param }); break;
        }
    }

    // Sprites and UI graphics fade their colour, other renderers (lines, meshes) their material's.
    private static float GetAlpha(Component c) =>
        c is SpriteRenderer sr ? sr.color.a : c is Graphic g ? g.color.a : ((Renderer)c).material?.color.a ?? 1f;

    private static void SetAlpha(Component c, float a)
    {
        if (c is SpriteRenderer sr)
            sr.color = WithAlpha(sr.color, a);
        else if (c is Graphic g)
            g.color = WithAlpha(g.color, a);
        else if (c is Renderer r && r.material != null)
            r.material.color = WithAlpha(r.material.color, a);
    }

    private static Color WithAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    private static Vector3 V3(object o) => o is Vector2 v2 ? (Vector3)v2 : (Vector3)o;

    private static float[] Arr(object o)
    {
        switch (o)
        {
            case float f: return new[] { f };
            case Vector2 v2: return new[] { v2.x, v2.y };
            case Vector3 v3: return new[] { v3.x, v3.y, v3.z };
            case Color c: return new[] { c.r, c.g, c.b, c.a };
            default: throw new ArgumentException("iTween: unsupported value " + o);
        }
    }

    private object Box(float[] v)
    {
        if (_valueType == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
        if (_valueType == typeof(Vector2)) return new Vector2(v[0], v[1]);
        if (_valueType == typeof(Color)) return new Color(v[0], v[1], v[2], v[3]);
        return v[0];
    }

    private static float Ease(object type, float t)
    {
        EaseType e = type is EaseType et ? et
            : type is string s ? (EaseType)Enum.Parse(typeof(EaseType), s, true) : EaseType.easeOutExpo;
        const float s1 = 1.70158f, s2 = s1 + 1f;
        switch (e)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
            case EaseType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case EaseType.easeInOutSine: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
            case EaseType.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
            case EaseType.easeInOutExpo:
                return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : 1f - (float)Math.Pow(2, 10 - 20 * t) / 2f;
            case EaseType.easeInBack: return t * t * (s2 * t - s1);
            case EaseType.easeOutBack: { float u = t - 1f; return 1f + u * u * (s2 * u + s1); }
            case EaseType.easeOutElastic:
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
            case EaseType.spring: return 1f - (float)(Math.Pow(1 - t, 4) * Math.Cos(t * Math.PI * 3));
            default: return t;
        }
    }
}
