namespace B1CrystalReportsBridge
{
    partial class B1CrystalReportsWinViewer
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
            this.rptViewer = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();
            // 
            // rptViewer
            // 
            this.rptViewer.ActiveViewIndex = -1;
            this.rptViewer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rptViewer.Cursor = System.Windows.Forms.Cursors.Default;
            this.rptViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rptViewer.Location = new System.Drawing.Point(0, 0);
            this.rptViewer.Name = "rptViewer";
            this.rptViewer.Size = new System.Drawing.Size(292, 273);
            this.rptViewer.TabIndex = 0;
            this.rptViewer.Load += new System.EventHandler(this.rptViewer_Load);
            this.rptViewer.ClickPage += new CrystalDecisions.Windows.Forms.PageMouseEventHandler(this.rptViewer_ClickPage);
            // 
            // B1CrystalReportsWinViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.rptViewer);
            this.Name = "B1CrystalReportsWinViewer";
            this.Text = "B1CrystalReportsWinViewer";
            this.Load += new System.EventHandler(this.B1CrystalReportsWinViewer_Load);
            this.ResumeLayout(false);
        }

        private CrystalDecisions.Windows.Forms.CrystalReportViewer rptViewer;
    }
}
