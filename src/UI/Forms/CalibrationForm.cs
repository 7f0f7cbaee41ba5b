/*
 * Runs a two-step clock calibration for one device through DeviceCommandService and records
 * progress per device id in DeviceCalibrationStorage. The first step pushes the PC time to the
 * device and stores the start time. The second reads the device clock back, turns drift and
 * elapsed seconds into a clamped offset, sends it and stores a text result. OnShown rebuilds the
 * buttons and date labels from storage, so a started calibration carries over when the form is
 * closed and reopened. Reset clears both device and stored state, and one button and a hidden
 * shortcut read the device's current calibration.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZilSistemi.Core.Services;
using System.Threading;

namespace ZilSistemi.UI.Forms
{
    public partial class CalibrationForm : Form
    {
        public readonly DeviceCommandService deviceService;
        private readonly DeviceCalibrationStorage calibrationStorage;
        private readonly int currentDeviceId;
        /// <summary>
        /// Caption used on this form's message boxes.
        /// </summary>
        private string ralsalor = "MW-220 Zil Sistemi Konfigürasyonu";

        public CalibrationForm(DeviceCommandService device, DeviceCalibrationStorage storage, int deviceId)
        {
            // InitializeComponent must run first so the controls exist, and the title set below
            // then replaces the designer's title.
            InitializeComponent();
            deviceService = device;
            calibrationStorage = storage;
            currentDeviceId = deviceId;
            Text = $"Kalibrasyon - Cihaz ID: {currentDeviceId}";
            Shown += CalibrationForm_Shown;
        }

        private void CalibrationForm_Shown(object? sender, EventArgs e)
        {
            ActiveControl = ilkOlcum;
        }

        private void ilkOlcum_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show(
                $"Cihaz ID {currentDeviceId} için İlk Ölçüm Yapılacak.\n\n" +
                $"Önce İnternete Bağlanıp Saat Ayarlarından Saatinizi Eşitleyin.\n" +
                $"Yoksa Cihaz Yanlış Kalibre Edilecektir.\n\n" +
                $"Devam etmek istiyor musunuz?",
                ralsalor,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question
            );
            if (result == DialogResult.Yes)
            {
                // The start time is stored and the button disabled only if the device accepted the
                // time; on failure nothing is saved and the first step can be repeated.
                bool timeSent = deviceService.SetDeviceTime(DateTime.Now);

                if (!timeSent)
                {
                    MessageBox.Show("Saat Cihaza Gönderilemedi.");
                    return;
                }
                calibrationStorage.SaveCalibrationStart(currentDeviceId, DateTime.Now);
                labelFirstDate.Text = "İlk Ölçüm Tarihi: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                MessageBox.Show("İlk Ölçüm Yapıldı. Lütfen İkinci Ölçüm İçin Bekleyiniz.\n\nİkinci Ölçüm İçin Ne Kadar Beklenilirse Cihaz O Kadar Doğru Kalibre Edilir.\n\nÖnerilen Süre: 2 Hafta.", ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Information);
                ilkOlcum.Enabled = false;
            }
        }

        private void ikinciOlcum_Click(object sender, EventArgs e)
        {
            var savedData = calibrationStorage.GetCalibrationData(currentDeviceId);

            // A stored start of DateTime.MinValue means no first measurement exists, the same test
            // OnShown uses.
            if (savedData.CalibrationStart <= DateTime.MinValue)
            {
                MessageBox.Show("Önce İlk Ölçüm Yapılmalı!", ralsalor);
                return;
            }

            var result = MessageBox.Show(
                $"Cihaz ID {currentDeviceId} için İkinci Ölçüm Yapılacak.\n\n" +
                $"Önce İnternete Bağlanıp Saat Ayarlarından Saatinizi Eşitleyin.\n" +
                $"Yoksa Cihaz Yanlış Kalibre Edilecektir.\n\n" +
                $"Devam etmek istiyor musunuz?",
                ralsalor,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question
            );

            if (result != DialogResult.Yes) return;

            // Without the device clock no drift can be computed, so the step stops before touching
            // storage.
            var deviceTime = deviceService.GetDeviceTime();
            if (!deviceTime.HasValue)
            {
                MessageBox.Show("Cihaz Saati Okunamadı.", ralsalor);
                return;
            }

            var gercekSaat = DateTime.Now;
            var ilkOlcumTarihi = savedData.CalibrationStart;
            labelSecondDate.Text = "İkinci Ölçüm Tarihi: " + gercekSaat.ToString("dd.MM.yyyy HH:mm:ss");

            // Positive deviationSec means the device is ahead: a device reading 12:00:30 at real
            // 12:00:00 gives 30. gecenSaniye is the time since the first step, e.g. 1,209,600 for
            // two weeks.
            int deviationSec = (int)(deviceTime.Value - gercekSaat).TotalSeconds;
            int gecenSaniye = (int)(gercekSaat - ilkOlcumTarihi).TotalSeconds;

            // Whatever CalculateOffset returns is clamped to -64..63 before the command is built,
            // so 80 is sent as 63 and -100 as -64.
            var offset = deviceService.CalculateOffset(deviationSec, gecenSaniye);
            if (offset > 63)
            {
                offset = 63;
            }
            else if (offset < -64)
            {
                offset = -64;
            }

            var scCommand = deviceService.BuildSC(offset);

            bool commandSucceeded = false;

            // Sends the command up to five times, waiting 300 ms between attempts but not after
            // the last. A reply counts as confirmation only if it contains "$SC" or "%SC" and also
            // an upper- or lower-case O.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                var response = deviceService.PortManager.ReadData(scCommand, deviceService.PortNumber, 800);

                if (!string.IsNullOrWhiteSpace(response) && (response.Contains("$SC") || response.Contains("%SC")))
                {
                    if (response.Contains("O") || response.Contains("o"))
                    {
                        commandSucceeded = true;
                        break;
                    }
                }

                if (attempt < 4)
                    Thread.Sleep(300);
            }

            if (commandSucceeded)
            {
                MessageBox.Show("Kalibrasyon başarıyla ayarlandı!", ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Kalibrasyon komutu gönderildi ancak cihazdan onay alınamadı.", ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Zero drift falls in the first branch; a value of -45 is reported as 45 seconds
            // behind.
            string resultText = deviationSec >= 0
                ? $"Cihaz {deviationSec} saniye ilerideydi, yavaşlatıldı."
                : $"Cihaz {Math.Abs(deviationSec)} saniye gerideydi, hızlandırıldı.";

            // The result is saved whether or not the device confirmed the command, and the second
            // button is then disabled.
            calibrationStorage.SaveCalibrationResult(currentDeviceId, gercekSaat, resultText);

            ikinciOlcum.Enabled = false;
        }

        private void kalibrasyonuGoster_Click(object sender, EventArgs e)
        {
            var response = deviceService.ReadCalibrationCommand();

            if (string.IsNullOrWhiteSpace(response))
            {
                MessageBox.Show("Cihazdan kalibrasyon değeri okunamadı.\n\nLütfen cihazın bağlı ve açık olduğundan emin olun.",
                    ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Uses the same sign convention as the second step: a positive offset is reported as
            // slowing the device, a negative one as speeding it up.
            int offset = deviceService.ParseCalibrationSeconds(response);

            string status = offset > 0
                ? $"Cihaz yavaşlatılıyor (Offset: +{offset})"
                : offset < 0
                    ? $"Cihaz hızlandırılıyor (Offset: {offset})"
                    : "Kalibrasyon yok (Offset: 0)";

            MessageBox.Show($"Cihazın Mevcut Kalibrasyon Durumu:\n\n{status}",
                ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void sifirlaButon_Click(object sender, EventArgs e)
        {
            var sonuc = MessageBox.Show(
                $"Cihaz ID {currentDeviceId} için Kalibrasyon Değeri Sıfırlanacak.\n\nEmin Misiniz?",
                ralsalor,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            );

            if (sonuc != DialogResult.Yes) return;

            // Stored calibration is cleared and both steps are re-enabled even if the device reset
            // failed, so the user can always start over.
            bool sifirlamaOk = deviceService.ResetCalibrationCommand();

            if (sifirlamaOk)
            {
                MessageBox.Show("Cihazın Kalibrasyon Değeri Sıfırlandı.", ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Cihazın Kalibrasyonu Sıfırlanamadı.", ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            calibrationStorage.ResetCalibration(currentDeviceId);
            ilkOlcum.Enabled = true;
            ikinciOlcum.Enabled = true;
            labelFirstDate.Text = "İlk Ölçüm Tarihi: -";
            labelSecondDate.Text = "İkinci Ölçüm Tarihi: -";
        }

        /// <summary>
        /// Restores state from storage each time the form is shown. The first button is enabled
        /// only when no start time is stored, and each label shows its stored date, or only its
        /// caption when the date is DateTime.MinValue. The second button is left as it is.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            var cal = calibrationStorage.GetCalibrationData(currentDeviceId);

            if (cal.CalibrationStart == DateTime.MinValue)
            {
                ilkOlcum.Enabled = true;
                labelFirstDate.Text = "İlk Ölçüm Tarihi:";
            }
            else
            {
                ilkOlcum.Enabled = false;
                labelFirstDate.Text = "İlk Ölçüm Tarihi: " + cal.CalibrationStart.ToString("dd.MM.yyyy HH:mm:ss");
            }

            if (cal.CalibrationSecond == DateTime.MinValue)
            {
                labelSecondDate.Text = "İkinci Ölçüm Tarihi:";
            }
            else
            {
                labelSecondDate.Text = "İkinci Ölçüm Tarihi: " + cal.CalibrationSecond.ToString("dd.MM.yyyy HH:mm:ss");
            }
        }

        private void CalibrationForm_Load(object sender, EventArgs e)
        {

        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+Shift+M shows the raw calibration reply from the device instead of the parsed
            // offset; returning true keeps the key from reaching the focused control.
            if (keyData == (Keys.Control | Keys.Shift | Keys.M))
            {
                var response = deviceService.ReadCalibrationCommand();

                if (!string.IsNullOrWhiteSpace(response))
                {
                    MessageBox.Show($"Cihaz Yanıtı:\n\n{response}", ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Cihazdan yanıt alınamadı.\n\nLütfen cihazın bağlı olduğundan emin olun.",
                        ralsalor, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
