using System;
using System.Linq;
using System.Threading;

namespace ZilSistemi.Core.Services
{
    /// <summary>
    /// Service class for reading and writing device ID from/to controller
    /// </summary>
    public class DeviceIdService
    {
        private readonly PortManager portManager;
        private readonly string portNumber;
        private const string DeviceId = "001";
        /// <summary>
        /// Sunday slot 24 is reserved for the ID, which is why alarm upload and download stop at
        /// Sunday slot 23. Hour 01 and minute 01 mark the slot as an ID entry.
        /// </summary>
        private const int ID_DAY = 7;
        private const int ID_SLOT = 24;
        private const int ID_HOUR = 1;
        private const int ID_MINUTE = 1;

        public DeviceIdService(PortManager manager, string portNumber)
        {
            portManager = manager;
            this.portNumber = portNumber;
        }

        /// <summary>
        /// Read device ID from controller using the special ID reading command.
        /// Command: %ZR001724** (returns device ID in slot 24, hours=1, minutes=1)
        /// Returns the device ID, or null if reading fails.
        /// Falls back to reading slot 24 of day 1; an ID found there is written
        /// to the primary slot and the day 1 slot is cleared.
        /// </summary>
        public int? ReadDeviceId()
        {
            try
            {
                // Primary method: day 7, slot 24 (hours=1, minutes=1)
                string command = $"%ZR{DeviceId}{ID_DAY:D1}{ID_SLOT:D2}**";
                // One retry after 100 ms, made only when the reply is empty.
                string response = portManager.ReadData(command, portNumber, 300); // 300ms timeout
                
                // If response is empty, retry once
                if (string.IsNullOrWhiteSpace(response))
                {
                    Thread.Sleep(100);
                    response = portManager.ReadData(command, portNumber, 300);
                }
                
                // An ID of 0 is treated as not found and leads to the day 1 fallback.
                int? id = ParseDeviceIdResponse(response);
                
                // If reading succeeded and value is not 0, return it
                if (id.HasValue && id.Value != 0)
                {
                    return id;
                }
                
                // Fallback method: slot 24 with day 1
                string fallbackCommand = $"%ZR{DeviceId}{1:D1}{ID_SLOT:D2}**";
                string fallbackResponse = portManager.ReadData(fallbackCommand, portNumber, 300);
                
                // If fallback response is empty, retry once
                if (string.IsNullOrWhiteSpace(fallbackResponse))
                {
                    Thread.Sleep(100);
                    fallbackResponse = portManager.ReadData(fallbackCommand, portNumber, 300);
                }
                
                int? fallbackId = ParseDeviceIdResponse(fallbackResponse);
                
                // If fallback read succeeded and value is not 0, move it to the primary slot and return it
                if (fallbackId.HasValue && fallbackId.Value != 0)
                {
                    // The day 1 slot is cleared only after the primary write is acknowledged, so a
                    // failed write leaves the ID there for the next read. The found ID is returned
                    // either way.
                    if (WriteDeviceId(fallbackId.Value))
                    {
                        // Resets the slot to disabled, 3 s, 00:00, the same values ParseOrFallback
                        // gives an unreadable slot. Its reply is not checked.
                        string clearCommand = $"%ZW{DeviceId:D3}{1:D1}{ID_SLOT:D2}0030000**\r";
                        portManager.ReadData(clearCommand, portNumber, 300);
                    }
                    return fallbackId;
                }
                
                // Both failed - return null (will use default from config)
                return null;
            }
            catch
            {
                // On error, return null (will use default from config)
                return null;
            }
        }

        /// <summary>
        /// Parse device ID from response
        /// </summary>
        private int? ParseDeviceIdResponse(string response)
        {
            if (string.IsNullOrWhiteSpace(response))
                return null;

            if (!response.StartsWith("%ZR") && !response.StartsWith("$ZR"))
                return null;

            string digits = new string(response.Where(char.IsDigit).ToArray());
            // All 13 digits are needed, since the minute field ends at the thirteenth.
            if (digits.Length < 13)
                return null;

            try
            {
                // 3 digits: device ID (001)
                // 1 digit: day
                // 2 digits: slot (24)
                // 1 digit: enable (ignored)
                // 2 digits: duration (device ID)
                // 2 digits: hours (1)
                // 2 digits: minutes (1)
                int pos = 3; // Skip device ID
                int day = int.Parse(digits.Substring(pos++, 1));
                int slot = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int enable = int.Parse(digits.Substring(pos++, 1));
                int duration = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int hours = int.Parse(digits.Substring(pos, 2));
                pos += 2;
                int minutes = int.Parse(digits.Substring(pos, 2));
                
                // Validate expected pattern: slot=24, hours=1, minutes=1
                if (slot != ID_SLOT || hours != ID_HOUR || minutes != ID_MINUTE)
                {
                    return null; // Not a valid ID reading response
                }
                
                // Return ID from duration field
                return duration;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Write device ID to controller (stored in the duration field)
        /// Where: %ZW + device_id (3 digits) + day (1 digit) + slot (2 digits) + enable (1 digit) + duration (2 digits) + hours (2 digits) + minutes (2 digits) + ** + \r
        /// The ID is stored in the duration field with hours=1 and minutes=1
        /// Returns true if successful, false if failed
        /// </summary>
        public bool WriteDeviceId(int id)
        {
            try
            {
                // Validate ID range (1-99)
                if (id < 1) id = 1;
                if (id > 99) id = 99;

                // Format: %ZW + device_id(3) + day(1) + slot(2) + enable(1) + duration(2) + hours(2) + minutes(2) + ** + \r
                // For ID 1: %ZW0017240010101**\r
                string writeCommand = $"%ZW{DeviceId:D3}{ID_DAY:D1}{ID_SLOT:D2}0{id:D2}{ID_HOUR:D2}{ID_MINUTE:D2}**\r";
                
                // Send write command and check response
                string response = portManager.ReadData(writeCommand, portNumber, 300); // 300ms timeout
                
                // If response is empty, retry once
                if (string.IsNullOrEmpty(response))
                {
                    Thread.Sleep(100);
                    response = portManager.ReadData(writeCommand, portNumber, 300);
                }
                
                // Check if response indicates success (O character indicates OK)
                return !string.IsNullOrEmpty(response) && response.Contains("O");
            }
            catch
            {
                return false;
            }
        }
    }
}
