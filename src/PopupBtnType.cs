/// <summary>
/// Button text ids (TextContentMeta) of the common popup; Null is no text.
/// </summary>
public static class PopupBtnType
{
    public const int Null = 0;
    public const int Confirm = 12001;
    public const int OK = 12011;
}
