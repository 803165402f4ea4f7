namespace ObdaLin.Tools.Connect.ArchiveSync.Forms
{
    partial class ConfigurationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.tbxIni = new System.Windows.Forms.TextBox();
            this.btnIni = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxTemp = new System.Windows.Forms.TextBox();
            this.btnTemp = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Obdalin.ini Directory";
            // 
            // tbxIni
            // 
            this.tbxIni.Location = new System.Drawing.Point(131, 20);
            this.tbxIni.Name = "tbxIni";
            this.tbxIni.Size = new System.Drawing.Size(343, 20);
            this.tbxIni.TabIndex = 1;
            // 
            // btnIni
            // 
            this.btnIni.Location = new System.Drawing.Point(480, 17);
            this.btnIni.Name = "btnIni";
            this.btnIni.Size = new System.Drawing.Size(26, 23);
            this.btnIni.TabIndex = 2;
            this.btnIni.Text = "...";
            this.btnIni.UseVisualStyleBackColor = true;
            this.btnIni.Click += new System.EventHandler(this.BtnIni_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Temp Path";
            // 
            // tbxTemp
            // 
            this.tbxTemp.Location = new System.Drawing.Point(131, 47);
            this.tbxTemp.Name = "tbxTemp";
            this.tbxTemp.Size = new System.Drawing.Size(343, 20);
            this.tbxTemp.TabIndex = 4;
            // 
            // btnTemp
            // 
            this.btnTemp.Location = new System.Drawing.Point(480, 44);
            this.btnTemp.Name = "btnTemp";
            this.btnTemp.Size = new System.Drawing.Size(26, 23);
            this.btnTemp.TabIndex = 5;
            this.btnTemp.Text = "...";
            this.btnTemp.UseVisualStyleBackColor = true;
            this.btnTemp.Click += new System.EventHandler(this.BtnTemp_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(431, 73);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // ConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(518, 103);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnTemp);
            this.Controls.Add(this.tbxTemp);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnIni);
            this.Controls.Add(this.tbxIni);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbxIni;
        private System.Windows.Forms.Button btnIni;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbxTemp;
        private System.Windows.Forms.Button btnTemp;
        private System.Windows.Forms.Button btnSave;
    }
}
