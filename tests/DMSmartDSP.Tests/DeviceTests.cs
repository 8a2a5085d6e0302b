using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Issue "Connect to the DSP over USB": the jobs that need the device, the DSP played by FakeDsp.
public class DeviceTests : App
{
    readonly FakeDsp dsp;
    string pin = "4321";
    byte[] status;   // the status frame the DSP streams each frame once connected (null: none)

    HeaderPanel Header => Find<HeaderPanel>();
    ViewSelectorPanel Views => Find<ViewSelectorPanel>();
    static Device Current => Persister.instance.currentDevice;
    static InputBoxModifier Form => Player.FindAll<InputBoxModifier>().Last(f => f.gameObject.activeInHierarchy);
    static InputGainModifier Gain => Player.FindAll<InputGainModifier>().First(g => g.gameObject.activeInHierarchy);

    public DeviceTests()
    {
        dsp = new FakeDsp();
        dsp.answer = Dsp;
        Start();
    }

    public override void Dispose()
    {
        dsp.Dispose();
        base.Dispose();
    }

    static byte[] Ascii(byte cmd, string text, params byte[] tail) => new[] { cmd }.Concat(Encoding.ASCII.GetBytes(text)).Concat(tail).ToArray();

    // A DM-810 on firmware v1.4.00: alive, PIN, its data for the load sequence, [0] for every other command.
    byte[][] Dsp(byte[] p) => new[] { p[0] switch
    {
        0 => new byte[] { 3, 128 },
        17 => Ascii(1, pin.PadRight(24, (char)0)),
        158 => Ascii(8, "DM-810/v1.4.00", 1),
        160 => Preset(p[1]),
        162 => new byte[] { 11 }.Concat(Enumerable.Range(0, 60).Select(i => (byte)(i % 15 == 6 ? 1 : 0))).ToArray(),
        159 => new byte[] { 3, 0 },
        15 => new byte[] { 13 },
        156 => Ascii(6, (p[1] == 0 ? "Src " : "Spk ") + (p[2] + 1)),
        157 => Ascii(7, "Mem " + (char)('A' + p[1])),
        _ => new byte[] { 0 },
    } };

    static byte GainByte(int preset, int ch) => (byte)(80 + 30 * preset + ch);

    static byte[] Preset(int preset)
    {
        List<byte> d = new List<byte> { 9 };
        for (int ch = 0; ch < 5; ch++)
            d.AddRange(new byte[] { GainByte(preset, ch), 0, 0, 0, 0, 0, 0, 0 });
        for (int ch = 0; ch < 6; ch++)
        {
            d.AddRange(new byte[] { 255, 255, 0, 0, 0, 0, 0, 0, 0, 0 });
            d.AddRange(Enumerable.Range(0, 5).Select(i => (byte)(i == ch % 5 ? 1 : 0)));
            d.AddRange(ch == 1 ? new byte[] { 0, 0, 24, 24, 26, 0, 0, 0, 30, 0, 0, 0, 0, 0 } : new byte[] { 0, 0, 24, 24, 20, 0, 0, 0, 0x20, 0x4e, 0, 0, 0, 0 });   // output 2: 26-30 Hz crossover
            d.AddRange(Enumerable.Repeat((byte)128, 60));
            d.AddRange(new byte[] { 1, 0, 0, 0 });
            for (int i = 0; i < 2; i++)
                d.AddRange(new byte[] { 0xe8, 3, 0xe8, 3, 0, 0, 0, 0, 0, 0 });
            d.AddRange(Enumerable.Repeat((byte)0, 40));
            for (int i = 0; i < 20; i++)
                d.AddRange(new byte[] { 0xe8, 3 });
            d.AddRange(Enumerable.Repeat((byte)128, 20));
        }
        if (preset == 3)
            d.AddRange(new byte[] { 0, 0, 0 });
        return d.ToArray();
    }

    // Status stream [5, input RTA x30, output RTA x30, ADS online, preset, AccuBass LEDs x6, MILC, levels x6 (L, R), last cmd ok, autoconnect, -, AC-BT24].
    static byte[] Status(byte rta, byte preset, byte level, bool led, Func<int, byte> outputRta = null)
    {
        List<byte> d = new List<byte> { 5 };
        d.AddRange(Enumerable.Repeat(rta, 30));
        d.AddRange(Enumerable.Range(0, 30).Select(outputRta ?? (i => rta)));
        d.AddRange(new byte[] { 0, preset });
        d.AddRange(Enumerable.Repeat((byte)(led ? 1 : 0), 7));
        d.AddRange(Enumerable.Repeat(level, 12));
        d.AddRange(new byte[] { 0, 0, 0, 0 });
        return d.ToArray();
    }

