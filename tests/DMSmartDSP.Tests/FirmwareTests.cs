/*
 * Runs the app against a FakeDsp whose answer function gives scripted replies to resets, the
 * Bluetooth module's version read and the update commands, then walks the firmware dialogs for the
 * DSP's .bin and the module's .dfu. UpdateCmd records how many raw bytes had arrived when an
 * update command was answered, and everything the app sends after that point is compared with the
 * file. AckPackets plays the device side of the transfer, replying each time another packet's
 * worth of bytes has arrived. resetReply and onUpdateCmd are fields, so a single test can change
 * the DSP's answers before the app asks.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Firmware updates: the DSP's .bin from Tools and from the automatic prompt, and the AC-BT24's .dfu.
public class FirmwareTests : App
{
    readonly FakeDsp dsp;
    /// <summary>
    /// Stays -1 until an update command arrives, so AckPackets counts nothing sent before it.
    /// </summary>
    int binStart = -1;
    /// <summary>
    /// Byte the DSP returns to resets; AskedForFirmware switches it to the must-update reply.
    /// </summary>
    byte resetReply = StaticVars.RESP_APP_HW_IS_ALIVE;
    string Data => Path.Combine(dir, "DM Smart DSP_Data");

    public FirmwareTests()
    {
        // The fake must exist before Start, since its constructor sets the endpoint variable the
        // device link reads.
        dsp = new FakeDsp();
        // The DSP answers resets with one byte (128 = alive), the AC-BT24 version read (60) with success (0),
        // the update command (31) with a DFU ack (14) and the AC-BT24's DFU command (';') with 17 and a packet request.
        dsp.answer = p => p[0] == 0 ? new[] { new byte[] { 3, resetReply } } : p[0] == 60 ? new[] { new byte[] { 0 } }
            : p[0] == 31 || p[0] == ';' ? UpdateCmd(p) : new byte[0][];
        Start();
    }

    /// <summary>
    /// Blocks until the app marks the hardware alive, or throws after FakeDsp's 5 s default.
    /// </summary>
    void Alive() => dsp.Until(() => Persister.instance.hardwareIsAlive);

    /// <summary>
    /// By default command 31 gets the ack 14 alone; any other command routed here, such as the
    /// module's ';', gets 17 and then a packet request.
    /// </summary>
    Func<byte[], byte[][]> onUpdateCmd = p => p[0] == 31 ? new[] { new byte[] { 14 } } : new[] { new byte[] { 17 }, new byte[] { 18, 64, 0 } };

    byte[][] UpdateCmd(byte[] p)
    {
        // Set while the whole command frame has been taken, so the raw bytes after this index are
        // what the app sent after the command.
        binStart = dsp.raw.Count;
        return onUpdateCmd(p);
    }

    /// <summary>
    /// The fake device is stopped, which clears its endpoint variable, before App's own teardown.
    /// </summary>
    public override void Dispose()
    {
        Console.SetIn(new StringReader(""));
        dsp.Dispose();
        base.Dispose();
    }

    static void Tools(string item) => Choose(Header.ToolsDropdown, item);

    // A file with none of the frame's special bytes (0x12, 0x13, 0x7d), so the DSP side counts it as raw bytes.
    string Bin(string folder, string name, int length)
    {
        string path = Path.Combine(folder, name);
        // Bytes run from 0x20 to 0x6F, none of them 0x12, 0x13 or 0x7d, so nothing is escaped.
        File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(0x20 + i % 80)).ToArray());
        return path;
    }

    // Answers every whole packet (and the last one) that arrived raw after the update command, until done.
    void AckPackets(int packetSize, Func<bool> done, int length, params byte[][] replies)
    {
        // acked holds the byte count already answered. A reply goes out when the count reaches a
        // multiple of packetSize or the file length; for 150 bytes in 64-byte packets, that is at
        // 64, 128 and 150.
        int acked = 0;
        dsp.Until(() =>
        {
            int sent = binStart < 0 ? 0 : dsp.raw.Count - binStart;
            if (sent > acked && (sent % packetSize == 0 || sent >= length))
            {
                acked = sent;
                foreach (byte[] reply in replies)
                    dsp.Send(reply);
            }
            return done();
        });
    }


    [Fact]
    public void DeviceFirmwareFromToolsSendsTheBinAfterTheSafetySave()
    {
        Alive();
        string bin = Bin(dir, "DM-810_TIVA_v1.4.01.bin", 150), auc = Path.Combine(dir, "before.auc");
        // The paths answer, in order, the safety-save dialog and the firmware file dialog.
        Dialog(auc, bin);
        Tools("Update device's firmware...");
        Box("For safety").centerButton.onClick.Invoke();
        Frames(3);
        Assert.True(File.Exists(auc));
        Assert.EndsWith("correct: DM-810", Box("unit getting bricked").messageToShow.text);
        Box("unit getting bricked").rightButton.onClick.Invoke();

        // The DSP acks each 64-byte packet with 14.
        AckPackets(64, () => Showing("Firmware was updated successfully"), 150, new byte[] { 14 });
        // The raw bytes after the command equal the file exactly, because Bin produced no bytes
        // that need escaping.
        Assert.Equal(File.ReadAllBytes(bin), dsp.raw.Skip(binStart));
        Assert.Equal(1, PlayerPrefs.GetInt("recallSiteFileSavedBeforeFWupdate"));
        Assert.True(CommManager.firmwareUpgradeMode);

        // OK: the power-cycled DSP is looked for again on the same link.
        int resets = dsp.received.Count(p => p[0] == 0);
        Box("Firmware was updated successfully").centerButton.onClick.Invoke();
        dsp.Until(() => dsp.received.Count(p => p[0] == 0) > resets);
        Assert.False(CommManager.firmwareUpgradeMode);
    }

    [Fact]
    public void DeviceFirmwareStopsWithoutHardwareWhenTheSaveIsCancelledOrTheDspRefuses()
    {
        // Before any alive reply, the tool refuses and never shows the safety-save prompt.
        Tools("Update device's firmware...");   // the DSP has not answered yet
        Assert.True(Showing("No hardware has been detected!"));
        Assert.False(Showing("For safety"));
        Alive();
        // An empty path cancels the safety save, and then command 31 is never sent.
        Dialog("");
        Tools("Update device's firmware...");
        Box("For safety").centerButton.onClick.Invoke();
        Frames(3);
        Assert.True(Showing("can't continue without first saving settings"));
        Assert.DoesNotContain(dsp.received, p => p[0] == 31);

        // The DSP refuses with 15, so an error is shown and nothing follows the command: the raw
        // count stays at binStart.
        onUpdateCmd = p => new[] { new byte[] { 15 } };
        Dialog(Path.Combine(dir, "before.auc"), Bin(dir, "DM-810_TIVA_v1.4.01.bin", 150));
        Tools("Update device's firmware...");
        Box("For safety").centerButton.onClick.Invoke();
        Frames(3);
        Box("unit getting bricked").rightButton.onClick.Invoke();
        dsp.Until(() => Showing("error while upgrading the firmware"));
        Assert.Equal(binStart, dsp.raw.Count);
    }

    FWAutoUpdateModifier AskedForFirmware()
    {
        // The must-update reset reply makes the app open the firmware list; the wait ends once an
        // active list has options.
        resetReply = StaticVars.RESP_APP_MUST_UPDATE_FIRMWARE;
        FWAutoUpdateModifier list = null;
        dsp.Until(() => (list = Player.FindAll<FWAutoUpdateModifier>().FirstOrDefault(m => m.gameObject.activeInHierarchy)) != null && list.FirmareList.options.Count > 0);
        return list;
    }

    [Fact]
    public void DspAskingForFirmwareListsTheBinFilesAndYesUpdatesTheChosenOne()
    {
        Bin(Data, "DM-810_TIVA_v1.4.01.bin", 150);
        Bin(Data, "DM-608_TIVA_v1.4.01.bin", 70);
        FWAutoUpdateModifier list = AskedForFirmware();
        // Options are the model names taken from the .bin files in the data folder; they are
        // sorted so the check does not depend on file order.
        Assert.Equal(new[] { "DM-608", "DM-810" }, list.FirmareList.options.Select(o => o.text).OrderBy(t => t));

        list.FirmareList.value = 1;
        list.OkBtn.onClick.Invoke();
        Assert.EndsWith("correct: " + list.FirmareList.options[1].text, Box("unit getting bricked").messageToShow.text);
        Box("unit getting bricked").rightButton.onClick.Invoke();
        Assert.False(list.gameObject.activeSelf);
        // The file compared is the second entry of Directory.GetFiles, taken to match list index
        // 1.
        byte[] chosen = File.ReadAllBytes(Directory.GetFiles(Data, "*.bin")[1]);
        AckPackets(64, () => Showing("Firmware was updated successfully"), chosen.Length, new byte[] { 14 });
        Assert.Equal(chosen, dsp.raw.Skip(binStart));
    }

    [Fact]
    public void ANewerBinInTheDataFolderIsOfferedWhenTheDspConnects()
    {
        // Dm810 reports v1.4.00, so the v1.5.00 file is newer and is offered once loading ends.
        dsp.answer = dsp.Dm810;   // a DM-810 on v1.4.00
        Bin(Data, "DM-810_TIVA_v1.5.00.bin", 150);
        Connect(dsp, loaded: () => Showing("new firmware version ready"));
    }

    [Fact]
    public void NoClosesTheFirmwareListAndNothingIsSent()
    {
        Bin(Data, "DM-810_TIVA_v1.4.01.bin", 150);
        FWAutoUpdateModifier list = AskedForFirmware();
        list.OkBtn.onClick.Invoke();
        // Left declines: the list closes, command 31 never goes out, the updater stays idle and
        // resets go on, two more being waited for.
        Box("unit getting bricked").leftButton.onClick.Invoke();
        int resets = dsp.received.Count(p => p[0] == 0);
        dsp.Until(() => dsp.received.Count(p => p[0] == 0) > resets + 1);
        Assert.False(list.gameObject.activeSelf);
        Assert.DoesNotContain(dsp.received, p => p[0] == 31);
        Assert.Equal(FWBinaryManager.UpdateState.idle, FWBinaryManager.state);
    }

    void BC127Connected(string version)
    {
        // Command 16 with the version text reports the module as connected.
        dsp.Send(FakeDsp.Ascii(16, version));
        dsp.Until(() => Persister.instance.BC127FWVersion == version);
    }

    void UpdateAcBt24(string dfu)
    {
        Dialog(dfu);
        Tools("Update AC-BT24 firmware...");
        Frames(2);
        // The right button confirms the module update.
        Box("Do you want to update the bluetooth device (AC-BT24) firmware?").rightButton.onClick.Invoke();
    }

    // Acks each packet of the 150-byte .dfu and asks for the next, until the updater has sent it all.
    void SendDfu() => AckPackets(64, () => BC127UpdaterManager.state == BC127UpdaterManager.UpdateState.finishedFWUpdate, 150, new byte[] { 14 }, new byte[] { 18, 64, 0 });

    [Fact]
    public void AcBt24FirmwareOfTheAppsVersionRunsTheDfuExchange()
    {
        Alive();
        BC127Connected("V1.0.4");
        string dfu = Bin(dir, "AC-BT24_V1.0.5.dfu", 150);
        UpdateAcBt24(dfu);

        SendDfu();
        // After the last packet the progress reads 100% and 150 of 150; a further 14 is the
        // module's final ack, which leads to the success message.
        Assert.EndsWith("100%\n\nBytes sent 150 to 150", Box("Bytes sent").messageToShow.text);
        dsp.Send(14);
        dsp.Until(() => Showing("AC-BT24 firmware was updated successfully"));
        Assert.Equal(File.ReadAllBytes(dfu), dsp.raw.Skip(binStart));
    }

    // Connected and loaded, as a user is when updating; the module answers its DFU command as the constructor says.
    void Online()
    {
        // Everything gets the full Dm810 answers except ';', which goes through UpdateCmd.
        dsp.answer = p => p[0] == ';' ? UpdateCmd(p) : dsp.Dm810(p);
        Connect(dsp);
    }

    [Fact]
    public void AcBt24UpdateRefusedByTheModuleCanBeRetried()
    {
        Online();
        BC127Connected("V1.0.4");
        string dfu = Bin(dir, "AC-BT24_V1.0.5.dfu", 150);
        // The normal module answer is saved, replaced by a 15 refusal, then restored for the
        // retry; binStart is reset by the second command, so only the second transfer is compared.
        Func<byte[], byte[][]> module = onUpdateCmd;
        onUpdateCmd = p => new[] { new byte[] { 15 } };
        UpdateAcBt24(dfu);
        dsp.Until(() => Showing("error while upgrading the AC-BT24"));
        Box("error while upgrading the AC-BT24").centerButton.onClick.Invoke();

        onUpdateCmd = module;
        UpdateAcBt24(dfu);
        SendDfu();
        Assert.Equal(2, dsp.received.Count(p => p[0] == ';'));
        Assert.Equal(File.ReadAllBytes(dfu), dsp.raw.Skip(binStart));
    }

    [Fact]
    public void AcBt24ConnectingOffersTheAppsDfuFromTheDataFolder()
    {
        // The file is put in the data folder before connecting, so a module reporting V1.0.4 is
        // offered V1.0.5.
        Bin(Data, "AC-BT24_V1.0.5.dfu", 150);
        Online();
        BC127Connected("V1.0.4");
        Assert.EndsWith("(FW file version= V1.0.5)", Box("new AC-BT24 firmware version ready").messageToShow.text);
    }

    [Fact]
    public void AcBt24UpdateRefusesWithoutTheModuleAndFilesOfAnotherOrTheSameVersion()
    {
        Alive();
        Tools("Update AC-BT24 firmware...");
        Assert.True(Showing("No hardware has been detected!"));

        BC127Connected("V1.0.5");
        // With the module at V1.0.5, the first file (V1.0.6) is rejected as not the version the
        // app expects, and the second as the same as installed; no ';' is ever sent.
        Dialog(Bin(dir, "AC-BT24_V1.0.6.dfu", 10), Bin(dir, "AC-BT24_V1.0.5.dfu", 10));
        Tools("Update AC-BT24 firmware...");
        Frames(2);
        Assert.True(Showing("doesn't match the one expected by the app"));
        Tools("Update AC-BT24 firmware...");
        Frames(2);
        Assert.True(Showing("same as the one already installed"));
        Assert.DoesNotContain(dsp.received, p => p[0] == ';');
    }
}
