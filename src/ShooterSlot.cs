/*
 * Positions one slot of the shooter on a circle of Battle.Instance.shooter.radius and animates it
 * when its queued shootable or index changes. Index 0 sits at 90 degrees at full scale, and
 * indices 1 and 2 sit at 330 and 210 degrees at 0.75 scale. Assigning bubble toggles the circle
 * marker and pops a Bubble in with an elastic scale tween. ExchangeTo snaps an empty slot to its
 * new index but tweens a filled one along the arc, then records the index. The static exchange
 * time is shared by every slot and is halved between EnterWinActionMode and ExitWinActionMode.
 */
using System;
using UnityEngine;


public class ShooterSlot : MonoBehaviour
{


    /// <summary>
    /// Duration in seconds of exchange tweens, shared by every slot; only the two win-action mode
    /// methods change it, to 0.15 and back to 0.3.
    /// </summary>
    private static float _kExchangeTime = 0.3f;

    private IShootable _bubble;

    /// <summary>
    /// True only while an exchange tween runs; the tween's completion delegate clears it, and the
    /// empty-slot branch never sets it.
    /// </summary>
    public bool isMoving = false;
    public GameObject circle;

    public int currentIndex;

    public IShootable bubble
    {
        get
        {
            return _bubble;
        }
        set
        {
            _bubble = value;
            if (_bubble == null)
            {
                circle.SetActive(false);
            }
            else
            {
                circle.SetActive(true);

                if (_bubble as Bubble != null)
                {
                    // The current scale is kept as the tween target before zeroing, so the slot
                    // grows back to whatever its index gave it, 1 or 0.75.
                    Vector3 scale = this.transform.localScale;
                    this.transform.localScale = Vector3.zero;

                    iTween.ScaleTo(this.gameObject, iTween.Hash(
                        "scale", scale,
                        "time", 0.6f,
                        "easetype", iTween.EaseType.easeOutElastic));
                }
                else
                {
                    // A shootable that is not a Bubble gets full scale with no animation, even in
                    // a back slot.
                    this.transform.localScale = Vector3.one;
                }
            }
        }
    }

    public void ResetTransform()
    {
        // Matches GetAngleInCircle: index 0 gives 90 degrees, 1 gives -30 (same as 330), 2 gives
        // -150 (same as 210).
        float angle = (90 - currentIndex * 120) * Mathf.Deg2Rad;
        this.transform.localPosition = new Vector3(Mathf.Cos(angle) * Battle.Instance.shooter.radius, Mathf.Sin(angle) * Battle.Instance.shooter.radius);

        if (currentIndex == 0)
        {
            this.transform.localScale = Vector3.one;
        }
        else
        {
            this.transform.localScale = Vector3.one * 0.75f;
        }
    }

    private static float GetAngleInCircle(int index)
    {
        switch (index)
        {
            case 0:
                return 90.0f;
            case 1:
                return 330.0f;
            case 2:
                return 210.0f;
            default:
                // An index outside 0 to 2 maps to 0 degrees.
                return 0.0f;
        }
    }

    public static void EnterWinActionMode()
    {
        ShooterSlot._kExchangeTime = 0.15f;
    }

    public static void ExitWinActionMode()
    {
        ShooterSlot._kExchangeTime = 0.3f;
    }


    public void ExchangeTo(int index, CallFunctionUtils.CallFunction callback)
    {
        float fromAngle = GetAngleInCircle(this.currentIndex);
        // The target is fromAngle plus the difference from RotationHelper.AngleDiff, so the arc
        // tween runs from the start angle by that difference instead of using the raw table value.
        float toAngle = RotationHelper.AngleDiff(GetAngleInCircle(index), fromAngle) + fromAngle;

        if (bubble == null)
        {
            this.transform.localPosition = new Vector3(
                Battle.Instance.shooter.radius * Mathf.Cos(toAngle * Mathf.Deg2Rad),
                Battle.Instance.shooter.radius * Mathf.Sin(toAngle * Mathf.Deg2Rad),
                0
            );

            // The callback is deferred to the next frame even though position and scale change at
            // once.
            CallFunctionUtils.CallNextFrame(this, callback);

            if (index == 0)
            {
                this.transform.localScale = Vector3.one;
            }
            else
            {
                this.transform.localScale = Vector3.one * 0.75f;
            }
        }
        else
        {
            isMoving = true;
            RotationHelper.iTweenMoveAroundCircle(this.gameObject, Battle.Instance.shooter.radius,
                   fromAngle, toAngle, ShooterSlot._kExchangeTime, iTween.EaseType.easeOutBack, delegate (System.Object param)
                   {
                       this.isMoving = false;

                       if (callback != null)
                       {
                           callback();
                       }
                   }
             , true);


            if (index == 0)
            {
                iTween.ScaleTo(this.gameObject, iTween.Hash(
                    "scale", Vector3.one,
                    "time", ShooterSlot._kExchangeTime));
            }
            else
            {
                iTween.ScaleTo(this.gameObject, iTween.Hash(
                    "scale", Vector3.one * 0.75f,
                    "time", ShooterSlot._kExchangeTime));
            }
        }
        // The index is updated immediately, before the tween ends, so a ResetTransform or
        // ExchangeTo during the tween works from the new index.
        currentIndex = index;
    }
}
