/// <summary>
/// DailyTaskMeta.Type values counted by PlayerData.TaskAddNum.
/// </summary>
public enum TaskDotEvent
{
    MailLike = 6,
}
