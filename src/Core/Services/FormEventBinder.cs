/*
 * Connects the main window's controls to the serial device services and to the alarms store.
 * Choosing a port builds a DeviceCommandService and a DeviceIdService on the form's portManager
 * for that port. It then pings the device and reads its ID, or gives it the next free ID from
 * calibrationStorage. The clock, relay, calibration and transfer buttons first pass PortSecili,
 * which only checks that a port was chosen. The calendar buttons work on form.calendar.Slots,
 * form.storage and form.currentDay and need no port.
 */
using ZilSistemi.UI.Forms;

namespace ZilSistemi.Core.Services
{
    /// <summary>
    /// Joins the main window's device and calendar buttons to the services. The device services
    /// are made for the port chosen in the combo box, on the form's one PortManager.
    /// </summary>
    public class FormEventBinder
    {
        private readonly MainForm form;
        /// <summary>
        /// One record for the binder's whole life: it hands out new IDs and is passed to every
        /// CalibrationForm.
        /// </summary>
        private readonly DeviceCalibrationStorage calibrationStorage = new DeviceCalibrationStorage();
        /// <summary>
        /// Null until the first non-empty port choice, then replaced on each one; PortSecili tests
        /// only this field.
        /// </summary>
        private DeviceCommandService deviceService;
        private DeviceIdService idService;
        /// <summary>
        /// Null before a port is chosen and after a ping fails; the calibration button needs a
        /// value here.
        /// </summary>
        private int? deviceId;
        /// <summary>
        /// Relay seconds for caldirButon, starting at 3 and moved one step per click.
        /// </summary>
        private int roleSure = 3;
        private string baslik = "MW-220 Zil Sistemi Konfigürasyonu";

        /// <summary>
        /// Day names as the store keys them, used by the factory reset to write every day.
        /// </summary>
        private static readonly string[] Gunler =
        {
            "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar"
        };

        public FormEventBinder(MainForm form)
        {
            this.form = form;
            form.comboBoxPorts.SelectedIndexChanged += comboBoxPorts_SelectedIndexChanged;
            form.saatGonderButon.Click += saatGonderButon_Click;
            form.saatAlButon.Click += saatAlButon_Click;
            form.senkronButon.Click += senkronButon_Click;
            form.azaltButon.Click += (s, e) => RoleSureDegistir(-1);
            form.cogaltButon.Click += (s, e) => RoleSureDegistir(1);
            form.caldirButon.Click += caldirButon_Click;
            form.kaydetButon.Click += kaydetButon_Click;
            form.silButon.Click += (s, e) => SlotlariTemizle();
            form.fabrikaButon.Click += fabrikaButon_Click;
            form.pazartesiAlButon.Click += pazartesiAlButon_Click;
            form.cihazGonderButon.Click += (s, e) => AlarmAktar(true);
            form.cihazAlButon.Click += (s, e) => AlarmAktar(false);
        }

        private void comboBoxPorts_SelectedIndexChanged(object? sender, EventArgs e)
        {
            string? port = form.comboBoxPorts.SelectedItem?.ToString();
            // An empty selection keeps the services of the previous port.
            if (string.IsNullOrEmpty(port)) return;

            deviceService = new DeviceCommandService(form.portManager, port);
            idService = new DeviceIdService(form.portManager, port);
            // Cleared so the previous port's ID does not outlive a failed ping.
            deviceId = null;

            // After a failed ping deviceService stays set, so the other device buttons still try
            // the port; only the calibration button is held back by the null ID.
            if (!deviceService.PingDevice())
            {
                form.deviceIdLabel.Text = "Cihaz ID: -";
                CihazYanitVermedi();
                return;
            }

            // A device without an ID gets the next free one.
            deviceId = idService.ReadDeviceId();
            if (deviceId == null)
            {
                deviceId = calibrationStorage.GetNextId();
                // The label shows the new ID whatever WriteDeviceId returns.
                idService.WriteDeviceId(deviceId.Value);
            }
            form.deviceIdLabel.Text = $"Cihaz ID: {deviceId}";
        }

