/*
 * Hides m_Handle when its vertical position is unchanged across a 0.1 second sampling window, and
 * shows it when it has moved.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

[Hotfix (HotfixFlag.Stateless)]
public class HandleCtr : MonoBehaviour
{
    [SerializeField]
    private Transform m_Handle;

    float m_timer;
    float m_offsetTime;

    Vector3 FirstV3;
    Vector3 SecondV3;

    public HandleCtr ()
    {
        this.m_offsetTime = 0.1f;
    }

    void LateUpdate ()
    {
        // A zero timer marks the start of a window, so the first sample is taken then; the reset
        // at the end of each window makes the next frame take a fresh sample.
        if (m_timer <= 0f)
        {
            FirstV3 = m_Handle.position;
        }

        m_timer += Time.deltaTime;
        if (m_timer > m_offsetTime)
        {
            m_timer = 0f;
            SecondV3 = m_Handle.position;

            // Values are compared exactly, so any change in y counts as movement.
            if (FirstV3.y == SecondV3.y)
            {
                m_Handle.gameObject.SetActive (false);
            }
            else
            {
                m_Handle.gameObject.SetActive (true);
            }
        }
    }

}
