/*
 * Keeps a week of alarm slots in one JSON file, whose WeeklyAlarms.Days map is keyed by day name.
 * It moves slots between that file and either AlarmSlot objects or plain AlarmData lists. Each
 * save reads the whole file, replaces one day's entry and rewrites the file. Loads either return
 * early or fall back to a blank 24-slot day when the file, the day or valid JSON is missing.
 */
using ZilSistemi.Core.Entities;
using ZilSistemi.UI;
using System.Text.Json;

namespace ZilSistemi.Core.Services
{
    public class AlarmStorage
    {
        /// <summary>
        /// Single JSON file shared by every load and save; each call reopens it, so nothing is
        /// cached between calls.
        /// </summary>
        private readonly string _filePath;

        public AlarmStorage(string filePath)
        {
            _filePath = filePath;
        }

        // Tek gün kaydet (WeeklyAlarms objesinde sadece o günü değiştir)
        public void SaveDay(string dayName, List<AlarmSlot> slots)
        {
            try
            {
                WeeklyAlarms weeklyAlarms;

                // Mevcut dosyayı oku (varsa)
                if (File.Exists(_filePath))
                {
                    // A file that cannot be read or parsed is not reported here: the save starts
                    // from a new WeeklyAlarms, so days stored only in that file are not carried
                    // into the rewritten one.
                    try
                    {
                        string existingJson = File.ReadAllText(_filePath);
                        weeklyAlarms = JsonSerializer.Deserialize<WeeklyAlarms>(existingJson) ?? new WeeklyAlarms();
                    }
                    catch
                    {
                        weeklyAlarms = new WeeklyAlarms();
                    }
                }
                else
                {
                    weeklyAlarms = new WeeklyAlarms();
                }

                // Günün slot listesini hazırla
                List<AlarmData> dayData = new();
                // Pazar keeps at most 23 slots and every other day 24. Given 24 slots for Pazar,
                // the loop stops after i = 22 and the 24th slot is dropped, while a day given 10
                // slots stores only those 10.
                int slotCount = dayName == "Pazar" ? 23 : 24;

                for (int i = 0; i < Math.Min(slots.Count, slotCount); i++)
                {
                    var slot = slots[i];
                    // Text is stored here, but LoadDay does not write it back into the slot.
                    dayData.Add(new AlarmData
                    {
                        Text = slot.Check.Text,
                        Checked = slot.Check.Checked,
                        Time = slot.Time.Value,
                        Duration = slot.Duration.Text
                    });
                }

                // Günü güncelle
                weeklyAlarms.Days[dayName] = dayData;

                // Kaydet
                string json = JsonSerializer.Serialize(weeklyAlarms, new JsonSerializerOptions { WriteIndented = true });
                // Rewrites the entire file with all days. Any I/O or serialization failure goes to
                // the catch below and is shown to the user rather than thrown.
                File.WriteAllText(_filePath, json);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Alarm kaydedilemedi: " + ex.Message, "Hata");
            }
        }


        // Tek gün yükle
        public void LoadDay(string dayName, List<AlarmSlot> slots)
        {
            // Every failure, including bad JSON or a value a slot rejects, is swallowed. Slots
            // filled before the failure keep their new values.
            try
            {
                // A missing file or missing day leaves the slots untouched, so they keep what they
                // held before.
                if (!File.Exists(_filePath))
                    return;

                string json = File.ReadAllText(_filePath);
                var weeklyAlarms = JsonSerializer.Deserialize<WeeklyAlarms>(json);

                if (weeklyAlarms?.Days.ContainsKey(dayName) != true)
                    return;

                var dayData = weeklyAlarms.Days[dayName];
                // Copies only as many entries as both lists have; for example, 23 stored entries
                // into 24 slots leaves the last slot as it was.
                int loadCount = Math.Min(slots.Count, dayData.Count);

                for (int i = 0; i < loadCount; i++)
                {
                    var data = dayData[i];
                    var slot = slots[i];
                    slot.Check.Checked = data.Checked;
                    slot.Time.Value = data.Time;
                    slot.Duration.Text = data.Duration;
                }
            }
            catch { }
        }

        
        // Gün sayısını gün adına çeviriyor.
        private static string GetDayName(int dayIndex)
        {
            // Index 1 is Pazar and 7 is Cumartesi, following the order of DayNames. Any other
            // value throws, and both callers catch it.
            if (dayIndex < 1 || dayIndex > 7)
                throw new ArgumentOutOfRangeException(nameof(dayIndex), "Gün değeri 1 7 arası olmalı.");

            return DayNames[dayIndex - 1];
        }

        // Gün dosyadan liste olarak okur doner.
        public List<AlarmData> LoadDayAsList(int dayIndex)
        {
            try
            {
                // An out-of-range index throws here and, like any read or parse failure, ends in a
                // blank day rather than an exception.
                string dayName = GetDayName(dayIndex);

                if (!File.Exists(_filePath))
                    return CreateEmptyDay();

                string json = File.ReadAllText(_filePath);
                var weeklyAlarms = JsonSerializer.Deserialize<WeeklyAlarms>(json);

                if (weeklyAlarms == null || !weeklyAlarms.Days.ContainsKey(dayName))
                    return CreateEmptyDay();

                // The stored list is returned as is, so its length may differ from 24; for
                // example, a Pazar saved through SaveDay has 23 entries.
                return weeklyAlarms.Days[dayName];
            }
            catch
            {
                return CreateEmptyDay();
            }
        }

        // gun stringe dusur ve kaydet
        public void SaveDayByIndex(int dayIndex, List<AlarmData> dayData)
        {
            try
            {
                // A bad index throws here and is reported through the message box below instead of
                // reaching the caller.
                string dayName = GetDayName(dayIndex);

                WeeklyAlarms weeklyAlarms;
                if (File.Exists(_filePath))
                {
                    try
                    {
                        string existingJson = File.ReadAllText(_filePath);
                        weeklyAlarms = JsonSerializer.Deserialize<WeeklyAlarms>(existingJson) ?? new WeeklyAlarms();
                    }
                    catch
                    {
                        weeklyAlarms = new WeeklyAlarms();
                    }
                }
                else
                {
                    weeklyAlarms = new WeeklyAlarms();
                }

                // The caller's list is stored whole, without the 23 or 24 slot cap that SaveDay
                // applies.
                weeklyAlarms.Days[dayName] = dayData;

                string json = JsonSerializer.Serialize(weeklyAlarms, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_filePath, json);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Alarm kaydedilemedi: " + ex.Message, "Hata");
            }
        }

        // static alanlar
        static List<AlarmData> CreateEmptyDay()
        {
            var list = new List<AlarmData>();
            // Builds 24 unchecked entries named Slot 1 to Slot 24, each at midnight of the current
            // day with duration 00.
            for (int i = 1; i <= 24; i++)
            {
                list.Add(new AlarmData
                {
                    Text = $"Slot {i}",
                    Checked = false,
                    Time = DateTime.Now.Date,
                    Duration = "00"
                });
            }
            return list;
        }

        private static readonly string[] DayNames =
        {
                "Pazar", "Pazartesi", "Salı", "Çarşamba",
                "Perşembe", "Cuma", "Cumartesi"
            };
    }
}
