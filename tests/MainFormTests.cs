/*
 * Drives the shown main window as a user would, setting slot controls and clicking its buttons,
 * then checks the slot rows and what the form's store holds. Each test builds its own form after
 * deleting the alarms file under the local application data folder, so no week saved earlier
 * carries over.
 */
using ZilSistemi;
using ZilSistemi.Core.Entities;

namespace ZilSistemi.Tests
{
    /// <summary>
    /// The calendar's jobs through the shown main window, as a user clicks them.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        private readonly MainForm form;

        public MainFormTests()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MW-220", "alarms.json");
            if (File.Exists(file)) File.Delete(file);
            form = new MainForm();
            form.Show();
        }

        public void Dispose() => form.Dispose();

        /// <summary>
        /// A whole day of 24 identical rows, for seeding the store directly.
        /// </summary>
        private static List<AlarmData> Day(bool on, int hour, int minute, string duration) =>
            Enumerable.Range(1, 24).Select(i => new AlarmData
            {
                Text = i.ToString(), Checked = on, Time = DateTime.Today.AddHours(hour).AddMinutes(minute), Duration = duration
            }).ToList();

        private void SetSlot(int index, int hour, int minute, string duration)
        {
            var slot = form.calendar.Slots[index];
            slot.Check.Checked = true;
            slot.Time.Value = DateTime.Today.AddHours(hour).AddMinutes(minute);
            slot.Duration.Text = duration;
        }

        private void AssertSlot(int index, bool on, string time, string duration)
        {
            var slot = form.calendar.Slots[index];
            Assert.Equal(on, slot.Check.Checked);
            Assert.Equal(time, slot.Time.Value.ToString("HH:mm"));
            Assert.Equal(duration, slot.Duration.Text);
        }

        [Fact]
        public void DayButton_SavesTheDayLeftAndLoadsTheChosenOne()
        {
            Assert.Equal(24, form.calendar.Slots.Count);
            // Index 3 is Salı in the store, so this is what the day button should load.
            form.storage.SaveDayByIndex(3, Day(true, 12, 15, "7"));
            // An unsaved edit on the day shown at start, which the store keeps as index 2.
            SetSlot(0, 8, 30, "5");

            // The click stores the shown rows before loading the new day; without that save, the
            // 08:30 edit would be lost.
            form.saliButon.PerformClick();

            Assert.Equal("Salı", form.currentDay);
            var monday = form.storage.LoadDayAsList(2);
            Assert.True(monday[0].Checked);
            Assert.Equal("08:30", monday[0].Time.ToString("HH:mm"));
            Assert.Equal("5", monday[0].Duration);
            AssertSlot(0, true, "12:15", "7");
        }

        [Fact]
        public void AlarmSlot_TickEnablesTheRowAndLeaveNormalisesTheDuration()
        {
            var slot = form.calendar.Slots[0];
            slot.Check.Checked = true;
            Assert.True(slot.Time.Enabled);
            Assert.True(slot.Duration.Enabled);

            // The duration box normalises its text when it loses focus, so focus moves to another
            // control after each edit; focus can only move on a shown form.
            slot.Duration.Focus();
            slot.Duration.Text = "150";
            form.calendar.Slots[1].Check.Focus();
            // Example: 150 is above the two-digit limit and is cut to 99.
            Assert.Equal("99", slot.Duration.Text);

            slot.Duration.Focus();
            slot.Duration.Text = "";
            form.calendar.Slots[1].Check.Focus();
            // An empty box falls back to 3 s, the slot's starting duration.
            Assert.Equal("3", slot.Duration.Text);

            slot.Check.Checked = false;
            Assert.False(slot.Time.Enabled);
            Assert.False(slot.Duration.Enabled);
        }

        [Fact]
        public void Sunday_HidesSlot24()
        {
            form.pazarButon.PerformClick();
            Assert.False(form.calendar.Slots[23].Check.Visible);
            Assert.True(form.calendar.Slots[22].Check.Visible);

            form.pazartesiButon.PerformClick();
            Assert.True(form.calendar.Slots[23].Check.Visible);
        }

        [Fact]
        public void RelayTime_StaysWithin1To30()
        {
            // From 3, two clicks reach 1 and the other three leave it there.
            for (int i = 0; i < 5; i++) form.azaltButon.PerformClick();
            Assert.Equal("1 sn", form.roleSureLabel.Text);

            // From 1, 29 clicks reach 30 and the rest leave it there.
            for (int i = 0; i < 40; i++) form.cogaltButon.PerformClick();
            Assert.Equal("30 sn", form.roleSureLabel.Text);
        }

        [Fact]
        public void TumunuSil_PutsEverySlotBack()
        {
            SetSlot(0, 8, 30, "5");
            SetSlot(23, 16, 45, "9");

            form.silButon.PerformClick();

            // DateTime.Today shows as 00:00, so every row matches a newly made slot.
            for (int i = 0; i < 24; i++) AssertSlot(i, false, "00:00", "3");
        }

        [Fact]
        public void FabrikaAyarlari_StoresAnEmptyWeek()
        {
            // Index 5 is seeded with every row on, so the reset has something to clear.
            form.storage.SaveDayByIndex(5, Day(true, 9, 0, "4"));
            SetSlot(2, 8, 30, "5");

            form.fabrikaButon.PerformClick();

            AssertSlot(2, false, "00:00", "3");
            for (int day = 1; day <= 7; day++)
            {
                var stored = form.storage.LoadDayAsList(day);
                // Index 1 holds 23 rows, because Sunday's slot 24 is not stored.
                Assert.Equal(day == 1 ? 23 : 24, stored.Count);
                Assert.All(stored, a => Assert.False(a.Checked));
            }
        }

        [Fact]
        public void PazartesidenAl_CopiesMondayIntoTheShownDay()
        {
            // Friday is shown first, so the copy lands on a day other than Monday.
            form.cumaButon.PerformClick();
            form.storage.SaveDayByIndex(2, Day(true, 7, 45, "4"));

            form.pazartesiAlButon.PerformClick();

            Assert.Equal("Cuma", form.currentDay);
            AssertSlot(0, true, "07:45", "4");
            // Row 24 stays visible and filled, because visibility follows Friday, not Monday.
            AssertSlot(23, true, "07:45", "4");
        }
    }
}
