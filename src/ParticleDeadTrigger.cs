/*
 * Calls OnDead on each LateUpdate in which no particle system is alive. It checks the object's own
 * system together with its children, or, if it has none, every active system below it. With no
 * systems at all, OnDead is called immediately.
 */
using UnityEngine;

public class ParticleDeadTrigger : DeadTrigger
{
    void LateUpdate()
    {
        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();

        if(particle != null)
        {
            if(!particle.IsAlive(true))
            {
                OnDead();
            }
        }
        else
        {
            ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach(ParticleSystem p in particles)
            {
                if(p.IsAlive(true))
                {
                    return;
                }
            }
            OnDead();
        }
         
        
    }
}
