/// <summary>
/// Text ids (TextContentMeta) of the like count titles, singular and plural.
/// </summary>
public enum TextContentType
{
    Praise = 11020,
    Praise2nd = 11490,
}
