using System;
using System.Windows.Forms;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Log-on to the company when single sign-on gave none: server, company database, user and password.
    /// OK connects the company and closes the dialog; the caller checks whether the connection holds.
    /// </summary>
    public class FormB1LogIn : Form
    {
        private readonly TextBox txtServer = new TextBox { Name = "txtServer" };
        private readonly TextBox txtCompanyDB = new TextBox { Name = "txtCompanyDB" };
        private readonly TextBox txtUserName = new TextBox { Name = "txtUserName" };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };

        public FormB1LogIn()
        {
            Text = StringTable.SAPBusinessOne;
            FormLayout.Build(this, new Control[] { txtServer, txtCompanyDB, txtUserName, txtPassword },
                new[] { "Server", "Company", "User", "Password" }, OnOK);
        }

        public SAPbobsCOM.Company Company { get; set; }

        /// <summary>Server, company database and user of the connection made.</summary>
        public string ConnectionInfo { get; private set; }

        private void OnOK(object sender, EventArgs e)
        {
            Company.Server = txtServer.Text;
            Company.CompanyDB = txtCompanyDB.Text;
            Company.UserName = txtUserName.Text;
            Company.Password = txtPassword.Text;
            Company.Connect();
            ConnectionInfo = string.Format("{0};{1};{2}", Company.Server, Company.CompanyDB, Company.UserName);
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>Lays out the add-in's dialogs: one labelled control a row, then OK and Cancel.</summary>
    internal static class FormLayout
    {
        internal static void Build(Form form, Control[] controls, string[] labels, EventHandler onOK, string okText = "OK", string cancelText = "Cancel")
        {
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = form.MaximizeBox = false;
            for (int i = 0; i < controls.Length; i++)
            {
                form.Controls.Add(new Label { Text = labels[i], Left = 10, Top = 12 + i * 28, Width = 90 });
                controls[i].SetBounds(100, 10 + i * 28, 220, controls[i].Height);
                form.Controls.Add(controls[i]);
            }
            int top = 14 + controls.Length * 28;
            Button ok = new Button { Name = "btnOK", Text = okText, Left = 160, Top = top };
            Button cancel = new Button { Name = "btnCancel", Text = cancelText, Left = 245, Top = top, DialogResult = DialogResult.Cancel };
            ok.Click += onOK;
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.ClientSize = new System.Drawing.Size(335, top + 35);
        }
    }
}
