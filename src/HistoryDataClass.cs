/// <summary>
/// Wraps the account array, since JsonUtility parses only object roots.
/// </summary>
[System.Serializable]
public class HistoryDataClass{
	public AccountBean[] accountBeanList;
}
