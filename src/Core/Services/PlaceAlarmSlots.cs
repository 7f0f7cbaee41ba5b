using ZilSistemi.UI;

namespace ZilSistemi.Core.Services
{
    /// <summary>
    /// The calendar's alarm rows, in columns of six between the day buttons and the bottom row of
    /// buttons.
    /// </summary>
    public class PlaceAlarmSlots
    {
        public List<AlarmSlot> Slots { get; } = new List<AlarmSlot>();

        public void CreateSlots(Control parent, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var slot = new AlarmSlot(i + 1, 20 + (i / 6) * 155, 75 + (i % 6) * 50);
                slot.AddToForm(parent);
                Slots.Add(slot);
            }
        }

        /// <summary>
        /// Sunday has 23 slots, because its slot 24 holds the device ID.
        /// </summary>
        public void AdjustSlotsForDay(string dayName)
        {
            for (int i = 0; i < Slots.Count; i++)
                Slots[i].SetVisible(!(dayName == "Pazar" && i == 23));
        }
    }
}
