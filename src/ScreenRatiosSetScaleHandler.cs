/*
 * Records a fit result and applies scaleOnFit in Start, so the scale changes only if OnFit arrives
 * before this component's Start.
 */
using UnityEngine;

public class ScreenRatiosSetScaleHandler : ScreenRatiosHandler
{
    public Vector3 scaleOnFit;

    private bool _fit = false;
    
    public override void OnFit()
    {
        _fit = true;
    }

    public override void OnUnfit()
    {
    }

    private void Start()
    {
        if (_fit) {
            transform.localScale = scaleOnFit;
        }
    }
}
