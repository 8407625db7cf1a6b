/*
 * On start, sets this object's material render queue to a fixed value and logs the result.
 */
using UnityEngine;

public class ChangeRenderQueue : MonoBehaviour
{
    void Start()
    {
        Renderer r = GetComponent<Renderer>();
        if (r != null)
        {
            r.material.renderQueue = 2450;
            Debug.Log(r.material.renderQueue);
        }
    }

}
