/*
 * Builds one alarm row of three WinForms controls: a check box labelled with the index, an HH:mm
 * time picker and a duration text box, all on one row at fixed offsets from (x, y). The picker and
 * text box stay disabled until the box is ticked. The row only appears once AddToForm places its
 * controls on a parent.
 */
using System;
using System.Windows.Forms;

namespace ZilSistemi.UI
{
    public class AlarmSlot
    {
        public CheckBox Check { get; private set; } = null!;
        public DateTimePicker Time { get; private set; } = null!;

        public TextBox Duration { get; private set; } = null!;

        /// <summary>
        /// Check sits at x, Time at x + 40 and Duration at x + 100, so rows built with different y
        /// values line up in columns.
        /// </summary>
        public AlarmSlot(int index, int x, int y)
        {
            Check = new CheckBox
            {
                Location = new System.Drawing.Point(x, y),
                Text = index.ToString(),
                AutoSize = true
            };

            Time = new DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "HH:mm",
                ShowUpDown = true,
                Location = new System.Drawing.Point(x + 40, y),
                Size = new System.Drawing.Size(50, 15),
                Text = "00:00",
                Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Regular),
                Enabled = false
            };

            Duration = new TextBox
            {
                Text = "3",
                Location = new System.Drawing.Point(x + 100, y),
                Size = new System.Drawing.Size(18, 15),
                Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Regular),
                TextAlign = HorizontalAlignment.Center,
                Enabled = false
            };

            // TextBox için Validation'lar
            Duration.KeyPress += (sender, e) =>
            {
                // Control characters pass so Backspace still works, and every other non-digit
                // keystroke is dropped.
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                }
            };

            Duration.Leave += (sender, e) =>
            {
                // On losing focus the text is forced into 1..99: "250" becomes "99", "0" becomes
                // "1", and empty text or a number too large for int falls back to "3".
                if (int.TryParse(Duration.Text, out int val))
                {
                    int clamped = Math.Clamp(val, 1, 99);
                    Duration.Text = clamped.ToString();
                }
                else
                {
                    Duration.Text = "3";
                }
            };



            Check.CheckedChanged += Check_CheckedChanged;
        }

        /// <summary>
        /// Keeps both inputs' enabled state equal to the check box on every toggle, through the
        /// subscription made in the constructor.
        /// </summary>
        public void Check_CheckedChanged(object? sender, EventArgs e)
        {
            bool isChecked = Check.Checked;

            Time.Enabled = isChecked;
            Duration.Enabled = isChecked;
        }

        public void AddToForm(Control parent)
        {
            parent.Controls.Add(Check);
            parent.Controls.Add(Time);
            parent.Controls.Add(Duration);
        }

        public void SetVisible(bool visible)
        {
            Check.Visible = visible;
            Time.Visible = visible;
            Duration.Visible = visible;
        }
    }
}
