/*
 * Keeps per-device calibration records in an in-memory CalibrationDatabase, loaded once from a
 * JSON file at construction and rewritten whole after every change. Devices are keyed by the
 * decimal string of their integer ID. GetNextId hands out IDs in a cycle from 1 to 100 and wipes
 * any record left under the reused ID. Load and save errors are swallowed, so after a failed write
 * the memory copy and the file can differ.
 */
using System.Text.Json;

namespace ZilSistemi.Core.Services
{
    public class DeviceCalibrationData
    {
        public DateTime CalibrationStart { get; set; } = DateTime.MinValue;
        public DateTime CalibrationSecond { get; set; } = DateTime.MinValue;
        /// <summary>
        /// A new record, as returned by GetCalibrationData for unknown IDs and stored by
        /// ResetCalibration, has both times at DateTime.MinValue and an empty result.
        /// </summary>
        public string CalibrationResult { get; set; } = "";
    }

    public class CalibrationDatabase
    {
        /// <summary>
        /// The ID that GetNextId hands out next; it is stored in the file, so the cycle continues
        /// across runs.
        /// </summary>
        public int NextId { get; set; } = 1;
        public Dictionary<string, DeviceCalibrationData> Devices { get; set; } = new();
    }

    public class DeviceCalibrationStorage
    {
        private readonly string filePath;
        private CalibrationDatabase database = new CalibrationDatabase();

        public DeviceCalibrationStorage(string filePath = "")
        {
            // A null or empty path selects a fixed file under the local application data folder,
            // and the folder is created first.
            if (string.IsNullOrEmpty(filePath))
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MW-220");
                Directory.CreateDirectory(folder);
                this.filePath = Path.Combine(folder, "device_calibrations.json");
            }
            else
            {
                this.filePath = filePath;
            }
            Load();
        }

        private void Load()
        {
            try
            {
                // A missing, unreadable or unparsable file leaves an empty database with NextId 1,
                // which the next Save writes over the old file.
                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    // Root nesne olarak oku
                    database = JsonSerializer.Deserialize<CalibrationDatabase>(json) ?? new CalibrationDatabase();
                }
                else
                {
                    database = new CalibrationDatabase();
                }
            }
            catch
            {
                database = new CalibrationDatabase();
            }
        }

        private void Save()
        {
            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(database, options);
                // Errors are ignored, so callers never learn that a change was not persisted.
                File.WriteAllText(filePath, json);
            }
            catch
            {}
        }

        public int GetNextId()
        {
            // For example, NextId 100 returns 100 and wraps NextId to 1, while NextId 7 returns 7
            // and moves to 8.
            int id = database.NextId;
            // Eski kaydı sil (ID reuse edileceği için)
            string idString = id.ToString();
            // The reused ID may still hold another record from an earlier cycle, so that record is
            // cleared before the ID is handed out.
            if (database.Devices.ContainsKey(idString))
            {
                database.Devices.Remove(idString);
            }
            database.NextId = (database.NextId >= 100) ? 1 : database.NextId + 1;
            Save();
            return id;
        }

        public DeviceCalibrationData GetCalibrationData(int deviceId)
        {
            string id = deviceId.ToString();
            // Returns the stored object itself, so changing it alters the in-memory record.
            // Unknown IDs get a fresh default that is not stored.
            if (database.Devices.TryGetValue(id, out var data))
                return data;
            return new DeviceCalibrationData();
        }

        public void SaveCalibrationStart(int deviceId, DateTime startTime)
        {
            string id = deviceId.ToString();
            if (!database.Devices.ContainsKey(id))
            {
                database.Devices[id] = new DeviceCalibrationData();
            }
            database.Devices[id].CalibrationStart = startTime;
            // Starting a calibration clears any earlier second time and result for that device.
            database.Devices[id].CalibrationSecond = DateTime.MinValue;
            database.Devices[id].CalibrationResult = "";
            Save();
        }

        public void SaveCalibrationResult(int deviceId, DateTime secondTime, string result)
        {
            string id = deviceId.ToString();
            if (!database.Devices.ContainsKey(id))
            {
                database.Devices[id] = new DeviceCalibrationData();
            }
            // The start time is left as it was, so a record created here keeps its start at
            // MinValue.
            database.Devices[id].CalibrationSecond = secondTime;
            database.Devices[id].CalibrationResult = result;
            Save();
        }

        public void ResetCalibration(int deviceId)
        {
            string id = deviceId.ToString();
            // Unknown IDs are left alone and trigger no write.
            if (database.Devices.ContainsKey(id))
            {
                database.Devices[id] = new DeviceCalibrationData();
                Save();
            }
        }
    }
}
