namespace _1258_Manager
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Setup dialog for layout 1 of the 1258: the fields at 4, 9, 10, 0x10, 0x12, 20 and 0x29,
    /// with the CRC at 0xca. SetupForm1_1267 and SetupForm3 add to it.
    /// </summary>
    public class SetupForm1 : SetupForm
    {
        protected TextBox textBoxSerialNo;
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
        protected Button buttonSave;

        public SetupForm1(ref SetupInfo setupInfo, Form1 mainForm)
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
            this.textBoxGSMBatteryAlarmNr.Text = this.GetZeroTermString(20);
            this.textBoxGSMBatteryAlarmText.Text = this.GetZeroTermString(0x29);
            this.crc = base.GetCrc(0xca);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                this.saveSerialNo();
                this.SetByte(9, this.textBoxGSMS1.Text);
                this.SetByte(10, this.textBoxGSMS2.Text);
                this.SetUInt16(0x10, this.textBoxBatteryFailLevel.Text);
                this.SetUInt16(0x12, this.textBoxBatteryTestTime.Text);
                this.SetZeroTermString(20, this.textBoxGSMBatteryAlarmNr.Text);
                this.SetZeroTermString(0x29, this.textBoxGSMBatteryAlarmText.Text);
                this.saveLayoutEnd();
                base.DialogResult = DialogResult.OK;
                base.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The serial box is read-only, so the value shown is written back unchanged.
        /// </summary>
        protected virtual void saveSerialNo()
        {
            this.SetUInt32(4, this.textBoxSerialNo.Text);
        }

        /// <summary>
        /// Writes the fields that the layout has after the alarm text, then the CRC, which must
        /// come last.
        /// </summary>
        protected virtual void saveLayoutEnd()
        {
            base.SetCrc(0xca);
        }

        private void SetupForm1_FormClosing(object sender, FormClosingEventArgs e)
        {
            base.connectedHandler(null);
        }

        private void InitializeComponent()
        {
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
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0x1f, 9);
            this.label1.Text = "Serial number:";
            this.textBoxSerialNo.Location = new System.Drawing.Point(0x1f, 0x19);
            this.textBoxSerialNo.MaxLength = 10;
            this.textBoxSerialNo.ReadOnly = true;
            this.textBoxSerialNo.Size = new System.Drawing.Size(0x79, 20);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0x1f, 0x33);
            this.label2.Text = "GSM, Led S1 limit(0-31):";
            this.textBoxGSMS1.Location = new System.Drawing.Point(0x1f, 0x43);
            this.textBoxGSMS1.MaxLength = 2;
            this.textBoxGSMS1.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxGSMS1.TabIndex = 0;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0x1f, 0x5d);
            this.label3.Text = "GSM, Led S2 limit(0-31):";
            this.textBoxGSMS2.Location = new System.Drawing.Point(0x1f, 0x6d);
            this.textBoxGSMS2.MaxLength = 2;
            this.textBoxGSMS2.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxGSMS2.TabIndex = 1;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0x1f, 0x86);
            this.label4.Text = "Battery fail level, mV:";
            this.textBoxBatteryFailLevel.Location = new System.Drawing.Point(0x1f, 150);
            this.textBoxBatteryFailLevel.MaxLength = 5;
            this.textBoxBatteryFailLevel.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxBatteryFailLevel.TabIndex = 2;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(0x1f, 0xb0);
            this.label5.Text = "Battery test time, secs:";
            this.textBoxBatteryTestTime.Location = new System.Drawing.Point(0x1f, 0xc0);
            this.textBoxBatteryTestTime.MaxLength = 4;
            this.textBoxBatteryTestTime.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxBatteryTestTime.TabIndex = 3;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(0x1f, 0xdb);
            this.label6.Text = "GSM Battery alarm nr:";
            this.textBoxGSMBatteryAlarmNr.Location = new System.Drawing.Point(0x1f, 0xeb);
            this.textBoxGSMBatteryAlarmNr.MaxLength = 20;
            this.textBoxGSMBatteryAlarmNr.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxGSMBatteryAlarmNr.TabIndex = 4;
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(0x1f, 260);
            this.label7.Text = "GSM Battery alarm text:";
            this.textBoxGSMBatteryAlarmText.Location = new System.Drawing.Point(0x1f, 0x114);
            this.textBoxGSMBatteryAlarmText.MaxLength = 160;
            this.textBoxGSMBatteryAlarmText.Multiline = true;
            this.textBoxGSMBatteryAlarmText.Size = new System.Drawing.Size(0x79, 0x47);
            this.textBoxGSMBatteryAlarmText.TabIndex = 5;
            this.buttonSave.Location = new System.Drawing.Point(0x36, 0x16a);
            this.buttonSave.Size = new System.Drawing.Size(0x4b, 0x17);
            this.buttonSave.TabIndex = 6;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // Not scaled to the font, so that the dialogs built on this one can add their controls
            // in the same units.
            base.AutoScaleMode = AutoScaleMode.None;
            base.ClientSize = new System.Drawing.Size(0xb7, 0x18c);
            base.Controls.AddRange(new Control[] {
                this.label1, this.textBoxSerialNo, this.label2, this.textBoxGSMS1, this.label3, this.textBoxGSMS2,
                this.label4, this.textBoxBatteryFailLevel, this.label5, this.textBoxBatteryTestTime,
                this.label6, this.textBoxGSMBatteryAlarmNr, this.label7, this.textBoxGSMBatteryAlarmText, this.buttonSave });
            base.Icon = Properties.Resources.AppIco;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SetupForm1";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Setup Info v1";
            base.FormClosing += new FormClosingEventHandler(this.SetupForm1_FormClosing);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
