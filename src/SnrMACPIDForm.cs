/*
 * Edits setup block 1, whose fields sit back to back: serial 4-7, MAC 8-13, product ID 14-15, then
 * the CRC from 16. The constructor shows them. Save parses the three boxes back into those bytes,
 * sets the CRC and closes with Yes; a failure shows a message and leaves the dialog open.
 */
namespace _1258_Manager
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog for setup block 1: the serial number at 4, the MAC at 8 (six bytes, shown as
    /// hex pairs split by ':') and the product ID at 0x0e, with the CRC at 0x10. Save confirms
    /// with DialogResult.Yes.
    /// </summary>
    public class SnrMACPIDForm : SetupForm
    {
        private Label label1;
        private TextBox textBoxSerialNo;
        private Label label2;
        private TextBox textBoxMAC;
        private Label label3;
        private TextBox textBoxProductID;
        private Button buttonSave;

        public SnrMACPIDForm(ref SetupInfo setupInfo, Form1 mainForm)
        {
            this.setupInfo = setupInfo;
            // The constructor passes mainForm here and FormClosing passes null, so the two calls
            // pair up; the tests pass null.
            this.connectedHandler(mainForm);
            this.InitializeComponent();
            this.showData();
        }

        protected void showData()
        {
            this.textBoxSerialNo.Text = this.GetUInt32(4);
            this.textBoxMAC.Text = this.GetMac(8);
            this.textBoxProductID.Text = this.GetUInt16(0x0e);
            this.crc = base.GetCrc(0x10);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                string[] macBytes = this.textBoxMAC.Text.Split(':');
                // Checked before any write, so a MAC with the wrong number of parts leaves the
                // block unchanged.
                if (macBytes.Length != 6)
                {
                    throw new FormatException("The MAC must be six hex bytes, like 00:1E:3B:00:00:01.");
                }
                this.SetUInt32(4, this.textBoxSerialNo.Text);
                for (int i = 0; i < 6; i++)
                {
                    // Each pair is parsed as hex and written as decimal text: a MAC ending in
                    // :12:AB puts 18 and 171 into bytes 12 and 13.
                    this.SetByte(8 + i, Convert.ToByte(macBytes[i], 16).ToString());
                }
                this.SetUInt16(0x0e, this.textBoxProductID.Text);
                base.SetCrc(0x10);
                base.DialogResult = DialogResult.Yes;
                base.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void SnrMACPIDForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            base.connectedHandler(null);
        }

        /// <summary>
        /// MaxLength 10, 17 and 5 fit the widest values: 4294967295, six hex pairs with five
        /// colons, and 65535.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxSerialNo = new TextBox();
            this.label2 = new Label();
            this.textBoxMAC = new TextBox();
            this.label3 = new Label();
            this.textBoxProductID = new TextBox();
            this.buttonSave = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0x1f, 9);
            this.label1.Text = "Serial number:";
            this.textBoxSerialNo.Location = new System.Drawing.Point(0x1f, 0x19);
            this.textBoxSerialNo.MaxLength = 10;
            this.textBoxSerialNo.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxSerialNo.TabIndex = 0;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0x1f, 0x33);
            this.label2.Text = "MAC:";
            this.textBoxMAC.Location = new System.Drawing.Point(0x1f, 0x43);
            this.textBoxMAC.MaxLength = 17;
            this.textBoxMAC.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxMAC.TabIndex = 1;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0x1f, 0x5d);
            this.label3.Text = "Product ID:";
            this.textBoxProductID.Location = new System.Drawing.Point(0x1f, 0x6d);
            this.textBoxProductID.MaxLength = 5;
            this.textBoxProductID.Size = new System.Drawing.Size(0x79, 20);
            this.textBoxProductID.TabIndex = 2;
            this.buttonSave.Location = new System.Drawing.Point(0x36, 0x8d);
            this.buttonSave.Size = new System.Drawing.Size(0x4b, 0x17);
            this.buttonSave.TabIndex = 3;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0xb7, 0xb0);
            base.Controls.AddRange(new Control[] {
                this.label1, this.textBoxSerialNo, this.label2, this.textBoxMAC, this.label3, this.textBoxProductID, this.buttonSave });
            base.Icon = Properties.Resources.AppIco;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SnrMACPIDForm";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Serial number/MAC";
            base.FormClosing += new FormClosingEventHandler(this.SnrMACPIDForm_FormClosing);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
