/*
 * Button that recolors itself on click so that only one DayButtons in the whole process shows the
 * selected colors at a time.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZilSistemi.Core.Services
{
    public class DayButtons : Button
    {
        public Color SelectedColor { get; set; } = ColorTranslator.FromHtml("#0C4E93");
        public Color NormalColor { get; set; } = SystemColors.Control;
        public Color SelectedTextColor { get; set; } = Color.White;
        public Color NormalTextColor { get; set; } = Color.Black;

        // Bir seçili buton
        private static DayButtons _selectedButton;

        public DayButtons()
        {
            Click += OnClick;
            FlatStyle = FlatStyle.Flat;
            // Colors are applied once here. A NormalColor or NormalTextColor set later shows only
            // after the button has been selected and then deselected.
            BackColor = NormalColor;
            ForeColor = NormalTextColor;
        }

        /// <summary>
        /// The previous selection is kept in a static field shared by all instances, so a click
        /// clears the highlight of whichever DayButtons was clicked last, wherever it is placed.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {
            // eski butonu sıfırla
            if (_selectedButton != null)
            {
                _selectedButton.BackColor = _selectedButton.NormalColor;
                _selectedButton.ForeColor = _selectedButton.NormalTextColor;
            }

            // yeni butonu seçili yap
            _selectedButton = this;
            this.BackColor = SelectedColor;
            this.ForeColor = SelectedTextColor;
        }
    }
}
