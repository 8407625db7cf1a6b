/// <summary>
/// Index of a background track in MusicTool.audioList.
/// </summary>
public enum MusicType
{
}
