/*
 * Controls a bird item on a grid cell. SetColor assigns matching sprites from inspector lists and
 * remembers the colour for choosing a Spine skin. Remove plays the local remove animation and
 * takes a Spine bird from a pool at the cell's world position. That bird pops in, waits, then
 * flies off-screen and is disabled back into its pool, while a pooled effect is placed at the same
 * spot. The fly timing overrides feed the base FlyToGrid. Light and Zoom only fire animator
 * triggers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Spine.Unity;

public class ExtraStuffBirdBehaviour : ExtraStuffFlyDropBehaviour
{
	[UnityEngine.SerializeField]
	private List<UnityEngine.Sprite> _birdSprites;

	[UnityEngine.SerializeField]
	private List<UnityEngine.Sprite> _birdZoomSprites;

	[UnityEngine.SerializeField]
	private List<UnityEngine.Sprite> _ringSprites;

	[UnityEngine.SerializeField]
	private UnityEngine.SpriteRenderer _spriteRenderer;

	[UnityEngine.SerializeField]
	private UnityEngine.SpriteRenderer _zoomBirdSpriteRenderer;

	[UnityEngine.SerializeField]
	private UnityEngine.SpriteRenderer _leftRingSpriteRenderer;

	[UnityEngine.SerializeField]
	private UnityEngine.SpriteRenderer _rightRingSpriteRenderer;

	private LevelMeta.BubbleColor _color;

    /// <summary>
    /// Spine skin names by colour, which must match the skeleton's skin names exactly. Remove looks
    /// up _color here, so a colour missing from this map throws.
    /// </summary>
    private static Dictionary<LevelMeta.BubbleColor, string> spineSkinNames = new Dictionary<LevelMeta.BubbleColor, string>()
    {
        {LevelMeta.BubbleColor.Blue, "bule"},
        {LevelMeta.BubbleColor.Green, "green"},
        {LevelMeta.BubbleColor.Red, "red"},
        {LevelMeta.BubbleColor.Yellow, "yellow"},
        {LevelMeta.BubbleColor.Purple, "pink"}
    };

    public override UnityEngine.Vector3 GetMidPos()
	{
		// Returns the zero vector, which the base FlyToGrid passes as the curve's control point.
		return default(UnityEngine.Vector3);
	}

	public override float GetFlyTime()
	{
		// Fly duration between 2 and 2.2 seconds.
		return 2f + UnityEngine.Random.value * 0.2f;
	}

	public override iTween.EaseType GetFlyEaseType()
	{
		return iTween.EaseType.easeInOutQuad;
	}

	public void SetColor(LevelMeta.BubbleColor color)
	{
		// Random only greys the current sprite, leaving _color and every sprite unchanged.
		if (color == LevelMeta.BubbleColor.Random)
		{
			this._spriteRenderer.color = UnityEngine.Color.gray;
			return;
		}
		this._color = color;
		// Sprite lists follow the colours' order from Red, as every colour list does.
		this._spriteRenderer.sprite = this._birdSprites[(int)color - 1];
		this._zoomBirdSpriteRenderer.sprite = this._birdZoomSprites[(int)color - 1];
		this._leftRingSpriteRenderer.sprite = this._ringSprites[(int)color - 1];
		this._rightRingSpriteRenderer.sprite = this._ringSprites[(int)color - 1];
	}

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		Grid grid = base.GetComponentInParent<Grid>();
		// The bird appears at the world position of the cell's logical slot, not wherever the grid
		// is mid-flight. The grid's fly tween is then stopped.
		UnityEngine.Vector2 renderPos = Grid.GetRenderPosFromLogicPos(grid.logicPos);
		UnityEngine.Vector3 cellWorldPos = Singleton<Battle>.Instance.bubbleBox.gridsContaner.TransformPoint(renderPos);
		iTween.StopByName(grid.gameObject, "fly");
		CallFunctionUtils.CallDelay(this, 0.5f, callback);
		Singleton<BattleUI>.Instance.RunBlackPanelFade(0.1f, 0f);
		this._animator.SetTrigger("remove");
		UnityEngine.GameObject bird = Singleton<Battle>.Instance.birdSpinePool.GetObj();
		bird.SetActive(true);
		// The bird starts at scale zero, so the 0.3 s spring scale to 0.5 makes it pop in.
		bird.transform.localScale = UnityEngine.Vector3.zero;
		bird.transform.position = cellWorldPos;
		SkeletonAnimation birdSpineAnimation = bird.GetComponent<SkeletonAnimation>();
		birdSpineAnimation.skeleton.SetSkin(spineSkinNames[this._color]);
		// On a random half of removals the skeleton is flipped and exits at x = 3; otherwise it is
		// unflipped and exits at x = -3.
		float exitX = -3f;
		if (UnityEngine.Random.value >= 0.5f)
		{
			birdSpineAnimation.skeleton.FlipX = true;
			exitX *= -1f;
		}
		else
		{
			birdSpineAnimation.skeleton.FlipX = false;
		}
		iTween.ScaleTo(bird, iTween.Hash(new object[]
			{
				"scale",
				UnityEngine.Vector3.one * 0.5f,
				"time",
				0.3f,
				"easetype",
				iTween.EaseType.spring,
				"oncomplete",
				new iTween.iTweenCallbackType((object param) => 
        {
					// After the pop-in the bird waits 0.5 s, then flies for 1 s along a sagging
					// curve while growing to 1.2.
					CallFunctionUtils.CallDelay(birdSpineAnimation, 0.5f, new CallFunctionUtils.CallFunction(() => 
					{
						UnityEngine.Vector3 startPos = bird.transform.position;
						UnityEngine.Vector3 exitPos = new UnityEngine.Vector3(exitX, bird.transform.position.y + UnityEngine.Random.value * 2f - 1f);
						UnityEngine.Vector3 controlPoint = UnityEngine.Vector3.Lerp(bird.transform.position, exitPos, 0.5f);
						controlPoint.x += (UnityEngine.Random.value * 2f - 1f) * 1f;
						controlPoint.y += -UnityEngine.Random.value;
						float moveTime = 1f;
						RotationHelper.iTweenRandomLerpMove(bird, startPos, exitPos, moveTime, iTween.EaseType.easeInQuad, new iTween.iTweenCallbackType((object param1) =>
						{
							// The bird is returned to its pool through its pool element rather
							// than being destroyed.
							bird.GetComponent<GameObjectPoolElement>().Disable();
						}), controlPoint, false, string.Empty);
						iTween.ScaleTo(bird, iTween.Hash(new object[]
						{
							"scale",
							UnityEngine.Vector3.one * 1.2f,
							"time",
							moveTime,
							"easetype",
							iTween.EaseType.easeInQuad
						}));
					}));
				})
			}));
		// The effect is taken from its pool and positioned here; its return to the pool is not
		// handled in this method.
		UnityEngine.GameObject removeEffect = Singleton<Battle>.Instance.birdRemoveEffectPool.GetObj();
		removeEffect.SetActive(true);
		removeEffect.transform.position = cellWorldPos;
	}

	public void OnBirdStateEnter(AnimatorStateInfo state)
	{
	}

	public void OnBirdStateExit(AnimatorStateInfo state)
	{
	}

	public void OnBirdStateUpdate(AnimatorStateInfo state)
	{
	}

	public void Light()
	{
		this._animator.SetTrigger("light");
	}

	public void Zoom()
	{
		this._animator.SetTrigger("zoom");
	}
}
