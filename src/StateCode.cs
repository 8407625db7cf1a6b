/// <summary>
/// NormalInfoBack.state of a reward claim: granted, or not ready yet.
/// </summary>
public enum StateCode
{
    Succeed = 9527,
    Failed = 9529,
}
