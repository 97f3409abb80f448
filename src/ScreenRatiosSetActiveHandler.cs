/*
 * Shows or hides its own GameObject according to the filter's result; activeOnFit chooses which
 * result keeps it active.
 */
using UnityEngine;

public class ScreenRatiosSetActiveHandler : ScreenRatiosHandler
{
    public bool activeOnFit = true;
    
    public override void OnFit()
    {
        gameObject.SetActive(activeOnFit);
    }

    public override void OnUnfit()
    {
        gameObject.SetActive(!activeOnFit);
    }
}
