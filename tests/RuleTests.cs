/*
 * xUnit tests that drive the manager's HID commands, setup dialogs, CRC and conversion helpers,
 * and check the rules they keep. Most tests build setup blocks with Block and check the texts,
 * dialog results and bytes that come back. Tests that talk to a unit first call Unit.None or
 * Unit.Use, so the HID calls made after them meet the intended situation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;
using _1258_Manager;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Subclass that reaches GetFirmware, passing 65 as its first argument, so the frame can be
    /// checked without a device.
    /// </summary>
    class FrameHid : HIDfunctions
    {
        public byte[] Frame(string path, ref bool bootLoader)
        {
            return GetFirmware(65, path, ref bootLoader);
        }
    }

    /// <summary>
    /// Builds a setup block of the given length: the layout number goes in bytes 0–1 and the CRC in
    /// the last two bytes. With layout 1 and length 0xcc, the CRC covers bytes 0..201 and is stored
    /// at 202..203.
    /// </summary>
    static SetupInfo Block(int layout, int length, bool validCrc)
    {
        SetupInfo info = new SetupInfo { setupDataLen = (ushort)length };
        byte[] data = new byte[length];
        BitConverter.GetBytes((ushort)layout).CopyTo(data, 0);
        // The CRC is computed while its own two bytes are still zero, and length - 2 keeps them
        // out of the sum.
        ushort crc = crc16.calcCRC16(data, length - 2);
        // XOR with 1 flips the lowest bit, so a block built with validCrc false always fails its
        // check.
        BitConverter.GetBytes((ushort)(validCrc ? crc : crc ^ 1)).CopyTo(data, length - 2);
        info.setupData.AddRange(data);
        return info;
    }

    [Fact]
    public void Every_command_without_a_unit_fails_with_device_not_found()
    {
        Unit.None();
        HIDfunctions hid = new HIDfunctions();
        BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
        string msg = "";
        byte[] version = null;
        List<string> answers = new List<string>();
        // msg is passed by ref and never cleared, so each command must set its own text for the
        // final check to hold.
        Assert.False(hid.getSWversion(ref msg, ref version)); answers.Add(msg);
        Assert.False(hid.getHWversionOrNetinfo(ref msg, false)); answers.Add(msg);
        Assert.False(hid.getHWversionOrNetinfo(ref msg, true)); answers.Add(msg);
        Assert.False(hid.handleTerminalMode(true, ref msg)); answers.Add(msg);
        Assert.False(hid.sendTerminalKey('A', ref msg)); answers.Add(msg);
        Assert.Null(hid.getTerminalKey(ref msg)); answers.Add(msg);
        Assert.False(hid.orderDefaultSettings(ref msg)); answers.Add(msg);
        Assert.Null(hid.getSetupInfo(ref worker, ref msg, 0)); answers.Add(msg);
        // The block is valid, so the only cause left for failure is the missing device.
        Assert.False(hid.setSetupInfo(Block(1, 0xcc, true), ref worker, ref msg, 0)); answers.Add(msg);
        Assert.False(hid.programFirmware(ref worker, "none.bin", ref msg, text => { })); answers.Add(msg);
        Assert.All(answers, answer => Assert.Equal("Device not found!", answer));
    }

    [Fact]
    public void Firmware_frame_has_header_length_and_whole_padded_payloads()
    {
        string path = Path.GetTempFileName();
        // Bytes 1..130 hold no zeros, so the image can be told apart from the zero padding.
        byte[] image = new byte[130];
        for (int i = 0; i < image.Length; i++)
        {
            image[i] = (byte)(i + 1);
        }
        File.WriteAllBytes(path, image);
        bool bootLoader = true;
        byte[] frame = new FrameHid().Frame(path, ref bootLoader);
        // bootLoader starts true, so this shows that GetFirmware cleared it for this file.
        Assert.False(bootLoader);
        // 8 header bytes plus 130 image bytes give 138, and 192 is that rounded up to three whole
        // 64-byte blocks, which leaves 54 zero bytes.
        Assert.Equal(192, frame.Length);
        // Bytes 4..7 hold the image length, 130, as a little-endian 32-bit number.
        Assert.Equal(new byte[] { 0x55, 0xAA, 0x01, 0xFE, 130, 0, 0, 0 }, new ArraySegment<byte>(frame, 0, 8));
        Assert.Equal(image, new ArraySegment<byte>(frame, 8, 130));
        Assert.All(new ArraySegment<byte>(frame, 138, 54), b => Assert.Equal(0, b));
    }

    [Fact]
    public void Firmware_file_too_short_ends_in_an_error_text()
    {
        Unit.Use(1258);
        string path = Path.GetTempFileName();
        // A 5-byte file is too short to be accepted as firmware.
        File.WriteAllBytes(path, new byte[5]);
        BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
        string msg = "";
        bool done = true;
        var boxes = Ui.Closing("MessageBoxForm", () => done = new HIDfunctions().programFirmware(ref worker, path, ref msg, text => { }));
        Assert.False(done);
        Assert.Equal("Program update failed!", msg);
        Assert.Single(boxes);
    }

    [Fact]
    public void Setup_saved_with_a_wrong_CRC_is_refused_by_the_unit()
    {
        Unit.Use(1258, layout: 1);
        BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
        string msg = "";
        // The refusal has to come from the bad CRC, since layout 1 matches the one given to
        // Unit.Use.
        Assert.False(new HIDfunctions().setSetupInfo(Block(1, 0xcc, false), ref worker, ref msg, 0));
        Assert.Equal("Setup save failed! (Invalid file content)", msg);
    }

    [Fact]
    public void Save_with_a_field_that_does_not_parse_shows_the_error_and_stays_open()
    {
        SetupInfo block0 = Block(2, 0x16e, true);
        SetupInfo block1 = Block(1, 0x12, true);
        using (SetupForm2 setup = new SetupForm2(ref block0, null))
        using (SnrMACPIDForm snrMAC = new SnrMACPIDForm(ref block1, null))
        {
            // "12a" cannot be parsed as a number, and the MAC has only five of its six groups.
            Ui.Field<TextBox>(setup, "textBoxBatteryTestTime").Text = "12a";
            Ui.Field<TextBox>(snrMAC, "textBoxMAC").Text = "00:1E:3B:00:12";
            var boxes = Ui.Closing("MessageBoxForm", () =>
            {
                Ui.Call(setup, "buttonSave_Click", setup, EventArgs.Empty);
                Ui.Call(snrMAC, "buttonSave_Click", snrMAC, EventArgs.Empty);
            });
            Assert.Equal(2, boxes.Count);
            Assert.All(boxes, box => Assert.StartsWith("Save Exception: ", Ui.BoxText(box)));
            // DialogResult None means each form stayed open after its error.
            Assert.Equal(DialogResult.None, setup.DialogResult);
            Assert.Equal(DialogResult.None, snrMAC.DialogResult);
            // The failed save left block1 with a CRC that still matches.
            Assert.True(block1.isCrcValid());
        }
    }

    [Fact]
    public void Setup_of_the_1267_shows_block_1_and_writes_only_block_0()
    {
        SetupInfo block0 = Block(1, 0xcc, true);
        // Byte 4 of block0 is marked so that a stray write of the block1 serial would show.
        block0.setupData[4] = 0x2A;
        SetupInfo block1 = Block(1, 0x12, true);
        block1.setupData[4] = 7;
        block1.setupData[8] = 0xAB;
        using (SetupForm1_1267 form = new SetupForm1_1267(ref block0, ref block1, null))
        {
            // Serial (byte 4) and MAC (from byte 8) are read from block1, not block0.
            Assert.Equal("7", Ui.Text(form, "textBoxSerialNo"));
            Assert.Equal("AB:00:00:00:00:00", Ui.Text(form, "textBoxMAC"));
            Ui.Field<TextBox>(form, "textBoxGSMS2").Text = "9";
            Ui.Call(form, "buttonSave_Click", form, EventArgs.Empty);
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }
        // Byte 4 stays 0x2A, while the GSM field lands in byte 10 and the CRC is rewritten, so
        // only block0 changes.
        Assert.Equal(0x2A, block0.setupData[4]);
        Assert.Equal(9, block0.setupData[10]);
        Assert.True(block0.isCrcValid());
    }

    /// <summary>
    /// The expected result is the layout number when that product and block accept it, and 0
    /// otherwise. For 1258 block 0, layouts 1 and 9 pass, while 0, 10 and a bad CRC give 0. For
    /// 1267, block 0 takes only layout 1.
    /// </summary>
    [Theory]
    [InlineData(1258, 0, 1, true, 1)]
    [InlineData(1258, 0, 9, true, 9)]
    [InlineData(1258, 0, 9, false, 0)]
    [InlineData(1258, 0, 10, true, 0)]
    [InlineData(1258, 0, 0, true, 0)]
    [InlineData(1267, 0, 1, true, 1)]
    [InlineData(1267, 0, 2, true, 0)]
    [InlineData(1267, 1, 1, true, 1)]
    [InlineData(1258, 1, 2, true, 0)]
    public void Only_layouts_with_a_dialog_and_a_valid_CRC_are_supported(int product, int setupNumber, int layout, bool validCrc, int expected)
    {
        Assert.Equal(expected, SetupManager.versionSupported(Block(layout, 0x20, validCrc), product, setupNumber));
    }

    [Fact]
    public void CRC_is_CRC16_CCITT_FALSE()
    {
        // 0x29B1 is the published CRC-16/CCITT-FALSE check value for "123456789". The length 9
        // keeps the trailing "xx" out of the sum.
        Assert.Equal(0x29B1, crc16.calcCRC16(Encoding.ASCII.GetBytes("123456789xx"), 9));
    }

    [Fact]
    public void Setup_text_and_MAC_helpers_keep_the_block_length()
    {
        using (SetupForm form = new SetupForm { setupInfo = Block(1, 0x20, true) })
        {
            // "Grüße" fills bytes 4..8, one byte per character. "Hej" then writes bytes 4..6 and a
            // terminator at 7, so byte 8 still holds the old 'e' and the block keeps its length.
            form.SetZeroTermString(4, "Grüße");
            form.SetZeroTermString(4, "Hej");
            Assert.Equal(0x20, form.setupInfo.setupData.Count);
            Assert.Equal("Hej", form.GetZeroTermString(4));
            Assert.Equal((byte)'e', form.setupInfo.setupData[8]);

            for (int i = 0; i < 6; i++)
            {
                // The decimal texts 0, 51 … 255 become bytes 00, 33 … FF.
                form.SetByte(0x10 + i, (i * 51).ToString());
            }
            Assert.Equal("00:33:66:99:CC:FF", form.GetMac(0x10));
            Assert.Equal(0x20, form.setupInfo.setupData.Count);
            Assert.Throws<FormatException>(() => form.SetUInt16(0x18, "12a"));
        }
    }

    [Fact]
    public void GSM_levels_convert_between_raw_and_dB_both_ways()
    {
        using (SetupForm form = new SetupForm())
        {
            // The values match 20·log10(raw/0x4000): 16384 gives 0 dB, 8192 gives −6.02 dB, and on
            // the input side 32767 gives +6.02 dB.
            Assert.Equal(0.0, form.getOutDb("16384", 0x4000), 6);
            Assert.Equal(-6.02, form.getOutDb("8192", 0x4000), 2);
            Assert.Equal(16384, form.getOutDbRaw("0", 0x4000));
            // Formatting with "R" keeps the full double, so converting back returns exactly 8192.
            Assert.Equal(8192, form.getOutDbRaw(form.getOutDb("8192", 0x4000).ToString("R"), 0x4000));
            Assert.Equal(6.02, form.getInDb("32767", 0x4000), 2);
            Assert.Equal(16384, form.getInDbRaw("0", 0x4000));
            Assert.Equal(8192, form.getInDbRaw(form.getInDb("8192", 0x4000).ToString("R"), 0x4000));
            // For the range 0..0x7fff against 0x4000, the list runs from "6" down to "-20".
            string[] speaker = form.getMinMaxGsmOutDb(0, 0x7fff, 0x4000);
            Assert.Equal("6", speaker[0]);
            Assert.Equal("-20", speaker[speaker.Length - 1]);
        }
    }
}