    void Pin(string text)
    {
        InputBoxModifier form = Form;
        Frames(1);
        form.inputFieldText.text = text;
        form.OkButton.onClick.Invoke();
        Frames(1);
    }

    // Runs frames, the DSP streaming its status, until the condition holds.
    void Run(Func<bool> done, int ms = 5000) => dsp.Until(() =>
    {
        if (status != null && dsp.Connected && Persister.instance.userEnteredCorrectPIN)
            dsp.Send(status);
        return done();
    }, ms);

    // Plays the DSP until the app has loaded everything and is online.
    void Connect(string entered = null)
    {
        dsp.Until(() => dsp.received.Any(p => p[0] == 17));
        Pin(entered ?? pin);
        status = Status(0, 0, 255, false);
        Run(() => dsp.received.Any(p => p[0] == 40) && !BaseChannelModifier.updateInProgress && !Persister.instance.txInProgress, 15000);
    }

    [Fact]
    public void ConnectAsksThePinLoadsTheDeviceAndFollowsTheStatusStream()
    {
        dsp.Until(() => dsp.received.Any(p => p[0] == 17));
        Assert.Equal(new byte[] { 0 }, dsp.received[0]);
        Assert.True(Persister.instance.hardwareIsAlive);
        Assert.Contains("PIN", Form.promptText.text);

        Pin("1111");
        Box("Wrong PIN!").leftButton.onClick.Invoke();
        Assert.False(Persister.instance.userEnteredCorrectPIN);

        dsp.received.Clear();
        Connect();
        int[] order = new byte[] { 158, 160, 162, 159, 156, 157, 46, 40 }.Select(c => dsp.received.FindIndex(p => p[0] == c)).ToArray();
        Assert.Equal(order.OrderBy(i => i), order);
        Assert.Equal(new[] { 0, 1, 2, 3 }, dsp.received.Where(p => p[0] == 160).Select(p => (int)p[1]));
        Assert.Equal(11, dsp.received.Count(p => p[0] == 156));
        Assert.Equal(4, dsp.received.Count(p => p[0] == 157));

        Assert.Equal("DM-810", Persister.instance.hardwareProduct);
        Assert.Equal("Src 2", Current.inputChannels[1].chName);
        Assert.Equal("Spk 6", Current.outputChannels[5].chName);
        Assert.Equal(new[] { "Mem A", "Mem B", "Mem C", "Mem D" }, Persister.instance.memoriesNames);
        Assert.Equal(0.12549 * GainByte(2, 3) - 20, MemoriesModifier.memories[2].inputChannelMemories[3].inputGain, 3);
        Assert.Equal(0.12549 * GainByte(0, 1) - 20, Current.inputChannels[1].inputGain, 3);
        Assert.True(MemoriesModifier.memories[0].outputChannelMemories[0].EQBypass);
        Assert.Equal("Src 1", Views.inputChannelsCont.transform.GetChild(0).GetComponentsInChildren<Text>().First(t => t.name == "HoverText").text);
        Assert.Equal("Mem C", Find<MemoriesModifier>().textMem3.text);

        InputGainModifier gain = Gain;
        RTABaseController rta = Player.FindAll<RTABaseController>().First(r => r.gameObject.activeInHierarchy);
        Assert.Equal("ledMILCActive", gain.milcLED.sprite.name);
        status = Status(200, 0, 128, true);
        Run(() => Persister.instance.outputRTA.rtaData[7] == 200);
        Frames(1);
        Assert.Equal(200, Persister.instance.inputRTA.rtaData[0]);
        Assert.True(Get<List<LayoutElement>>(rta, "_bars")[0].preferredHeight > 0);
        Assert.Equal(48 * (128 - 255f) / 255f, Current.outputChannels[0].levelLeft, 3);
        Assert.Equal("ledMILCInactive", gain.milcLED.sprite.name);
        Views.outputViewBtn.onClick.Invoke();
        Frames(2);
        Assert.Equal("ledAccuBassActive", Views.outputPanel.accuBass.accubassLED.sprite.name);

        status = Status(200, 2, 128, true);
        Run(() => MemoriesModifier.currentPreset == 2);
        Assert.Equal(0.12549 * GainByte(2, 1) - 20, Current.inputChannels[1].inputGain, 3);
    }

