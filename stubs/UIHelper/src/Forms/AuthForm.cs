// Stands in for the UI helper library: a sign-in dialog whose check is left to the subclass.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaLin.Library.DP.UIHelper.Forms
{
    public class AuthForm : Form
    {
        protected Label lblDescription;
        protected Label lblError;
        protected TextBox tbxUserName;
        protected TextBox tbxPassword;
        protected Button btnSignIn;
        protected Button btnCancel;

        public AuthForm()
        {
            this.lblDescription = new Label() { Location = new Point(12, 9), Size = new Size(300, 20) };
            Label lblUserName = new Label() { Text = "Username", Location = new Point(12, 40), Size = new Size(80, 20) };
            this.tbxUserName = new TextBox() { Name = "tbxUserName", Location = new Point(95, 37), Size = new Size(217, 20) };
            Label lblPassword = new Label() { Text = "Password", Location = new Point(12, 68), Size = new Size(80, 20) };
            this.tbxPassword = new TextBox() { Name = "tbxPassword", Location = new Point(95, 65), Size = new Size(217, 20), UseSystemPasswordChar = true };
            this.lblError = new Label() { Location = new Point(12, 92), Size = new Size(300, 20), ForeColor = Color.Red };
            this.btnSignIn = new Button() { Name = "btnSignIn", Text = "Sign in", Location = new Point(156, 118), Size = new Size(75, 23) };
            this.btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", Location = new Point(237, 118), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            this.btnSignIn.Click += BtnSignIn_Click;

            this.ClientSize = new Size(324, 153);
            this.Controls.AddRange(new Control[] { this.lblDescription, lblUserName, this.tbxUserName, lblPassword, this.tbxPassword, this.lblError, this.btnSignIn, this.btnCancel });
            this.AcceptButton = this.btnSignIn;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void BtnSignIn_Click(object sender, EventArgs e)
        {
            this.OnSignIn();
        }

        /// <summary>
        /// Called by the sign-in button; the subclass checks the entries and closes the dialog.
        /// </summary>
        public virtual void OnSignIn()
        {
        }
    }
}
