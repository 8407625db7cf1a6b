/// <summary>
/// SendError codes of a failed update check (unused 90x start-up codes).
/// </summary>
public enum ErrorCode
{
    NET_ERROR_UPDATE_FIRST = 905,
    NET_ERROR_UPDATE = 906,
}
