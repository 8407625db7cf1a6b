/*
 * Sets the attached Text to the localized string for the serialized id on Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailText : MonoBehaviour
{
    [SerializeField]
    private int id;
    private void Start()
    {
        GetComponent<Text>().text = TextContentMeta.GetText(id);
    }
}
