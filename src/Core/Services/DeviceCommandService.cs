/*
 * Sends short text commands to one controller, addressed as "001", and reads back its replies.
 * Commands cover a connection check, setting and reading the clock, pulsing the relay, copying the
 * weekly alarm table between AlarmStorage and the device, and clock calibration. Each command is
 * built as a prefix, fields and a trailing "**", sent through PortManager.ReadData with the stored
 * port and a timeout, and then judged by simple text checks on the reply. The two bulk alarm
 * methods are meant for a BackgroundWorker: they check cancellation before each slot and raise
 * ProgressChanged. Calibration data flows from ReadCalibrationCommand into
 * ParseCalibrationSeconds, and from CalculateOffset through BuildSC into SendCalibrationCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using ZilSistemi.Core.Entities;

namespace ZilSistemi.Core.Services
{
    /// <summary>
    /// Devices the command service.
    /// </summary>
    public class DeviceCommandService
    {
        /// <summary>
        /// The port manager
        /// </summary>
        private readonly PortManager portManager;
        /// <summary>
        /// The port number
        /// </summary>
        private readonly string portNumber;
        /// <summary>
        /// The ID device
        /// </summary>
        private const string DeviceId = "001";

        /// <summary>
        /// Gets the port manager.
        /// </summary>
        /// <value>
        /// The port manager.
        /// </value>
        public PortManager PortManager => portManager;
        /// <summary>
        /// Gets the port number.
        /// </summary>
        /// <value>
        /// The port number.
        /// </value>
        public string PortNumber => portNumber;

        /// <summary>
        /// Occurs when [progress changed].
        /// </summary>
        public event Action<int> ProgressChanged;
        /// <summary>
        /// Reports the progress.
        /// </summary>
        /// <param name="percent">The percent.</param>
        private void ReportProgress(int percent)
        {
            // With no subscribers this does nothing. Handlers run synchronously on the calling
            // thread, which in the bulk alarm methods is the worker thread.
            ProgressChanged?.Invoke(percent);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCommandService"/> class.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="portNumber">The port number.</param>
        public DeviceCommandService(PortManager manager, string portNumber)
        {
            // Both values are stored as given and shared by every command. Of all the methods,
            // only SendAllAlarms checks portManager for null.
            portManager = manager;
            this.portNumber = portNumber;
        }

        /// <summary>
        /// Pings the device.
        /// </summary>
        /// <returns></returns>
        public bool PingDevice()
        {
            // The command has the same shape as the day 1, slot 1 read used by ReadAllAlarms,
            // giving "%ZR001101**". The reply's fields are not parsed here.
            string cmd = $"%ZR{DeviceId}101**";
            string rsp = portManager.ReadData(cmd, portNumber, 300);
            
            // A timeout or silence counts as not connected.
            if (string.IsNullOrWhiteSpace(rsp)) return false;
            
            // Cihazdan fiziksel olarak $Z veya %Z ile başlayan ve ** ile biten herhangi bir yanıt geliyorsa cihaz aktih bağlıdır.
            return (rsp.StartsWith("%ZR") || rsp.StartsWith("$ZR")) && rsp.Contains("**");
        }

        /// <summary>
        /// Sets the device time.
        /// </summary>
        /// <param name="pcTime">The pc time.</param>
        /// <returns></returns>
        public bool SetDeviceTime(DateTime pcTime)
        {
            try
            {
                // DayOfWeek numbers Sunday as 0, but the device expects 1 to 7. Sunday becomes 7
                // and Monday to Saturday keep 1 to 6, the same numbering SendAllAlarms uses for
                // days.
                int dotNetDay = (int)pcTime.DayOfWeek;
                int displayDay = dotNetDay == 0 ? 7 : dotNetDay;

                // Format: %DR001ddmmyyhhmmssgg**
                // ddmmyyhhmmssgg (Gün Ay Yıl Saat Dakika Saniye GünSayaçı)
                string command = $"%DR{DeviceId}" +
                                $"{pcTime.Day:D2}{pcTime.Month:D2}{pcTime.Year % 100:D2}" +
                                $"{pcTime.Hour:D2}{pcTime.Minute:D2}{pcTime.Second:D2}" +
                                $"{displayDay:D2}**";
                
                // The command is tried up to three times with an 800 ms timeout each. The loop
                // stops at the first reply containing an uppercase "O".
                bool success = false;
                for (int i = 0; i < 3; i++)
                {
                    string response = portManager.ReadData(command, portNumber, 800);
                    if (!string.IsNullOrWhiteSpace(response) && response.Contains("O"))
                    {
                        success = true;
                        break;
                    }
                    
                    // Korumalı bekleme (Delay)
                    if (i < 2)
                    {
                        // The pause is skipped after the third attempt, so a total failure costs
                        // at most three timeouts plus 100 ms.
                        System.Threading.Thread.Sleep(50);
                    }
                }
                // Any exception, including one from ReadData, is turned into false by the catch
                // below.
                return success;
            }
            catch { return false; }
        }

        /// <summary>
        /// Gets the device time.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetDeviceTime()
        {
            // The ReadData call sits outside the try, so only parsing errors are mapped to null.
            string command = $"%UR{DeviceId}**";
            string response = portManager.ReadData(command, portNumber,800);
            
            if (string.IsNullOrWhiteSpace(response)) return null;

            try
            {
                // Every non-digit character is dropped, so prefixes, separators and "**" vanish
                // before the fixed-position parse.
                string digits = "";
                foreach (char c in response)
                {
                    if (char.IsDigit(c))
                        digits += c;
                }

                // The first three digits are skipped as the device address. If fewer than 15
                // digits remain, Substring throws and the method returns null.
                int pos = 3;
                int day = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int month = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                // The two-digit year is taken to be in the 2000s.
                int year = int.Parse(digits.Substring(pos, 2)) + 2000;
                pos += 2;
                int hour = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int minute = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int second = int.Parse(digits.Substring(pos, 2));

                // Out-of-range parts, such as hour 25 or month 13, make the constructor throw,
                // which also yields null. Any digits after the seconds are ignored. For example,
                // the time digits "140309" give 14:03:09.
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch { return null; }
        }

        /// <summary>
        /// Triggers the relay.
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        /// <returns></returns>
        public bool TriggerRelay(int seconds)
        {
            // The value is clamped to 1–30 so it always fits the two-digit field. For example, 0
            // becomes 1 and 45 becomes 30; 5 produces "%DT00105**".
            if (seconds < 1) seconds = 1;
            if (seconds > 30) seconds = 30;

            string command = $"%DT{DeviceId}{seconds:D2}**";
            
            bool success = false;
            for (int i = 0; i < 3; i++)
            {
                // This uses up to three attempts with a short 250 ms timeout. A reply with either
                // case of "o" counts as success.
                string response = portManager.ReadData(command, portNumber, 250);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    // O içeriyorsa başarılı kabul et
                    if (response.Contains("O") || response.Contains("o"))
                    {
                        success = true;
                        break;
                    }
                }
                
                // Korumalı bekleme (Delay)
                if (i < 2)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            return success;
        }

        /// <summary>
        /// Sends all alarms.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="worker">The worker.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        public bool SendAllAlarms(
            AlarmStorage storage,
            BackgroundWorker worker,
            DoWorkEventArgs e)
        {
            // This flag stays true only if every slot sent gets an acknowledgement. A failed slot
            // does not stop the loop.
            bool successAll = true; 
            try
            {
                if (portManager == null) return false;

            string[] days = new[]
            {
                "Pazar","Pazartesi","Salı","Çarşamba","Perşembe","Cuma","Cumartesi"
            };

            // The day names are used only for their count. 7 × 24 − 1 = 167 is six days of 24
            // slots plus Sunday's 23.
            int totalToSend = (days.Length * 24 - 1);
            int sent = 0;

            for (int dayIndex = 0; dayIndex < days.Length; dayIndex++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return false;
                }

                int dayNo = dayIndex + 1;
                // Storage days are numbered 1 to 7 from the first array entry, and ReadAllAlarms
                // saves with the same numbering.
                var dayAlarms = storage.LoadDayAsList(dayNo);

                // The first array entry becomes device day 7; the others use their index 1 to 6.
                int displayDay = (dayIndex == 0) ? 7 : dayIndex; 
                // cihaz alarmı → 24, Pazar → 7, Pzt → 1...

                int alarmCount = (displayDay == 7 ? 23 : 24);

                // Sunday, device day 7, sends only 23 slots, leaving slot 24, where
                // DeviceIdService keeps the device ID, untouched. If storage holds fewer alarms,
                // fewer commands go out and progress ends below 100; alarms beyond the limit are
                // ignored.
                for (int slotIndex = 0; slotIndex < Math.Min(dayAlarms.Count, alarmCount); slotIndex++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return false;
                    }

                    var a = dayAlarms[slotIndex];

                    int enable = a.Checked == true ? 1 : 0;
                    int hour = a.Time.Hour;
                    int minute = a.Time.Minute;
                    // A non-numeric duration falls back to 3. Numeric values are clamped to 1–99
                    // to fit two digits.
                    int duration = int.TryParse(a.Duration, out int d) ? Math.Clamp(d, 1, 99) : 3;

                    // For example, device day 1, slot 1, enabled, 5 seconds at 08:30 gives
                    // "%ZW0011011050830**\r". Unlike the other commands, this one ends with a
                    // carriage return.
                    string cmd =
                        $"%ZW{DeviceId:D3}" +
                        $"{displayDay:D1}" +
                        $"{slotIndex + 1:D2}" +
                        $"{enable:D1}" +
                        $"{duration:D2}" +
                        $"{hour:D2}" +
                        $"{minute:D2}" +
                        "**\r";

                    bool success = false;
                    for (int retry = 0; retry < 3; retry++)
                    {
                        // This follows the same three-try, 250 ms pattern as TriggerRelay and
                        // accepts either case of "o".
                        string resp = portManager.ReadData(cmd, portNumber, 250);
                        if (!string.IsNullOrEmpty(resp) && (resp.Contains("O") || resp.Contains("o")))
                        {
                            success = true;
                            break;
                        }
                        
                        // Korumalı bekleme (Delay) - Allow controller to process command
                        if (retry < 2)
                        {
                            System.Threading.Thread.Sleep(50); // Wait 50ms before retry
                        }
                    }
                    if (!success) successAll = false;

                    sent++;
                    // Integer division truncates. For example, after 84 slots the value is 8400 /
                    // 167 = 50.
                    ReportProgress((sent * 100) / totalToSend);
                  
                }
            }

                return successAll;
            }
            catch
            {
                // Exceptions from storage, the port or progress handlers all end the transfer with
                // false, and slots already sent stay written on the device.
                return false;
            }
        }


        /// <summary>
        /// Reads all alarms.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="worker">The worker.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        public bool ReadAllAlarms(
            AlarmStorage storage,
            BackgroundWorker worker,
            DoWorkEventArgs e)
        {
            bool successAll = true;

            string[] days = { "Pazar", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi" };
            // This is the same total as SendAllAlarms: 167 slots, since Sunday stops at 23.
            int totalToRead = days.Length * 24 - 1;
            int current = 0;

            for (int dayIndex = 0; dayIndex < days.Length; dayIndex++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return false;
                }

                // Each day is collected in full, then saved in one call below. Cancelling mid-day
                // leaves that day unsaved, while earlier days are already stored.
                var dayAlarmList = new List<AlarmData>();

                int displayDay = (dayIndex == 0) ? 7 : dayIndex;
                int alarmCount = (displayDay == 7 ? 23 : 24);

                for (int i = 1; i <= alarmCount; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return false;
                    }

                    // For example, device day 7, slot 3 gives "%ZR001703**".
                    string command = $"%ZR{DeviceId}{displayDay:D1}{i:D2}**";
                    
                    bool success = false;
                    // Each attempt overwrites this value. After three invalid replies, it holds
                    // the placeholder from the last attempt.
                    AlarmData alarmData = new AlarmData();
                    
                    for (int retry = 0; retry < 3; retry++)
                    {
                        string response = portManager.ReadData(command, portNumber, 250);
                        bool valid;
                        alarmData = ParseOrFallback(response, i, out valid);
                        if (valid)
                        {
                            success = true;
                            break;
                        }
                        
                        // Korumalı bekleme (Delay)
                        if (retry < 2)
                        {
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    
                    if (!success) successAll = false;

                    // The slot is added even when unreadable, so each saved day has exactly 23 or
                    // 24 entries, with placeholders where reads failed.
                    dayAlarmList.Add(alarmData);
                    current++;
                    // Floating-point division truncated to int reaches exactly 100 after the 167th
                    // read.
                    ReportProgress((int)((double)current / totalToRead * 100));
                }

                // This is the same numbering LoadDayAsList receives in SendAllAlarms.
                storage.SaveDayByIndex(dayIndex + 1, dayAlarmList);
            }

            return successAll;
        }



        /// <summary>
        /// Parses the or fallback.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="slotNo">The slot no.</param>
        /// <param name="isValid">if set to <c>true</c> [is valid].</param>
        /// <returns></returns>
        private AlarmData ParseOrFallback(string response, int slotNo, out bool isValid)
        {
            // The placeholder is a disabled slot with duration "3" at midnight. Only the hour and
            // minute of Time carry meaning.
            isValid = false;
            var fallback = new AlarmData
            {
                Text = $"Slot {slotNo}",
                Checked = false,
                Duration = "3",
                Time = new DateTime(2000, 1, 1, 0, 0, 0)
            };

            if (string.IsNullOrWhiteSpace(response)) return fallback;
            if (!response.StartsWith("%ZR") && !response.StartsWith("$ZR")) return fallback;

            // The expected digits are address 3, day 1, slot 2, enable 1, duration 2, hour 2 and
            // minute 2: 13 in all. Shorter strings that pass the check below make Substring throw,
            // which also ends in the fallback.
            string digits = new string(response.Where(char.IsDigit).ToArray());
            if (digits.Length < 11) return fallback;

            try
            {
                // For example, "%ZR0017031050830**" yields day 7, slot 3, enabled, duration 5 and
                // time 08:30.
                int pos = 0;
                pos += 3; // skip id
                int day = int.Parse(digits.Substring(pos, 1));
                pos += 1;
                int slot = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int enable = int.Parse(digits.Substring(pos, 1));
                pos += 1;
                int duration = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int hour = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int minute = int.Parse(digits.Substring(pos, 2));
                // VALIDASYON
                if (duration > 99 || duration < 0) return fallback;
                if (enable < 0 || enable > 1) return fallback;
                // This rejects a reply belonging to a different slot than the one requested. The
                // day digit is parsed but not compared.
                if (slot != slotNo) return fallback;
                if (minute > 59) return fallback;
                if (hour > 23) return fallback;

                // Only a reply passing every check sets isValid, which drives the retry loop in
                // ReadAllAlarms.
                isValid = true;

                return new AlarmData
                {
                    Text = $"Slot {slot}",
                    Checked = enable == 1,
                    Duration = duration.ToString(),
                    Time = new DateTime(2000, 1, 1, hour, minute, 0)
                };
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Sends the calibration command.
        /// </summary>
        /// <param name="sendCalibrationCommand">The send calibration command.</param>
        /// <returns></returns>
        public bool SendCalibrationCommand(string sendCalibrationCommand)
        {
            if(string.IsNullOrWhiteSpace(sendCalibrationCommand)) return false;
            // The command is sent as given, usually the output of BuildSC.
            string controlledCommand = sendCalibrationCommand.Trim();
            string response = portManager.ReadData(controlledCommand, portNumber, 800);
            if(string.IsNullOrWhiteSpace(response)) return false;
            // The reply must echo an SC prefix and contain an "o" of either case. Both conditions
            // are required.
            if(!((response.Contains("$SC") || response.Contains("%SC")))) return false;
            if (!(response.Contains("O") || response.Contains("o"))) return false;
            return true;
        }

        /// <summary>
        /// Reads the calibration command.
        /// </summary>
        /// <returns></returns>
        public string ReadCalibrationCommand()
        {
            string readCalibrationCommand = $"%SR{DeviceId}**";
            
            // Adaptive delays: Short initial delay for better responsiveness
            int[] delays = { 100, 200, 300, 500, 1000 }; // Progressive delays: 100ms, 200ms, 300ms, 500ms, 1000ms

            // There are up to five attempts, each with an 800 ms timeout and pauses of 100, 200,
            // 300 and 500 ms between them. The worst case is therefore about 5.1 seconds.
            for (int attempt = 0; attempt < delays.Length; attempt++)
            {
                string response = portManager.ReadData(readCalibrationCommand, portNumber,800);
                
                // If we got a response, return it immediately
                if (!string.IsNullOrWhiteSpace(response))
                {
                    // The first non-blank reply is returned raw and unvalidated. It is meant for
                    // ParseCalibrationSeconds.
                    return response;
                }

                // Wait before next attempt (adaptive delay)
                if (attempt < delays.Length - 1) // Don't delay after the last attempt
                {
                    System.Threading.Thread.Sleep(delays[attempt]);
                }
            }

            // No response after all attempts
            return null;
        }

        /// <summary>
        /// Resets the calibration command.
        /// </summary>
        /// <returns></returns>
        public bool ResetCalibrationCommand()
        {
            string resetCalibrationCommand = $"%OR{DeviceId}**";
            string response = portManager.ReadData(resetCalibrationCommand, portNumber, 800);
            // Only an uppercase "O" counts as acknowledgement here.
            return !string.IsNullOrWhiteSpace(response) && response.Contains("O");
        }

        /// <summary>
        /// Parses the calibration seconds.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public int ParseCalibrationSeconds(string response)
        {
            if(string.IsNullOrWhiteSpace(response)) return 0;
            // Parsing starts right after the first "%". The reply is split on "*" and spaces, and
            // only the first segment is used.
            int idx = response.IndexOf('%');
            if (idx < 0)
                return 0;
            string[] seg = response.Substring(idx + 1).Split(new[] { '*', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if(seg.Length == 0) return 0;
            string bits = seg[0];
            // The first eight characters of that segment must be binary digits. Anything else
            // throws in Convert.ToByte and yields 0, which looks the same as a real zero.
            if(bits.Length < 8) return 0;
            try 
            {
                // Values from 64 upward are treated as negative by subtracting 128, matching
                // BuildSC. For example, "01111110" = 126 gives −2 and "00000101" gives 5.
                byte b = Convert.ToByte(bits.Substring(0, 8), 2);
                // 7-bit 2's complement -> signed int
                return b >= 0x40 ? b - 128 : b;
            }
            catch 
            { 
                return 0; 
            }
        }

        /// <summary>
        /// Calculates the offset.
        /// </summary>
        /// <param name="driftSeconds">The drift seconds.</param>
        /// <param name="elapsedSeconds">The elapsed seconds.</param>
        /// <returns></returns>
        public double CalculateOffset(int driftSeconds, int elapsedSeconds)
        {
            // A zero or negative interval returns 0 and avoids division by zero.
            if (elapsedSeconds < 1) return 0;
            
            // The drift per second is scaled to parts per million and divided by 4.34. For
            // example, 2 s over 86400 s gives 23.15 ppm, then 5.33, rounded to 5.
            double offset = Math.Round(1000000.0 * driftSeconds / elapsedSeconds / 4.34);

            // The clamp keeps the result within the signed 7-bit range BuildSC can encode.
            if(offset>63) offset=63.0;
            if(offset<-64) offset=-64.0;
            return offset;
        }

        /// <summary>
        /// Builds the SC.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public string BuildSC(double offset)
        {
            if (offset > 63) offset = 63;
            if (offset < -64) offset = -64;

            // Convert.ToInt32 rounds halves to the nearest even number, so 2.5 becomes 2.
            int value = Convert.ToInt32(offset);

            // neg → +128 (2's complement)
            byte byteVal;
            // Negative values are stored as value + 128. For example, −2 becomes 126, "1111110",
            // so BuildSC(−2) returns "%SC00101111110**" and 5 returns "%SC00100000101**". The
            // extra "0" before the bits makes eight, which ParseCalibrationSeconds decodes back to
            // the same number.
            if (value < 0)
                byteVal = (byte)(value + 128);
            else
                byteVal = (byte)value;

            // 7-bit binary, left padded with 0
            string offsetBinary = Convert.ToString(byteVal, 2).PadLeft(7, '0');

            // SR=0 → always 0
            return $"%SC{DeviceId}0{offsetBinary}**";
        }
    }
}
