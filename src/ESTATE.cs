/// <summary>
/// NormalInfoBack.state of a reward claim: granted, or not ready yet.
/// </summary>
public enum ESTATE
{
    SUCCESS = 9527,
    FAIL = 9529,
}
