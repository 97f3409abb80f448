/*
 * Decides once, in Awake, whether the screen's width/height ratio matches a list of target ratios.
 * It then calls OnFit or OnUnfit on every registered ScreenRatiosHandler, allowing a difference of
 * up to 0.01.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ScreenRatiosHandler : MonoBehaviour
{
    public abstract void OnUnfit();
    public abstract void OnFit();
}

public class ScreenRatiosFilter : MonoBehaviour
{
    public enum FitType
    {
        /// <summary>
        /// Everyone fits only when every listed ratio matches; Anyone fits when at least one does.
        /// </summary>
        Everyone, Anyone,
    }
    
    public List<Vector2> ratios;
    public FitType fitType;
    public List<ScreenRatiosHandler> hanlders;
    
    void Fit ()
    {
        foreach (var item in hanlders) {
            item.OnFit();
        }
    }
    void Unfit() {
        foreach (var item in hanlders) {
            item.OnUnfit();
        }
    }
    
    private void Awake()
    {
        Debug.Log("Screen.width = " + Screen.width);
        Debug.Log("Screen.height = " + Screen.height);
        foreach (var ratioInScreenWH in ratios)
        {
            // A 1080x1920 screen gives 0.5625, which matches a (9, 16) entry.
            var isMatch = Mathf.Abs((float)Screen.width / Screen.height - ratioInScreenWH.x / ratioInScreenWH.y) <= 0.01;
            if (isMatch) {
                if (fitType == FitType.Anyone) {
                    Fit();
                    return;
                }
            }
            else {
                if (fitType == FitType.Everyone) {
                    Unfit();
                    return;
                }
            }
        }
        // Reached only without an early return: for Everyone all ratios matched, for Anyone none
        // did. An empty list therefore fits Everyone and unfits Anyone.
        if (fitType == FitType.Everyone) {
            Fit();
        }
        else if (fitType == FitType.Anyone) {
            Unfit();
        }
    }
}
