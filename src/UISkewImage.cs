/*
 * Draws the image as one quad built from the rect's four corners, each shifted by its serialized
 * offset. Each property setter calls SetVerticesDirty so a change rebuilds the mesh. Every vertex
 * takes the Image colour.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// An Image whose four quad corners are each moved by an offset, giving the slanted mission tiles
/// of the main screen's carousel (ScrewImageMgr).
/// </summary>
[Hotfix]
[ReflectionUse]
public class UISkewImage : Image
{
    [SerializeField] private Vector3 offsetLeftTop;
    [SerializeField] private Vector3 offsetRightTop;
    [SerializeField] private Vector3 offsetLeftButtom;
    [SerializeField] private Vector3 offsetRightButtom;

    public Vector3 OffsetLeftTop { get { return offsetLeftTop; } set { offsetLeftTop = value; SetVerticesDirty(); } }
    public Vector3 OffsetRightTop { get { return offsetRightTop; } set { offsetRightTop = value; SetVerticesDirty(); } }
    public Vector3 OffsetLeftButtom { get { return offsetLeftButtom; } set { offsetLeftButtom = value; SetVerticesDirty(); } }
    public Vector3 OffsetRightButtom { get { return offsetRightButtom; } set { offsetRightButtom = value; SetVerticesDirty(); } }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clear drops the mesh the base Image would have built, so only this quad is drawn.
        vh.Clear();
        Rect r = rectTransform.rect;
        UIVertex v = UIVertex.simpleVert;
        v.color = color;
        // The vertices are added in the order bottom-left 0, top-left 1, top-right 2, bottom-right
        // 3. The triangles below rely on these indexes.
        v.position = new Vector3(r.xMin, r.yMin) + offsetLeftButtom; vh.AddVert(v);
        v.position = new Vector3(r.xMin, r.yMax) + offsetLeftTop; vh.AddVert(v);
        v.position = new Vector3(r.xMax, r.yMax) + offsetRightTop; vh.AddVert(v);
        v.position = new Vector3(r.xMax, r.yMin) + offsetRightButtom; vh.AddVert(v);
        // Triangles 0-1-2 and 2-3-0 share the diagonal from 0 to 2 and together cover the quad.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }
}
