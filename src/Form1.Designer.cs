namespace GarriRa
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.TextBox tbLogs;

        private void InitializeComponent()
        {
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.tbLogs = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName="openFileDialog1";
            // 
            // tbLogs
            // 
            this.tbLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLogs.Location = new System.Drawing.Point(0, 48);
            this.tbLogs.Multiline=true;
            this.tbLogs.Name="tbLogs";
            this.tbLogs.ScrollBars=System.Windows.Forms.ScrollBars.Vertical;
            this.tbLogs.Size=new System.Drawing.Size(546, 236);
            this.tbLogs.TabIndex=7;
            // 
            // Form1
            // 
            this.ClientSize=new System.Drawing.Size(546, 284);
            this.Controls.Add(this.tbLogs);
            this.Name="Form1";
            this.Text="GarriRa Converter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
