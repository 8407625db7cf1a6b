/*
 * A graphic that fills its own rect except for a hole over target. The mesh is a frame of eight
 * triangles between the outer rect and the target's bounds in local space. Raycasts inside the
 * hole are rejected, so clicks pass through to what lies beneath. Update recomputes the target
 * bounds every frame, and _SetTarget rebuilds the mesh only when they change. Without a target, or
 * when both bounds are zero, a plain full rect is drawn instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutMask : MaskableGraphic, ICanvasRaycastFilter
{
    public RectTransform target;

    private Vector3 targetMin = Vector3.zero;
    private Vector3 targetMax = Vector3.zero;

    /// <summary>
    /// Guards RefreshView; SetTarget and Update both set it to true right before calling.
    /// </summary>
    private bool canRefresh = true;

    public void SetTarget(RectTransform target)
    {
        this.canRefresh = true;
        this.target = target;
        RefreshView();
    }

    private void _SetTarget(Vector3 tarMin, Vector3 tarMax)
    {
        // Skipping unchanged bounds avoids dirtying and rebuilding the mesh every frame from
        // Update.
        if (tarMin == this.targetMin && tarMax == this.targetMax)
        {
            return;
        }
        this.targetMin = tarMin;
        this.targetMax = tarMax;
        this.SetAllDirty();
    }

    private void RefreshView()
    {
        if (!this.canRefresh)
        {
            return;
        }
        this.canRefresh = false;
        if (null == this.target)
        {
            // Zero bounds make OnPopulateMesh fall back to the plain rect with no hole.
            _SetTarget(Vector3.zero, Vector3.zero);
            this.SetAllDirty();
        }
        else
        {
            // Bounds are measured relative to this transform, which is the same local space as the
            // mesh vertices.
            Bounds bound = RectTransformUtility.CalculateRelativeRectTransformBounds(this.transform, this.target);
            _SetTarget(bound.min, bound.max);
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Zero bounds mean no hole. A target whose bounds are exactly zero also ends up here.
        if (this.targetMin == Vector3.zero && this.targetMax == Vector3.zero)
        {
            base.OnPopulateMesh(vh);
            return;
        }
        vh.Clear();
        UIVertex tmpUIV = UIVertex.simpleVert;
        tmpUIV.color = this.color;

        Vector2 thsPiv = rectTransform.pivot;
        Rect thsRect = rectTransform.rect;

        // Outer corners are taken from the pivot. Width 100 with pivot x 0.5 gives minX -50 and
        // maxX 50; pivot x 0 gives 0 and 100.
        float minX = -thsPiv.x * thsRect.width;
        float minY = -thsPiv.y * thsRect.height;
        float maxX = (1f - thsPiv.x) * thsRect.width;
        float maxY = (1f - thsPiv.y) * thsRect.height;

        // Vertices 0 to 3 are the outer corners and 4 to 7 the inner ones, each set in the order
        // top-left, top-right, bottom-right, bottom-left.
        tmpUIV.position = new Vector3(minX, maxY);
        vh.AddVert(tmpUIV);
        tmpUIV.position = new Vector3(maxX, maxY);
        vh.AddVert(tmpUIV);
        tmpUIV.position = new Vector3(maxX, minY);
        vh.AddVert(tmpUIV);
        tmpUIV.position = new Vector3(minX, minY);
        vh.AddVert(tmpUIV);

        tmpUIV.position = new Vector3(this.targetMin.x, this.targetMax.y);
        vh.AddVert(tmpUIV);
        tmpUIV.position = new Vector3(this.targetMax.x, this.targetMax.y);
        vh.AddVert(tmpUIV);
        tmpUIV.position = new Vector3(this.targetMax.x, this.targetMin.y);
        vh.AddVert(tmpUIV);
        tmpUIV.position = new Vector3(this.targetMin.x, this.targetMin.y);
        vh.AddVert(tmpUIV);

        // Each side joins an inner edge to the matching outer edge with two triangles (the top
        // uses 4,0,1 and 4,1,5). The inner quad gets no triangles, which leaves the hole empty.
        vh.AddTriangle(4, 0, 1);
        vh.AddTriangle(4, 1, 5);
        vh.AddTriangle(5, 1, 2);
        vh.AddTriangle(5, 2, 6);
        vh.AddTriangle(6, 2, 3);
        vh.AddTriangle(6, 3, 7);
        vh.AddTriangle(7, 3, 0);
        vh.AddTriangle(7, 0, 4);
    }

    bool ICanvasRaycastFilter.IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
    {
        if (null == this.target)
        {
            return true;
        }
        // Returns false inside the target rect so the raycast goes through the hole, and true
        // elsewhere so the mask catches it.
        bool includeTrue = !RectTransformUtility.RectangleContainsScreenPoint(this.target, screenPos, eventCamera);
        return includeTrue;
    }

    void Update()
    {
        // Forces a recheck every frame so the hole follows a target that moves or resizes.
        canRefresh = true;
        RefreshView();
    }
}
