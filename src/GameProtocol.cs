/// <summary>
/// Numbers of the tracking messages sent through NetWork.SendMsg.
/// </summary>
public class GameProtocol
{
    public enum Action
    {
        FirstClick = 1,
    }
}
