/*
 * Tests the rules that need no device: the alarms file read and written through AlarmStorage, the
 * offset arithmetic and the SC bit format of DeviceCommandService, and the per-device calibration
 * record with its ID counter. Each test works in its own temporary folder, which Dispose removes.
 */
using ZilSistemi.Core.Services;
using ZilSistemi.UI;

namespace ZilSistemi.Tests
{
    /// <summary>
    /// The rules under the jobs: the alarms file, the calibration arithmetic and the calibration
    /// record.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ServiceTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void AlarmStorage_SavesAndLoadsADay_SundayKeeps23()
        {
            var storage = new AlarmStorage(Path.Combine(folder, "alarms.json"));
            // Bare slots at position 0,0 with no parent are enough for the store.
            var slots = Enumerable.Range(1, 24).Select(i => new AlarmSlot(i, 0, 0)).ToList();
            slots[4].Check.Checked = true;
            slots[4].Time.Value = DateTime.Today.AddHours(8).AddMinutes(30);
            slots[4].Duration.Text = "5";

            // The same rows are saved under Pazar and Salı, to compare a 23-row day with a 24-row
            // one.
            storage.SaveDay("Pazar", slots);
            storage.SaveDay("Salı", slots);

            // Pazar is index 1 and Salı is index 3 in the store.
            Assert.Equal(23, storage.LoadDayAsList(1).Count);
            Assert.Equal(24, storage.LoadDayAsList(3).Count);

            var loaded = Enumerable.Range(1, 24).Select(i => new AlarmSlot(i, 0, 0)).ToList();
            // Loading 23 stored rows into 24 slots still restores row 5.
            storage.LoadDay("Pazar", loaded);
            Assert.True(loaded[4].Check.Checked);
            Assert.Equal("08:30", loaded[4].Time.Value.ToString("HH:mm"));
            Assert.Equal("5", loaded[4].Duration.Text);
        }

        [Fact]
        public void AlarmStorage_MissingFileGives24EmptySlots()
        {
            // No file exists at this path, so loading falls back to a default day.
            var day = new AlarmStorage(Path.Combine(folder, "none.json")).LoadDayAsList(2);

            Assert.Equal(24, day.Count);
            Assert.All(day, a => Assert.False(a.Checked));
            Assert.Equal("Slot 24", day[23].Text);
        }

        [Fact]
        public void CalculateOffset_ScalesAndClamps()
        {
            var service = new DeviceCommandService(new PortManager(), "1");

            // Two seconds over 86400 gives 5, and the sign follows the first argument.
            Assert.Equal(5, service.CalculateOffset(2, 86400));
            Assert.Equal(-5, service.CalculateOffset(-2, 86400));
            // Large drifts are held to 63 and -64.
            Assert.Equal(63, service.CalculateOffset(1000, 86400));
            Assert.Equal(-64, service.CalculateOffset(-1000, 86400));
            // A zero second argument gives 0.
            Assert.Equal(0, service.CalculateOffset(30, 0));
        }

        [Fact]
        public void BuildSC_IsReadBackByParseCalibrationSeconds()
        {
            var service = new DeviceCommandService(new PortManager(), "1");

            // -1 is sent as the bits 01111111.
            Assert.Equal("%SC00101111111**", service.BuildSC(-1));
            foreach (int offset in new[] { -64, -1, 0, 5, 63 })
            {
                // "%SC001" is six characters long, so this takes exactly the eight bits, which are
                // then wrapped the way the StandIn answers SR.
                string bits = service.BuildSC(offset).Substring(6, 8);
                Assert.Equal(offset, service.ParseCalibrationSeconds($"%{bits}**"));
            }
            Assert.Equal("%SC00100111111**", service.BuildSC(200));
            // Four bits are too few and parse as 0, and so does an answer with no bit field at
            // all.
            Assert.Equal(0, service.ParseCalibrationSeconds("%0101**"));
            Assert.Equal(0, service.ParseCalibrationSeconds("$SR001**"));
        }

        [Fact]
        public void CalibrationStorage_IdsWrapAndDropTheReusedIdsData()
        {
            string file = Path.Combine(folder, "cal.json");
            // Seeds the counter at 100, with an old result stored for device 100.
            File.WriteAllText(file, "{\"NextId\":100,\"Devices\":{\"100\":{\"CalibrationResult\":\"eski\"}}}");
            var storage = new DeviceCalibrationStorage(file);

            Assert.Equal(100, storage.GetNextId());
            // Handing out 100 again clears the result left by the earlier device with that ID.
            Assert.Equal("", storage.GetCalibrationData(100).CalibrationResult);
            // After 100 the counter wraps to 1.
            Assert.Equal(1, storage.GetNextId());
            // A second instance on the same file continues at 2, so the counter is kept in the
            // file.
            Assert.Equal(2, new DeviceCalibrationStorage(file).GetNextId());
        }

        [Fact]
        public void CalibrationStorage_NewStartClearsTheResult_ResetClearsAll()
        {
            var storage = new DeviceCalibrationStorage(Path.Combine(folder, "cal.json"));
            storage.SaveCalibrationStart(7, new DateTime(2026, 1, 1));
            storage.SaveCalibrationResult(7, new DateTime(2026, 1, 15), "Cihaz 3 saniye ilerideydi, yavaşlatıldı.");

            // A second start on the same device resets the second reading and the result.
            storage.SaveCalibrationStart(7, new DateTime(2026, 2, 1));
            var data = storage.GetCalibrationData(7);
            Assert.Equal(new DateTime(2026, 2, 1), data.CalibrationStart);
            Assert.Equal(DateTime.MinValue, data.CalibrationSecond);
            Assert.Equal("", data.CalibrationResult);

            // A reset clears the start date as well.
            storage.ResetCalibration(7);
            Assert.Equal(DateTime.MinValue, storage.GetCalibrationData(7).CalibrationStart);
        }
    }
}
