/// <summary>
/// A panel on MainUI's stack. Opening a panel calls SkipShow on it and SkipHide on the one below;
/// going back calls BackHide on the top panel and BackShow on the one below.
/// </summary>
public interface IPanelUIBase
{
    void SkipShow(bool isBack);
    void SkipHide();
    void BackShow(bool isBack);
    void BackHide();
}
