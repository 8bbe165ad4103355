/*
 * Shows a resizable log window where callers add rows of current time, name and message while work
 * runs. The close and save buttons start disabled and become usable only after EnableClose is
 * called. The dialog result stays Cancel unless the close button ends it with OK. Save writes
 * every row to a chosen text file, one tab-separated line each.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace IXRENOR.EVBETIX
{
	/// <summary>
	/// Allgemeine Protokollklasse
	/// </summary>
	public class Log : System.Windows.Forms.Form
	{
		#region private Variablen

		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView lstLog;
		private System.Windows.Forms.ColumnHeader colDatum;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colAktion;
		private System.Windows.Forms.Button btnSave;
		private System.ComponentModel.Container components = null;

		#endregion

		#region Konstruktor und Destruktor
		public Log()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			// Set before display so closing the window any way other than the close button reports
			// Cancel.
			DialogResult = System.Windows.Forms.DialogResult.Cancel;

			// Adds the creation time to the designer caption, so separate log windows can be told
			// apart.
			this.Text = this.Text + " " + System.DateTime.Now.ToString();
		}
		#endregion

		#region Ereignisroutinen
		private void btnOk_Click( object sender, System.EventArgs  e )
		{
			// OK mit Rückgabewert setzen
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		#endregion

		#region öffentliche Methoden
		/// <summary>
		/// Scrolls to the newest row and refreshes at once, so each entry is painted as soon as it
		/// is added.
		/// </summary>
		public void AddLog(string Name, string Message)
		{
			// neuer Eintrag in die Liste
			lstLog.Items.Add( new ListViewItem(new string[] {System.DateTime.Now.ToString(),
									        Name,
									        Message}));
			// letzter Eintrag anzeigen
			lstLog.EnsureVisible(lstLog.Items.Count - 1);
			// Darstellung aktualisieren
			lstLog.Refresh();
		}
		#endregion

		#region öffentliche Methoden
		/// <summary>
		/// Both buttons are disabled in the designer, so this is the shown way to let the user
		/// close or save.
		/// </summary>
		internal void EnableClose()
		{
			btnOk.Enabled = true;
			btnSave.Enabled = true;
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "CSV-Datei (Tabstopp-separiert)|*.txt";
			dlg.DefaultExt = "txt";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				StringBuilder buffer = new StringBuilder();
				foreach (ListViewItem item in lstLog.Items)
				{
					// Writes date, name and message in that order, ending each row with CRLF.
					buffer.AppendFormat("{0}\t{1}\t{2}\r\n", item.Text, item.SubItems[1].Text, item.SubItems[2].Text);
				}
			    // File.WriteAllText replaces any existing file with that name.
			    File.WriteAllText(dlg.FileName, buffer.ToString());
			}

		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnOk = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lstLog = new System.Windows.Forms.ListView();
            this.colDatum = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colAktion = new System.Windows.Forms.ColumnHeader();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Enabled = false;
            this.btnOk.Location = new System.Drawing.Point(610, 383);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Schließen";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Durchgeführte Aktionen";
            // 
            // lstLog
            // 
            this.lstLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDatum,
            this.colName,
            this.colAktion});
            this.lstLog.FullRowSelect = true;
            this.lstLog.GridLines = true;
            this.lstLog.Location = new System.Drawing.Point(5, 24);
            this.lstLog.MultiSelect = false;
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(687, 353);
            this.lstLog.TabIndex = 5;
            this.lstLog.UseCompatibleStateImageBehavior = false;
            this.lstLog.View = System.Windows.Forms.View.Details;
            // 
            // colDatum
            // 
            this.colDatum.Text = "Datum";
            this.colDatum.Width = 120;
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 210;
            // 
            // colAktion
            // 
            this.colAktion.Text = "Aktion";
            this.colAktion.Width = 310;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(529, 383);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "Speichern";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // Log
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(697, 411);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lstLog);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "Log";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Protokoll";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
