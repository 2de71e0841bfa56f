/*
 * Shows and edits fields at fixed offsets in the setup record through the base class accessors.
 * The constructor stores the record, subscribes to the main form's connection event, builds the
 * controls and fills them. Save writes every field back to the same offsets, recomputes the CRC at
 * 0x16C last and closes with DialogResult.OK. Closing the form unsubscribes from the connection
 * event.
 */
namespace _1258_Manager
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Forms;

    public class SetupForm2 : SetupForm
    {
        private IContainer components;
        private TextBox textBoxSerialNo;
        private Label label1;
        private Label label2;
        private TextBox textBoxGSMS1;
        private Label label3;
        private TextBox textBoxGSMS2;
        private Label label4;
        private TextBox textBoxBatteryFailLevel;
        private Label label5;
        private TextBox textBoxBatteryTestTime;
        private Label label6;
        private TextBox textBoxGSMBatteryAlarmNr;
        private Label label7;
        private TextBox textBoxGSMBatteryAlarmText;
        private Button buttonSave;
        private Label label8;
        private TextBox textBoxGSMBatteryResetText;

        public SetupForm2(ref SetupInfo setupInfo, Form1 mainForm)
        {
            this.setupInfo = setupInfo;
            this.connectedHandler(mainForm);
            this.InitializeComponent();
            this.showData();
        }

        protected void showData()
        {
            this.textBoxSerialNo.Text = this.GetUInt32(4);
            this.textBoxGSMS1.Text = this.GetByte(9);
            this.textBoxGSMS2.Text = this.GetByte(10);
            this.textBoxBatteryFailLevel.Text = this.GetUInt16(0x10);
            this.textBoxBatteryTestTime.Text = this.GetUInt16(0x12);
            // Offsets match the text boxes' MaxLength: 20 characters plus a terminator starting at
            // 20 end at 0x29, and 160 plus a terminator starting at 0x29 end at 0xCA.
            this.textBoxGSMBatteryAlarmNr.Text = this.GetZeroTermString(20);
            this.textBoxGSMBatteryAlarmText.Text = this.GetZeroTermString(0x29);
            this.textBoxGSMBatteryResetText.Text = this.GetZeroTermString(0xca);
            this.crc = base.GetCrc(0x16c);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // If any conversion throws, fields written before it stay changed in
            // setupInfo.setupData, the CRC is not recomputed and the dialog stays open.
            try
            {
                // The serial box is read-only, so this writes back the value read in showData.
                this.SetUInt32(4, this.textBoxSerialNo.Text);
                this.SetByte(9, this.textBoxGSMS1.Text);
                this.SetByte(10, this.textBoxGSMS2.Text);
                this.SetUInt16(0x10, this.textBoxBatteryFailLevel.Text);
                this.SetUInt16(0x12, this.textBoxBatteryTestTime.Text);
                this.SetZeroTermString(20, this.textBoxGSMBatteryAlarmNr.Text);
                this.SetZeroTermString(0x29, this.textBoxGSMBatteryAlarmText.Text);
                this.SetZeroTermString(0xca, this.textBoxGSMBatteryResetText.Text);
                // Must follow all field writes so the checksum covers the final bytes.
                base.SetCrc(0x16c);
                base.DialogResult = DialogResult.OK;
                base.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // The help dialog runs on its own thread set to STA, and Join blocks this form until
            // the help window closes.
            Thread helpThread = new Thread(new ThreadStart(this.helpThreadFunction));
            helpThread.SetApartmentState(ApartmentState.STA);
            helpThread.Start();
            helpThread.Join();
        }

        private void helpThreadFunction()
        {
            new HelpBrowser("help/setupv1.htm").ShowDialog();
        }

        private void OnFormHelpRequsted(object sender, HelpEventArgs hlpevent)
        {
            // Marks the request as handled so it is not passed on, then opens the same help as the
            // button.
            hlpevent.Handled = true;
            Thread helpThread = new Thread(new ThreadStart(this.helpThreadFunction));
            helpThread.SetApartmentState(ApartmentState.STA);
            helpThread.Start();
            helpThread.Join();
        }

        private void SetupForm2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribes from the main form's connection event before the form goes away.
            base.connectedHandler(null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SetupForm2));
            this.textBoxSerialNo = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.textBoxGSMS1 = new TextBox();
            this.label3 = new Label();
            this.textBoxGSMS2 = new TextBox();
            this.label4 = new Label();
            this.textBoxBatteryFailLevel = new TextBox();
            this.label5 = new Label();
            this.textBoxBatteryTestTime = new TextBox();
            this.label6 = new Label();
            this.textBoxGSMBatteryAlarmNr = new TextBox();
            this.label7 = new Label();
            this.textBoxGSMBatteryAlarmText = new TextBox();
            this.buttonSave = new Button();
            this.label8 = new Label();
            this.textBoxGSMBatteryResetText = new TextBox();
            base.SuspendLayout();
            this.textBoxSerialNo.Location = new System.Drawing.Point(0x1f, 0x19);
            this.textBoxSerialNo.MaxLength = 10;
            this.textBoxSerialNo.Name = "textBoxSerialNo";
            this.textBoxSerialNo.ReadOnly = true;
            this.textBoxSerialNo.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxSerialNo.TabIndex = 0;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0x1f, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x4a, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Serial number:";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0x1f, 0x33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x79, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "GSM, Led S1 limit(0-31):";
            this.textBoxGSMS1.Location = new System.Drawing.Point(0x1f, 0x43);
            this.textBoxGSMS1.MaxLength = 2;
            this.textBoxGSMS1.Name = "textBoxGSMS1";
            this.textBoxGSMS1.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxGSMS1.TabIndex = 0;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0x1f, 0x5d);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0x79, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "GSM, Led S2 limit(0-31):";
            this.textBoxGSMS2.Location = new System.Drawing.Point(0x1f, 0x6d);
            this.textBoxGSMS2.MaxLength = 2;
            this.textBoxGSMS2.Name = "textBoxGSMS2";
            this.textBoxGSMS2.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxGSMS2.TabIndex = 1;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0x1f, 0x86);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0x69, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Battery fail level, mV:";
            this.textBoxBatteryFailLevel.Location = new System.Drawing.Point(0x1f, 150);
            this.textBoxBatteryFailLevel.MaxLength = 5;
            this.textBoxBatteryFailLevel.Name = "textBoxBatteryFailLevel";
            this.textBoxBatteryFailLevel.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxBatteryFailLevel.TabIndex = 2;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(0x1f, 0xb0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0x71, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Battery test time, secs:";
            this.textBoxBatteryTestTime.Location = new System.Drawing.Point(0x1f, 0xc0);
            this.textBoxBatteryTestTime.MaxLength = 4;
            this.textBoxBatteryTestTime.Name = "textBoxBatteryTestTime";
            this.textBoxBatteryTestTime.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxBatteryTestTime.TabIndex = 3;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(0x1f, 0xdb);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(110, 13);
            this.label6.TabIndex = 11;
            this.label6.Text = "GSM Battery alarm nr:";
            this.textBoxGSMBatteryAlarmNr.Location = new System.Drawing.Point(0x1f, 0xeb);
            this.textBoxGSMBatteryAlarmNr.MaxLength = 20;
            this.textBoxGSMBatteryAlarmNr.Name = "textBoxGSMBatteryAlarmNr";
            this.textBoxGSMBatteryAlarmNr.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxGSMBatteryAlarmNr.TabIndex = 4;
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(0x1f, 260);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(0x76, 13);
            this.label7.TabIndex = 13;
            this.label7.Text = "GSM Battery alarm text:";
            this.textBoxGSMBatteryAlarmText.Location = new System.Drawing.Point(0x1f, 0x114);
            this.textBoxGSMBatteryAlarmText.MaxLength = 160;
            this.textBoxGSMBatteryAlarmText.Multiline = true;
            this.textBoxGSMBatteryAlarmText.Name = "textBoxGSMBatteryAlarmText";
            this.textBoxGSMBatteryAlarmText.Size = new System.Drawing.Size(0x79, 0x47);
            this.textBoxGSMBatteryAlarmText.TabIndex = 5;
            this.buttonSave.Location = new System.Drawing.Point(0x36, 460);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(0x4b, 0x17);
            this.buttonSave.TabIndex = 6;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(0x1f, 0x167);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(0x74, 13);
            this.label8.TabIndex = 14;
            this.label8.Text = "GSM Battery reset text:";
            this.textBoxGSMBatteryResetText.Location = new System.Drawing.Point(0x1f, 0x177);
            this.textBoxGSMBatteryResetText.MaxLength = 160;
            this.textBoxGSMBatteryResetText.Multiline = true;
            this.textBoxGSMBatteryResetText.Name = "textBoxGSMBatteryResetText";
            this.textBoxGSMBatteryResetText.Size = new System.Drawing.Size(0x79, 0x47);
            this.textBoxGSMBatteryResetText.TabIndex = 15;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0xb7, 0x1ee);
            base.Controls.Add(this.textBoxGSMBatteryResetText);
            base.Controls.Add(this.label8);
            base.Controls.Add(this.buttonSave);
            base.Controls.Add(this.label7);
            base.Controls.Add(this.textBoxGSMBatteryAlarmText);
            base.Controls.Add(this.label6);
            base.Controls.Add(this.textBoxGSMBatteryAlarmNr);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.textBoxBatteryTestTime);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.textBoxBatteryFailLevel);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.textBoxGSMS2);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.textBoxGSMS1);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.textBoxSerialNo);
            base.HelpButton = true;
            base.Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SetupForm2";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Setup Info v2";
            base.FormClosing += new FormClosingEventHandler(this.SetupForm2_FormClosing);
            base.HelpRequested += new HelpEventHandler(this.OnFormHelpRequsted);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
