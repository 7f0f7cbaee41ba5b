namespace ZilSistemi.UI.Forms
{
    partial class ProgressForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            progressBar = new System.Windows.Forms.ProgressBar();
            progressLabel = new System.Windows.Forms.Label();
            iptalButon = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // progressBar
            // 
            progressBar.Location = new System.Drawing.Point(12, 55);
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(310, 23);
            progressBar.TabIndex = 0;
            // 
            // progressLabel
            // 
            progressLabel.AutoSize = true;
            progressLabel.Location = new System.Drawing.Point(12, 37);
            progressLabel.Name = "progressLabel";
            progressLabel.Size = new System.Drawing.Size(12, 15);
            progressLabel.TabIndex = 1;
            progressLabel.Text = "-";
            // 
            // iptalButon
            // 
            iptalButon.Location = new System.Drawing.Point(247, 114);
            iptalButon.Name = "iptalButon";
            iptalButon.Size = new System.Drawing.Size(75, 23);
            iptalButon.TabIndex = 1;
            iptalButon.Text = "İptal et";
            iptalButon.UseVisualStyleBackColor = true;
            iptalButon.Click += iptalButon_Click;
            // 
            // ProgressForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(334, 149);
            Controls.Add(iptalButon);
            Controls.Add(progressLabel);
            Controls.Add(progressBar);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "ProgressForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "ProgressForm";
            Load += ProgressForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label progressLabel;
        private System.Windows.Forms.Button iptalButon;
    }
}
