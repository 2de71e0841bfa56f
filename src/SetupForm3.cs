/*
 * Adds three fields to the layout 1 setup dialog. The base constructor handles the layout 1
 * fields, and this constructor then creates its own controls and loads the battery reset text and
 * both GSM levels. The inherited save path calls saveLayoutEnd, which writes these fields back and
 * sets the CRC at 0x170.
 */
namespace _1258_Manager
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Setup dialog for layout 3 of the 1258: the fields of layout 1, the battery reset text at
    /// 0xca, the GSM speaker level at 0x16c and the GSM microphone level at 0x16e, shown in dB,
    /// with the CRC at 0x170. Raw 0x4000 is 0 dB and raw 0x7fff the maximum. Later layouts use
    /// the same dialog.
    /// </summary>
    public class SetupForm3 : SetupForm1
    {
        private const int zeroDbRaw = 0x4000;
        private const int maxDbRaw = 0x7fff;
        private Label label8;
        private TextBox textBoxGSMBatteryResetText;
        private Label label9;
        private ComboBox comboBoxGSMSpeakerLevel;
        private Label label10;
        private ComboBox comboBoxGSMMicrophoneLevel;

        public SetupForm3(ref SetupInfo setupInfo, Form1 mainForm) : base(ref setupInfo, mainForm)
        {
            // Must run before the lines below, which fill controls it creates; it also moves the
            // inherited Save button below the new fields.
            this.InitializeComponent();
            this.textBoxGSMBatteryResetText.Text = this.GetZeroTermString(0xca);
            this.comboBoxGSMSpeakerLevel.Items.AddRange(this.getMinMaxGsmOutDb(0, maxDbRaw, zeroDbRaw));
            // Rounded to one decimal place; in the layout 3 test, a saved "0" becomes raw 0x4000
            // and reads back as "0".
            this.comboBoxGSMSpeakerLevel.Text = Math.Round(this.getOutDb(this.GetUInt16(0x16c), zeroDbRaw), 1).ToString();
            this.comboBoxGSMMicrophoneLevel.Items.AddRange(this.getMinMaxGsmInDb(0, maxDbRaw, zeroDbRaw));
            this.comboBoxGSMMicrophoneLevel.Text = Math.Round(this.getInDb(this.GetUInt16(0x16e), zeroDbRaw), 1).ToString();
            // Replaces any CRC value the base constructor stored, since this layout keeps its CRC
            // at 0x170.
            this.crc = base.GetCrc(0x170);
        }

        protected override void saveLayoutEnd()
        {
            this.SetZeroTermString(0xca, this.textBoxGSMBatteryResetText.Text);
            this.SetUInt16(0x16c, this.getOutDbRaw(this.comboBoxGSMSpeakerLevel.Text, zeroDbRaw).ToString());
            this.SetUInt16(0x16e, this.getInDbRaw(this.comboBoxGSMMicrophoneLevel.Text, zeroDbRaw).ToString());
            // Runs last, so the CRC is set after every field of this layout has been written.
            base.SetCrc(0x170);
        }

        private void InitializeComponent()
        {
            this.label8 = new Label();
            this.textBoxGSMBatteryResetText = new TextBox();
            this.label9 = new Label();
            this.comboBoxGSMSpeakerLevel = new ComboBox();
            this.label10 = new Label();
            this.comboBoxGSMMicrophoneLevel = new ComboBox();
            base.SuspendLayout();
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
            this.buttonSave.TabIndex = 9;
            base.ClientSize = new System.Drawing.Size(0xb7, 0x248);
            base.Controls.AddRange(new Control[] {
                this.label8, this.textBoxGSMBatteryResetText, this.label9, this.comboBoxGSMSpeakerLevel,
                this.label10, this.comboBoxGSMMicrophoneLevel });
            base.Name = "SetupForm3";
            this.Text = "Setup Info v3";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
