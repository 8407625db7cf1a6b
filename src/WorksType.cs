/// <summary>
/// info_ids values of the lists of a work.
/// </summary>
public enum WorksType
{
    athActivity = 7,
}
