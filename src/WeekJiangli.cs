/*
 * Shows weekly reward pictures on up to three RawImages. Each picture is fetched through
 * RemoteTextureManager under a name built as "week" + str + "_1", "_2" or "_3". When a picture
 * arrives, its callback hides the loadingGo entry at the same index and assigns the texture, so
 * loadingGo needs at least three entries in image order. OnDisable asks RemoteTextureManager to
 * cancel the tasks tied to the three images' GameObjects.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using XLua;
using UnityEngine.Events;
using UnityEngine.UI;


[ReflectionUse]
[Hotfix]
public class WeekJiangli : MonoBehaviour
{
    [SerializeField]
    private RawImage one;
    [SerializeField]
    private RawImage two;
    [SerializeField]
    private RawImage three;
    [SerializeField]
    private List<GameObject> loadingGo;
    public void WeekJiangliInit(string str, int type, int paihang, MailOfWeekly weekmail)
    {
        // Type 12 shows a single image chosen by paihang: 3 or less uses image one, 4 to 20 uses
        // image two, and above 20 uses image three. For example, paihang 15 shows only two and
        // requests "_2".
        if (type == 12)
        {
            if (paihang <= 3)
            {
                one.gameObject.SetActive(true);
                two.gameObject.SetActive(false);
                three.gameObject.SetActive(false);

                RemoteTextureManager.Instance.AddSystemPicTask("week" + str + "_1", one.gameObject, (x) =>
                {
                    loadingGo[0].SetActive(false);
                    one.texture = x;
                });
            }
            else if (paihang <= 20)
            {
                one.gameObject.SetActive(false);
                two.gameObject.SetActive(true);
                three.gameObject.SetActive(false);
                RemoteTextureManager.Instance.AddSystemPicTask("week" + str + "_2", two.gameObject, (Texture) =>
                {
                    loadingGo[1].SetActive(false);
                    two.texture = Texture;
                });
            }
            else
            {
                one.gameObject.SetActive(false);
                two.gameObject.SetActive(false);
                three.gameObject.SetActive(true);
                RemoteTextureManager.Instance.AddSystemPicTask("week" + str + "_3", three.gameObject, (Texture) =>
                {
                    loadingGo[2].SetActive(false);
                    three.texture = Texture;
                });
            }
        }
        else
        {
            // Any other type requests all three pictures without changing which images are active.
            // Image one is requested only when that field is set.
            if (one != null)
            {
                RemoteTextureManager.Instance.AddSystemPicTask("week" + str + "_1", one.gameObject, (x) =>
                {
                    loadingGo[0].SetActive(false);
                    one.texture = x;
                });
            }

            RemoteTextureManager.Instance.AddSystemPicTask("week" + str + "_2", two.gameObject, (Texture) =>
            {
                loadingGo[1].SetActive(false);
                two.texture = Texture;
            });
            RemoteTextureManager.Instance.AddSystemPicTask("week" + str + "_3", three.gameObject, (Texture) =>
            {
                loadingGo[2].SetActive(false);
                three.texture = Texture;
            });
        }
        
    }

    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(one.gameObject);
            RemoteTextureManager.Instance.CancelTask(two.gameObject);
            RemoteTextureManager.Instance.CancelTask(three.gameObject);
        }
    }
}
