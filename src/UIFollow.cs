/*
 * Copies mainTf's world position onto this object every frame, after all Update calls.
 */
using UnityEngine;

public class UIFollow : MonoBehaviour
{
    [SerializeField]
    private Transform mainTf;

    private void LateUpdate()
    {
        transform.position = mainTf.position;
    }
}
