/*
 * Runs the device commands end to end against the StandIn controller reached over a pty, with one
 * StandIn shared by every test of a class through the fixture. DeviceTests covers ping, clock,
 * relay, the alarm week and calibration. DeviceIdTests needs a StandIn that has never been given
 * an ID. PortSelectionTests drives the same path through the main window's port combo box. Each
 * DeviceTests instance gets its own temporary folder for its JSON stores, and Dispose removes it.
 */
using System.ComponentModel;
using System.Diagnostics;
using ZilSistemi.Core.Entities;
using ZilSistemi.Core.Services;

namespace ZilSistemi.Tests
{
    /// <summary>
    /// The device jobs through DeviceCommandService and PortManager against the stand-in.
    /// </summary>
    public class DeviceTests : IClassFixture<StandIn>, IDisposable
    {
        private readonly StandIn device;
        private readonly DeviceCommandService service;
        /// <summary>
        /// A fresh random folder per test, so stores from different tests never share a file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DeviceTests(StandIn device)
        {
            this.device = device;
            service = new DeviceCommandService(device.Manager, device.Port);
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Cancellation support must be on, otherwise CancelAsync throws.
        /// </summary>
        private static BackgroundWorker Worker() => new BackgroundWorker { WorkerSupportsCancellation = true };

        [Fact]
        public void Ping_AnswersOnlyWhereTheDeviceIs()
        {
            Assert.True(service.PingDevice());

            var watch = Stopwatch.StartNew();
            // The path names nothing, so opening fails at once and PortManager returns "" instead
            // of waiting for a timeout; the one-second bound checks this.
            Assert.False(new DeviceCommandService(new PortManager(), Path.Combine(folder, "none")).PingDevice());
            Assert.True(watch.ElapsedMilliseconds < 1000);
        }

        [Fact]
        public void DeviceTime_IsSentAndReadBack()
        {
            Assert.True(service.SetDeviceTime(DateTime.Now));

            var deviceTime = service.GetDeviceTime();
            Assert.NotNull(deviceTime);
            // The StandIn starts without a drift argument, so only the transfer delay separates
            // the two clocks.
            Assert.True(Math.Abs((deviceTime.Value - DateTime.Now).TotalSeconds) < 3);
        }

        [Fact]
        public void Relay_IsTriggered()
        {
            Assert.True(service.TriggerRelay(5));
        }

        [Fact]
        public void Alarms_SentAndReadBack_MatchTheStorage()
        {
            var sent = new AlarmStorage(Path.Combine(folder, "sent.json"));
            // Every field fits the two-digit frames: hours 0..23, minutes 0..59, durations 1..99.
            // Example: on day 1, slot 2 is on, at 03:15, for 12 s.
            for (int day = 1; day <= 7; day++)
                sent.SaveDayByIndex(day, Enumerable.Range(1, 24).Select(i => new AlarmData
                {
                    Text = $"Slot {i}",
                    Checked = (i + day) % 3 == 0,
                    Time = new DateTime(2000, 1, 1, (i + day) % 24, (i * 7 + day) % 60, 0),
                    Duration = ((i * 5 + day) % 99 + 1).ToString()
                }).ToList());
            var read = new AlarmStorage(Path.Combine(folder, "read.json"));

            Assert.True(service.SendAllAlarms(sent, Worker(), new DoWorkEventArgs(null)));
            Assert.True(service.ReadAllAlarms(read, Worker(), new DoWorkEventArgs(null)));

            for (int day = 1; day <= 7; day++)
            {
                var expected = sent.LoadDayAsList(day);
                var actual = read.LoadDayAsList(day);
                // Day 1 reads back 23 rows, as the store keeps for Sunday.
                Assert.Equal(day == 1 ? 23 : 24, actual.Count);
                for (int i = 0; i < actual.Count; i++)
                {
                    Assert.Equal(expected[i].Checked, actual[i].Checked);
                    // Only the hour and minute travel to the device, so the date is left out of
                    // the comparison.
                    Assert.Equal(expected[i].Time.ToString("HH:mm"), actual[i].Time.ToString("HH:mm"));
                    Assert.Equal(expected[i].Duration, actual[i].Duration);
                }
            }
        }

        [Fact]
        public void Alarms_CancelledRunStops()
        {
            var worker = Worker();
            // Cancelled before the call, so the send must give up and mark the event args as
            // cancelled.
            worker.CancelAsync();
            var e = new DoWorkEventArgs(null);

            Assert.False(service.SendAllAlarms(new AlarmStorage(Path.Combine(folder, "a.json")), worker, e));
            Assert.True(e.Cancel);
        }

        [Fact]
        public void Calibration_IsSentReadBackAndReset()
        {
            // -5 goes out as eight bits with SC and comes back unchanged in the StandIn's SR
            // answer.
            Assert.True(service.SendCalibrationCommand(service.BuildSC(-5)));
            Assert.Equal(-5, service.ParseCalibrationSeconds(service.ReadCalibrationCommand()));

            // The StandIn's OR command sets every bit to zero, and that parses as 0.
            Assert.True(service.ResetCalibrationCommand());
            Assert.Equal(0, service.ParseCalibrationSeconds(service.ReadCalibrationCommand()));
        }
    }

