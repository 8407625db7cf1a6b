/*
 * Invisible UI graphic: it clears its mesh, so nothing is drawn, yet its rect still takes raycast
 * hits.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryClickSpace : MaskableGraphic{
    protected StoryClickSpace()
    {
        useLegacyMeshGeneration = false;
    }
    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        toFill.Clear();
    }
}
