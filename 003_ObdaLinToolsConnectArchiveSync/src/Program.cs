/*
 * Starts the tool. Credentials given as -u and -p skip the sign-in dialog; otherwise
 * ConnectionForm asks for them. With a Connect connection in hand, it opens MainForm, or, when
 * -folderCode names a folder, it loads that company through CompanyDAO and goes straight to
 * ProgressForm with the company selected.
 */
using ObdaLin.Connect.SDK.Client;

using ObdaLin.Library.DP.Connect.ArchiveSync.DAO;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Tools.Connect.ArchiveSync.Forms;
using System;
using System.Windows.Forms;

namespace ObdaLin.Tools.Connect.ArchiveSync
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string username = GetValue(args, "-u");
            string password = GetValue(args, "-p");
            string folderCode = GetValue(args, "-folderCode");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Connection connection;
            // GetValue returns an empty string for a missing key, so -u alone decides the silent
            // path; if -p is missing, an empty password is passed.
            if (!string.IsNullOrEmpty(username))
            {
                string errorMessage;
                connection = ConnectionForm.GetConnection(username, password, out errorMessage);
                if (connection == null)
                {
                    MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
            }
            else
            {
                ConnectionForm frmConnection = new ConnectionForm();

                if (frmConnection.ShowDialog() == DialogResult.OK)
                    connection = frmConnection.Connection;
                else
                {
                    Application.Exit();
                    return;
                }
            }

            if (string.IsNullOrEmpty(folderCode))
                Application.Run(new MainForm(connection));
            else
            {
                Classic wb = new Classic(Config.Instance.PathObdalinIni, "org", Config.Instance.PathTemp);
                // The DAO needs both the Connect connection and the Classic object built from the
                // configured ini and temp paths.
                Company company = new CompanyDAO(connection, wb).Get(folderCode);
                if (company == null)
                {
                    MessageBox.Show($"The folder or its informations cannot be found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Both the Classic object and the connection are closed before returning, as
                    // no form receives them.
                    wb.Close();
                    connection.Close();
                    Application.Exit();
                    return;
                }
                company.IsSelected = true;
                Application.Run(new ProgressForm(connection, company, wb));
            }
        }

        /// <summary>
        /// Matches keys case-insensitively and returns the value after the first match; for
        /// example, {"-U", "x"} gives "x" for key "-u", while a key in last place has no value and
        /// yields an empty string.
        /// </summary>
        static private string GetValue(string[] args, string key)
        {
            if (args != null)
            {
                key = key.ToUpperInvariant();
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].ToUpperInvariant().CompareTo(key) == 0 && i < args.Length - 1)
                        return args[i + 1];
                }
            }
            return "";
        }
    }
}
