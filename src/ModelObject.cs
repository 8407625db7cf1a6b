/*
 * Adds a collider sized for a piece of furniture to this object and stores the slot and furniture
 * id it holds. Init looks up the furniture record. If the object has a mesh it gets a
 * MeshCollider; otherwise it gets a box sized from the record. Slot and id are stored last,
 * whether or not a record was found.
 */
using UnityEngine;
using XLua;

/// <summary>
/// 模型挂载组件
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ModelObject : MonoBehaviour
{

    /// <summary>
    /// 插槽id
    /// </summary>
    public int slot;

    /// <summary>
    /// 家具id
    /// </summary>
    public int id;

    /// <summary>
    /// 挂载模型
    /// </summary>
    public void Init(int slot, int id, bool isCollection = false)
    {
        var meta = FurnitureMeta.Get(id);

        // When isCollection is true, the FurnitureCareerMeta record replaces the FurnitureMeta one
        // in the same variable, so only one of the two records is used.
        if (isCollection)
        {
            meta = FurnitureCareerMeta.Get(id);
        }

        // When no record is found, no collider is added or changed, but slot and id are still
        // stored below.
        if (meta != null)
        {

            var mesh = gameObject.GetComponent<MeshFilter>();

            if (mesh != null)
            {
                var col = gameObject.GetComponent<MeshCollider>();
                // An existing MeshCollider is left as it is; sharedMesh is set only on a newly
                // added one.
                if (col == null)
                {
                    col = gameObject.AddComponent<MeshCollider>();
                    col.sharedMesh = mesh.mesh;
                }
            }
            else
            {
                var col = gameObject.GetComponent<BoxCollider>();
                if (col == null)
                {
                    col = gameObject.AddComponent<BoxCollider>();
                }

                // Unlike the mesh case, size and centre are applied to an existing BoxCollider
                // too.
                col.size = meta.FurnitureSize;
                // The centre is raised by half the height so the box rests on the object's origin.
                // For example, a height of 2 gives a centre y of 1, so the box spans y 0 to 2.
                col.center = new Vector3(0, meta.FurnitureSize.y * 0.5f, 0);
            }
        }

        this.slot = slot;
        this.id = id;
    }
}
