/*
 * Marks a furniture slot and draws it as editor gizmos in the slot's local space: a wire box of
 * m_width × m_height × m_length standing on the origin, plus a half-size box pushed toward the
 * side named by m_align. Slots draw in green and blue, and OnDrawGizmosSelected redraws a selected
 * slot in red and yellow.
 */
using UnityEngine;
using XLua;

[Hotfix]
[ReflectionUse]
public class FurnitureSlot : MonoBehaviour
{
    public enum EAlignment
    {
        Center, //中心
		Right, //水平右
		RightFront, //右侧前面
		Front,//前面
		LeftFront,//左前面
		Left,//左边
		LeftBack,//左后面
		Back,//后面
		RightBack//右后面
    }

    public int m_index;//槽位的序号，配置表只配置部分槽位的序号，其他槽位的序号必须为-1

    public float m_width;//宽
    public float m_length;//长
    public float m_height = 3f;//高，原则上只需要编辑器里面往下压，现实里面的物件都要放置在地面的
    public EAlignment m_align;//对齐方式，家具对齐到目标的方式
    public bool NoShadow;
    public bool isFlip;

    void OnDrawGizmos()
    {
        draw(false);
    }

    void OnDrawGizmosSelected()
    {
        draw(true);
    }

    void draw(bool selected)
    {
        Gizmos.color = selected ? Color.red : Color.green;
        // Drawing through localToWorldMatrix makes the boxes follow the slot's position, rotation
        // and scale.
        Gizmos.matrix = transform.localToWorldMatrix;
        // Centring at half height puts the box's base on the origin; m_height 3 gives a centre at
        // y 1.5.
        Gizmos.DrawWireCube(new Vector3(0, m_height * 0.5f, 0), new Vector3(m_width, m_height, m_length));

        Gizmos.color = selected ? Color.yellow : Color.blue;
        // The marker is half the slot on each axis with its base also on the origin (centre y is a
        // quarter of the height). It shifts a quarter of the width or length, +x for Right and +z
        // for Front, so it fills that half: with m_width 2 a Right marker spans x 0 to 1. Center
        // leaves it in the middle.
        switch (m_align)
        {
            case EAlignment.Center:
                Gizmos.DrawWireCube(new Vector3(0, m_height * 0.5f * 0.5f, 0), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.Right:
                Gizmos.DrawWireCube(new Vector3(m_width * 0.5f * 0.5f, m_height * 0.5f * 0.5f, 0), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.RightFront:
                Gizmos.DrawWireCube(new Vector3(m_width * 0.5f * 0.5f, m_height * 0.5f * 0.5f, m_length * 0.5f * 0.5f), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.Front:
                Gizmos.DrawWireCube(new Vector3(0, m_height * 0.5f * 0.5f, m_length * 0.5f * 0.5f), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.LeftFront:
                Gizmos.DrawWireCube(new Vector3(-m_width * 0.5f * 0.5f, m_height * 0.5f * 0.5f, m_length * 0.5f * 0.5f), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.Left:
                Gizmos.DrawWireCube(new Vector3(-m_width * 0.5f * 0.5f, m_height * 0.5f * 0.5f, 0), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.LeftBack:
                Gizmos.DrawWireCube(new Vector3(-m_width * 0.5f * 0.5f, m_height * 0.5f * 0.5f, -m_length * 0.5f * 0.5f), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.Back:
                Gizmos.DrawWireCube(new Vector3(0, m_height * 0.5f * 0.5f, -m_length * 0.5f * 0.5f), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
            case EAlignment.RightBack:
                Gizmos.DrawWireCube(new Vector3(m_width * 0.5f * 0.5f, m_height * 0.5f * 0.5f, -m_length * 0.5f * 0.5f), new Vector3(m_width * 0.5f, m_height * 0.5f, m_length * 0.5f));
                break;
        }
    }
}
