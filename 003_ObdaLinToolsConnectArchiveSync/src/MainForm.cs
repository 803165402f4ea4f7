/*
 * Main window that lists companies in a CompanyGrid and starts the sync for the selected ones. On
 * Load it checks the saved paths and opens ConfigurationForm when they are invalid, loading
 * nothing unless that dialog returns OK. A background thread then builds the Classic wrapper,
 * fetches companies through CompanyDAO and hands them to the grid on the UI thread. The Start
 * button stays disabled until the grid reports its first item. A close during loading is deferred
 * until the loader finishes, and the final close shuts the connection and the wrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Library.DP.Connect.ArchiveSync.DAO;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.UIHelper.Controls.GridView;
using ObdaLin.Library.DP.UIHelper.Tools;
using ObdaLin.Library.DP.Pdf.Tools;
using ObdaLin.Tools.Connect.ArchiveSync.Controls;
using ObdaLin.Tools.Connect.ArchiveSync.Forms;

namespace ObdaLin.Tools.Connect.ArchiveSync
{
    public class MainForm : Form
    {
        /// <summary>
        /// Supplied by the caller and closed by this form in FormClosing.
        /// </summary>
        protected Connection connection;
        protected CompanyGrid grvCompanies;
        protected Thread loadThread;
        /// <summary>
        /// Created on the loader thread in Bind, shared with CompanyDAO and ProgressForm, and
        /// closed when the form closes.
        /// </summary>
        protected Classic classicWrapper;
        protected ProgressForm progressForm;
        private Button btnRun;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set in FormClosing and read inside Bind's Invoke callback; both run on the UI thread.
        /// </summary>
        private bool closeRequested;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblStatus;

        public MainForm(Connection connection)
        {
            InitializeComponent();
            this.connection = connection;
            this.Initialize();
        }

        protected void Initialize()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += MainForm_FormClosing;
            this.Resize += MainForm_Resize;
            this.Load += MainForm_Load;
            this.grvCompanies = new CompanyGrid();
            this.grvCompanies.OnFirstItemLoaded += GrvCompanies_OnFirstItemLoaded;
            this.Controls.Add(this.grvCompanies);
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            // Must follow the creation of grvCompanies, because SetSize places the button relative
            // to the grid.
            this.SetSize();
        }

        /// <summary>
        /// Both updates go through Invoke, so this handler works whichever thread the grid raises
        /// the event on.
        /// </summary>
        private void GrvCompanies_OnFirstItemLoaded(object sender, MGridView<Company>.VirtualGridEventArgs e)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                this.lblStatus.Text = "Ready";
            }));
            this.btnRun.Invoke(new MethodInvoker(() =>
            {
                this.btnRun.Enabled = true;
            }));
        }

        /// <summary>
        /// Same checks as ConfigurationForm.CheckConfig but silent: the ini folder must contain
        /// Obdalin.ini, and a missing temp folder is created, any creation error counting as
        /// invalid.
        /// </summary>
        protected bool CheckConfig()
        {
            if (string.IsNullOrEmpty(Config.Instance.PathObdalinIni))
                return false;
            if (!System.IO.File.Exists(FSTools.AddBackSlash(Config.Instance.PathObdalinIni) + "Obdalin.ini"))
                return false;
            if (string.IsNullOrEmpty(Config.Instance.PathTemp))
                return false;
            if (!System.IO.Directory.Exists(Config.Instance.PathTemp))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(Config.Instance.PathTemp);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Runs on loadThread, so the slow fetch does not block the window. Only the grid
        /// assignment, or the deferred close, is marshalled back to the UI thread.
        /// </summary>
        protected void Bind()
        {
            if (classicWrapper == null)
            {
                this.classicWrapper = new Classic(Config.Instance.PathObdalinIni, "org", Config.Instance.PathTemp);
            }
            CompanyDAO companyEngine = new CompanyDAO(connection, classicWrapper);
            List<Company> companies = companyEngine.List(true);
            this.grvCompanies.Invoke(new MethodInvoker(() =>
            {
                if (this.closeRequested)
                {
                    // The loader thread is still alive while it waits inside this Invoke. Without
                    // clearing loadThread, FormClosing would see IsAlive and cancel the close
                    // again.
                    this.loadThread = null;
                    this.Close();
                    return;
                }
                this.grvCompanies.Companies = companies;
            }));
        }
        /// <summary>
        /// Example with the 846x575 client area: the grid sits at (10,10) with size 826x495, so its
        /// bottom is 505. The 75-wide button goes to x = 846-10-75 = 761 and y = 515.
        /// </summary>
        protected void SetSize()
        {
            this.grvCompanies.SetBounds(10, 10, this.ClientRectangle.Width - 20, this.ClientRectangle.Height - 80);
            this.btnRun.SetBounds((this.ClientRectangle.Width - 10 - this.btnRun.Width), this.grvCompanies.Bottom + 10, btnRun.Width, btnRun.Height);
        }
        private void MainForm_Load(object sender, EventArgs e)
        {
            // When the dialog returns OK, its Save has already written the new paths into Config,
            // so Bind reads them.
            if (!CheckConfig())
            {
                ConfigurationForm configForm = new ConfigurationForm();
                if (configForm.ShowDialog() != DialogResult.OK)
                    return;
            }
            this.loadThread = new Thread(Bind);
            this.loadThread.Start();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            this.SetSize();
        }
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling here leaves the close to Bind, which calls Close once its data arrives.
            if (this.loadThread != null && this.loadThread.IsAlive)
            {
                this.closeRequested = true;
                e.Cancel = true;
                return;
            }

            // Runs on every accepted close. The wrapper is closed only if Bind got far enough to
            // create it.
            this.connection.Close();
            if (this.classicWrapper != null)
            {
                this.classicWrapper.Close();
            }
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            this.Run();
        }

        protected void Run()
        {
            // Requires at least one selected company but passes the whole list to ProgressForm.
            // ShowDialog blocks here until that form closes.
            if (grvCompanies.Companies != null)
            {
                bool selected = false;
                for (int i = 0; i < this.grvCompanies.Companies.Count; i++)
                {
                    if (grvCompanies.Companies[i].IsSelected)
                    {
                        selected = true;
                        break;
                    }
                }
                if (selected)
                {
                    this.lblStatus.Text = "Running";
                    this.btnRun.Enabled = false;
                    this.progressForm = new ProgressForm(this.connection, grvCompanies.Companies, this.classicWrapper);
                    this.progressForm.FormClosed += ProgressForm_FormClosed;
                    this.progressForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Restores the Start button and shows "Finish" after the progress dialog closes, whatever
        /// the outcome of the run.
        /// </summary>
        private void ProgressForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.grvCompanies.Invoke(new MethodInvoker(() =>
            {
                this.btnRun.Enabled = true;
            }));
            this.Invoke(new MethodInvoker(() =>
            {
                this.lblStatus.Text = "Finish";
            }));
        }



        #region AUTOGENERETED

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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRun = new Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnRun
            // 
            this.btnRun.Enabled = false;
            this.btnRun.Location = new Point(759, 527);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new Size(75, 23);
            this.btnRun.TabIndex = 0;
            this.btnRun.Text = "Start";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += BtnStart_Click;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 553);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(846, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(48, 17);
            this.lblStatus.Text = "Binding";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(846, 575);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnRun);
            this.Name = "MainForm";
            this.Text = "Archives Sync";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
    }
}
