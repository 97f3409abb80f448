using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Angle maths in degrees (0 along +x, 90 straight up), curved and circular iTween moves, and
/// one-shot sounds.
/// </summary>
public static class RotationHelper
{
    private static List<AudioSource> _audioSources = new List<AudioSource>();

    /// <summary>
    /// Plays the clip on an idle source of its own on target, added when none is free, and
    /// returns it so that the caller can change its volume or loop it.
    /// </summary>
    public static AudioSource PlayAudio(GameObject target, AudioClip clip)
    {
        _audioSources.RemoveAll(s => s == null);
        AudioSource source = _audioSources.Find(s => s.gameObject == target && !s.isPlaying);
        if (source == null)
        {
            source = target.AddComponent<AudioSource>();
            source.playOnAwake = false;
            _audioSources.Add(source);
        }
        source.clip = clip;
        source.loop = false;
        source.volume = 1f;
        source.Play();
        return source;
    }

    /// <summary>
    /// The direction's angle in (-180, 180].
    /// </summary>
    public static float Vector2AngleInDegree(Vector2 v)
    {
        return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
    }

    public static Vector2 AngleInDegree2Vector(float angle)
    {
        return new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
    }

    /// <summary>
    /// The shortest turn from b to a, in (-180, 180]; e.g. AngleDiff(330, 90) is -120.
    /// </summary>
    public static float AngleDiff(float a, float b)
    {
        float diff = (a - b) % 360f;
        if (diff > 180f)
        {
            diff -= 360f;
        }
        else if (diff <= -180f)
        {
            diff += 360f;
        }
        return diff;
    }

    /// <summary>
    /// Moves obj from from to to along a curve bent towards midPos; without one, the midpoint of
    /// the way is shifted by up to one unit sideways and down. The tween carries name, so that
    /// iTween.StopByName stops it, and calls oncomplete at the end.
    /// </summary>
    public static void iTweenRandomLerpMove(GameObject obj, Vector3 from, Vector3 to, float time, iTween.EaseType easeType,
        iTween.iTweenCallbackType oncomplete, Vector3? midPos = null, bool isLocal = false, string name = "")
    {
        Vector3 mid = midPos ?? Vector3.Lerp(from, to, 0.5f) + new Vector3(Random.value * 2f - 1f, -Random.value, 0f);
        Transform transform = obj.transform;
        iTween.ValueTo(obj, iTween.Hash(
            "name", name,
            "from", 0f,
            "to", 1f,
            "time", time,
            "easetype", easeType,
            "onupdate", (iTween.iTweenCallbackType)((object value) =>
            {
                // A quadratic Bezier curve with mid as its control point.
                float t = (float)value;
                Vector3 position = (1 - t) * (1 - t) * from + 2 * (1 - t) * t * mid + t * t * to;
                if (isLocal)
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
            }),
            "oncomplete", oncomplete));
    }

    /// <summary>
    /// Turns obj around its parent's origin (isLocal) or the world's origin at the given radius,
    /// tweening the angle from fromAngle to toAngle, and calls oncomplete at the end.
    /// </summary>
    public static void iTweenMoveAroundCircle(GameObject obj, float radius, float fromAngle, float toAngle, float time,
        iTween.EaseType easeType, iTween.iTweenCallbackType oncomplete, bool isLocal)
    {
        Transform transform = obj.transform;
        iTween.ValueTo(obj, iTween.Hash(
            "from", fromAngle,
            "to", toAngle,
            "time", time,
            "easetype", easeType,
            "onupdate", (iTween.iTweenCallbackType)((object value) =>
            {
                Vector3 position = AngleInDegree2Vector((float)value) * radius;
                if (isLocal)
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
            }),
            "oncomplete", oncomplete));
    }
}
