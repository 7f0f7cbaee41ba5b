using System.Drawing;
using System.Windows.Forms;

namespace ZilSistemi.UI.Forms
{
    partial class CalibrationForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalibrationForm));
            ilkOlcum = new Button();
            labelFirstDate = new Label();
            panel1 = new Panel();
            kalibrasyonuGosterButon = new Button();
            labelSecondDate = new Label();
            ikinciOlcum = new Button();
            sifirlaButon = new Button();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // ilkOlcum
            // 
            ilkOlcum.Font = new Font("Arial", 9F, FontStyle.Bold);
            ilkOlcum.ForeColor = Color.Black;
            ilkOlcum.Image = Properties.Resources._1;
            ilkOlcum.ImageAlign = ContentAlignment.TopCenter;
            ilkOlcum.Location = new System.Drawing.Point(12, 12);
            ilkOlcum.Name = "ilkOlcum";
            ilkOlcum.Size = new System.Drawing.Size(98, 45);
            ilkOlcum.TabIndex = 1;
            ilkOlcum.Text = "İlk Ölçüm";
            ilkOlcum.TextAlign = ContentAlignment.BottomCenter;
            ilkOlcum.TextImageRelation = TextImageRelation.Overlay;
            ilkOlcum.UseVisualStyleBackColor = true;
            ilkOlcum.Click += ilkOlcum_Click;
            // 
            // labelFirstDate
            // 
            labelFirstDate.AutoSize = true;
            labelFirstDate.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 162);
            labelFirstDate.Location = new System.Drawing.Point(116, 27);
            labelFirstDate.Name = "labelFirstDate";
            labelFirstDate.Size = new System.Drawing.Size(111, 16);
            labelFirstDate.TabIndex = 1;
            labelFirstDate.Text = "İlk Ölçüm Tarihi:";
            // 
            // panel1
            // 
            panel1.Controls.Add(kalibrasyonuGosterButon);
            panel1.Controls.Add(labelSecondDate);
            panel1.Controls.Add(ikinciOlcum);
            panel1.Controls.Add(sifirlaButon);
            panel1.Controls.Add(labelFirstDate);
            panel1.Controls.Add(ilkOlcum);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(428, 211);
            panel1.TabIndex = 0;
            // 
            // kalibrasyonuGosterButon
            // 
            kalibrasyonuGosterButon.Font = new Font("Arial", 9F, FontStyle.Bold);
            kalibrasyonuGosterButon.ForeColor = Color.Black;
            kalibrasyonuGosterButon.Image = Properties.Resources.sync;
            kalibrasyonuGosterButon.Location = new System.Drawing.Point(12, 154);
            kalibrasyonuGosterButon.Name = "kalibrasyonuGosterButon";
            kalibrasyonuGosterButon.Size = new System.Drawing.Size(185, 45);
            kalibrasyonuGosterButon.TabIndex = 3;
            kalibrasyonuGosterButon.Text = "Kalibrasyonu Göster";
            kalibrasyonuGosterButon.TextAlign = ContentAlignment.BottomCenter;
            kalibrasyonuGosterButon.TextImageRelation = TextImageRelation.Overlay;
            kalibrasyonuGosterButon.UseVisualStyleBackColor = true;
            kalibrasyonuGosterButon.Click += kalibrasyonuGoster_Click;
            // 
            // labelSecondDate
            // 
            labelSecondDate.AutoSize = true;
            labelSecondDate.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 162);
            labelSecondDate.Location = new System.Drawing.Point(116, 78);
            labelSecondDate.Name = "labelSecondDate";
            labelSecondDate.Size = new System.Drawing.Size(130, 16);
            labelSecondDate.TabIndex = 12;
            labelSecondDate.Text = "İkinci Ölçüm Tarihi:";
            // 
            // ikinciOlcum
            // 
            ikinciOlcum.Font = new Font("Arial", 9F, FontStyle.Bold);
            ikinciOlcum.ForeColor = Color.Black;
            ikinciOlcum.Image = Properties.Resources._2;
            ikinciOlcum.ImageAlign = ContentAlignment.TopCenter;
            ikinciOlcum.Location = new System.Drawing.Point(12, 63);
            ikinciOlcum.Name = "ikinciOlcum";
            ikinciOlcum.Size = new System.Drawing.Size(98, 45);
            ikinciOlcum.TabIndex = 2;
            ikinciOlcum.Text = "İkinci Ölçüm";
            ikinciOlcum.TextAlign = ContentAlignment.BottomCenter;
            ikinciOlcum.TextImageRelation = TextImageRelation.Overlay;
            ikinciOlcum.UseVisualStyleBackColor = true;
            ikinciOlcum.Click += ikinciOlcum_Click;
            // 
            // sifirlaButon
            // 
            sifirlaButon.Font = new Font("Arial", 9F, FontStyle.Bold);
            sifirlaButon.ForeColor = Color.Black;
            sifirlaButon.Image = Properties.Resources.reset;
            sifirlaButon.ImageAlign = ContentAlignment.TopCenter;
            sifirlaButon.Location = new System.Drawing.Point(231, 154);
            sifirlaButon.Name = "sifirlaButon";
            sifirlaButon.Size = new System.Drawing.Size(185, 45);
            sifirlaButon.TabIndex = 4;
            sifirlaButon.Text = "Cihazın Kalibrasyonunu Sıfırla";
            sifirlaButon.TextAlign = ContentAlignment.BottomCenter;
            sifirlaButon.TextImageRelation = TextImageRelation.Overlay;
            sifirlaButon.UseVisualStyleBackColor = true;
            sifirlaButon.Click += sifirlaButon_Click;
            // 
            // CalibrationForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(428, 211);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "CalibrationForm";
            Text = "MW-220 Zil Sistemi Konfigürasyonu";
            Load += CalibrationForm_Load;
            Shown += CalibrationForm_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        public Button ilkOlcum;
        private Label labelFirstDate;
        private Panel panel1;
        public Button sifirlaButon;
        public Button ikinciOlcum;
        private Label labelSecondDate;
        private Button kalibrasyonuGosterButon;
    }
}
