/*
 * Lets objects receive per-frame and fixed-step calls from one MonoBehaviour instead of their own
 * Update methods. Callbacks live in static multicast delegates, so all instances share one
 * subscription list, managed through static methods. Update and FixedUpdate invoke the whole chain
 * whenever it is non-empty. Destroying the manager clears both chains, so anything still scheduled
 * must subscribe again afterwards.
 */
using UnityEngine;

public interface IBaseSchedulable
{
    
}

public interface IUpdateSchedulable : IBaseSchedulable
{
    void ScheduledUpdate();
}

public interface IFixedUpdateSchedulable : IBaseSchedulable
{
    void ScheduledFixedUpdate();
}

public class UpdateManager : MonoBehaviour {
    
    private static CallFunctionUtils.CallFunction updateCallback; 
    private static CallFunctionUtils.CallFunction fixedUpdateCallback; 

    public static void ScheduleUpdate(IUpdateSchedulable behaviour) {
        updateCallback += behaviour.ScheduledUpdate;
    }
    public static void ScheduleUpdate(CallFunctionUtils.CallFunction callback) {
        updateCallback += callback;
    }
    public static void UnscheduleUpdate(IUpdateSchedulable behaviour) {
        // Unscheduling needs the same instance that was scheduled. Delegate removal drops the last
        // matching entry and does nothing if there is no match.
        updateCallback -= behaviour.ScheduledUpdate;
    }
    public static void UnscheduleUpdate(CallFunctionUtils.CallFunction callback) {
        updateCallback -= callback;
    }
    
    public static void ScheduleFixedUpdate(IFixedUpdateSchedulable behaviour) {
        fixedUpdateCallback += behaviour.ScheduledFixedUpdate;
    }
    public static void ScheduleFixedUpdate(CallFunctionUtils.CallFunction callback) {
        fixedUpdateCallback += callback;
    }
    public static void UnscheduleFixedUpdate(IFixedUpdateSchedulable behaviour) {
        fixedUpdateCallback -= behaviour.ScheduledFixedUpdate;
    }
    public static void UnscheduleFixedUpdate(CallFunctionUtils.CallFunction callback) {
        fixedUpdateCallback -= callback;
    }
    
    private void OnDestroy() {
        updateCallback = null;
        fixedUpdateCallback = null;
    }
    
    private void Update() {
        // The delegate becomes null once every subscriber is removed, so the call is guarded.
        if (updateCallback == null) {
            return;
        }
        updateCallback();
    }

    private void FixedUpdate() {
        if (fixedUpdateCallback == null) {
            return;
        }
        fixedUpdateCallback();
    }
}
