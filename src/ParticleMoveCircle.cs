/*
 * While enabled and registered with UpdateManager, moves the object around a circle of radius
 * raduis in its parent's XY plane.
 */
using UnityEngine;

public class ParticleMoveCircle : MonoBehaviour, IUpdateSchedulable
{
    private float _currentAngle = 0;

    public float raduis = 1f;
    public float angleSpeed = 120f;

    void OnEnable()
    {
        UpdateManager.ScheduleUpdate(this);
    }

    void OnDisable()
    {
        UpdateManager.UnscheduleUpdate(this);
    }

    public void ScheduledUpdate()
    {
        // angleSpeed is in degrees per second, so 120 completes a lap every 3 seconds.
        _currentAngle += angleSpeed * Time.deltaTime;

        transform.localPosition = new Vector3(Mathf.Cos(_currentAngle * Mathf.Deg2Rad) * raduis, Mathf.Sin(_currentAngle * Mathf.Deg2Rad) * raduis, 0);
    }
}
