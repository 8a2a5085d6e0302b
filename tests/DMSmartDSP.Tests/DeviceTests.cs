using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static FakeDsp;

// Connected to the DSP over USB, the DSP played by FakeDsp.
public class DeviceTests : App
{
    readonly FakeDsp dsp;

    /// <summary>
    /// The shared Device the app is editing; reading it each time picks up a replacement after a
    /// load or reset.
    /// </summary>
    static Device Current => Persister.instance.currentDevice;
    /// <summary>
    /// Only the InputGainModifier in the active hierarchy, so a hidden copy is never the one moved
    /// or read.
    /// </summary>
    static InputGainModifier Gain => Player.FindAll<InputGainModifier>().First(g => g.gameObject.activeInHierarchy);

    public DeviceTests()
    {
        dsp = new FakeDsp();   // after App's constructor, which clears the endpoint
        Start();
    }

    public override void Dispose()
    {
        dsp.Dispose();
        base.Dispose();
    }

    [Fact]
    public void ConnectAsksThePinLoadsTheDeviceAndFollowsTheStatusStream()
    {
        // Wait for the PIN request (17) and for the transfer to end before reading the prompt;
        // until then it may still show an earlier text.
        dsp.Until(() => dsp.received.Any(p => p[0] == 17) && !Persister.instance.txInProgress);
        // A connection always opens with the bare alive query 0, which Dm810 answers with { 3, 128
        // }.
        Assert.Equal(new byte[] { 0 }, dsp.received[0]);
        Assert.True(Persister.instance.hardwareIsAlive);
        Assert.Contains("PIN", Form.promptText.text);

        // Wrong on purpose: the device's PIN is "4321".
        Pin("1111");
        Box("Wrong PIN!").leftButton.onClick.Invoke();
        Assert.False(Persister.instance.userEnteredCorrectPIN);

        // Cancel, then OK on the box: the reconnection asks the PIN again
        dsp.Until(() => dsp.received.Count(p => p[0] == 17) == 2 && !Persister.instance.txInProgress);
        Form.CancelButton.onClick.Invoke();
        Box("Hardware has not been connected.").leftButton.onClick.Invoke();

        // Cleared so the indexes below count only the load sequence of this connection.
        dsp.received.Clear();
        Connect(dsp);
        // The first frame of each load command must arrive in this order; 40 ends the sequence.
        int[] order = new byte[] { 158, 160, 162, 159, 156, 157, 46, 40 }.Select(c => dsp.received.FindIndex(p => p[0] == c)).ToArray();
        Assert.Equal(order.OrderBy(i => i), order);
        // Presets are read one request at a time, 0 to 3.
        Assert.Equal(new[] { 0, 1, 2, 3 }, dsp.received.Where(p => p[0] == 160).Select(p => (int)p[1]));
        // 11 names: 5 inputs and 6 outputs, as Preset lays out; p[1] == 0 asks for an input name.
        Assert.Equal(11, dsp.received.Count(p => p[0] == 156));
        Assert.Equal(4, dsp.received.Count(p => p[0] == 157));

        Assert.Equal("DM-810", Persister.instance.hardwareProduct);
        Assert.Equal("Src 2", Current.inputChannels[1].chName);
        Assert.Equal("Spk 6", Current.outputChannels[5].chName);
        Assert.Equal(new[] { "Mem A", "Mem B", "Mem C", "Mem D" }, Persister.instance.memoriesNames);
        // 0.12549 is about 32/255, the inverse of the send scaling. GainByte(2, 3) = 143, so 143 *
        // 0.12549 - 20 is about -2.05 dB.
        Assert.Equal(0.12549 * GainByte(2, 3) - 20, MemoriesModifier.memories[2].inputChannelMemories[3].inputGain, 3);
        Assert.Equal(0.12549 * GainByte(0, 1) - 20, Current.inputChannels[1].inputGain, 3);
        Assert.True(MemoriesModifier.memories[0].outputChannelMemories[0].EQBypass);
        Assert.Equal("Src 1", Views.inputChannelsCont.transform.GetChild(0).GetComponentsInChildren<Text>().First(t => t.name == "HoverText").text);
        Assert.Equal("Mem C", Find<MemoriesModifier>().textMem3.text);

        InputGainModifier gain = Gain;
        RTABaseController rta = Player.FindAll<RTABaseController>().First(r => r.gameObject.activeInHierarchy);
        Assert.Equal("ledMILCActive", gain.milcLED.sprite.name);
        // RTA 200 on every band, preset 0, both levels 128, all seven LED bytes set.
        dsp.status = Status(200, 0, 128, true);
        // Output band 7 at 200 shows the stream frame has been parsed. The extra frame lets the
        // RTA bars redraw.
        dsp.Until(() => Persister.instance.outputRTA.rtaData[7] == 200);
        Frames(1);
        Assert.Equal(200, Persister.instance.inputRTA.rtaData[0]);
        Assert.True(Get<List<LayoutElement>>(rta, "_bars")[0].preferredHeight > 0);
        // Level 128 maps to 48 * (128 - 255) / 255, about -23.9 dB.
        Assert.Equal(48 * (128 - 255f) / 255f, Current.outputChannels[0].levelLeft, 3);
        Assert.Equal("ledMILCInactive", gain.milcLED.sprite.name);
        Views.outputViewBtn.onClick.Invoke();
        Frames(2);
        Assert.Equal("ledAccuBassActive", Views.outputPanel.accuBass.accubassLED.sprite.name);

        // The preset byte of the stream alone switches the current memory. Channel 1 then takes
        // GainByte(2, 1) = 141: about -2.31 dB.
        dsp.status = Status(200, 2, 128, true);
        dsp.Until(() => MemoriesModifier.currentPreset == 2);
        Assert.Equal(0.12549 * GainByte(2, 1) - 20, Current.inputChannels[1].inputGain, 3);
    }