        /// <summary>
        /// Device buttons do nothing until a port is chosen.
        /// </summary>
        private bool PortSecili()
        {
            if (deviceService != null) return true;
            MessageBox.Show("Lütfen önce Com Port seçiniz.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private void CihazYanitVermedi()
        {
            MessageBox.Show("Cihaz yanıt vermedi.\n\nLütfen cihazın bağlı ve açık olduğundan emin olun.",
                baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void saatGonderButon_Click(object? sender, EventArgs e)
        {
            if (!PortSecili()) return;
            if (deviceService.SetDeviceTime(DateTime.Now))
                MessageBox.Show("PC Saati Cihaza Gönderildi.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Saat Cihaza Gönderilemedi.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void saatAlButon_Click(object? sender, EventArgs e)
        {
            if (!PortSecili()) return;
            var deviceTime = deviceService.GetDeviceTime();
            if (deviceTime.HasValue)
                form.cihazSaat.Text = deviceTime.Value.ToString("dd.MM.yyyy HH:mm:ss");
            else
                MessageBox.Show("Cihaz Saati Okunamadı.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void senkronButon_Click(object? sender, EventArgs e)
        {
            if (!PortSecili()) return;
            if (deviceId == null)
            {
                CihazYanitVermedi();
                return;
            }
            // Modal and owned by the main window, so this handler waits until it closes.
            new CalibrationForm(deviceService, calibrationStorage, deviceId.Value).ShowDialog(form);
        }

        /// <summary>
        /// Kept within 1..30 s, the range TriggerRelay sends.
        /// </summary>
        private void RoleSureDegistir(int fark)
        {
            // Example: at 1 s the minus button gives 1 + -1 = 0, which is clamped back to 1; at 30
            // the plus button stays at 30.
            roleSure = Math.Clamp(roleSure + fark, 1, 30);
            form.roleSureLabel.Text = $"{roleSure} sn";
        }

        private void caldirButon_Click(object? sender, EventArgs e)
        {
            if (!PortSecili()) return;
            if (!deviceService.TriggerRelay(roleSure))
                MessageBox.Show("Röle Çalıştırılamadı.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void kaydetButon_Click(object? sender, EventArgs e)
        {
            form.storage.SaveDay(form.currentDay, form.calendar.Slots);
            MessageBox.Show($"{form.currentDay} Alarmları Kaydedildi.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Puts every slot of the shown day back to how AlarmSlot starts: off, 00:00, 3 s.
        /// </summary>
        private void SlotlariTemizle()
        {
            foreach (var slot in form.calendar.Slots)
            {
                slot.Check.Checked = false;
                // Today's date at midnight shows as 00:00 in the time picker.
                slot.Time.Value = DateTime.Today;
                slot.Duration.Text = "3";
            }
        }

        private void fabrikaButon_Click(object? sender, EventArgs e)
        {
            // The shown day is cleared as well, and the same cleared rows are then stored under
            // all seven names; the store keeps only 23 of them for Pazar.
            SlotlariTemizle();
            foreach (var gun in Gunler)
                form.storage.SaveDay(gun, form.calendar.Slots);
        }

        private void pazartesiAlButon_Click(object? sender, EventArgs e)
        {
            // Monday's stored rows replace the shown rows, but the shown day stays current and is
            // stored only by a later save.
            form.storage.LoadDay("Pazartesi", form.calendar.Slots);
            // Visibility follows the shown day, not Monday, so on Pazar row 24 is hidden again.
            form.calendar.AdjustSlotsForDay(form.currentDay);
        }

        /// <summary>
        /// The shown day is saved first, so the device gets what the window shows.
        /// </summary>
        private void AlarmAktar(bool isSending)
        {
            if (!PortSecili()) return;
            // Without this save, unsaved edits to the shown day would not reach the device.
            form.storage.SaveDay(form.currentDay, form.calendar.Slots);
            new ProgressForm(deviceService, form.storage, isSending, form).ShowDialog(form);
        }
    }
}
