/*
 * Exposes a RawImage field for assignment, and Start has no body.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CoverMgr : MonoBehaviour
{
    public RawImage rimCover;

    void Start()
    {
    }

}
