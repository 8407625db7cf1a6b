using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One message of the community chat board: the writer's photo, frame and name, and the text.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ChatCell : MonoBehaviour
{
    public RawImage rawPhoto;
    public RawImage rawFrame;
    public Text txtName;
    public Text txtChat;
    public Texture texPhoto;

    private ChatBean chat;

    public void Init(ChatBean chat)
    {
        this.chat = chat;
        txtName.text = chat.name;
        // The wire text is Base64; ChatText decodes it.
        txtChat.text = chat.ChatText;
        rawFrame.gameObject.SetActive(chat.frameId > 0);
        if (chat.frameId > 0)
        {
            rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(chat.frameId).FramePic, ".png");
        }
        // The default photo shows first, so a reused cell never shows the previous writer.
        rawPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(chat.head, rawPhoto.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });
    }
}
