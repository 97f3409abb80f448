using UnityEngine;

/// <summary>
/// Base of the one-per-scene components. Instance is the live one, set in Awake and cleared in
/// OnDestroy; it is null while none exists, and nothing is created on demand.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        Instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        // A newer instance may have taken over; only this one's own registration is cleared.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
