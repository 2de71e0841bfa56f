namespace _1258_Manager
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Setup dialog for layout 3 of the 1258: the fields of layout 2, then the GSM speaker level
    /// at 0x16c and the GSM microphone level at 0x16e, shown in dB, with the CRC at 0x170. Raw
    /// 0x4000 is 0 dB and raw 0x7fff the maximum. Later layouts use the same dialog.
    /// </summary>
    public class SetupForm3 : SetupForm
    {
        private const int zeroDbRaw = 0x4000;
        private const int maxDbRaw = 0x7fff;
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
        private Label label8;
        private TextBox textBoxGSMBatteryResetText;
        private Label label9;
        private ComboBox comboBoxGSMSpeakerLevel;
        private Label label10;
        private ComboBox comboBoxGSMMicrophoneLevel;
        private Button buttonSave;

        public SetupForm3(ref SetupInfo setupInfo, Form1 mainForm)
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
            this.textBoxGSMBatteryResetText.Text = this.GetZeroTermString(0xca);
            this.comboBoxGSMSpeakerLevel.Items.AddRange(this.getMinMaxGsmOutDb(0, maxDbRaw, zeroDbRaw));
            this.comboBoxGSMSpeakerLevel.Text = Math.Round(this.getOutDb(this.GetUInt16(0x16c), zeroDbRaw), 1).ToString();
            this.comboBoxGSMMicrophoneLevel.Items.AddRange(this.getMinMaxGsmInDb(0, maxDbRaw, zeroDbRaw));
            this.comboBoxGSMMicrophoneLevel.Text = Math.Round(this.getInDb(this.GetUInt16(0x16e), zeroDbRaw), 1).ToString();
            this.crc = base.GetCrc(0x170);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                this.SetUInt32(4, this.textBoxSerialNo.Text);
                this.SetByte(9, this.textBoxGSMS1.Text);
                this.SetByte(10, this.textBoxGSMS2.Text);
                this.SetUInt16(0x10, this.textBoxBatteryFailLevel.Text);
                this.SetUInt16(0x12, this.textBoxBatteryTestTime.Text);
                this.SetZeroTermString(20, this.textBoxGSMBatteryAlarmNr.Text);
                this.SetZeroTermString(0x29, this.textBoxGSMBatteryAlarmText.Text);
                this.SetZeroTermString(0xca, this.textBoxGSMBatteryResetText.Text);
                this.SetUInt16(0x16c, this.getOutDbRaw(this.comboBoxGSMSpeakerLevel.Text, zeroDbRaw).ToString());
                this.SetUInt16(0x16e, this.getInDbRaw(this.comboBoxGSMMicrophoneLevel.Text, zeroDbRaw).ToString());
                base.SetCrc(0x170);
                base.DialogResult = DialogResult.OK;
                base.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void SetupForm3_FormClosing(object sender, FormClosingEventArgs e)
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
            this.label8 = new Label();
            this.textBoxGSMBatteryResetText = new TextBox();
            this.label9 = new Label();
            this.comboBoxGSMSpeakerLevel = new ComboBox();
            this.label10 = new Label();
            this.comboBoxGSMMicrophoneLevel = new ComboBox();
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
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(0x1f, 0x167);
            this.label8.Text = "GSM Battery reset text:";
            this.textBoxGSMBatteryResetText.Location = new System.Drawing.Point(0x1f, 0x177);
            this.textBoxGSMBatteryResetText.MaxLength = 160;
            this.textBoxGSMBatteryResetText.Multiline = true;
            this.textBoxGSMBatteryResetText.Size = new System.Drawing.Size(0x79, 0x47);
            this.textBoxGSMBatteryResetText.TabIndex = 6;
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(0x1f, 0x1ca);
            this.label9.Text = "GSM speaker level, dB:";
            this.comboBoxGSMSpeakerLevel.Location = new System.Drawing.Point(0x1f, 0x1da);
            this.comboBoxGSMSpeakerLevel.Size = new System.Drawing.Size(0x79, 20);
            this.comboBoxGSMSpeakerLevel.TabIndex = 7;
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(0x1f, 0x1f4);
            this.label10.Text = "GSM microphone level, dB:";
            this.comboBoxGSMMicrophoneLevel.Location = new System.Drawing.Point(0x1f, 0x204);
            this.comboBoxGSMMicrophoneLevel.Size = new System.Drawing.Size(0x79, 20);
            this.comboBoxGSMMicrophoneLevel.TabIndex = 8;
            this.buttonSave.Location = new System.Drawing.Point(0x36, 0x226);
            this.buttonSave.Size = new System.Drawing.Size(0x4b, 0x17);
            this.buttonSave.TabIndex = 9;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0xb7, 0x248);
            base.Controls.AddRange(new Control[] {
                this.label1, this.textBoxSerialNo, this.label2, this.textBoxGSMS1, this.label3, this.textBoxGSMS2,
                this.label4, this.textBoxBatteryFailLevel, this.label5, this.textBoxBatteryTestTime,
                this.label6, this.textBoxGSMBatteryAlarmNr, this.label7, this.textBoxGSMBatteryAlarmText,
                this.label8, this.textBoxGSMBatteryResetText, this.label9, this.comboBoxGSMSpeakerLevel,
                this.label10, this.comboBoxGSMMicrophoneLevel, this.buttonSave });
            base.Icon = Properties.Resources.AppIco;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SetupForm3";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Setup Info v3";
            base.FormClosing += new FormClosingEventHandler(this.SetupForm3_FormClosing);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
