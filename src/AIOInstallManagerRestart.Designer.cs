namespace Ixtelin.AIOInstallManager
{
    partial class AIOInstallManagerRestart
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelText = new System.Windows.Forms.Label();
            this.buttonRestart = new System.Windows.Forms.Button();
            this.buttonLater = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labelText
            //
            this.labelText.Location = new System.Drawing.Point(12, 12);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(400, 100);
            this.labelText.TabIndex = 0;
            this.labelText.Text = Resources.Cultures.Resources.RestartText1;
            //
            // buttonRestart
            //
            this.buttonRestart.Location = new System.Drawing.Point(256, 126);
            this.buttonRestart.Name = "buttonRestart";
            this.buttonRestart.Size = new System.Drawing.Size(75, 23);
            this.buttonRestart.TabIndex = 1;
            this.buttonRestart.Text = Resources.Cultures.Resources.ButtonRestart;
            this.buttonRestart.UseVisualStyleBackColor = true;
            this.buttonRestart.Click += new System.EventHandler(this.buttonRestart_Click);
            //
            // buttonLater
            //
            this.buttonLater.Location = new System.Drawing.Point(337, 126);
            this.buttonLater.Name = "buttonLater";
            this.buttonLater.Size = new System.Drawing.Size(75, 23);
            this.buttonLater.TabIndex = 2;
            this.buttonLater.Text = Resources.Cultures.Resources.ButtonLater;
            this.buttonLater.UseVisualStyleBackColor = true;
            this.buttonLater.Click += new System.EventHandler(this.buttonLater_Click);
            //
            // AIOInstallManagerRestart
            //
            this.AcceptButton = this.buttonRestart;
            this.CancelButton = this.buttonLater;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 161);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.buttonRestart);
            this.Controls.Add(this.buttonLater);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AIOInstallManagerRestart";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Resources.Cultures.Resources.FormTitle;
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelText;
        private System.Windows.Forms.Button buttonRestart;
        private System.Windows.Forms.Button buttonLater;
    }
}
