namespace ZilSistemi.Core.Entities
{
    /// <summary>
    /// The whole alarms file: each day name with its slots.
    /// </summary>
    public class WeeklyAlarms
    {
        public Dictionary<string, List<AlarmData>> Days { get; set; } = new();
    }
}