    [Fact]
    public void MemorySelectionAndGainMoveReachTheDevice()
    {
        Connect(dsp);
        // Memory 3 is index 2. The stream must then report preset 2 before the app settles on it.
        Fire(Find<MemoriesModifier>().memory3Btn, EventTriggerType.PointerDown);
        dsp.status = Status(0, 2, 255, false);
        dsp.Until(() => dsp.received.Any(p => p[0] == 13));
        Assert.Equal(new byte[] { 13, 2, 1 }, dsp.received.Last(p => p[0] == 13));
        Assert.Equal(2, MemoriesModifier.currentPreset);

        // Wait for the memory load to finish before the slider is moved.
        dsp.Until(() => !BaseChannelModifier.updateInProgress);
        Gain.inputGainSlider.value = 4;
        dsp.Until(() => dsp.received.Any(p => p[0] == 1));
        // 4 dB is sent as 255 * (4 + 20) / 32 = 191.25, truncated to 191.
        Assert.Equal(new byte[] { 1, 0, 191 }, dsp.received.Last(p => p[0] == 1));
        Assert.Equal(4, Current.inputChannels[0].inputGain);
    }

    [Fact]
    public void AdsRoutingShowsOnlyWhileTheStatusStreamReportsAdsHardware()
    {
        Connect(dsp);
        SummingModifier summing = Output(0).summing;
        Assert.False(summing.ADSRoutingLeft.gameObject.activeInHierarchy);
        // A set ADS byte in the stream shows the ADS routing and hides the input summing list.
        dsp.status = Status(0, 0, 255, false, ads: true);
        dsp.Until(() => summing.ADSRoutingLeft.gameObject.activeInHierarchy);
        Assert.NotNull(Box("ADS Maestro hardware has been detected!"));
        Assert.False(summing.inputChannelsCont.gameObject.activeSelf);

        summing.ADSRoutingLeft.value = 3;
        // Wait for the first routing command and the end of its transfer before the second change.
        dsp.Until(() => dsp.received.Any(p => p[0] == StaticVars.CMD_APP_SET_ADS_OUTPUT_ROUTING) && !Persister.instance.txInProgress);
        summing.ADSRoutingRight.value = 4;
        // The channel takes both values at once, before the second command reaches the device.
        Assert.Equal((3, 4), (Current.outputChannels[0].ADSOutputRoutingLeft, Current.outputChannels[0].ADSOutputRoutingRight));
        Assert.Equal("Front Left Tweeter", summing.ADSRoutingLeft.captionText.text);
        dsp.Until(() => dsp.received.Count(p => p[0] == StaticVars.CMD_APP_SET_ADS_OUTPUT_ROUTING) == 2);
    }

