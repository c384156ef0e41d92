namespace GarriRa
{
    partial class ConverterUI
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
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnFileOpen = new System.Windows.Forms.Button();
            this.btnConvert = new System.Windows.Forms.Button();
            this.listBoxResult = new System.Windows.Forms.ListBox();
            this.lblCurrentFile = new System.Windows.Forms.Label();
            this.progressBarCurrentFile = new System.Windows.Forms.ProgressBar();
            this.progressBarAllFiles = new System.Windows.Forms.ProgressBar();
            this.lblPath = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // btnFileOpen
            // 
            this.btnFileOpen.Location = new System.Drawing.Point(172, 279);
            this.btnFileOpen.Name = "btnFileOpen";
            this.btnFileOpen.Size = new System.Drawing.Size(88, 36);
            this.btnFileOpen.TabIndex = 0;
            this.btnFileOpen.Text = "Select Input Files...";
            this.btnFileOpen.UseVisualStyleBackColor = true;
            this.btnFileOpen.Click += new System.EventHandler(this.btnFileOpen_Click);
            // 
            // btnConvert
            // 
            this.btnConvert.Enabled = false;
            this.btnConvert.Location = new System.Drawing.Point(278, 279);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(87, 36);
            this.btnConvert.TabIndex = 1;
            this.btnConvert.Text = "Convert...";
            this.btnConvert.UseVisualStyleBackColor = true;
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // listBoxResult
            // 
            this.listBoxResult.FormattingEnabled = true;
            this.listBoxResult.Location = new System.Drawing.Point(6, 63);
            this.listBoxResult.Name = "listBoxResult";
            this.listBoxResult.Size = new System.Drawing.Size(534, 186);
            this.listBoxResult.TabIndex = 2;
            this.listBoxResult.TabStop = false;
            // 
            // lblCurrentFile
            // 
            this.lblCurrentFile.AutoSize = true;
            this.lblCurrentFile.Location = new System.Drawing.Point(6, 23);
            this.lblCurrentFile.Name = "lblCurrentFile";
            this.lblCurrentFile.Size = new System.Drawing.Size(531, 13);
            this.lblCurrentFile.TabIndex = 3;
            this.lblCurrentFile.Text = "Current file                                                                           " +
                "                                                                       ";
            // 
            // progressBarCurrentFile
            // 
            this.progressBarCurrentFile.Location = new System.Drawing.Point(6, 42);
            this.progressBarCurrentFile.Name = "progressBarCurrentFile";
            this.progressBarCurrentFile.Size = new System.Drawing.Size(534, 18);
            this.progressBarCurrentFile.TabIndex = 4;
            // 
            // progressBarAllFiles
            // 
            this.progressBarAllFiles.Location = new System.Drawing.Point(6, 259);
            this.progressBarAllFiles.Name = "progressBarAllFiles";
            this.progressBarAllFiles.Size = new System.Drawing.Size(534, 11);
            this.progressBarAllFiles.TabIndex = 5;
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(6, 6);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(29, 13);
            this.lblPath.TabIndex = 6;
            this.lblPath.Text = "Path";
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(411, 279);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 35);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ConverterUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 323);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.progressBarAllFiles);
            this.Controls.Add(this.progressBarCurrentFile);
            this.Controls.Add(this.lblCurrentFile);
            this.Controls.Add(this.listBoxResult);
            this.Controls.Add(this.btnConvert);
            this.Controls.Add(this.btnFileOpen);
            this.Name = "ConverterUI";
            this.Text = "GarriRa";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button btnFileOpen;
        private System.Windows.Forms.Button btnConvert;
        private System.Windows.Forms.ListBox listBoxResult;
        private System.Windows.Forms.Label lblCurrentFile;
        private System.Windows.Forms.ProgressBar progressBarCurrentFile;
        private System.Windows.Forms.ProgressBar progressBarAllFiles;
        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.Button btnCancel;

    }
}
