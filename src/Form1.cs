/*
 * Drives a USB device from a form: it reads firmware, bootloader and hardware versions, uploads a
 * firmware file, and fetches, edits and writes back numbered setup blocks, all through an
 * HIDfunctions instance. Slow device work runs on two BackgroundWorkers, and the worker threads
 * reach the controls only through the Invoke-based setters in the Delegates region. Plug and
 * unplug messages arrive in WndProc, which updates connState1258 and re-enables or disables the
 * controls through ButtonManager. After a save or an upload the controls stay disabled until the
 * device attaches again. On older units a one-second timer steps a progress bar while the unit
 * reboots.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Security.Permissions;

namespace _1258_Manager
{
    public partial class Form1 : Form
    {
        #region Init variables and instansiations
        /// <summary>
        /// Wires the workers, probes for a device, sets the initial connection state and controls,
        /// and prepares the reboot timer without starting it.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // The handlers are attached before any button can be enabled, so no RunWorkerAsync
            // call can happen before DoWork has a handler.
            SWUpdateBackgroundWorker.DoWork += new DoWorkEventHandler(SWUpdateBackgroundWorker_DoWork);
            SWUpdateBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(SWUpdateBackgroundWorker_ProgressChanged);
            // ProgressChanged is only raised when this flag is true; with it off, a ReportProgress
            // call on the worker throws InvalidOperationException.
            SWUpdateBackgroundWorker.WorkerReportsProgress = true;
            SetupGetterBackgroundWorker.DoWork += new DoWorkEventHandler(SetupGetterBackgroundWorker_DoWork);
            
            // Reading Handle creates the window handle if it does not exist yet. unitName and
            // productID are passed by ref so the probe can fill them in.
            bool availableDev = HIDfunc.FindTheHid(this.Handle, ref unitName, ref productID);
            if (availableDev)
            {
                connState1258 = DeviceState.Attached;
                textStatus(unitName + " connected!");
            }
            else
            {
                connState1258 = DeviceState.Detached;
                textStatus(unitName + " disconnected!");
            }
            // connState1258 and the button states are set here, before the saved path is loaded
            // into textBoxSWPath. That assignment raises TextChanged, and OnSWPathChanged then
            // sees the correct state when it decides whether to enable the update button.
            ButtonManager(availableDev);

            // The interval is 1000 ms, so each bar step is about one second of the unit's reboot.
            // The timer is only started after a successful setup save or firmware upload.
            tmr.Elapsed += new System.Timers.ElapsedEventHandler(this.tmr_Elapsed);
            tmr.Interval = 1000;

            //Get SW-path from settings
            textBoxSWPath.Text = settings.SWPath;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread because no
        /// SynchronizingObject is set, which is why it steps and hides the bars through the
        /// invoking helpers. AutoReset is left at its default, so the event repeats every second
        /// until Stop is called.
        /// </summary>
        void tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (progressBarSetup.Visible == true)
            {
                // The bar finishes one tick after it is full. Example: after
                // initProgressBarSetup(0, 15, 1) the Value is 0, ticks 1 to 15 raise it to 15, and
                // tick 16 sees Value equal to Maximum, so it hides the bar, stops the timer and
                // asks for the cable to be replugged.
                if (progressBarSetup.Value == progressBarSetup.Maximum)
                {
                    showStepbarSetup(false);
                    tmr.Stop();
                    MessageBox.Show("Detach and attach the USB cable!", "Velvania Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    stepProgressBarSetup();
                }
            }
            // The firmware bar is checked the same way. With initProgressBarFirmware(0, 30, 1) the
            // wait is about 31 seconds before the replug message appears.
            if (progressBarFirmware.Visible == true)
            {
                if (progressBarFirmware.Value == progressBarFirmware.Maximum)
                {
                    showStepbarFirmware(false);
                    tmr.Stop();
                    MessageBox.Show("Detach and attach the USB cable!", "Velvania Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    stepProgressBarFirmware();
                }
            }
        }

        /// <summary>
        /// Raised from WndProc with true on attach and false on detach. Subscribers, such as the
        /// setup dialogs that receive this form, can use it to react while they are open.
        /// </summary>
        public delegate void DeviceConnectedEventHandler(bool connected);
        public event DeviceConnectedEventHandler connectStateEvent;

        //Used for getting and setting setup
        private void SetupGetterBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the setup worker thread. setupNumber selects the block: 0 is the general
            // setup, edited in a version-specific dialog, and 1 is the serial number/MAC block.
            // Every exception ends in HandleException, which leaves the bars and buttons as they
            // were.
            try
            {
                SetupInfo retSetupInfo;
                // Stays 0 when the read fails or the reply is not an integer, because the inner
                // catch swallows both cases. Zero counts as older than 3, so the reboot timer path
                // is taken for the MyProductID_1258 unit.
                int unitHWversion = 0;
                string rx_error = string.Empty;
                string netInfo = string.Empty;
                //Get HW from unit info
                try
                {
                    // Passing false asks for the hardware version. The reply comes back as text in
                    // netInfo and is parsed with Convert.ToInt32.
                    bool ret_vers = HIDfunc.getHWversionOrNetinfo(ref netInfo, false);
                    if (ret_vers)
                    {
                        unitHWversion = Convert.ToInt32(netInfo);
                    }
                }
                catch
                {
                }
                //Get Setup information from unit
                textStatus("Getting setup...");
                // Returns null on failure and puts the reason in rx_error. The worker is passed by
                // ref so the call can work with it during the transfer.
                retSetupInfo = HIDfunc.getSetupInfo(ref SetupGetterBackgroundWorker, ref rx_error, setupNumber);
                if (retSetupInfo == null)
                {
                    textStatus("Failed getting setup info: " + rx_error);
                }
                else
                {
                    bool allRight = true;
                    SetupInfo manIdPidSnrMAC = new SetupInfo();
                    // Only a MyProductID_1267 unit opening block 0 also fetches block 1, because
                    // its setup dialog takes both blocks. In every other case manIdPidSnrMAC stays
                    // a fresh, empty SetupInfo that nothing reads.
                    if (setupNumber == 0 && productID == HIDfunctions.MyProductID_1267)
                    {
                        manIdPidSnrMAC = HIDfunc.getSetupInfo(ref SetupGetterBackgroundWorker, ref rx_error, 1);
                        if (manIdPidSnrMAC == null)
                        {
                            textStatus("Failed getting serial number info: " + rx_error);
                            allRight = false;
                        }
                    }
                    if (allRight == true)
                    {
                        // SWversion bytes 2 and 3 are the firmware major and minor numbers. A byte
                        // plus a string concatenates, so bytes 3 and 4 print as "3.4".
                        textStatus("Setup fetched, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                            retSetupInfo.SWversion[3] + "!");
                        // Zero means the block's version is not handled for this product and block
                        // number. Any other value chooses the dialog below.
                        ushort setupVersion = SetupManager.versionSupported(retSetupInfo, productID, setupNumber);
                        if (setupVersion == 0)
                        {
                            MessageBox.Show("Version not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            //0: Display and/or save setup
                            if (setupNumber == 0)
                            {
                                // A nonzero version with no matching case falls out of the switch:
                                // nothing is shown and nothing is saved. For MyProductID_1258 the
                                // handled versions are 1 to 9; for MyProductID_1267 only version 1
                                // is handled.
                                if(productID == HIDfunctions.MyProductID_1258)
                                {
                                    switch (setupVersion)
                                    {
                                        case 1:
                                            // Each case follows the same steps. The dialog edits
                                            // retSetupInfo in place, and only DialogResult.OK
                                            // writes it back to block setupNumber. After a
                                            // successful write, all controls are disabled until
                                            // the unit re-attaches.
                                            SetupForm1 setupForm1 = new SetupForm1(ref retSetupInfo, this);
                                            if (setupForm1.ShowDialog() == DialogResult.OK)
                                            {
                                                // Set before setSetupInfo is handed the worker, so a
                                                // progress report during the write does not throw.
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    // Units with hardware version 3 or later get no
                                                    // countdown, and the setup bar is only hidden. Older
                                                    // units show a bar with 15 one-second steps while
                                                    // they reboot.
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    // Disabling here means nothing new can be sent to a
                                                    // unit that is rebooting. WndProc turns the controls
                                                    // back on when the device attaches again.
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;

                                        case 2:
                                            SetupForm2 setupForm2 = new SetupForm2(ref retSetupInfo, this);
                                            if (setupForm2.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;

                                        case 3:
                                            SetupForm3 setupForm3 = new SetupForm3(ref retSetupInfo, this);
                                            if (setupForm3.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;

                                        case 4:
                                            SetupForm4 setupForm4 = new SetupForm4(ref retSetupInfo, this);
                                            if (setupForm4.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;

                                        case 5:
                                            SetupForm5 setupForm5 = new SetupForm5(ref retSetupInfo, this);
                                            if (setupForm5.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;

                                        case 6:
                                            SetupForm6 setupForm6 = new SetupForm6(ref retSetupInfo, this);
                                            if (setupForm6.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;

                                        // Versions 7, 8 and 9 share one dialog, which receives
                                        // setupVersion so it can handle the differences between
                                        // them.
                                        case 7:
                                        case 8:
                                        case 9:
                                            SetupForm7 setupForm7 = new SetupForm7(ref retSetupInfo, this, setupVersion);
                                            if (setupForm7.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    if (unitHWversion < 3)
                                                    {
                                                        initProgressBarSetup(0, 15, 1);
                                                        tmr.Start();
                                                    }
                                                    else
                                                    {
                                                        showStepbarSetup(false);
                                                    }
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;
                                    }
                                }
                                else if (productID == HIDfunctions.MyProductID_1267)
                                {
                                    switch (setupVersion)
                                    {
                                        case 1:
                                            // The 1267 dialog receives both blocks. Only
                                            // retSetupInfo is written back, to block setupNumber,
                                            // which is 0 here.
                                            SetupForm1_1267 setupForm1_1267 = new SetupForm1_1267(ref retSetupInfo, ref manIdPidSnrMAC, this);
                                            if (setupForm1_1267.ShowDialog() == DialogResult.OK)
                                            {
                                                SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                                if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                                {
                                                    textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                                        retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                                    // The 1267 path never starts the reboot timer,
                                                    // whatever its hardware version; it only hides the
                                                    // setup bar.
                                                    showStepbarSetup(false);
                                                    ButtonManager(false);
                                                }
                                                else
                                                {
                                                    textStatus("Failed saving setup info: " + rx_error);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            //1: Edit serial number and MAC address
                            else if (setupNumber == 1)
                            {
                                SnrMACPIDForm snrMACPIDForm = new SnrMACPIDForm(ref retSetupInfo, this);
                                // This dialog confirms with DialogResult.Yes rather than OK, and
                                // any other result leaves the unit unchanged.
                                if (snrMACPIDForm.ShowDialog() == DialogResult.Yes)
                                {
                                    SetupGetterBackgroundWorker.WorkerReportsProgress = true;
                                    if (HIDfunc.setSetupInfo(retSetupInfo, ref SetupGetterBackgroundWorker, ref rx_error, setupNumber))
                                    {
                                        textStatus("Setup saved, length: " + retSetupInfo.setupDataLen + " bytes, SW version: " + retSetupInfo.SWversion[2] + "." +
                                            retSetupInfo.SWversion[3] + "! Please wait, the unit is now rebooting!");
                                        showStepbarSetup(false);
                                        ButtonManager(false);
                                    }
                                    else
                                    {
                                        textStatus("Failed saving setup info: " + rx_error);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The current method is found through reflection so the message names the worker
                // method as the module.
                HandleException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), err);
            }
        }
        
        //Used for software update
        private void SWUpdateBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged on the thread that called RunWorkerAsync,
            // which is the UI thread here, so the bar is set directly. Values must stay inside the
            // 0 to 100 range set by initProgressBarFirmware.
            progressBarFirmware.Value = e.ProgressPercentage;
        }

        //Used for software update
        private void SWUpdateBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the update worker thread. It reads the hardware version (0 if unknown),
            // uploads the file named in textBoxSWPath, and then either starts the reboot countdown
            // or just hides the bar.
            try
            {
                int unitHWversion = 0;
                string rx_error = string.Empty;
                string netInfo = string.Empty;
                //Get HW from unit info
                try
                {
                    bool ret_vers = HIDfunc.getHWversionOrNetinfo(ref netInfo, false);
                    if (ret_vers)
                    {
                        unitHWversion = Convert.ToInt32(netInfo);
                    }
                }
                catch
                {
                }
                //Program the unit
                textStatus("Updating firmware...");
                // Shows the bar at 0 to 100 before the transfer so that percentage reports from
                // the upload land in range.
                initProgressBarFirmware(0, 100, 1);
                // textStatus is passed as a SetTextCallback so the upload can post status lines.
                // textStatus marshals itself to the UI thread.
                if (HIDfunc.programFirmware(ref SWUpdateBackgroundWorker, textBoxSWPath.Text, ref rx_error, new SetTextCallback(textStatus)))
                {
                    textStatus("New firmware successfully transferred! The unit is now programming the new firmware...");
                    // Only a MyProductID_1258 unit with hardware version below 3, or an unreadable
                    // one (0), gets the 30-step countdown. Re-initialising the bar resets its
                    // Value from the transfer's position to 0.
                    if (productID == HIDfunctions.MyProductID_1258 && unitHWversion < 3)
                    {
                        //Approx time of booting for the unit
                        initProgressBarFirmware(0, 30, 1);
                        tmr.Start();
                    }
                    else
                    {
                        showStepbarFirmware(false);
                    }
                    // Disables updating and the other actions until WndProc sees the device attach
                    // again after it reprograms.
                    ButtonManager(false);
                }
                else
                {
                    textStatus("Failed programming new firmware: " + rx_error);
                    showStepbarFirmware(false);
                }
            }
            catch (Exception err)
            {
                // Hides the bar before reporting, so an exception does not leave a half-filled bar
                // on screen.
                showStepbarFirmware(false);
                HandleException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), err);
             }
        }
        #endregion

        #region Delegates
        //Enabled flag
        /// <summary>
        /// Sets the buttongetSWversion element enabled or disabled
        /// </summary>
        protected void setButtonGetSWVersionEnabled(Boolean Enabled)
        {
            // When called off the UI thread, the method re-invokes itself through Invoke, which
            // blocks the caller until the UI thread has applied the value. On the UI thread it
            // sets the property directly. The setters below follow the same pattern.
            if (this.buttonGetSWVersion.InvokeRequired)
            {
                SetEnabled d = new SetEnabled(setButtonGetSWVersionEnabled);
                this.Invoke(d, new object[] { Enabled });
            }
            else
            {
                this.buttonGetSWVersion.Enabled = Enabled;
            }
        }

        /// <summary>
        /// Sets the buttonGetSetup element enabled or disabled
        /// </summary>
        protected void setButtonGetSetupEnabled(Boolean Enabled)
        {
            if (this.buttonGetSetup.InvokeRequired)
            {
                SetEnabled d = new SetEnabled(setButtonGetSetupEnabled);
                this.Invoke(d, new object[] { Enabled });
            }
            else
            {
                this.buttonGetSetup.Enabled = Enabled;
            }
        }

        /// <summary>
        /// Sets the buttonBurnSW element enabled or disabled
        /// </summary>
        protected void setButtonBurnSWEnabled(Boolean Enabled)
        {
            if (this.buttonBurnSW.InvokeRequired)
            {
                SetEnabled d = new SetEnabled(setButtonBurnSWEnabled);
                this.Invoke(d, new object[] { Enabled });
            }
            else
            {
                this.buttonBurnSW.Enabled = Enabled;
            }
        }

        //Progress bar setters and getters
        /// <summary>
        /// Initializes the ProgessBar for firmware process with min value, max value and steps
        /// </summary>
        /// <param name="Min"></param>
        /// <param name="Max"></param>
        /// <param name="Step"></param>
        protected void initProgressBarFirmware(int Min, int Max, int Step)
        {
            // The form is asked, not the hidden bar: a control with no handle yet answers false
            // under Mono, which would then create the bar on the calling worker thread.
            if (this.InvokeRequired)
            {
                InitProgressBarCallBack d = new InitProgressBarCallBack(initProgressBarFirmware);
                this.Invoke(d, new object[] { Min, Max, Step });
            }
            else
            {
                // Value is reset before the range changes. Otherwise a bar left at 100 by a
                // transfer would be clamped to the new Maximum of 30, and tmr_Elapsed would end
                // the countdown on its first tick.
                this.progressBarFirmware.Value = 0;
                this.progressBarFirmware.Minimum = Min;
                this.progressBarFirmware.Maximum = Max;
                this.progressBarFirmware.Step = Step;
                this.progressBarFirmware.Visible = true;
            }
        }
        /// <summary>
        /// Initializes the ProgessBar for setup process with min value, max value and steps
        /// </summary>
        /// <param name="Min"></param>
        /// <param name="Max"></param>
        /// <param name="Step"></param>
        protected void initProgressBarSetup(int Min, int Max, int Step)
        {
            // The form is asked, not the hidden bar: a control with no handle yet answers false
            // under Mono, which would then create the bar on the calling worker thread.
            if (this.InvokeRequired)
            {
                InitProgressBarCallBack d = new InitProgressBarCallBack(initProgressBarSetup);
                this.Invoke(d, new object[] { Min, Max, Step });
            }
            else
            {
                // The reset matters for the same reason here: a bar left full from an earlier save
                // would otherwise be clamped straight to Maximum.
                this.progressBarSetup.Value = 0;
                this.progressBarSetup.Minimum = Min;
                this.progressBarSetup.Maximum = Max;
                this.progressBarSetup.Step = Step;
                this.progressBarSetup.Visible = true;
            }
        }
        /// <summary>
        /// Steps the ProgessBar for firmware process one step
        /// </summary>
        protected void stepProgressBarFirmware()
        {
            // Called from the timer's pool thread, so in practice it always takes the Invoke
            // branch.
            if (this.progressBarFirmware.InvokeRequired)
            {
                StepProgressBarCallBack d = new StepProgressBarCallBack(stepProgressBarFirmware);
                this.Invoke(d);
            }
            else
            {
                // PerformStep adds Step to Value and stops at Maximum, so a bar that is already
                // full stays full.
                this.progressBarFirmware.PerformStep();
            }
        }
        /// <summary>
        /// Steps the ProgessBar for setup process one step
        /// </summary>
        protected void stepProgressBarSetup()
        {
            if (this.progressBarSetup.InvokeRequired)
            {
                StepProgressBarCallBack d = new StepProgressBarCallBack(stepProgressBarSetup);
                this.Invoke(d);
            }
            else
            {
                this.progressBarSetup.PerformStep();
            }
        }
        /// <summary>
        /// Used for showing or not showing the firmware status bar
        /// </summary>
        /// <param name="Show"></param>
        public void showStepbarFirmware(Boolean Show)
        {
            // Hiding does not reset Value. The next init call resets it to 0.
            if (this.progressBarFirmware.InvokeRequired)
            {
                ShowProgressBarCallBack d = new ShowProgressBarCallBack(showStepbarFirmware);
                this.Invoke(d, new object[] { Show });
            }
            else
            {
                this.progressBarFirmware.Visible = Show;
            }
        }
        /// <summary>
        /// Used for showing or not showing the setup status bar
        /// </summary>
        /// <param name="Show"></param>
        public void showStepbarSetup(Boolean Show)
        {
            if (this.progressBarSetup.InvokeRequired)
            {
                ShowProgressBarCallBack d = new ShowProgressBarCallBack(showStepbarSetup);
                this.Invoke(d, new object[] { Show });
            }
            else
            {
                this.progressBarSetup.Visible = Show;
            }
        }
        
        //Textfields
        /// <summary>
        /// Used for setting the status textbox
        /// </summary>
        /// <param name="Status"></param>
        private void textStatus(string Status)
        {
            // Used by the worker threads and by the UI handlers, so it may be called from either
            // side.
            if (textBoxStatus.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(textStatus);
                this.Invoke(d, new object[] { Status });
            }
            else
            {
                // Replaces the whole text, so only the latest status message stays visible.
                textBoxStatus.Text = Status;
            }
        }
        /// <summary>
        /// Used for setting the Bootloader version textbox
        /// </summary>
        /// <param name="text"></param>
        private void textBootloaderVersion(string text)
        {
            if (this.textBoxBootloaderVersion.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(textBootloaderVersion);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.textBoxBootloaderVersion.Text = text;
            }
        }
        /// <summary>
        /// Used for setting the SW version textbox
        /// </summary>
        /// <param name="text"></param>
        private void textSWVersion(string text)
        {
            if (this.textBoxSWVersion.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(textSWVersion);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.textBoxSWVersion.Text = text;
            }
        }
        /// <summary>
        /// Used for setting the HW version textbox
        /// </summary>
        /// <param name="text"></param>
        private void textHWVersion(string text)
        {
            if (this.textBoxSWVersion.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(textHWVersion);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.textBoxHWVersion.Text = text;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Runs on the UI thread and blocks it while the device answers. All four fields are
        /// cleared first, so a failed read never leaves old values on screen.
        /// </summary>
        private void buttonGetSWVersion_Click(object sender, EventArgs e)
        {
            try
            {
                string rx_error = string.Empty;
                byte[] SWversion = null;
                //Clear old stuff
                textStatus("");
                textSWVersion("");
                textBootloaderVersion("N/A");
                textHWVersion("");
                //Get SW version
                if (HIDfunc.getSWversion(ref rx_error, ref SWversion))
                {
                    textStatus("SW Version successfully retrieved");
                    // The bytes are bootloader major, bootloader minor, firmware major and
                    // firmware minor. Example: bytes {1, 2, 3, 4} show bootloader "1.2" and
                    // firmware "3.4". When byte 0 is 0 or the array is shorter than 4, rx_error is
                    // shown unchanged as the firmware version.
                    if (SWversion != null && SWversion.Length >= 4 && SWversion[0] > 0)
                    {
                        // rx_error is reused to hold the version text that textSWVersion shows.
                        rx_error = SWversion[2] + "." + SWversion[3];
                        string bootVersion = SWversion[0] + "." + SWversion[1];
                        textBootloaderVersion(bootVersion);
                    }
                    textSWVersion(rx_error);
                }
                else
                {
                    textStatus("Failed getting SW version: " + rx_error);
                }
                //Get HW version
                if (SWversion != null)
                {
                    // The hardware version is only asked for from MyProductID_1267, or from
                    // MyProductID_1258 running firmware major 3 or later. Example: a 1258 unit on
                    // firmware 2.x shows "n/a".
                    if ((productID == HIDfunctions.MyProductID_1258 && SWversion[2] >= 3) || productID == HIDfunctions.MyProductID_1267)
                    {
                        if (HIDfunc.getHWversionOrNetinfo(ref rx_error, false))
                        {
                            textStatus("HW Version successfully retrieved");
                            textHWVersion(rx_error);
                        }
                        else
                        {
                            textStatus("Failed getting HW version: " + rx_error);
                        }
                    }
                    else
                    {
                        textHWVersion("n/a");
                    }
                }
                else
                {
                    textHWVersion("n/a");
                }
            }
            catch (Exception err)
            {
                HandleException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), err);
            }
        }

        /// <summary>
        /// Static so it can be used from any thread or class. Any exception while the message is
        /// built or shown is swallowed, so the handler itself never throws.
        /// </summary>
        public static void HandleException(string moduleName, Exception e)
        {
            try
            {
                // TargetSite names the method that threw, while moduleName names the handler that
                // caught the exception.
                string errorMessage = "Exception: " + e.Message + Environment.NewLine + "Module: "
                    + moduleName + Environment.NewLine + "Method: " + e.TargetSite.Name;

                String caption = "Unexpected Exception";
                MessageBoxButtons buttons = MessageBoxButtons.OK;

                MessageBox.Show(errorMessage, caption, buttons);
            }
            catch (Exception)
            { }
        }
        
        private void buttonSetSWPath_Click(object sender, EventArgs e)
        {
            textStatus("");

            // Limited to .bin files by default, with "All files" as the second choice.
            // RestoreDirectory puts the working directory back after the dialog closes.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.InitialDirectory = "c:\\";
            openFileDialog1.Filter = "bin files (*.bin)|*.bin|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Assigning Text raises TextChanged when the name changes, so OnSWPathChanged also
                // runs and decides whether the update button is enabled.
                textBoxSWPath.Text = openFileDialog1.FileName;
                settings.SWPath = textBoxSWPath.Text;
                settings.Save();
            }
        }

        private void OnSWPathChanged(object sender, EventArgs e)
        {
            // Runs on each edit of the path box. Updating needs an attached device, a non-empty
            // path and a file that exists at that path.
            if (connState1258 == DeviceState.Attached && textBoxSWPath.Text.Length > 0 && System.IO.File.Exists(textBoxSWPath.Text))
            {
                setButtonBurnSWEnabled(true);
            }
            else
            {
                setButtonBurnSWEnabled(false);
            }
            // The path is saved on every change, even when the file does not exist, so an
            // unfinished typed path is stored as well.
            settings.SWPath = textBoxSWPath.Text;
            settings.Save();
        }

        /// <summary>
        /// A click while a transfer is still running is ignored. The button is disabled after a
        /// successful transfer until the unit re-attaches.
        /// </summary>
        private void buttonBurnSW_Click(object sender, EventArgs e)
        {
            // BackgroundWorker throws InvalidOperationException if RunWorkerAsync is called while
            // it is busy, so the check comes before the call.
            if (!SWUpdateBackgroundWorker.IsBusy)
            {
                SWUpdateBackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Selects setup block 0 before starting the shared worker. The worker reads setupNumber
        /// when it runs, so nothing changes while it is still busy.
        /// </summary>
        private void buttonGetSetup_Click(object sender, EventArgs e)
        {
            if (!SetupGetterBackgroundWorker.IsBusy)
            {
                // setupNumber is set only after the busy check, so a running worker never sees its
                // block number change.
                setupNumber = 0;
                SetupGetterBackgroundWorker.RunWorkerAsync();
            }
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Releases the device when the form has closed.
                HIDfunc.Shutdown();
            }
            catch (Exception err)
            {
                HandleException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), err);
            }
        }
        
        /// <summary>
        /// Watches device change broadcasts and turns them into connection state. base.WndProc must
        /// still run for every message, or the form stops handling its normal window messages.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    // OnDeviceChange classifies the message. None means it could not tell, and the
                    // device is then probed again with FindTheHid, which can also update unitName
                    // and productID.
                    connState1258 = HIDfunc.OnDeviceChange(m);
                    // If the probe finds nothing, the state stays None and neither branch below
                    // runs, so the controls and status keep their current values.
                    if (connState1258 == DeviceState.None)
                    {
                        if (HIDfunc.FindTheHid(this.Handle, ref unitName, ref productID))
                        {
                            connState1258 = DeviceState.Attached;
                        }
                    }
                    if (connState1258 == DeviceState.Attached)
                    {
                        ButtonManager(true);
                        textStatus(unitName + " connected!");
                        // The null check avoids calling an event that has no subscribers.
                        if (connectStateEvent != null)
                        {
                            connectStateEvent(true);
                        }
                    }
                    else if (connState1258 == DeviceState.Detached)
                    {
                        ButtonManager(false);
                        textStatus(unitName + " disconnected!");
                        if (connectStateEvent != null)
                        {
                            connectStateEvent(false);
                        }
                    }
                }

                base.WndProc(ref m);
            }
            catch (Exception err)
            {
                HandleException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), err);
            }
        }

        #endregion

        #region ButtonHandling

        /// <summary>
        /// Keeps the enabled state of every device action in one place. It is called from the UI
        /// thread and from the workers, so each setter marshals for itself.
        /// </summary>
        private void ButtonManager(bool Enable)
        {
            setButtonGetSWVersionEnabled(Enable);
            setButtonGetSetupEnabled(Enable);
            // The two Advanced menu items are only enabled for a MyProductID_1267 unit. A 1258
            // unit always has them disabled.
            set_setDefaultSettingsToolStripMenuItem(Enable && productID == HIDfunctions.MyProductID_1267);
            set_setSerialNumberToolStripMenuItem(Enable && productID == HIDfunctions.MyProductID_1267);
            // On enable, the update button only needs a non-empty path, not an existing file. On
            // disable it is always turned off.
            if (Enable)
            {
                if (textBoxSWPath.Text.Length > 0)
                {
                    setButtonBurnSWEnabled(true);
                }
            }
            else
            {
                setButtonBurnSWEnabled(false);
            }
        }

        protected void set_setDefaultSettingsToolStripMenuItem(Boolean Enabled)
        {
            // Menu items are not controls, so the owning menu strip is asked whether Invoke is
            // needed.
            if (menuStripMain.InvokeRequired)
            {
                SetEnabled d = new SetEnabled(set_setDefaultSettingsToolStripMenuItem);
                this.Invoke(d, new object[] { Enabled });
            }
            else
            {
                setDefaultSettingsToolStripMenuItem.Enabled = Enabled;
            }
        }
        protected void set_setSerialNumberToolStripMenuItem(Boolean Enabled)
        {
            if (menuStripMain.InvokeRequired)
            {
                SetEnabled d = new SetEnabled(set_setSerialNumberToolStripMenuItem);
                this.Invoke(d, new object[] { Enabled });
            }
            else
            {
                setSerialNumberMACToolStripMenuItem.Enabled = Enabled;
            }
        }
        #endregion

        private void setDefaultSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Button2 makes "No" the default, so pressing Enter does not reset the unit's
            // settings.
            if (MessageBox.Show("Are you sure that you want to set default settings in the " + unitName + "?", "Confirm",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
            string rx_error = string.Empty;
            // Runs on the UI thread and waits for the device. On failure the reason is shown from
            // rx_error.
            if (HIDfunc.orderDefaultSettings(ref rx_error))
            {
                textStatus("Default settings successfully set!");
            }
            else
            {
                textStatus("Failed settings default settings: " + rx_error);
            }


            }
        }
        
        /// <summary>
        /// Selects setup block 1 (serial number/MAC) for the shared setup worker, unless it is
        /// still busy.
        /// </summary>
        private void setSerialNumberMACToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!SetupGetterBackgroundWorker.IsBusy)
            {
                // Uses the same worker as the Get button, but with block 1, which the worker edits
                // in the serial number/MAC dialog.
                setupNumber = 1;
                SetupGetterBackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The Windows message that is broadcast when devices are added or removed.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Shared by the setup Get button and the serial number/MAC menu item. setupNumber tells
        /// DoWork which block to work on.
        /// </summary>
        private BackgroundWorker SetupGetterBackgroundWorker = new BackgroundWorker();
        private BackgroundWorker SWUpdateBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// The single device interface, used by both workers and the UI handlers. It is shut down
        /// in OnFormClosed.
        /// </summary>
        private HIDfunctions HIDfunc = new HIDfunctions();
        /// <summary>
        /// Holds the saved firmware path between runs. It is written on every path change and
        /// loaded in the constructor.
        /// </summary>
        private Properties.Settings settings = new Properties.Settings();
        /// <summary>
        /// Filled by FindTheHid and compared with HIDfunctions.MyProductID_1258 or MyProductID_1267
        /// to choose dialogs, menus and reboot handling.
        /// </summary>
        private int productID;
        /// <summary>
        /// Starts as Detached. It is set in the constructor and in WndProc, and OnSWPathChanged
        /// reads it before enabling updates.
        /// </summary>
        protected DeviceState connState1258 = DeviceState.Detached;
        /// <summary>
        /// One timer serves both reboot countdowns. tmr_Elapsed steps whichever bar is visible, and
        /// the first bar to fill stops it.
        /// </summary>
        private System.Timers.Timer tmr = new System.Timers.Timer();
        /// <summary>
        /// Written on the UI thread just before the setup worker starts, and read by the worker
        /// while it runs.
        /// </summary>
        private int setupNumber;
        /// <summary>
        /// Shown in status and confirmation texts. It starts as "Unknown", and FindTheHid may
        /// overwrite it through its ref parameter.
        /// </summary>
        private string unitName = "Unknown";

    }
}