    [Fact]
    public void PeqOddAndEvenTellTheDeviceTheNewLinkState()
    {
        Connect(dsp);
        EQBaseController eq = Output(0).eq;
        // PEQ link buttons act in 10-band mode, so switch to it and wait for the switch to settle.
        eq.bands10Btn.onClick.Invoke();
        dsp.Until(() => !Persister.instance.txInProgress && !BaseChannelModifier.updateInProgress);
        eq.oddEQBtn.onClick.Invoke();
        dsp.Until(() => dsp.received.Any(p => p[0] == StaticVars.CMD_APP_PEQ_GAIN_ONE_BAND) && !Persister.instance.txInProgress);
        eq.evenEQBtn.onClick.Invoke();
        dsp.Until(() => dsp.received.Count(p => p[0] == StaticVars.CMD_APP_PEQ_GAIN_ONE_BAND) == 2);
        // Byte 4 of the PEQ band command carries the link state: LEFT after Odd, RIGHT after Even.
        Assert.Equal(new[] { (byte)LinkStateEnum.LEFT, (byte)LinkStateEnum.RIGHT },
            dsp.received.Where(p => p[0] == StaticVars.CMD_APP_PEQ_GAIN_ONE_BAND).Select(p => p[4]));
    }

    [Fact]
    public void LostConnectionIsShownAndOkReconnects()
    {
        Connect(dsp);
        // Stopping the stream is how the loss shows; detecting it can take seconds, hence 10 s.
        dsp.status = null;
        dsp.Until(() => Showing("Connection with hardware has been lost!"), 10000);
        Assert.False(Persister.instance.hardwareIsAlive);
        Assert.False(dsp.Connected);

        dsp.received.Clear();
        // OK reconnects. The stream must run again for the new connection to count as alive.
        Box("Connection with hardware has been lost!").leftButton.onClick.Invoke();
        dsp.status = Status(0, 0, 255, false);
        // 40 closes the load sequence, so reconnection and reload are both done.
        dsp.Until(() => dsp.received.Any(p => p[0] == 40), 10000);
        Assert.True(dsp.Connected);
        Assert.True(Persister.instance.hardwareIsAlive);
        Assert.Equal(new byte[] { 0 }, dsp.received[0]);
        Assert.Contains(dsp.received, p => p[0] == 158);
    }

    [Fact]
    public void ChangePinAsksTheCurrentPinThenTheNewOneTwice()
    {
        Connect(dsp);
        dsp.received.Clear();
        // Item 1 is the PIN change. Its first question is the current PIN, checked against the
        // device's.
        Header.ToolsDropdown.value = 1;
        dsp.Until(() => dsp.received.Any(p => p[0] == 17) && !Persister.instance.txInProgress);
        Assert.Contains("current PIN", Form.promptText.text);
        Pin("9999");
        Assert.NotNull(Box("Wrong PIN!"));

        // A Dropdown raises onValueChanged only when the value changes, so it goes through 2 to
        // choose 1 again.
        Header.ToolsDropdown.value = 2;
        Header.ToolsDropdown.value = 1;
        dsp.Until(() => !Persister.instance.txInProgress);
        Pin(dsp.pin);
        Pin("5555");
        Pin("5555");
        dsp.Until(() => dsp.received.Any(p => p[0] == 16));
        // Command 16, the new PIN, then 20 zero bytes.
        Assert.Equal(Ascii(16, "5555").Concat(new byte[20]), dsp.received.Single(p => p[0] == 16));
        Assert.NotNull(Box("PIN has been changed successfully!"));

        // The device now holds the new PIN, so the next check needs "5555".
        dsp.pin = "5555";
        Header.ToolsDropdown.value = 2;
        Header.ToolsDropdown.value = 1;
        dsp.Until(() => !Persister.instance.txInProgress);
        Pin(dsp.pin);
        Pin("1111");
        Pin("2222");
        dsp.Until(() => !Persister.instance.txInProgress);
        Assert.NotNull(Box("PINs don't match!"));
        // Mismatched entries send nothing; the earlier change stays the only 16.
        Assert.Single(dsp.received, p => p[0] == 16);
    }

