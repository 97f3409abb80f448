/*
 * Base component whose OnDead, called by subclasses, may destroy the GameObject and then raises
 * onDeadEvent.
 */
using UnityEngine;
using UnityEngine.Events;

/**
 * 死亡的一切都应该继承这个 发送死亡通知
 */
public class DeadTrigger : MonoBehaviour
{
    public UnityEvent onDeadEvent;
    public bool destroyOnDead = true;
    protected virtual void OnDead()
    {
        // Destroy takes effect at the end of the frame, so the event below still fires.
        if (destroyOnDead) Destroy(this.gameObject);
        
        // 播放特效就不应该用事件
        onDeadEvent.Invoke();
    }
}
