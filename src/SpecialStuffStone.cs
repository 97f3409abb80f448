/*
 * Special for stone bubbles: on removal it plays a pooled effect at its grid's world position, it
 * does nothing on drop, and Awake sets a static flag marking stones present this level.
 */
using UnityEngine;


public class SpecialStuffStone : SpecialStuff
{

    public static bool existsThisLevel = false;

    private void Awake()
    {
        existsThisLevel = true;
    }

    public override void OnBubbleRemoved()
    {
        GameObject obj = Battle.Instance.stoneRemoveEffectPool.GetObj();
        obj.SetActive(true);

        Vector2 renderPos = Grid.GetRenderPosFromLogicPos(this.bubble.grid.logicPos);
        Vector3 worldPos = Battle.Instance.bubbleBox.gridsContaner.TransformPoint(renderPos);
        obj.transform.position = worldPos;
    }

    public override void OnBubbleDroped()
    {
    }
}