    [Fact]
    public void MemorySelectionAndGainMoveReachTheDevice()
    {
        Connect();
        MemoriesModifier memories = Find<MemoriesModifier>();
        Fire(memories.memory3Btn, EventTriggerType.PointerDown);
        status = Status(0, 2, 255, false);
        Run(() => dsp.received.Any(p => p[0] == 13));
        Assert.Equal(new byte[] { 13, 2, 1 }, dsp.received.Last(p => p[0] == 13));
        Assert.Equal(2, MemoriesModifier.currentPreset);

        Run(() => !BaseChannelModifier.updateInProgress);
        Gain.inputGainSlider.value = 4;
        Run(() => dsp.received.Any(p => p[0] == 1));
        Assert.Equal(new byte[] { 1, 0, 191 }, dsp.received.Last(p => p[0] == 1));
        Assert.Equal(4, Current.inputChannels[0].inputGain);
    }

    [Fact]
    public void LostConnectionIsShownAndOkReconnects()
    {
        Connect();
        status = null;
        Run(() => Showing("Connection with hardware has been lost!"), 10000);
        Assert.False(Persister.instance.hardwareIsAlive);
        Assert.False(dsp.Connected);

        dsp.received.Clear();
        Box("Connection with hardware has been lost!").leftButton.onClick.Invoke();
        status = Status(0, 0, 255, false);
        Run(() => dsp.received.Any(p => p[0] == 40), 10000);
        Assert.True(dsp.Connected);
        Assert.True(Persister.instance.hardwareIsAlive);
        Assert.Equal(new byte[] { 0 }, dsp.received[0]);
        Assert.Contains(dsp.received, p => p[0] == 158);
    }

    [Fact]
    public void ChangePinAsksTheCurrentPinThenTheNewOneTwice()
    {
        Connect();
        dsp.received.Clear();
        Header.ToolsDropdown.value = 1;
        Run(() => dsp.received.Any(p => p[0] == 17));
        Assert.Contains("current PIN", Form.promptText.text);
        Pin("9999");
        Assert.NotNull(Box("Wrong PIN!"));

        Header.ToolsDropdown.value = 2;
        Header.ToolsDropdown.value = 1;
        Run(() => !Persister.instance.txInProgress);
        Pin(pin);
        Pin("5555");
        Pin("5555");
        Run(() => dsp.received.Any(p => p[0] == 16));
        Assert.Equal(Ascii(16, "5555").Concat(new byte[20]), dsp.received.Single(p => p[0] == 16));
        Assert.NotNull(Box("PIN has been changed successfully!"));

        pin = "5555";
        Header.ToolsDropdown.value = 2;
        Header.ToolsDropdown.value = 1;
        Run(() => !Persister.instance.txInProgress);
        Pin(pin);
        Pin("1111");
        Pin("2222");
        Run(() => !Persister.instance.txInProgress);
        Assert.NotNull(Box("PINs don't match!"));
        Assert.Single(dsp.received, p => p[0] == 16);
    }

    [Fact]
    public void ResetHardwareSettingsFromToolsAndFromNewWhileOnline()
    {
        Connect();
        Header.ToolsDropdown.value = 2;
        Header.ToolsDropdown.value = 0;
        Pin(pin);
        Box("Are you sure you'd like to reset H/W to factory settings?").rightButton.onClick.Invoke();
        Run(() => dsp.received.Any(p => p[0] == 15) && !BaseChannelModifier.updateInProgress);
        Assert.Equal(new byte[] { 15, 1 }, dsp.received.Last(p => p[0] == 15));
        Assert.Equal(0, Current.inputChannels[1].inputGain);
        Assert.Equal(0, MemoriesModifier.memories[2].inputChannelMemories[3].inputGain);
        Assert.Equal("1234", Persister.instance.hardwarePIN);

        InputGainModifier gain = Gain;
        gain.inputGainSlider.value = 4;
        dsp.received.Clear();
        Choose(Header.SiteFileDropdown, "New");
        Assert.Contains("PIN", Form.promptText.text);
        Pin("1234");
        Box("This will reset the current hardware settings").rightButton.onClick.Invoke();
        Box("Parameters have changed!").leftButton.onClick.Invoke();
        Run(() => dsp.received.Any(p => p[0] == 15) && !BaseChannelModifier.updateInProgress);
        Assert.Equal(new byte[] { 15, 0 }, dsp.received.Last(p => p[0] == 15));
        Assert.Equal(0, Current.inputChannels[0].inputGain);
        Assert.Equal(0f, gain.inputGainSlider.value);
    }

