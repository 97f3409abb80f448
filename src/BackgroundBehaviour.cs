/*
 * Stretches the background sprite to an x scale of 1.33 on any screen whose width/height ratio
 * differs from 9:16 by 0.01 or more; 9:16 screens keep the sprite's scale.
 */
using UnityEngine;

public class BackgroundBehaviour : MonoBehaviour
{
    public SpriteRenderer backgroundSprite;
    
    private void Awake()
    {
        float aspect = (float)Screen.width / Screen.height;
        if (Mathf.Abs(aspect - (9.0f / 16.0f)) < 0.01)
        {
            // do nothing
            
        }
        else
        {
            var scaleVector = backgroundSprite.transform.localScale;
            scaleVector.x = 1.33f;
            backgroundSprite.transform.localScale = scaleVector;
        }
    }
}
