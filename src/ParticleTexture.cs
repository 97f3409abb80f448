/*
 * Puts particelTexture on the particle renderer's material. OnValidate sets it on the shared
 * material when the field changes in the Inspector. Start uses renderer.material, which gives this
 * renderer its own copy at runtime.
 */
using UnityEngine;

public class ParticleTexture : MonoBehaviour 
{ 
    public Texture particelTexture;

    void OnValidate()
    {
        if (!particelTexture) return;

        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
        if(particle)
        {
            Renderer particleRenderer = particle.GetComponent<Renderer>();
            particleRenderer.sharedMaterial.mainTexture = particelTexture;
        }
    }

    void Start()
    {
        if (!particelTexture) return;

        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
        if (particle)
        {
            Renderer particleRenderer = particle.GetComponent<Renderer>();
            particleRenderer.material.mainTexture = particelTexture;
        }
    }
}
