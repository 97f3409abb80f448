/*
 * A Graphic that emits an empty mesh and ignores dirty marks, so it can receive UI raycasts
 * without rendering anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class NonDrawingGraphic : Graphic {
    public override void SetMaterialDirty() { return; }
    public override void SetVerticesDirty() { return; }
    
    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        return;
    }
}
