/*
 * Progress dialog that runs a full send to, or read from, the device on a BackgroundWorker, with
 * isSending choosing the direction. Progress raised by DeviceCommandService is forwarded through
 * ReportProgress, so the bar and label update on the UI thread. When the work ends, the handler is
 * removed and the cancel button turns into a close button. A successful read also reloads the main
 * form's current day from storage.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ZilSistemi.Core.Services;

namespace ZilSistemi.UI.Forms
{
    public partial class ProgressForm : Form
    {
        public readonly DeviceCommandService deviceService;
        private readonly AlarmStorage storage;
        private readonly bool isSending;
        private readonly MainForm form;

        private BackgroundWorker _worker;
        private Action<int> _progressHandler;

        public ProgressForm(DeviceCommandService deviceService, AlarmStorage storage, bool isSending, MainForm form)
        {
            InitializeComponent();

            this.deviceService = deviceService;
            this.storage = storage;
            this.isSending = isSending;
            this.form = form;

            // Both flags must be set here, because ReportProgress and CancelAsync throw on a
            // worker that does not support them.
            _worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            _worker.DoWork += Worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
            progressLabel.Text = isSending
                ? "Cihaza veri gönderiliyor..."
                : "Cihazdan veri alınıyor...";

            Text = isSending ? "Cihaza Gönderiliyor..." : "Cihazdan Alınıyor...";
            progressBar.Value = 0;

            // The lambda is kept in a field so the same delegate can be removed later. The IsBusy
            // check drops progress raised while no work is running.
            _progressHandler = p =>
            {
                if (_worker.IsBusy)
                    _worker.ReportProgress(p);
            };
            // Subscribing before RunWorkerAsync means no early progress from the service is
            // missed.
            deviceService.ProgressChanged += _progressHandler;


            // Arka planı başlat
            _worker.RunWorkerAsync();
        }

        #region BackgroundWorker

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            bool success;

            if (isSending)
            {
                // The worker and its DoWork arguments go to the service, and its bool answer
                // becomes e.Result for the completion handler.
                success = deviceService.SendAllAlarms(storage, worker, e);
            }
            else
            {
                success = deviceService.ReadAllAlarms(storage, worker, e);
            }

            e.Result = success;
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Values above 100 are capped for the bar only, while the label shows the raw number;
            // for example, 130 gives a full bar and %130.
            progressBar.Value = Math.Min(e.ProgressPercentage, 100);
            progressLabel.Text = $"{(isSending ? "Cihaza gönderiliyor" : "Cihazdan alınıyor")}... %{e.ProgressPercentage}";

        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaching first stops further service progress from reaching a worker that has
            // finished.
            if (_progressHandler != null)
            {
                deviceService.ProgressChanged -= _progressHandler;
                _progressHandler = null;
            }
            
            if (e.Cancelled)
            {
                progressBar.Value = 0;
                progressLabel.Text = "İşlem iptal edildi.";
                iptalButon.Text = "Kapat";
                iptalButon.Enabled = true;
                // The cancel handler is swapped for Close, so the same button now dismisses the
                // dialog.
                iptalButon.Click -= iptalButon_Click;
                iptalButon.Click += (s, _) => Close();
                return;
            }

            // An error in the work, or a null or non-bool result, counts as failure; Result
            // rethrows the error, so it is read only when there is none.
            bool success = e.Error == null && e.Result is bool b && b;

            progressLabel.Text = success
                ? (isSending ? "Bütün Alarmlar Gönderildi." : "Bütün Alarmlar Alındı.")
                : (isSending ? "Alarm gönderimi başarısız." : "Bütün Alarmlar Alınamadı. Lütfen Tekrar Deneyiniz.");

            progressBar.Value = 100;

            iptalButon.Text = "Kapat";
            iptalButon.Enabled = true;
            iptalButon.Click -= iptalButon_Click;
            iptalButon.Click += (s, _) => Close();

            if (!isSending && success)
            {
                // Only after a successful read is the main form's current day reloaded from
                // storage into its calendar slots.
                form.storage.LoadDay(form.currentDay, form.calendar.Slots);
            }
        }
        #endregion


        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Closing the dialog while work is still running also detaches the handler. The null
            // check keeps it from being removed twice.
            if (_progressHandler != null)
            {
                deviceService.ProgressChanged -= _progressHandler;
                _progressHandler = null;
            }
        }

        private void iptalButon_Click(object sender, EventArgs e)
        {
            // Only requests cancellation. The button stays disabled until the completion handler
            // re-enables it as a close button.
            if (_worker.IsBusy)
            {
                _worker.CancelAsync();
                iptalButon.Enabled = false;
                progressLabel.Text = "İşlem iptal ediliyor...";
            }
        }
    }
}