    static void CtrlAC()
    {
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
        Connect(StaticVars.masterPIN);
        Assert.True(Persister.instance.masterPINWasEntered);
        CtrlAC();
        Assert.Contains("Bluetooth module", Form.promptText.text);
        Pin("BT-1234");
        Run(() => dsp.received.Any(p => p[0] == 45));
        Assert.Equal(Ascii(45, "BT-1234"), dsp.received.Single(p => p[0] == 45));
        Assert.NotNull(Box("successfully changed"));

        CtrlAC();
        Pin("BT-12345");
        Run(() => !Persister.instance.txInProgress);
        Assert.NotNull(Box("can't have more than 7 characters"));
        Assert.Single(dsp.received, p => p[0] == 45);
    }

    [Fact]
    public void SiteFileOpenedWhileOnlineIsSentToTheDeviceAndAnotherProductsIsRefused()
    {
        Connect();
        string file = System.IO.Path.Combine(dir, "site.auc"), other = System.IO.Path.Combine(dir, "dm608.auc");
        using (System.IO.FileStream fs = System.IO.File.Create(file))
            Persister.instance.writeXMLFile(fs);
        System.IO.File.WriteAllText(other, System.IO.File.ReadAllText(file).Replace("\"DM-810\"", "\"DM-608\""));
        float gain2 = MemoriesModifier.memories[2].inputChannelMemories[3].inputGain;
        Gain.inputGainSlider.value = 4;

        dsp.received.Clear();
        Dialog(other);
        Choose(Header.SiteFileDropdown, "Open");
        Box("Parameters have changed!").leftButton.onClick.Invoke();
        Frames(2);
        Assert.NotNull(Box("doesn't match the hardware currently connected"));
        Assert.Equal(4, Current.inputChannels[0].inputGain);
        Assert.Empty(dsp.received.Where(p => p[0] == 0));

        Dialog(file);
        Choose(Header.SiteFileDropdown, "Open");
        Run(() => Showing("while Site File is loaded"));
        Run(() => !Persister.instance.sendingLoadedFileToHW, 60000);
        Assert.Equal(0.12549 * GainByte(0, 0) - 20, Current.inputChannels[0].inputGain, 3);
        Assert.Equal(new[] { 0, 1, 2, 3 }, dsp.received.Where(p => p[0] == 13).Select(p => (int)p[1]).Take(4));
        Assert.Contains(dsp.received, p => p.SequenceEqual(new byte[] { 1, 3, (byte)(255.0 * ((gain2 + 20f) / 32f)) }));
        Assert.Equal(40, dsp.received.Last()[0]);
    }

    [Fact]
    public void AutoEqWhileConnectedMovesTheBandsInsideTheCrossoverTowardTheAverage()
    {
        Views.outputViewBtn.onClick.Invoke();
        EQBaseController eq = Views.outputPanel.eq;
        Frames(2);
        Assert.False(eq.autoEQBtn.gameObject.activeSelf);
        Connect();
        OutputChannel loaded = MemoriesModifier.memories[0].outputChannelMemories[1];
        Assert.Equal((26f, 30f, 26f, 30f), (loaded.xoverLowFreq, loaded.xoverHighFreq, Current.outputChannels[1].xoverLowFreq, Current.outputChannels[1].xoverHighFreq));
        status = Status(0, 0, 255, false, i => (byte)(60 + 6 * i));
        Run(() => eq.autoEQBtn.gameObject.activeSelf);

        eq.autoEQBtn.onClick.Invoke();
        Box("Would you like to continue?").rightButton.onClick.Invoke();
        Run(() => Showing("Do you accept the new EQ settings?"), 20000);
        Box("Do you accept the new EQ settings?").rightButton.onClick.Invoke();
        List<float> bands = Current.outputChannels[0].EQValuesLeft;
        Assert.Equal(20 * Math.Log10(147 / 66.0), bands[1], 1);
        Assert.Equal(20 * Math.Log10(147 / 222.0), bands[27], 1);
        Assert.Equal(0, bands[0]);
        Assert.Equal(0, bands[29]);

        float[] before = bands.ToArray();
        CrossoverOutDelayModifier crossover = Views.outputPanel.crossover;
        foreach ((InputField field, string hz) in new[] { (crossover.highFreqText, "30"), (crossover.lowFreqText, "26") })
            Type(field, hz);
        Assert.Equal(26, Current.outputChannels[0].xoverLowFreq, 1);
        eq.autoEQBtn.onClick.Invoke();
        Box("Would you like to continue?").rightButton.onClick.Invoke();
        Run(() => Showing("No EQ bands are included within the XOver freqs."), 20000);
        Assert.Equal(before, bands);
    }
}
