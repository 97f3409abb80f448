/*
 * Presents one bubble: it picks the sprite from the bubble's type and color, toggles visibility,
 * and plays a pop when removed. Removal runs a grow-then-shrink iTween scale tween and, after the
 * same delay, places an effect object from the battle's removeEffectPool at the bubble's position.
 */
using UnityEngine;

public class BubbleBehaviour : MonoBehaviour
{
    SpriteRenderer _spriteRenderer;

    public AudioSource audioSource;

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        // Every bubble starts at Grid.defaultScale, which Remove also uses as the base for its
        // tween sizes.
        transform.localScale = Vector3.one * Grid.defaultScale;
    }
    
    public void SetTypeAndColor(LevelMeta.BubbleType type, LevelMeta.BubbleColor color)
    {
        // A gray tint from an earlier colorless setting is cleared first.
        _spriteRenderer.color = Color.white;
        if (type == LevelMeta.BubbleType.Normal)
        {
            if (color == LevelMeta.BubbleColor.Random)
            {
                // A colorless normal bubble keeps its current sprite and is only tinted gray.
                _spriteRenderer.color = Color.gray;
            }
            else
            {
                // Sprite names come from the enum's integer value; a color with value 3 looks up
                // NormalBubble3.
                var normalSpriteName = "NormalBubble" + ((int) color).ToString();
                _spriteRenderer.sprite = ResourceCarrier.GetSpriteByName(normalSpriteName);
            }
        }
        else if (Grid.IsSpecialBubbleType(type))
        {
            var specialSpriteName = "SpecialBubble" + ((int) type).ToString();
            _spriteRenderer.sprite = ResourceCarrier.GetSpriteByName(specialSpriteName);
        }
    }

    public void Hide()
    {
        _spriteRenderer.enabled = false;
    }

    public void Show()
    {
        _spriteRenderer.enabled = true;
    }

    public void Remove(float delay, CallFunctionUtils.CallFunction callback)
    {
        // After delay, scales to 110% over 0.1 s, then to 50% over another 0.1 s, then calls
        // callback, roughly delay + 0.2 s after this call; the bubble is left at half scale.
        iTween.ScaleTo(gameObject, iTween.Hash(
            "scale", Vector3.one * Grid.defaultScale * 1.1f,
            "time", 0.1f,
            "oncomplete", new iTween.iTweenCallbackType(param => {
                iTween.ScaleTo(gameObject, iTween.Hash(
                    "scale", Vector3.one * Grid.defaultScale * 0.5f,
                    "time", 0.1f,
                    "oncomplete", new iTween.iTweenCallbackType(param1 => {
                        if (callback != null) {
                            callback();
                        }
                    })
                ));
            }), "delay", delay
        ));
        
        // The effect appears when the tween starts, independently of the tween's completion.
        CallFunctionUtils.CallDelay(this, delay, () => {
            GameObject removeEffect = Singleton<Battle>.Instance.removeEffectPool.GetObj();
            removeEffect.SetActive(true);
            removeEffect.transform.position = transform.position;
        });
    }
    
}
