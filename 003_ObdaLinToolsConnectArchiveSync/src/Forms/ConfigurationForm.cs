/*
 * Dialog for editing the Obdalin.ini folder and the temp folder kept in Config.Instance. Both text
 * boxes are filled from Config when the form is built. Save runs CheckConfig, which stops at the
 * first failing rule with an error box. It then writes only the changed values back through
 * Config's setters, which persist them, and sets DialogResult to OK so a modal ShowDialog returns.
 * The browse button for the ini file fills the folder box from the chosen file's path.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ObdaLin.Library.DP.UIHelper.Tools;
using ObdaLin.Library.DP.Pdf.Tools;
using ObdaLin.Tools.Connect.ArchiveSync.Properties;

namespace ObdaLin.Tools.Connect.ArchiveSync.Forms
{
    public partial class ConfigurationForm : Form
    {
        public ConfigurationForm()
        {
            InitializeComponent();
            this.Initialize();
        }

        protected void Initialize()
        {
            this.StartPosition = FormStartPosition.CenterParent;
            this.tbxIni.Text = Config.Instance.PathObdalinIni;
            this.tbxTemp.Text = Config.Instance.PathTemp;
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Rules run in order: ini folder not empty, Obdalin.ini present in that folder, temp path
        /// not empty, temp folder existing or creatable. Passing the rules creates a missing temp
        /// folder as a side effect, before anything is saved.
        /// </summary>
        protected bool CheckConfig()
        {
            if (string.IsNullOrEmpty(this.tbxIni.Text))
                return ShowAlert("Obdalin.ini path cannot be empty.");
            if (!System.IO.File.Exists(FSTools.AddBackSlash(this.tbxIni.Text)+ "Obdalin.ini"))
                return ShowAlert("Obdalin.ini path is not valid.");
            if (string.IsNullOrEmpty(this.tbxTemp.Text))
                return ShowAlert("Temp path cannot be empty.");
            if (!System.IO.Directory.Exists(this.tbxTemp.Text))
            {
                try
                {
                    // Any exception from creation, such as an invalid path or missing rights, is
                    // reported as a single alert.
                    System.IO.Directory.CreateDirectory(this.tbxTemp.Text);
                }
                catch
                {
                    return ShowAlert("Temp path cannot be create.") ;
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns false so that each failing rule can return its call directly.
        /// </summary>
        protected bool ShowAlert(string message)
        {
            MessageBox.Show(this, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (!this.CheckConfig())
                return;
            // The ini path is stored after FSTools.RemoveBackSlash, while the temp path is stored
            // exactly as typed.
            if (this.tbxIni.Text != Config.Instance.PathObdalinIni)
                Config.Instance.PathObdalinIni = FSTools.RemoveBackSlash(this.tbxIni.Text);
            if (this.tbxTemp.Text != Config.Instance.PathTemp)
                Config.Instance.PathTemp = this.tbxTemp.Text;
            this.DialogResult = DialogResult.OK;
        }

        private void BtnIni_Click(object sender, EventArgs e)
        {
            string file=FSSelector.GetOpenFile(this,"Obdalin.ini | Obdalin.ini","Locate Obdalin.ini");
            // CheckConfig expects a folder and appends Obdalin.ini itself.
            this.tbxIni.Text =FSTools.GetRoot(file);
            
        }

        private void BtnTemp_Click(object sender, EventArgs e)
        {

        }
    }
}
