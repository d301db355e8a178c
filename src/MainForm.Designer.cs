namespace AVUpdaterUi
{
    public partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Timer runTimer;

        private System.Windows.Forms.RichTextBox rtOutput;

        private System.Windows.Forms.Button btnClose;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.runTimer = new System.Windows.Forms.Timer(this.components);
            this.rtOutput = new System.Windows.Forms.RichTextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // runTimer
            this.runTimer.Interval = 500;
            this.runTimer.Tick += this.runTimer_Tick;

            // rtOutput
            this.rtOutput.Location = new System.Drawing.Point(12, 12);
            this.rtOutput.Name = "rtOutput";
            this.rtOutput.ReadOnly = true;
            this.rtOutput.Size = new System.Drawing.Size(543, 246);
            this.rtOutput.TabIndex = 0;
            this.rtOutput.Text = "";
            this.rtOutput.LinkClicked += this.rtOutput_LinkClicked;

            // btnClose
            this.btnClose.Location = new System.Drawing.Point(453, 264);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += this.btnClose_Click;

            // MainForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(564, 301);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.rtOutput);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximumSize = new System.Drawing.Size(580, 340);
            this.MinimumSize = new System.Drawing.Size(580, 340);
            this.Name = "MainForm";
            this.Text = "Form1";
            this.ResumeLayout(false);
        }
    }
}
