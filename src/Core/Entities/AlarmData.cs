namespace ZilSistemi.Core.Entities
{
    /// <summary>
    /// One stored alarm slot: on/off, time of day and duration in seconds as typed.
    /// </summary>
    public class AlarmData
    {
        public string Text { get; set; } = "";
        public bool Checked { get; set; }
        public DateTime Time { get; set; }
        public string Duration { get; set; } = "3";
    }
}
