/*
 * Shows a progress window while a Synchronizer works through a list of companies on a background
 * thread. Load creates the synchronizer with this form as its listener and starts the thread.
 * OnUpdate and OnFinish read the synchronizer's named progress items ("Company", "BookYear",
 * "Journal", "File", "Main") and marshal every control change through Invoke. IsRunning stops the
 * window from closing until OnFinish clears it. A stand-alone form also closes the classic wrapper
 * and the connection when it closes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObdaLin.Library.DP.Connect.ArchiveSync.Engine;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.UIHelper.Progress;
using ObdaLin.Connect.SDK.Client;

namespace ObdaLin.Tools.Connect.ArchiveSync.Forms
{
    public class ProgressForm : Form, IProgressListener
    {
        protected Connection connection;
        protected List<Company> companies;
        protected Thread progressThread;
        protected Synchronizer synchronizer;
        /// <summary>
        /// Set to true by Run on the worker thread and back to false by OnFinish. FormClosing reads
        /// it to block closing, and BtnCancel_Click reads it to decide whether to raise the cancel
        /// flag.
        /// </summary>
        public bool IsRunning = false;
        protected Classic classicWrapper;
        protected bool isStandAlone;

        private System.ComponentModel.IContainer components = null;
        private ProgressBar progressCompany;
        private ProgressBar progressFile;
        private Label lblCompany;
        private Label lblFile;
        private Button btnCancel;
        private Label lblMain;

        /**
         * Progress form
         * 
         * @param connection Current connection
         * @param companies Current current companies
         * @param classicWrapper Current classic connection
         */
        public ProgressForm(Connection connection, List<Company> companies, Classic classicWrapper)
        {
            InitializeComponent();
            this.connection = connection;
            this.companies = companies;
            this.classicWrapper = classicWrapper;
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            Initialize();
        }

        /// <summary>
        /// Wraps the single company in a one-element list and marks the form stand-alone. The form
        /// then closes the wrapper and connection itself, and it stays visible in the taskbar.
        /// </summary>
        public ProgressForm(Connection connection, Company company, Classic classicWrapper)
        {
            InitializeComponent();
            this.connection = connection;
            this.companies = new List<Company>()
            {
                company
            };
            this.classicWrapper = classicWrapper;
            Initialize(true);
        }

        /**
         * Form initialization
         * 
         * @param isStandAlone
         */
        protected void Initialize(bool isStandAlone = false)
        {
            this.isStandAlone = isStandAlone;
            this.StartPosition = FormStartPosition.CenterScreen;

            if (!isStandAlone)
            {
                this.ShowInTaskbar = false;
            }
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
            lblMain.Text = "";
            // The synchronizer is built at Load rather than in the constructor. It receives this
            // form as the listener that gets the progress callbacks.
            synchronizer = new Synchronizer(classicWrapper, Config.Instance.PathTemp, this);
            progressThread = new Thread(Run);
            progressThread.Start();
        }

        protected void Run()
        {
            this.IsRunning = true;
            synchronizer.Synchronize(connection, companies);
        }

        /// <summary>
        /// Resizes the bar only when the count is positive and has changed, and resets it to empty.
        /// For example, count 5 on a bar with maximum 100 gives maximum 5 and value 0, and a later
        /// step 3 gives value 3. A step above the count is ignored, so the value never passes the
        /// maximum.
        /// </summary>
        protected void SetValue(ProgressCollection.Item item, ProgressBar bar)
        {
            if (item.Count > 0 && bar.Maximum != item.Count)
            {
                bar.Maximum = item.Count;
                bar.Value = 0;
            }
            if (item.Step <= item.Count && bar.Value != item.Step)
            {
                bar.Value = item.Step;
            }
        }

        public void OnReady(int steps)
        {
        }

        public void OnUpdate()
        {
            ProgressCollection progress = synchronizer.Progress;
            string data = "";

            // Step is zero-based, so step 0 of 3 is displayed as "Company (1/3)".
            data += "Company (" + (progress.Get("Company").Step + 1) + "/" + progress.Get("Company").Count + ") : ";
            data += progress.Get("Company").Name + " - " + progress.Get("BookYear").Name + " - " + progress.Get("Journal").Name;
            // Invoke runs synchronously. This label therefore gets the company text before data is
            // reused for the file line below.
            lblCompany.Invoke(new MethodInvoker(delegate {
                lblCompany.Text = data;
            }));
            progressCompany.Invoke(new MethodInvoker(delegate {
                SetValue(progress.Get("Company"), progressCompany);
            }));

            progressFile.Invoke(new MethodInvoker(delegate {
                SetValue(progress.Get("File"), progressFile);
            }));
            data = "File : " + progress.Get("File").Name;
            lblFile.Invoke(new MethodInvoker(delegate {
                lblFile.Text = data;
            }));
            // Once cancel is raised, the "Main" text is no longer written, so the cancellation
            // notice stays on screen.
            if (!synchronizer.Cancel.Value)
            {
                lblMain.Invoke(new MethodInvoker(delegate {
                    lblMain.Text = progress.Get("Main").Name;
                }));
            }
        }

        public void OnStep()
        {
        }

        public void OnFinish(bool result)
        {
            // Cleared before Close is invoked, otherwise FormClosing would refuse to close.
            this.IsRunning = false;

            string message = "The operation has been performed.";
            if (synchronizer.Cancel.Value)
            {
                message = "The operation has been canceled.";
            }
            // Invoke blocks the worker thread until the message box is dismissed. Only after that
            // does the second Invoke close the form.
            this.Invoke(new MethodInvoker(delegate {
                MessageBox.Show(message, "Information", MessageBoxButtons.OK);
            }));
            this.Invoke(new MethodInvoker(delegate {
                this.Close();
            }));
        }

        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.IsRunning)
            {
                // While the synchronization runs, closing is refused. The user can only request
                // cancellation and wait for OnFinish.
                e.Cancel = true;
                return;
            }

            if (this.isStandAlone)
            {
                // Only the stand-alone form releases the wrapper and connection it was given.
                classicWrapper.Close();
                connection.Close();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Check if current is running
            if (this.IsRunning)
            {
                // Only raises the shared flag. The form stays open until the synchronizer reports
                // through OnFinish.
                synchronizer.Cancel.Value = true;
                lblMain.Invoke(new MethodInvoker(delegate {
                    lblMain.Text = "Operation canceled, please wait...";
                }));
            }
        }

        public void OnMessage(string action, string message)
        {
        }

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
            this.progressCompany = new System.Windows.Forms.ProgressBar();
            this.progressFile = new System.Windows.Forms.ProgressBar();
            this.lblCompany = new System.Windows.Forms.Label();
            this.lblFile = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblMain = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressCompany
            // 
            this.progressCompany.Location = new System.Drawing.Point(15, 25);
            this.progressCompany.Name = "progressCompany";
            this.progressCompany.Size = new System.Drawing.Size(328, 21);
            this.progressCompany.TabIndex = 0;
            // 
            // progressFile
            // 
            this.progressFile.Location = new System.Drawing.Point(15, 65);
            this.progressFile.Name = "progressFile";
            this.progressFile.Size = new System.Drawing.Size(328, 21);
            this.progressFile.TabIndex = 2;
            // 
            // lblCompany
            // 
            this.lblCompany.AutoSize = true;
            this.lblCompany.Location = new System.Drawing.Point(12, 9);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(51, 13);
            this.lblCompany.TabIndex = 3;
            this.lblCompany.Text = "Company";
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(12, 49);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(28, 13);
            this.lblFile.TabIndex = 5;
            this.lblFile.Text = "Files";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(268, 113);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // lblMain
            // 
            this.lblMain.AutoSize = true;
            this.lblMain.Location = new System.Drawing.Point(15, 89);
            this.lblMain.MinimumSize = new System.Drawing.Size(328, 21);
            this.lblMain.Name = "lblMain";
            this.lblMain.Size = new System.Drawing.Size(328, 21);
            this.lblMain.TabIndex = 7;
            this.lblMain.Text = "Please wait";
            this.lblMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 148);
            this.Controls.Add(this.lblMain);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.lblCompany);
            this.Controls.Add(this.progressFile);
            this.Controls.Add(this.progressCompany);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Progress";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressForm_FormClosing);
            this.Load += new System.EventHandler(this.ProgressForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
