/*
 * Sets the camera's orthographic size to sizeOnFit when the ratio fits and leaves it unchanged
 * otherwise.
 */
using UnityEngine;

public class ScreenRatiosSetCameraSizeHandler : ScreenRatiosHandler
{
    public Camera camera;
    public float sizeOnFit;
    public override void OnFit()
    {
        camera.orthographicSize = sizeOnFit;
    }

    public override void OnUnfit()
    {
        
    }
}