    [Fact]
    public void ResetHardwareSettingsFromToolsAndFromNewWhileOnline()
    {
        Connect(dsp);
        // Through 2 and back to 0, so that choosing item 0, the reset, raises a change.
        Header.ToolsDropdown.value = 2;
        Header.ToolsDropdown.value = 0;
        Pin(dsp.pin);
        Box("Are you sure you'd like to reset H/W to factory settings?").rightButton.onClick.Invoke();
        dsp.Until(() => dsp.received.Any(p => p[0] == 15) && !BaseChannelModifier.updateInProgress);
        // A reset from Tools sends { 15, 1 }; from New below it sends { 15, 0 }.
        Assert.Equal(new byte[] { 15, 1 }, dsp.received.Last(p => p[0] == 15));
        Assert.Equal(0, Current.inputChannels[1].inputGain);
        Assert.Equal(0, MemoriesModifier.memories[2].inputChannelMemories[3].inputGain);
        // After a reset the app takes "1234" as the PIN.
        Assert.Equal("1234", Persister.instance.hardwarePIN);

        InputGainModifier gain = Gain;
        // An unsaved change, so New asks about changed parameters; its left button goes on.
        gain.inputGainSlider.value = 4;
        dsp.received.Clear();
        Choose(Header.SiteFileDropdown, "New");
        Assert.Contains("PIN", Form.promptText.text);
        Pin("1234");
        Box("This will reset the current hardware settings").rightButton.onClick.Invoke();
        Box("Parameters have changed!").leftButton.onClick.Invoke();
        dsp.Until(() => dsp.received.Any(p => p[0] == 15) && !BaseChannelModifier.updateInProgress);
        Assert.Equal(new byte[] { 15, 0 }, dsp.received.Last(p => p[0] == 15));
        Assert.Equal(0, Current.inputChannels[0].inputGain);
        // The slider follows the reset channel.
        Assert.Equal(0f, gain.inputGainSlider.value);
    }

    static void CtrlAC()
    {
        // All three keys are held for one frame, then released, making one shortcut press.
        KeyCode[] keys = { KeyCode.LeftControl, KeyCode.A, KeyCode.C };
        foreach (KeyCode k in keys)
            Input.SetKey(k, true);
        Frames(1);
        foreach (KeyCode k in keys)
            Input.SetKey(k, false);
    }

    [Fact]
    public void BluetoothRenameAfterTheMasterPinTakesUpToSevenChars()
    {
        // Only after the master PIN does Ctrl+A+C open the Bluetooth rename prompt.
        Connect(dsp, StaticVars.masterPIN);
        Assert.True(Persister.instance.masterPINWasEntered);
        CtrlAC();
        Assert.Contains("Bluetooth module", Form.promptText.text);
        Pin("BT-1234");
        dsp.Until(() => dsp.received.Any(p => p[0] == 45));
        Assert.Equal(Ascii(45, "BT-1234"), dsp.received.Single(p => p[0] == 45));
        Assert.NotNull(Box("successfully changed"));

        CtrlAC();
        // Eight characters are refused and nothing is sent; 45 stays single.
        Pin("BT-12345");
        dsp.Until(() => !Persister.instance.txInProgress);
        Assert.NotNull(Box("can't have more than 7 characters"));
        Assert.Single(dsp.received, p => p[0] == 45);
    }

    [Fact]
    public void SiteFileOpenedWhileOnlineIsSentToTheDeviceAndAnotherProductsIsRefused()
    {
        Connect(dsp);
        string file = System.IO.Path.Combine(dir, "site.auc"), other = System.IO.Path.Combine(dir, "dm608.auc");
        using (System.IO.FileStream fs = System.IO.File.Create(file))
            Persister.instance.writeXMLFile(fs);
        // A copy that differs only in product name, to be refused against the connected DM-810.
        System.IO.File.WriteAllText(other, System.IO.File.ReadAllText(file).Replace("\"DM-810\"", "\"DM-608\""));
        // Saved before the slider moves, to find the file's value among the frames sent.
        float gain2 = MemoriesModifier.memories[2].inputChannelMemories[3].inputGain;
        Gain.inputGainSlider.value = 4;

        dsp.received.Clear();
        // The refused file sends nothing, not even the alive query 0, and the unsaved gain of 4
        // stays.
        Dialog(other);
        Choose(Header.SiteFileDropdown, "Open");
        Box("Parameters have changed!").leftButton.onClick.Invoke();
        Frames(2);
        Assert.NotNull(Box("doesn't match the hardware currently connected"));
        Assert.Equal(4, Current.inputChannels[0].inputGain);
        Assert.Empty(dsp.received.Where(p => p[0] == 0));

        Dialog(file);
        Choose(Header.SiteFileDropdown, "Open");
        dsp.Until(() => Showing("while Site File is loaded"));
        // Sending a whole site file can be slow; up to 60 s.
        dsp.Until(() => !Persister.instance.sendingLoadedFileToHW, 60000);
        // Back to the file's preset 0 value: GainByte(0, 0) = 80 gives 80 * 0.12549 - 20, about
        // -9.96 dB.
        Assert.Equal(0.12549 * GainByte(0, 0) - 20, Current.inputChannels[0].inputGain, 3);
        Assert.Equal(new[] { 0, 1, 2, 3 }, dsp.received.Where(p => p[0] == 13).Select(p => (int)p[1]).Take(4));
        // The file's gain goes out scaled by 255 / 32: about -2.05 dB gives 143.
        Assert.Contains(dsp.received, p => p.SequenceEqual(new byte[] { 1, 3, (byte)(255.0 * ((gain2 + 20f) / 32f)) }));
        // The upload ends with the closing command of the load sequence.
        Assert.Equal(40, dsp.received.Last()[0]);
    }

