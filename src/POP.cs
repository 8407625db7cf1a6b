/// <summary>
/// Button text ids (TextContentMeta) of the common popup.
/// </summary>
public enum POP
{
    CANCEL = 12002,
}
