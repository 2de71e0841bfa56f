/*
 * Runs the program's main jobs against the unit that Unit.Use describes, one test per job, calling
 * private handlers and reading private controls through Ui. Setup tests follow a fixed order: Read
 * a block, check that SetupManager accepts its layout, change text in the dialog and call its save
 * handler, Write the block, then Read it through a new HIDfunctions and open a second dialog to
 * see the values return. Window tests show a Form1 and use Ui.Pump or Ui.Closing so that queued
 * messages and dialogs get handled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using _1258_Manager;

/// <summary>
/// One test a job of the program, each through the program's own code as it joins it.
/// </summary>
public class JobTests
{
    static BackgroundWorker Worker()
    {
        // Reporting is on because BackgroundWorker.ReportProgress throws InvalidOperationException
        // when it is off, and the HID calls receive this worker.
        return new BackgroundWorker { WorkerReportsProgress = true };
    }

    static SetupInfo Read(HIDfunctions hid, int setupNumber)
    {
        BackgroundWorker worker = Worker();
        string msg = "";
        // If null comes back, msg becomes the failure text of the assertion.
        SetupInfo info = hid.getSetupInfo(ref worker, ref msg, setupNumber);
        Assert.True(info != null, msg);
        return info;
    }

    static void Write(HIDfunctions hid, SetupInfo info, int setupNumber)
    {
        BackgroundWorker worker = Worker();
        string msg = "";
        // setSetupInfo returns false on failure, and msg then becomes the failure text.
        Assert.True(hid.setSetupInfo(info, ref worker, ref msg, setupNumber), msg);
    }

    [Fact]
    public void Start_finds_the_unit_or_tells_it_is_missing()
    {
        Unit.Use(1258);
        using (Form1 form = new Form1())
        {
            Assert.Equal("1258 connected!", Ui.Text(form, "textBoxStatus"));
            Assert.True(Ui.Field<Button>(form, "buttonGetSWVersion").Enabled);
            Assert.True(Ui.Field<Button>(form, "buttonGetSetup").Enabled);
        }
        // Use never creates the path that None names, since its folders carry a fresh GUID, so the
        // second window finds no unit and disables both buttons.
        Unit.None();
        using (Form1 form = new Form1())
        {
            Assert.Equal("Unknown disconnected!", Ui.Text(form, "textBoxStatus"));
            Assert.False(Ui.Field<Button>(form, "buttonGetSWVersion").Enabled);
            Assert.False(Ui.Field<Button>(form, "buttonGetSetup").Enabled);
        }
    }

    [Fact]
    public void Firmware_path_is_back_at_the_next_start()
    {
        Unit.Use(1258);
        string path = Path.Combine(Path.GetTempPath(), "firmware-" + Guid.NewGuid().ToString("N") + ".bin");
        using (Form1 form = new Form1())
        {
            // The text is set only before this window is disposed; the second window reading it
            // back shows the path is stored by the time the first one goes away.
            Ui.Field<TextBox>(form, "textBoxSWPath").Text = path;
        }
        using (Form1 form = new Form1())
        {
            Assert.Equal(path, Ui.Text(form, "textBoxSWPath"));
        }
    }

    [Theory]
    [InlineData(1258, "001.002.003.004", "3.4", "1.2", "2")]
    [InlineData(1258, "001.002.002.009", "2.9", "1.2", "n/a")]
    [InlineData(1267, "001.002.002.009", "2.9", "1.2", "2")]
    public void Get_shows_firmware_bootloader_and_hardware_versions(int product, string version, string firmware, string bootloader, string hardware)
    {
        Unit.Use(product, version, "2");
        using (Form1 form = new Form1())
        {
            form.Show();
            Ui.Field<Button>(form, "buttonGetSWVersion").PerformClick();
            Assert.Equal(firmware, Ui.Text(form, "textBoxSWVersion"));
            Assert.Equal(bootloader, Ui.Text(form, "textBoxBootloaderVersion"));
            Assert.Equal(hardware, Ui.Text(form, "textBoxHWVersion"));
        }
    }

    [Fact]
    public void Firmware_update_sends_the_file_and_gets_the_acknowledge()
    {
        Unit.Use(1258);
        string path = Path.GetTempFileName();
        byte[] image = new byte[3000];
        image[12] = 0x24;   // a bootloader image: no 9 s wait
        File.WriteAllBytes(path, image);
        HIDfunctions hid = new HIDfunctions();
        BackgroundWorker worker = Worker();
        string msg = "";
        string status = "";
        // The callback receives status texts and only the last is kept; it must be the wait for
        // the acknowledge, with msg left empty.
        Assert.True(hid.programFirmware(ref worker, path, ref msg, text => status = text), msg);
        Assert.Equal("", msg);
        Assert.Equal("Waiting for acknowledge...", status);
    }

    [Fact]
    public void Update_clicked_again_during_the_transfer_is_ignored()
    {
        Unit.Use(1258, hardware: "3");
        string path = Path.GetTempFileName();
        byte[] image = new byte[3000];
        image[12] = 0x24;   // a bootloader image: no 9 s wait
        File.WriteAllBytes(path, image);
        using (Form1 form = new Form1())
        {
            form.Show();
            Ui.Field<TabControl>(form, "tabControl1").SelectedIndex = 1;   // "FW update"
            Ui.Field<TextBox>(form, "textBoxSWPath").Text = path;
            Button update = Ui.Field<Button>(form, "buttonBurnSW");
            update.PerformClick();
            // This click comes while the first transfer is still running and must not start a
            // second one.
            update.PerformClick();
            BackgroundWorker worker = Ui.Field<BackgroundWorker>(form, "SWUpdateBackgroundWorker");
            // Pump gives up after 100 rounds of 20 ms, about 2 s, so a transfer still running then
            // fails the status assertion.
            Ui.Pump(() => !worker.IsBusy);
            Assert.StartsWith("New firmware successfully transferred!", Ui.Text(form, "textBoxStatus"));
        }
    }

    static void OnWorkerThread(Action action)
    {
        // Runs action on a separate thread while this thread, which owns the form, keeps pumping
        // messages, so any call the form marshals back to its own thread can run.
        System.Threading.Thread worker = new System.Threading.Thread(() => action());
        worker.Start();
        Ui.Pump(() => !worker.IsAlive);
    }

    [Fact]
    public void Reboot_bar_is_shown_and_stepped_from_worker_threads()
    {
        Unit.Use(1258);
        using (Form1 form = new Form1())
        {
            form.Show();
            Ui.Field<TabControl>(form, "tabControl1").SelectedIndex = 1;   // "FW update"
            ProgressBar bar = Ui.Field<ProgressBar>(form, "progressBarFirmware");
            // With 0, 30 and 1, the bar starts at 0; three steps must leave Value at 3, so each
            // step adds 1.
            OnWorkerThread(() => Ui.Call(form, "initProgressBarFirmware", 0, 30, 1));
            for (int i = 0; i < 3; i++)
            {
                OnWorkerThread(() => Ui.Call(form, "stepProgressBarFirmware"));
            }
            Assert.True(bar.Visible);
            Assert.Equal(3, bar.Value);
        }
    }

    [Fact]
    public void Setup_layout_2_is_edited_saved_and_read_back()
    {
        Unit.Use(1258, layout: 2);
        SetupInfo info = Read(new HIDfunctions(), 0);
        Assert.Equal(2, SetupManager.versionSupported(info, 1258, 0));
        using (SetupForm2 form = new SetupForm2(ref info, null))
        {
            Ui.Field<TextBox>(form, "textBoxGSMS1").Text = "17";
            Ui.Field<TextBox>(form, "textBoxGSMBatteryResetText").Text = "Battery OK";
            Ui.Call(form, "buttonSave_Click", form, EventArgs.Empty);
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }
        // Saving only changed info; Write sends it to the unit, and the next Read, through a new
        // HIDfunctions, fetches it from there.
        Write(new HIDfunctions(), info, 0);

        SetupInfo back = Read(new HIDfunctions(), 0);
        Assert.Equal(2, SetupManager.versionSupported(back, 1258, 0));
        using (SetupForm2 form = new SetupForm2(ref back, null))
        {
            Assert.Equal("17", Ui.Text(form, "textBoxGSMS1"));
            Assert.Equal("Battery OK", Ui.Text(form, "textBoxGSMBatteryResetText"));
        }
    }

    [Fact]
    public void Setup_layout_3_keeps_the_GSM_levels_in_dB()
    {
        Unit.Use(1258, layout: 3);
        SetupInfo info = Read(new HIDfunctions(), 0);
        Assert.Equal(3, SetupManager.versionSupported(info, 1258, 0));
        using (SetupForm3 form = new SetupForm3(ref info, null))
        {
            // Speaker "0" must be stored as raw 0x4000 at 0x16c, and microphone "-6" must come
            // back as "-6" after rounding to one decimal.
            Ui.Field<ComboBox>(form, "comboBoxGSMSpeakerLevel").Text = "0";
            Ui.Field<ComboBox>(form, "comboBoxGSMMicrophoneLevel").Text = "-6";
            Ui.Call(form, "buttonSave_Click", form, EventArgs.Empty);
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }
        Write(new HIDfunctions(), info, 0);

        SetupInfo back = Read(new HIDfunctions(), 0);
        Assert.Equal(0x4000, BitConverter.ToUInt16(back.setupData.ToArray(), 0x16c));
        using (SetupForm3 form = new SetupForm3(ref back, null))
        {
            Assert.Equal("0", Ui.Text(form, "comboBoxGSMSpeakerLevel"));
            Assert.Equal("-6", Ui.Text(form, "comboBoxGSMMicrophoneLevel"));
        }
    }

    [Fact]
    public void F1_in_the_setup_dialog_opens_the_help_page()
    {
        Unit.Use(1258, layout: 2);
        SetupInfo info = Read(new HIDfunctions(), 0);
        using (SetupForm2 form = new SetupForm2(ref info, null))
        {
            // The watcher closes the help window that F1 opens; exactly one must appear.
            var opened = Ui.Closing("HelpBrowser", () => Ui.Call(form, "OnHelpRequested", new HelpEventArgs(Point.Empty)));
            Assert.Single(opened);
            // Mono's WebBrowser has no HTML engine and keeps no Url; the page ships beside the
            // program.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(HelpBrowser).Assembly.Location), "help/setupv1.htm")));
        }
    }

    [Fact]
    public void Default_settings_restore_the_factory_setup()
    {
        Unit.Use(1267, layout: 1);
        HIDfunctions hid = new HIDfunctions();
        SetupInfo info = Read(hid, 0);
        using (SetupForm edit = new SetupForm { setupInfo = info })
        {
            // A bare SetupForm edits the block in memory; after byte 9 changes, the CRC at 0xca is
            // set again to match.
            edit.SetByte(9, "5");
            edit.SetCrc(0xca);
        }
        Write(hid, info, 0);
        Assert.Equal(5, Read(hid, 0).setupData[9]);

        string msg = "";
        // After the factory reset, the same block reads back with byte 9 at 0 and still as a valid
        // layout 1.
        Assert.True(hid.orderDefaultSettings(ref msg), msg);
        SetupInfo back = Read(hid, 0);
        Assert.Equal(0, back.setupData[9]);
        Assert.Equal(1, SetupManager.versionSupported(back, 1267, 0));
    }

    [Fact]
    public void Serial_number_MAC_and_product_ID_are_edited_in_block_1()
    {
        Unit.Use(1267, layout: 1);
        SetupInfo info = Read(new HIDfunctions(), 1);
        Assert.Equal(1, SetupManager.versionSupported(info, 1267, 1));
        using (SnrMACPIDForm form = new SnrMACPIDForm(ref info, null))
        {
            // The factory block 1 already holds product ID 1267 before any edit.
            Assert.Equal("1267", Ui.Text(form, "textBoxProductID"));
            Ui.Field<TextBox>(form, "textBoxSerialNo").Text = "4711";
            Ui.Field<TextBox>(form, "textBoxMAC").Text = "00:1E:3B:00:12:AB";
            Ui.Call(form, "buttonSave_Click", form, EventArgs.Empty);
            Assert.Equal(DialogResult.Yes, form.DialogResult);
        }
        Write(new HIDfunctions(), info, 1);

        SetupInfo back = Read(new HIDfunctions(), 1);
        Assert.Equal(1, SetupManager.versionSupported(back, 1267, 1));
        using (SnrMACPIDForm form = new SnrMACPIDForm(ref back, null))
        {
            Assert.Equal("4711", Ui.Text(form, "textBoxSerialNo"));
            Assert.Equal("00:1E:3B:00:12:AB", Ui.Text(form, "textBoxMAC"));
            Assert.Equal("1267", Ui.Text(form, "textBoxProductID"));
        }
    }

    [Fact]
    public void Serial_number_MAC_menu_is_ignored_while_the_setup_dialog_is_open()
    {
        Unit.Use(1267, layout: 1);
        using (Form1 form = new Form1())
        {
            form.Show();
            BackgroundWorker worker = Ui.Field<BackgroundWorker>(form, "SetupGetterBackgroundWorker");
            Ui.Call(form, "buttonGetSetup_Click", form, EventArgs.Empty);
            Ui.Pump(() => Ui.Text(form, "textBoxStatus").StartsWith("Setup fetched"));
            // This click comes while the block 0 dialog is open; setupNumber staying 0 shows it
            // switched nothing to block 1.
            Ui.Call(form, "setSerialNumberMACToolStripMenuItem_Click", form, EventArgs.Empty);
            Assert.Equal(0, Ui.Field<int>(form, "setupNumber"));
            // While messages are pumped until the worker is idle, the watcher must close exactly
            // one SetupForm1_1267.
            Assert.Single(Ui.Closing("SetupForm1_1267", () => Ui.Pump(() => !worker.IsBusy)));
        }
    }

    /// <summary>
    /// Hands Form1 a WM_DEVICECHANGE for a device interface, built as Windows builds it.
    /// </summary>
    static void DeviceChange(Form1 form, int change, string path)
    {
        // 28 header bytes (size, device type, reserved word, 16-byte class GUID), then the UTF-16
        // path and its terminator: a 10-character path gives 28 + 22 = 50 bytes.
        int size = 28 + 2 * (path.Length + 1);
        IntPtr broadcast = Marshal.AllocHGlobal(size);
        try
        {
            // Zeroes the buffer, so the GUID and the name's terminator are 0.
            Marshal.Copy(new byte[size], 0, broadcast, size);
            Marshal.WriteInt32(broadcast, 0, size);
            Marshal.WriteInt32(broadcast, 4, 5);   // DBT_DEVTYP_DEVICEINTERFACE
            Marshal.Copy(path.ToCharArray(), 0, broadcast + 28, path.Length);
            // A change of 0x8004 is a removal and 0x8000 an arrival; WndProc handles the message
            // at once, so the buffer can be freed right after.
            Message m = Message.Create(form.Handle, 0x0219, new IntPtr(change), broadcast);
            Ui.Call(form, "WndProc", m);
        }
        finally
        {
            Marshal.FreeHGlobal(broadcast);
        }
    }

    [Fact]
    public void Removal_and_arrival_messages_update_the_status_and_the_setup_dialog()
    {
        Unit.Use(1258, layout: 2);
        using (Form1 form = new Form1())
        {
            form.Show();
            HIDfunctions hid = Ui.Field<HIDfunctions>(form, "HIDfunc");
            string path = Ui.Field<string>(hid, "_MyDevicePathName");
            SetupInfo info = Read(hid, 0);
            SetupForm2 setup = new SetupForm2(ref info, form);
            setup.Show();

            // The upper-cased path still counts as this unit's, so the path comparison ignores
            // case.
            DeviceChange(form, 0x8004, path.ToUpperInvariant());
            Assert.Equal("1258 disconnected!", Ui.Text(form, "textBoxStatus"));
            Assert.False(Ui.Field<Button>(form, "buttonGetSWVersion").Enabled);
            // Pumping lets the setup dialog that was given this form close before the check.
            Ui.Pump(() => setup.IsDisposed);
            Assert.True(setup.IsDisposed);

            // An arrival naming another HID path still ends with this unit reported connected.
            DeviceChange(form, 0x8000, @"\\?\hid#vid_046d&pid_c52b#other#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.Equal("1258 connected!", Ui.Text(form, "textBoxStatus"));
            Assert.True(Ui.Field<Button>(form, "buttonGetSWVersion").Enabled);

            DeviceChange(form, 0x8004, path);
            DeviceChange(form, 0x8000, path);
            Assert.Equal("1258 connected!", Ui.Text(form, "textBoxStatus"));
            Assert.True(Ui.Field<Button>(form, "buttonGetSetup").Enabled);
        }
    }

    [Fact]
    public void Closing_the_window_closes_the_unit_handles()
    {
        Unit.Use(1258);
        Form1 form = new Form1();
        form.Show();
        HIDfunctions hid = Ui.Field<HIDfunctions>(form, "HIDfunc");
        string text = "";
        byte[] version = null;
        Assert.True(hid.getSWversion(ref text, ref version), text);
        // Closing the window must release the handles that hid holds, so the same call now fails
        // at its write.
        form.Close();
        Assert.False(hid.getSWversion(ref text, ref version));
        Assert.Equal("Failed writing!", text);
    }

    [Fact]
    public void Terminal_keys_go_to_the_unit_and_come_back()
    {
        Unit.Use(1267);
        HIDfunctions hid = new HIDfunctions();
        string msg = "";
        Assert.True(hid.handleTerminalMode(true, ref msg), msg);
        Assert.True(hid.sendTerminalKey('A', ref msg), msg);
        Assert.True(hid.sendTerminalKey('z', ref msg), msg);
        // Both keys come back together in one read as "Az"; the next read, with nothing waiting,
        // gives null.
        Assert.Equal("Az", System.Text.Encoding.ASCII.GetString(hid.getTerminalKey(ref msg)));
        Assert.Null(hid.getTerminalKey(ref msg));
        Assert.True(hid.handleTerminalMode(false, ref msg), msg);
    }

    [Fact]
    public void Net_info_longer_than_one_report_comes_back_whole()
    {
        string netinfo = "IP 192.0.2.3, mask 255.255.255.0, gateway 192.0.2.1, DNS 192.0.2.2, DHCP off, MAC 00:1E:3B:00:00:01, link up";
        Unit.Use(1267, netinfo: netinfo);
        string text = "";
        Assert.True(new HIDfunctions().getHWversionOrNetinfo(ref text, true), text);
        // The text comes back with trailing zero padding, which is trimmed before comparing it
        // with the whole string.
        Assert.Equal(netinfo, text.TrimEnd('\0'));
    }
}