    /// <summary>
    /// The device ID in Sunday slot 24, on a fresh stand-in.
    /// </summary>
    public class DeviceIdTests : IClassFixture<StandIn>
    {
        private readonly StandIn device;

        public DeviceIdTests(StandIn device) => this.device = device;

        [Fact]
        public void DeviceId_IsWrittenRead_AndMovedFromDay1()
        {
            var ids = new DeviceIdService(device.Manager, device.Port);
            // A fresh StandIn holds zeros in every slot, and that reads as no ID.
            Assert.Null(ids.ReadDeviceId());

            Assert.True(ids.WriteDeviceId(42));
            Assert.Equal(42, ids.ReadDeviceId());

            // Only day 1 slot 24 holds an ID: it is moved to day 7 and day 1 is cleared.
            device.Manager.ReadData("%ZW0017240000000**\r", device.Port, 300);
            // The frames follow the StandIn's ZW layout: day, two-digit slot, enable, duration,
            // hour, minute. The line above clears day 7 slot 24. This line puts 17 in the duration
            // field of day 1 slot 24, with hour and minute 01.
            device.Manager.ReadData("%ZW0011240170101**\r", device.Port, 300);
            Assert.Equal(17, ids.ReadDeviceId());
            // Day 7 slot 24 now holds what was written to day 1: off, 17, 01:01.
            Assert.Equal("$ZR0017240170101**", device.Manager.ReadData("%ZR001724**", device.Port, 300));
            // Day 1 slot 24 is back to off, 3 s, 00:00.
            Assert.Equal("$ZR0011240030000**", device.Manager.ReadData("%ZR001124**", device.Port, 300));
        }
    }

    /// <summary>
    /// Choosing the port in the main window finds the device and gives it an ID.
    /// </summary>
    public class PortSelectionTests : IClassFixture<StandIn>
    {
        private readonly StandIn device;

        public PortSelectionTests(StandIn device) => this.device = device;

        [Fact]
        public void ChoosingThePort_ShowsTheDevicesNewId()
        {
            // Closes the fixture's connection, so only the form's PortManager talks to the pty.
            device.Manager.ClosePort();
            using var form = new MainForm();
            form.Show();

            form.comboBoxPorts.Items.Add(device.Port);
            // Setting SelectedItem raises SelectedIndexChanged, so the binder pings the device and
            // assigns the ID before the next line runs.
            form.comboBoxPorts.SelectedItem = device.Port;

            int? id = new DeviceIdService(form.portManager, device.Port).ReadDeviceId();
            Assert.NotNull(id);
            Assert.Equal($"Cihaz ID: {id}", form.deviceIdLabel.Text);
        }
    }
}
