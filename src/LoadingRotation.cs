/*
 * Spins the object about its local z axis at m_Speed degrees per second, independent of frame
 * rate.
 */
using UnityEngine;
using XLua;

[ReflectionUse]
[Hotfix (HotfixFlag.Stateless)]
public class LoadingRotation : MonoBehaviour
{
    public float m_Speed;

    void Update ()
    {
        transform.localRotation = transform.localRotation * Quaternion.AngleAxis (Time.deltaTime * m_Speed, Vector3.forward);
    }
}