    [Fact]
    public void AutoEqWhileConnectedMovesTheBandsInsideTheCrossoverTowardTheAverage()
    {
        Views.outputViewBtn.onClick.Invoke();
        EQBaseController eq = Views.outputPanel.eq;
        Frames(2);
        // Auto EQ is offered only while connected.
        Assert.False(eq.autoEQBtn.gameObject.activeSelf);
        Connect(dsp);
        OutputChannel loaded = MemoriesModifier.memories[0].outputChannelMemories[1];
        // Output 2 is loaded with the 26-30 Hz crossover that Preset gives it, in the memory and
        // the current device alike.
        Assert.Equal((26f, 30f, 26f, 30f), (loaded.xoverLowFreq, loaded.xoverHighFreq, Current.outputChannels[1].xoverLowFreq, Current.outputChannels[1].xoverHighFreq));
        // Output band i reads 60 + 6 i; over 30 bands the average is 147.
        dsp.status = Status(0, 0, 255, false, i => (byte)(60 + 6 * i));
        dsp.Until(() => eq.autoEQBtn.gameObject.activeSelf);

        eq.autoEQBtn.onClick.Invoke();
        Box("Would you like to continue?").rightButton.onClick.Invoke();
        dsp.Until(() => Showing("Do you accept the new EQ settings?"), 20000);
        Box("Do you accept the new EQ settings?").rightButton.onClick.Invoke();
        List<float> bands = Current.outputChannels[0].EQValuesLeft;
        // Band 1 reads 66 and moves by 20 log10(147 / 66), about +7 dB; band 27 reads 222, about
        // -3.6 dB.
        Assert.Equal(20 * Math.Log10(147 / 66.0), bands[1], 1);
        Assert.Equal(20 * Math.Log10(147 / 222.0), bands[27], 1);
        // The edge bands 0 and 29 keep 0.
        Assert.Equal(0, bands[0]);
        Assert.Equal(0, bands[29]);

        float[] before = bands.ToArray();
        CrossoverOutDelayModifier crossover = Views.outputPanel.crossover;
        foreach ((InputField field, string hz) in new[] { (crossover.highFreqText, "30"), (crossover.lowFreqText, "26") })
            Type(field, hz);
        // Output 0 now has the 26-30 Hz crossover.
        Assert.Equal(26, Current.outputChannels[0].xoverLowFreq, 1);
        int sent = dsp.received.Count;
        eq.autoEQBtn.onClick.Invoke();
        Box("Would you like to continue?").rightButton.onClick.Invoke();
        // The new crossover contains no band, so the run ends here.
        dsp.Until(() => Showing("No EQ bands are included within the XOver freqs."), 20000);
        // The abort leaves every band as it was.
        Assert.Equal(before, bands);
        // the abort still puts back the RTA response time and the AccuBass bypass, and asks nothing
        dsp.Until(() => dsp.received.Skip(sent).Count(p => p[0] == 0x21) == 2 && dsp.received.Skip(sent).Count(p => p[0] == 23) == 2);
        Assert.Equal(new byte[] { 23, 0, 0 }, dsp.received.Last(p => p[0] == 23));
        Frames(5);
        // Wait a few frames: the acceptance question must never come.
        Assert.False(Showing("Do you accept the new EQ settings?"));
    }
}
