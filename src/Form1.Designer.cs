using System;

namespace _1258_Manager
{
    partial class Form1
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.textBoxSWVersion = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonGetSWVersion = new System.Windows.Forms.Button();
            this.textBoxStatus = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxSWPath = new System.Windows.Forms.TextBox();
            this.buttonSetSWPath = new System.Windows.Forms.Button();
            this.buttonBurnSW = new System.Windows.Forms.Button();
            this.progressBarFirmware = new System.Windows.Forms.ProgressBar();
            this.buttonGetSetup = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBoxBootloaderVersion = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxHWVersion = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.progressBarSetup = new System.Windows.Forms.ProgressBar();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setDefaultSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setSerialNumberMACToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.menuStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxSWVersion
            // 
            this.textBoxSWVersion.Location = new System.Drawing.Point(8, 43);
            this.textBoxSWVersion.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxSWVersion.Name = "textBoxSWVersion";
            this.textBoxSWVersion.ReadOnly = true;
            this.textBoxSWVersion.Size = new System.Drawing.Size(152, 22);
            this.textBoxSWVersion.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 20);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(115, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Firmware version";
            // 
            // buttonGetSWVersion
            // 
            this.buttonGetSWVersion.Enabled = false;
            this.buttonGetSWVersion.Location = new System.Drawing.Point(8, 79);
            this.buttonGetSWVersion.Margin = new System.Windows.Forms.Padding(4);
            this.buttonGetSWVersion.Name = "buttonGetSWVersion";
            this.buttonGetSWVersion.Size = new System.Drawing.Size(85, 28);
            this.buttonGetSWVersion.TabIndex = 2;
            this.buttonGetSWVersion.Text = "Get";
            this.buttonGetSWVersion.UseVisualStyleBackColor = true;
            this.buttonGetSWVersion.Click += new System.EventHandler(this.buttonGetSWVersion_Click);
            // 
            // textBoxStatus
            // 
            this.textBoxStatus.Location = new System.Drawing.Point(9, 234);
            this.textBoxStatus.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxStatus.Multiline = true;
            this.textBoxStatus.Name = "textBoxStatus";
            this.textBoxStatus.ReadOnly = true;
            this.textBoxStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxStatus.Size = new System.Drawing.Size(711, 86);
            this.textBoxStatus.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 20);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Firmware path";
            // 
            // textBoxSWPath
            // 
            this.textBoxSWPath.Location = new System.Drawing.Point(8, 42);
            this.textBoxSWPath.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxSWPath.Name = "textBoxSWPath";
            this.textBoxSWPath.Size = new System.Drawing.Size(693, 22);
            this.textBoxSWPath.TabIndex = 5;
            this.textBoxSWPath.TextChanged += new System.EventHandler(this.OnSWPathChanged);
            // 
            // buttonSetSWPath
            // 
            this.buttonSetSWPath.Location = new System.Drawing.Point(8, 76);
            this.buttonSetSWPath.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSetSWPath.Name = "buttonSetSWPath";
            this.buttonSetSWPath.Size = new System.Drawing.Size(100, 28);
            this.buttonSetSWPath.TabIndex = 6;
            this.buttonSetSWPath.Text = "Select file";
            this.buttonSetSWPath.UseVisualStyleBackColor = true;
            this.buttonSetSWPath.Click += new System.EventHandler(this.buttonSetSWPath_Click);
            // 
            // buttonBurnSW
            // 
            this.buttonBurnSW.Enabled = false;
            this.buttonBurnSW.Location = new System.Drawing.Point(144, 76);
            this.buttonBurnSW.Margin = new System.Windows.Forms.Padding(4);
            this.buttonBurnSW.Name = "buttonBurnSW";
            this.buttonBurnSW.Size = new System.Drawing.Size(100, 28);
            this.buttonBurnSW.TabIndex = 7;
            this.buttonBurnSW.Text = "Update";
            this.buttonBurnSW.UseVisualStyleBackColor = true;
            this.buttonBurnSW.Click += new System.EventHandler(this.buttonBurnSW_Click);
            // 
            // progressBarFirmware
            // 
            this.progressBarFirmware.Location = new System.Drawing.Point(8, 114);
            this.progressBarFirmware.Margin = new System.Windows.Forms.Padding(4);
            this.progressBarFirmware.Name = "progressBarFirmware";
            this.progressBarFirmware.Size = new System.Drawing.Size(695, 28);
            this.progressBarFirmware.TabIndex = 8;
            this.progressBarFirmware.Visible = false;
            // 
            // buttonGetSetup
            // 
            this.buttonGetSetup.Enabled = false;
            this.buttonGetSetup.Location = new System.Drawing.Point(8, 74);
            this.buttonGetSetup.Margin = new System.Windows.Forms.Padding(4);
            this.buttonGetSetup.Name = "buttonGetSetup";
            this.buttonGetSetup.Size = new System.Drawing.Size(100, 28);
            this.buttonGetSetup.TabIndex = 9;
            this.buttonGetSetup.Text = "Get";
            this.buttonGetSetup.UseVisualStyleBackColor = true;
            this.buttonGetSetup.Click += new System.EventHandler(this.buttonGetSetup_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(4, 36);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(723, 182);
            this.tabControl1.TabIndex = 10;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.Transparent;
            this.tabPage1.Controls.Add(this.textBoxBootloaderVersion);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.textBoxHWVersion);
            this.tabPage1.Controls.Add(this.textBoxSWVersion);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.buttonGetSWVersion);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage1.Size = new System.Drawing.Size(715, 153);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "FW/HW version";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // textBoxBootloaderVersion
            // 
            this.textBoxBootloaderVersion.Location = new System.Drawing.Point(175, 43);
            this.textBoxBootloaderVersion.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxBootloaderVersion.Name = "textBoxBootloaderVersion";
            this.textBoxBootloaderVersion.ReadOnly = true;
            this.textBoxBootloaderVersion.Size = new System.Drawing.Size(109, 22);
            this.textBoxBootloaderVersion.TabIndex = 8;
            this.textBoxBootloaderVersion.Text = "N/A";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(171, 20);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(127, 17);
            this.label4.TabIndex = 7;
            this.label4.Text = "Bootloader version";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(305, 20);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(119, 17);
            this.label3.TabIndex = 4;
            this.label3.Text = "Hardware version";
            // 
            // textBoxHWVersion
            // 
            this.textBoxHWVersion.Location = new System.Drawing.Point(309, 43);
            this.textBoxHWVersion.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxHWVersion.Name = "textBoxHWVersion";
            this.textBoxHWVersion.ReadOnly = true;
            this.textBoxHWVersion.Size = new System.Drawing.Size(95, 22);
            this.textBoxHWVersion.TabIndex = 3;
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.Transparent;
            this.tabPage2.Controls.Add(this.textBoxSWPath);
            this.tabPage2.Controls.Add(this.progressBarFirmware);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.buttonSetSWPath);
            this.tabPage2.Controls.Add(this.buttonBurnSW);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage2.Size = new System.Drawing.Size(715, 153);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "FW update";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.Color.Transparent;
            this.tabPage3.Controls.Add(this.progressBarSetup);
            this.tabPage3.Controls.Add(this.buttonGetSetup);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(715, 153);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Setup";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // progressBarSetup
            // 
            this.progressBarSetup.Location = new System.Drawing.Point(8, 114);
            this.progressBarSetup.Margin = new System.Windows.Forms.Padding(4);
            this.progressBarSetup.Name = "progressBarSetup";
            this.progressBarSetup.Size = new System.Drawing.Size(695, 28);
            this.progressBarSetup.TabIndex = 10;
            this.progressBarSetup.Visible = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Location = new System.Drawing.Point(0, 26);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(731, 24);
            this.menuStrip1.TabIndex = 11;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // menuStripMain
            // 
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.advancedToolStripMenuItem});
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menuStripMain.Size = new System.Drawing.Size(731, 26);
            this.menuStripMain.TabIndex = 12;
            this.menuStripMain.Text = "menuStrip2";
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setDefaultSettingsToolStripMenuItem,
            this.setSerialNumberMACToolStripMenuItem});
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            this.advancedToolStripMenuItem.Size = new System.Drawing.Size(84, 22);
            this.advancedToolStripMenuItem.Text = "Advanced";
            // 
            // setDefaultSettingsToolStripMenuItem
            // 
            this.setDefaultSettingsToolStripMenuItem.Name = "setDefaultSettingsToolStripMenuItem";
            this.setDefaultSettingsToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.setDefaultSettingsToolStripMenuItem.Text = "Set default settings";
            this.setDefaultSettingsToolStripMenuItem.Click += new System.EventHandler(this.setDefaultSettingsToolStripMenuItem_Click);
            // 
            // setSerialNumberMACToolStripMenuItem
            // 
            this.setSerialNumberMACToolStripMenuItem.Name = "setSerialNumberMACToolStripMenuItem";
            this.setSerialNumberMACToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.setSerialNumberMACToolStripMenuItem.Text = "Set serial number/MAC";
            this.setSerialNumberMACToolStripMenuItem.Click += new System.EventHandler(this.setSerialNumberMACToolStripMenuItem_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(731, 335);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.textBoxStatus);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.menuStripMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Velvania Manager v2.4 by Example Devices AB 2008-2013(c)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnFormClosed);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        //Enabled flag
        private delegate void SetEnabled(Boolean Enabled);
        //Textfields
        public delegate void SetTextCallback(string text);
        //Progressbar
        private delegate void InitProgressBarCallBack(int Min, int Max, int Step);
        private delegate void StepProgressBarCallBack();
        private delegate void ShowProgressBarCallBack(Boolean Show);
        
        private System.Windows.Forms.TextBox textBoxSWVersion;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonGetSWVersion;
        private System.Windows.Forms.TextBox textBoxStatus;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxSWPath;
        private System.Windows.Forms.Button buttonSetSWPath;
        private System.Windows.Forms.Button buttonBurnSW;
        private System.Windows.Forms.ProgressBar progressBarFirmware;
        private System.Windows.Forms.Button buttonGetSetup;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ProgressBar progressBarSetup;
        private System.Windows.Forms.TextBox textBoxHWVersion;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxBootloaderVersion;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem advancedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setDefaultSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setSerialNumberMACToolStripMenuItem;
    }
}
