// Stands in for the UI helper library: a sign-in dialog whose check is left to the subclass.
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

        public AuthForm()
        {
            this.lblDescription = new Label() { Location = new Point(12, 9), Size = new Size(300, 20) };
            Label lblUserName = new Label() { Text = "Username", Location = new Point(12, 40), Size = new Size(80, 20) };
            this.tbxUserName = new TextBox() { Location = new Point(95, 37), Size = new Size(217, 20) };
            Label lblPassword = new Label() { Text = "Password", Location = new Point(12, 68), Size = new Size(80, 20) };
            this.tbxPassword = new TextBox() { Location = new Point(95, 65), Size = new Size(217, 20), UseSystemPasswordChar = true };
            this.lblError = new Label() { Location = new Point(12, 92), Size = new Size(300, 20), ForeColor = Color.Red };
            Button btnSignIn = new Button() { Text = "Sign in", Location = new Point(156, 118), Size = new Size(75, 23) };
            Button btnCancel = new Button() { Text = "Cancel", Location = new Point(237, 118), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            btnSignIn.Click += (sender, e) => this.OnSignIn();

            this.ClientSize = new Size(324, 153);
            this.Controls.AddRange(new Control[] { this.lblDescription, lblUserName, this.tbxUserName, lblPassword, this.tbxPassword, this.lblError, btnSignIn, btnCancel });
            this.AcceptButton = btnSignIn;
            this.CancelButton = btnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Called by the sign-in button; the subclass checks the entries and closes the dialog.
        /// </summary>
        public virtual void OnSignIn()
        {
        }
    }
}
