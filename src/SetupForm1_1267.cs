namespace _1258_Manager
{
    using System.Windows.Forms;

    /// <summary>
    /// Setup dialog for layout 1 of the 1267: the fields of SetupForm1 but the serial number,
    /// which the 1267 keeps in block 1 (4) with its MAC (8). Both are only shown; block 0 alone
    /// is written back.
    /// </summary>
    public class SetupForm1_1267 : SetupForm1
    {
        private TextBox textBoxMAC;
        private Label labelMAC;

        public SetupForm1_1267(ref SetupInfo setupInfo, ref SetupInfo snrMACInfo, Form1 mainForm) : base(ref setupInfo, mainForm)
        {
            this.InitializeComponent();
            // The helpers read this.setupInfo, so block 1 is put there while its fields are read.
            this.setupInfo = snrMACInfo;
            this.textBoxSerialNo.Text = this.GetUInt32(4);
            this.textBoxMAC.Text = this.GetMac(8);
            this.setupInfo = setupInfo;
        }

        protected override void saveSerialNo()
        {
            // Block 0 of the 1267 holds no serial number.
        }

        private void InitializeComponent()
        {
            this.textBoxMAC = new TextBox();
            this.labelMAC = new Label();
            base.SuspendLayout();
            this.labelMAC.AutoSize = true;
            this.labelMAC.Location = new System.Drawing.Point(0xa8, 9);
            this.labelMAC.Text = "MAC:";
            this.textBoxMAC.Location = new System.Drawing.Point(0xa8, 0x19);
            this.textBoxMAC.ReadOnly = true;
            this.textBoxMAC.Size = new System.Drawing.Size(0x79, 20);
            base.ClientSize = new System.Drawing.Size(0x140, 0x18c);
            base.Controls.Add(this.labelMAC);
            base.Controls.Add(this.textBoxMAC);
            base.Name = "SetupForm1_1267";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
