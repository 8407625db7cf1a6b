using XLua;

/// <summary>
/// FAQ page ids for MainUI.ShowFaq; the pages themselves are TextFaqMeta rows.
/// </summary>
[ReflectionUse]
public class FAQMeta
{
    public static class PageType
    {
        // The works page; the other screens pass their ids (10001, 10201 ... 11601) as literals.
        public const int WORK_COMMIT = 10101;
    }
}
