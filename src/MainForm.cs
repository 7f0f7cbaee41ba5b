using System.Text.Json;

using System.IO.Ports;
using ZilSistemi.Core.Entities;
using ZilSistemi.Core.Services;

namespace ZilSistemi;

public partial class MainForm : Form
{
    public PortManager portManager = new PortManager();
    private FormEventBinder binder;
    public WeeklyAlarms weeklyAlarms = new WeeklyAlarms();

    /// <summary>
    /// Must equal a day button's Text, because that text is the key AlarmStorage saves and loads
    /// under.
    /// </summary>
    public string currentDay = "Pazartesi";
    public PlaceAlarmSlots calendar;
    public AlarmStorage storage;

    public MainForm()
    {
        // Must run first, because groupBox4 and ClientSize are used below.
        InitializeComponent();

        // Versiyon bilgisi başlığa otomatik eklenir
        this.Text = "MW-220 Zil Sistemi Konfigürasyonu v3.1.2.0";

        // Versiyon etiketi form altına eklenir
        var lblVersion = new Label
        {
            Text = "v3.1.2.0",
            ForeColor = System.Drawing.Color.DarkGray,
            Font = new System.Drawing.Font("Segoe UI", 7),
            AutoSize = true,
            Location = new System.Drawing.Point(8, this.ClientSize.Height - 16),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left
        };
        this.Controls.Add(lblVersion);
        lblVersion.BringToFront();

        // Takvim slotlarını oluştur
        calendar = new PlaceAlarmSlots();
        // Slots must exist before LoadDay fills them at the end of the constructor.
        calendar.CreateSlots(groupBox4, 24);


        // JSON kaydetme yeri
        string appDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MW-220");
        // Does nothing when the folder already exists.
        Directory.CreateDirectory(appDir);
        string filePath = Path.Combine(appDir, "alarms.json");

        storage = new AlarmStorage(filePath);

        // Gün butonlarına event bağla
        pazartesiButon.Click += DayButton_Click;
        saliButon.Click += DayButton_Click;
        carsambaButon.Click += DayButton_Click;
        persembeButon.Click += DayButton_Click;
        cumaButon.Click += DayButton_Click;
        cumartesiButon.Click += DayButton_Click;
        pazarButon.Click += DayButton_Click;

        // Varsayılan günü yükle
        LoadDay(currentDay);

        // Form event binder
        binder = new FormEventBinder(this);
    }

    // ================= FORM LOAD =================
    private void MainForm_Load(object sender, EventArgs e)
    {
        timer.Start(); // Saat timer başlat
        RefreshAvailablePorts(); // Portları combobox’a ekle

        // ================= PORT TAKİBİ =================
        comboBoxPorts.DropDown += (s, i) => RefreshAvailablePorts();

        // Pazartesi’yi otomatik seçili göster
        pazartesiButon.PerformClick();
    }

    /// <summary>
    /// Shows ports as bare numbers, sorted numerically so 10 follows 9 rather than 1. Names without
    /// a number go last.
    /// </summary>
    private void RefreshAvailablePorts()
    {
        try
        {
            // ================= GERÇEK PORT LİSTESİ =================
            var availablePorts = SerialPort.GetPortNames()
                .Select(p => p.Replace("COM", "").Replace("com", "")) // "COM" önekini kaldır, sadece sayı
                .OrderBy(p => int.TryParse(p, out int n) ? n : int.MaxValue) // COM1,COM2,... sıralı
                .ToList();

            // ================= MEVCUT COMBOBOX =================
            string? selected = comboBoxPorts.SelectedItem?.ToString(); // Kullanıcı mevcut seçimi
            // Any difference in content or order from the live list triggers a rebuild. An
            // unchanged list is left alone so the selection stays.
            var currentPorts = comboBoxPorts.Items
                .Cast<object>()
                .Select(i => i.ToString())
                .ToList();

            // ================= KARŞILAŞTIRMA =================
            if (!availablePorts.SequenceEqual(currentPorts))
            {
                // Clearing drops the selection. It comes back only if that port still exists;
                // otherwise nothing is selected.
                comboBoxPorts.Items.Clear();
                foreach (var p in availablePorts)
                    comboBoxPorts.Items.Add(p);

                // ================= SEÇİLİ PORTU KORU =================
                if (!string.IsNullOrEmpty(selected) && availablePorts.Contains(selected))
                    comboBoxPorts.SelectedItem = selected;
            }
        }
        catch
        {
            // Port okuma hatası olursa sessizce geç
        }
    }

    private void timer_Tick(object sender, EventArgs e)
    {
        pcSaat.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss dddd");
    }

    private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
    {
        portManager.ClosePort(); // Uygulama kapanırken port temizlenir
    }


    // Gün butonu tıklandığında
    void DayButton_Click(object? sender, EventArgs e)
    {
        // 1. Önceki günü kaydet
        storage.SaveDay(currentDay, calendar.Slots);

        // 2. Yeni günü al ve yükle
        if (sender is Button btn)
        {
            // The day key changes only after the save above. LoadDay overwrites calendar.Slots, so
            // switching first would drop the edits of the day being left.
            currentDay = btn.Text; // örn: "Pazartesi"
            LoadDay(currentDay);
        }
    }

    void LoadDay(string dayName)
    {
        storage.LoadDay(dayName, calendar.Slots);   // ← dosyadan oku → takvim yükle
        calendar.AdjustSlotsForDay(dayName);        // ← açık / pasif slot ayarı
    }
}
