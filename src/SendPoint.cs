/*
 * On Start, reports index to GuideMgr.SendPoint, once per object.
 */
using UnityEngine;

public class SendPoint : MonoBehaviour
{
    public int index;
    void Start()
    {
        GuideMgr.Instance.SendPoint(index);
    }
}
