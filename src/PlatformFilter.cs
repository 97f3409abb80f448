/*
 * Sets the object active to isActive only on the chosen platform; elsewhere it is left as it is.
 */
using UnityEngine;

public class PlatformFilter : MonoBehaviour
{
    public bool isActive;
    public RuntimePlatform platform;

    void Start()
    {
        if(Application.platform == platform)
        {
            gameObject.SetActive(isActive);
        }
    }
}
