/*
 * Sets the CanvasScaler's width/height match to matchOnFit when the ratio fits; an unfit result
 * changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenRatiosSetCanvasMatchHandler : ScreenRatiosHandler
{
    public float matchOnFit;
    public CanvasScaler scaler;
    public override void OnFit()
    {
        scaler.matchWidthOrHeight = matchOnFit;
    }

    public override void OnUnfit()
    {
        
    }
}
