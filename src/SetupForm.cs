/*
 * Serves as the base for setup dialogs that view and edit a device setup record, held as a byte
 * list in setupInfo.setupData. Most Get methods read a field at a byte offset and return it as
 * text; on failure they show a message box and return an empty string. Set methods parse text and
 * overwrite the same bytes by removing and reinserting them, so later offsets do not move. SetCrc
 * must run after the fields are written. The dB helpers convert between raw 16-bit levels and
 * decibels relative to a raw zero-dB reference. connectedHandler closes the dialog when the main
 * form reports a disconnect.
 */
namespace _1258_Manager
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;

    public class SetupForm : Form
    {
        /// <summary>
        /// Main form whose connection event this dialog is subscribed to; it is set by
        /// connectedHandler and needed again to unsubscribe.
        /// </summary>
        private Form1 mainForm;
        /// <summary>
        /// Set on the first disconnect so that Close is queued only once.
        /// </summary>
        private bool isClosing;
        public SetupInfo setupInfo;
        /// <summary>
        /// Checksum read from the record by a derived form; SetCrc writes the recomputed value into
        /// the record, not into this field.
        /// </summary>
        public ushort crc;

        /// <summary>
        /// Returns true only when a byte-array value under the HKLM key exists and its first byte
        /// is 1. A missing key or value, an empty array, or a value of another type (cast or index
        /// exception) all give false.
        /// </summary>
        public bool BASEversion()
        {
            bool retVal = false;
            Microsoft.Win32.RegistryKey keyWhat = null;
            try
            {
                keyWhat = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calrario");
                if (keyWhat != null)
                {
                    byte[] keyValue = (byte[]) keyWhat.GetValue("CoolStuff");
                    if ((keyValue != null) && (keyValue[0] == 1))
                    {
                        retVal = true;
                    }
                }
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                // The key is closed on every path, including after an exception.
                if (keyWhat != null)
                {
                    keyWhat.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds the list of dB choices from the rounded max dB down to -20 in 0.5 steps.
        /// </summary>
        public string[] getMinMaxGsmOutDb(int min, int max, int zero)
        {
            // The min argument never affects the result.
            double dbMin = -20.0;
            double dbMax = this.getOutDb(max.ToString(), zero);
            // Example: zero 8192 and max 32767 give 20*log10(4) ≈ 12.04, which rounds to 12, so
            // the list runs "12", "11.5" … "-20", 65 entries.
            dbMax = Math.Round(dbMax, 0, MidpointRounding.AwayFromZero);
            List<string> RetString = new List<string>();
            // Steps of 0.5 are exact in binary, so the loop reaches -20 without drift; a rounded
            // maximum already below -20 gives an empty array.
            while (dbMax >= dbMin)
            {
                // ToString uses the current culture, so the decimal separator may be a comma.
                RetString.Add(dbMax.ToString());
                dbMax -= 0.5;
            }
            return RetString.ToArray();
        }

        /// <summary>
        /// Returns dbTxt's level relative to ZeroDbRaw. The 2/32768 scale cancels in the
        /// subtraction, leaving 20*log10(value/ZeroDbRaw); for example, ZeroDbRaw 8192 and "16384"
        /// give 20*log10(2) ≈ 6.02.
        /// </summary>
        public double getOutDb(string dbTxt, int ZeroDbRaw)
        {
            try
            {
                double zeroDbRaw = Convert.ToDouble(ZeroDbRaw);
                double res1 = (2.0 * zeroDbRaw) / 32768.0;
                double res2 = Math.Log10(res1);
                // A ZeroDbRaw of 0 makes this negative infinity and the result positive infinity,
                // because Math.Log10 returns -Infinity for 0 instead of throwing.
                double initialDb = 20.0 * res2;
                zeroDbRaw = Convert.ToDouble(dbTxt);
                // A raw 0 is treated as 1 so Log10 does not return negative infinity.
                if (zeroDbRaw == 0.0)
                {
                    zeroDbRaw += 1.0;
                }
                res1 = (2.0 * zeroDbRaw) / 32768.0;
                res2 = Math.Log10(res1);
                double finalDb = 20.0 * res2;
                return (finalDb - initialDb);
            }
            catch (Exception ex)
            {
                MessageBox.Show("getOutDb, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return 0.0;
        }

        /// <summary>
        /// Inverse of getOutDb: the formula reduces to ZeroDbRaw*10^(dB/20), so 0 dB gives
        /// ZeroDbRaw back. For example, ZeroDbRaw 8192 and "6" give 8192*1.995 ≈ 16345.
        /// </summary>
        public ushort getOutDbRaw(string dbTxt, int ZeroDbRaw)
        {
            try
            {
                double zeroDbRaw = Convert.ToDouble(ZeroDbRaw);
                double res1 = (2.0 * zeroDbRaw) / 32768.0;
                double res2 = Math.Log10(res1);
                double initialDb = 20.0 * res2;
                double curDb = Convert.ToDouble(dbTxt);
                curDb += initialDb;
                res1 = 16384.0 * Math.Pow(10.0, curDb / 20.0);
                // Convert.ToUInt16 rounds to the nearest integer and throws OverflowException
                // above 65535, which ends in the message box and a result of 0.
                return Convert.ToUInt16(res1);
            }
            catch (Exception ex)
            {
                MessageBox.Show("getOutDbRaw, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return 0;
        }

        /// <summary>
        /// Same ratio as getOutDb without the factor 2, which cancels anyway, so both return
        /// 20*log10(value/ZeroDbRaw) for the same inputs.
        /// </summary>
        public double getInDb(string dbTxt, int ZeroDbRaw)
        {
            try
            {
                double zeroDbRaw = Convert.ToDouble(ZeroDbRaw);
                double res1 = zeroDbRaw / 32768.0;
                double res2 = Math.Log10(res1);
                double initialDb = 20.0 * res2;
                zeroDbRaw = Convert.ToDouble(dbTxt);
                if (zeroDbRaw == 0.0)
                {
                    zeroDbRaw += 1.0;
                }
                res1 = zeroDbRaw / 32768.0;
                res2 = Math.Log10(res1);
                double finalDb = 20.0 * res2;
                return (finalDb - initialDb);
            }
            catch (Exception ex)
            {
                MessageBox.Show("getInDb, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return 0.0;
        }

        /// <summary>
        /// Reduces to ZeroDbRaw*10^(dB/20), the same value getOutDbRaw returns; for example,
        /// ZeroDbRaw 16384 and "-6" give about 8211.
        /// </summary>
        public ushort getInDbRaw(string dbTxt, int ZeroDbRaw)
        {
            try
            {
                double zeroDbRaw = Convert.ToDouble(ZeroDbRaw);
                double res1 = zeroDbRaw / 32768.0;
                double res2 = Math.Log10(res1);
                double initialDb = 20.0 * res2;
                double curDb = Convert.ToDouble(dbTxt);
                curDb += initialDb;
                res1 = 32768.0 * Math.Pow(10.0, curDb / 20.0);
                return Convert.ToUInt16(res1);
            }
            catch (Exception ex)
            {
                MessageBox.Show("getInDbRaw, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return 0;
        }

        /// <summary>
        /// Builds the same kind of list as getMinMaxGsmOutDb, running from the rounded getInDb
        /// level of max down to -20 in steps of 0.5.
        /// </summary>
        public string[] getMinMaxGsmInDb(int min, int max, int zero)
        {
            double dbMin = -20.0;
            double dbMax = this.getInDb(max.ToString(), zero);
            dbMax = Math.Round(dbMax, 0, MidpointRounding.AwayFromZero);
            List<string> RetString = new List<string>();
            while (dbMax >= dbMin)
            {
                RetString.Add(dbMax.ToString());
                dbMax -= 0.5;
            }
            return RetString.ToArray();
        }

        public string GetUInt32(int index)
        {
            string dta = string.Empty;
            try
            {
                // Copies the whole list on each call and reads four bytes in the machine's byte
                // order. An index within three bytes of the end throws ArgumentException, which
                // yields an empty string.
                uint res = BitConverter.ToUInt32(this.setupInfo.setupData.ToArray(), index);
                dta = res.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetUInt32, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return dta;
        }

        public string GetUInt16(int index)
        {
            string dta = string.Empty;
            try
            {
                ushort res = BitConverter.ToUInt16(this.setupInfo.setupData.ToArray(), index);
                dta = res.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetUInt16, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return dta;
        }

        public string GetByte(int index)
        {
            string dta = string.Empty;
            try
            {
                // An index outside the list throws ArgumentOutOfRangeException, which yields an
                // empty string.
                dta = this.setupInfo.setupData[index].ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetByte, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return dta;
        }

        public string GetZeroTermString(int index)
        {
            string dta = string.Empty;
            try
            {
                int tempIx = index;
                // Scans forward to the terminating 0; if none follows, the indexer throws and an
                // empty string is returned.
                while (this.setupInfo.setupData[tempIx] != 0)
                {
                    tempIx++;
                }
                // ISO-8859-1 maps each byte to one character, so the byte count equals the
                // character count; the terminator is excluded.
                dta = Encoding.GetEncoding("iso-8859-1").GetString(this.setupInfo.setupData.ToArray(), index, tempIx - index);
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetByte, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return dta;
        }

        /// <summary>
        /// Formats six bytes as uppercase hex pairs joined by colons, such as AA:BB:CC:DD:EE:FF.
        /// There is no try block, so a short record throws to the caller.
        /// </summary>
        public string GetMac(int index)
        {
            string mac = string.Empty;
            for (int i = 0; i < 6; i++)
            {
                mac += this.setupInfo.setupData[index++].ToString("X2");
                if (i < 5)
                {
                    mac += ":";
                }
            }
            return mac;
        }

        public ushort GetCrc(int index)
        {
            ushort retVal = 0;
            try
            {
                // Parses the text from GetUInt16. If that read failed, its empty string makes
                // Convert throw here too, so two boxes appear and 0 is returned.
                retVal = Convert.ToUInt16(this.GetUInt16(index));
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetCrc, Exception: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return retVal;
        }

        public void SetCrc(int index)
        {
            // Passes the whole record and the CRC offset to crc16.calcCRC16 and stores the result
            // at that offset, so every other field must already be written.
            ushort res = crc16.calcCRC16(this.setupInfo.setupData.ToArray(), index);
            this.SetUInt16(index, res.ToString());
        }

        public void SetUInt32(int index, string dta)
        {
            try
            {
                // Parsing happens before RemoveRange, so bad or out-of-range text (FormatException
                // or OverflowException) throws to the caller with the record untouched.
                byte[] res = BitConverter.GetBytes(Convert.ToUInt32(dta));
                // Removing and then inserting the same number of bytes replaces the field in place
                // and keeps later offsets unchanged.
                this.setupInfo.setupData.RemoveRange(index, res.Length);
                this.setupInfo.setupData.InsertRange(index, res);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetUInt16(int index, string dta)
        {
            try
            {
                // Same pattern with two bytes; values above 65535 throw before the record changes.
                byte[] res = BitConverter.GetBytes(Convert.ToUInt16(dta));
                this.setupInfo.setupData.RemoveRange(index, res.Length);
                this.setupInfo.setupData.InsertRange(index, res);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetByte(int index, string dta)
        {
            try
            {
                // Text that is not numeric, or a value above 255, throws before the byte is
                // removed.
                byte res = Convert.ToByte(dta);
                this.setupInfo.setupData.RemoveAt(index);
                this.setupInfo.setupData.Insert(index, res);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetZeroTermString(int index, string dta)
        {
            // Removes as many bytes as it inserts (the text plus its terminator), so the record
            // length stays the same. The text must fit before the next field, and bytes of a
            // longer old string past the new terminator stay in place.
            byte[] tempData = Encoding.GetEncoding("iso-8859-1").GetBytes(dta);
            this.setupInfo.setupData.RemoveRange(index, tempData.Length + 1);
            this.setupInfo.setupData.InsertRange(index, tempData);
            // dta.Length equals tempData.Length because ISO-8859-1 uses one byte per character.
            this.setupInfo.setupData.Insert(index + dta.Length, 0);
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.ClientSize = new System.Drawing.Size(292, 266);
            base.Name = "SetupForm";
            base.StartPosition = FormStartPosition.CenterParent;
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Passing the main form subscribes to its connection event; passing null unsubscribes
        /// using the stored form. A new delegate instance still unsubscribes because delegates
        /// compare by target and method; if no form was stored, the exception is swallowed.
        /// </summary>
        protected void connectedHandler(Form1 frm)
        {
            try
            {
                if (frm != null)
                {
                    this.mainForm = frm;
                    this.mainForm.connectStateEvent += new Form1.DeviceConnectedEventHandler(this.frm_connectStateEvent);
                }
                else
                {
                    this.mainForm.connectStateEvent -= new Form1.DeviceConnectedEventHandler(this.frm_connectStateEvent);
                }
            }
            catch
            {
            }
        }

        private void frm_connectStateEvent(bool connected)
        {
            if (!connected && !this.isClosing)
            {
                this.isClosing = true;
                // BeginInvoke queues Close on the form's own thread and returns at once, so the
                // handler works even when the event is raised from another thread.
                MethodInvoker closeHandler = new MethodInvoker(() => base.Close());
                base.BeginInvoke(closeHandler);
            }
        }
    }
}
