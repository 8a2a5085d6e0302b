/*
 * Edits a freshly started device offline through its panels and checks that each control writes
 * the matching channel field, formats its text and keeps its limits. The helpers reproduce the
 * ways values arrive: setting a slider, dragging it, typing text, pressing an arrow key with a
 * Move event, and double-clicking a strip to rename it. Most assertions read Persister's current
 * device, so the UI and the stored channel are checked together.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Offline editing: rename, input gain, summing and levels, crossover, delay, AccuBass.
public class OfflineEditingTests : App
{
    static Device Device => Persister.instance.currentDevice;

    public OfflineEditingTests() { Start(); }

    /// <summary>
    /// The key is held only while the Move event fires and one frame runs, so each call is a single
    /// slider step.
    /// </summary>
    static void Arrow(Slider slider, KeyCode key)
    {
        Input.SetKey(key, true);
        Fire(slider, EventTriggerType.Move);
        Frames(1);
        Input.SetKey(key, false);
    }

    static void Drag(Slider slider, float value)
    {
        // The value is set before Drag fires, so drag handlers read the new value.
        slider.value = value;
        Fire(slider, EventTriggerType.Drag);
    }

    /// <summary>
    /// Passing true makes GetComponentsInChildren search inactive objects as well, so the hover
    /// label is found even while hidden.
    /// </summary>
    static Text Hover(Transform strip) => strip.GetComponentsInChildren<Text>(true).First(t => t.name == "HoverText");

    static void Rename(Transform strip, string name)
    {
        // Two clicks open the strip's field, which must be focused; dropping focus and onEndEdit
        // commit the name, and two frames let the strip rebuild.
        Fire(strip, EventTriggerType.PointerClick);
        Fire(strip, EventTriggerType.PointerClick);
        InputField field = strip.GetComponentInChildren<InputField>();
        Assert.True(field.isFocused);
        field.text = name;
        field.isFocused = false;
        field.onEndEdit.Invoke(name);
        Frames(2);
    }

    [Fact]
    public void RenamingAChannelStoresTheNameAndAnEmptyNameKeepsTheOldOne()
    {
        Rename(Views.outputChannelsCont.transform.GetChild(1), "Tweeter L");
        // The strip is fetched again after the rename; the name must reach the device channel, the
        // current memory and the hover text.
        Transform strip = Views.outputChannelsCont.transform.GetChild(1);
        Assert.Equal("Tweeter L", Device.outputChannels[1].chName);
        Assert.Equal("Tweeter L", MemoriesModifier.memories[MemoriesModifier.currentPreset].outputChannelMemories[1].chName);
        Assert.Equal("Tweeter L", Hover(strip).text);

        // An empty name leaves the old one in place, and the hover text stays shown.
        Rename(strip, "");
        Assert.Equal("Tweeter L", Device.outputChannels[1].chName);
        Assert.True(Hover(strip).gameObject.activeSelf);

        // after the rename's rebuild a click on the view button switches the view once
        Output(1);
        // The counter rises on each call of the strip's onClick, which the view button must
        // trigger exactly once.
        int runs = 0;
        strip.GetComponent<Button>().onClick.AddListener(() => runs++);
        Views.outputViewBtn.onClick.Invoke();
        Assert.Equal(1, runs);
    }

    [Fact]
    public void InputGainFollowsSliderTypedValueArrowKeysAndMute()
    {
        InputGainModifier gain = Views.inputPanel.gain;
        InputChannel channel = Device.inputChannels[0];
        // Slider 6 gives gain 6 and the text 6.0dB, with one decimal and the unit.
        gain.inputGainSlider.value = 6;
        Frames(1);
        Assert.Equal(6, channel.inputGain);
        Assert.Equal("6.0dB", gain.gainText.text);

        Type(gain.gainText, "-8.5");
        Assert.Equal((-8.5f, -8.5f), (channel.inputGain, gain.inputGainSlider.value));
        // Arrow keys move the gain in 0.5 steps: right from -8.5 gives -8, and two lefts give -9.
        Arrow(gain.inputGainSlider, KeyCode.RightArrow);
        Assert.Equal(-8f, channel.inputGain);
        Arrow(gain.inputGainSlider, KeyCode.LeftArrow);
        Arrow(gain.inputGainSlider, KeyCode.LeftArrow);
        Assert.Equal(-9f, channel.inputGain);

        // Mute sets muteOn and paints the button UI_BLUE.
        gain.muteBtn.onClick.Invoke();
        Frames(1);
        Assert.True(channel.muteOn);
        Assert.Equal(StaticVars.UI_BLUE, gain.muteBtn.image.color);
    }

    [Fact]
    public void InputGainIsClampedAndNonNumberTextChangesNothing()
    {
        InputGainModifier gain = Views.inputPanel.gain;
        InputChannel channel = Device.inputChannels[0];
        // Gain is kept within -20 to +12: typing 40 ends at 12 and -99 at -20.
        Type(gain.gainText, "40");
        Type(gain.gainText, "40");   // typed again with the slider already at +12
        Assert.Equal(12f, channel.inputGain);
        Type(gain.gainText, "-99");
        Assert.Equal(-20f, channel.inputGain);

        // Text that is not a number leaves the gain unchanged and puts back the formatted -20.0dB.
        Type(gain.gainText, "loud");
        Frames(1);
        Assert.Equal(-20f, channel.inputGain);
        Assert.Equal("-20.0dB", gain.gainText.text);
    }

    [Fact]
    public void OutputSummingLevelsMuteAcr3AndMono()
    {
        SummingModifier summing = Output(0).summing;
        OutputChannel channel = Device.outputChannels[0];
        // Child 2 is the third input, and IsInputChannelEnabled takes the same zero-based index; a
        // second click turns it off.
        Button input3 = summing.inputChannelsCont.transform.GetChild(2).GetComponent<Button>();
        input3.onClick.Invoke();
        Assert.True(OutputChannel.IsInputChannelEnabled(2, channel.inputSummingChannels));
        Assert.Equal(StaticVars.UI_BLUE, input3.image.color);
        input3.onClick.Invoke();
        Assert.False(OutputChannel.IsInputChannelEnabled(2, channel.inputSummingChannels));

        // The stereo slider sets left and right together; typing 6 stops at 0, the top of the
        // level range.
        Drag(summing.levelStereoSlider, -10);
        Frames(1);
        Assert.Equal((-10f, -10f), (channel.levelLeft, channel.levelRight));
        Assert.Equal("-10.0dB", summing.levelStereoText.text);
        Type(summing.levelStereoText, "6");
        Assert.Equal((0f, 0f), (channel.levelLeft, channel.levelRight));

        // odd/even EQ shows the left and right levels
        Views.outputPanel.eq.oddEQBtn.onClick.Invoke();
        Frames(1);
        Assert.True(summing.leftRightLevel.activeSelf && !summing.stereoLevel.activeSelf);
        // Left is dragged to -20, and right is typed as -30 then stepped once right to -29.5;
        // typing -60 for left stops at -48, the bottom.
        Drag(summing.levelLeftSlider, -20);
        Type(summing.levelRightText, "-30");
        Arrow(summing.levelRightSlider, KeyCode.RightArrow);
        Assert.Equal((-20f, -29.5f), (channel.levelLeft, channel.levelRight));
        Type(summing.levelLeftText, "-60");
        Assert.Equal(-48f, channel.levelLeft);

        // Muting left leaves right unmuted, ACR3 and mono set their flags, and ADSRoutingLeft is
        // then hidden.
        summing.muteLeftBtn.onClick.Invoke();
        summing.ACR3LevelBtn.onClick.Invoke();
        summing.monoBtn.onClick.Invoke();
        Frames(1);
        Assert.True(channel.muteOnLeft && !channel.muteOnRight && channel.ACR3LevelOn && channel.monoOn);
        Assert.Equal(StaticVars.UI_BLUE, summing.muteLeftBtn.image.color);
        Assert.False(summing.ADSRoutingLeft.gameObject.activeInHierarchy);
    }

    [Fact]
    public void LinkingAsksBeforeCopyingAndTheLinkedChannelFollows()
    {
        SummingModifier summing = Output(0).summing;
        OutputChannel linked = Device.outputChannels[1];
        // Linking asks first because it overwrites ch 3-4; the left answer refuses and the right
        // one links.
        summing.linkBtn.onClick.Invoke();
        Box("This will overwrite ch 3-4").leftButton.onClick.Invoke();
        Frames(2);
        Assert.False(MemoriesModifier.currentChLinking.link12_34);

        summing.linkBtn.onClick.Invoke();
        Box("This will overwrite ch 3-4").rightButton.onClick.Invoke();
        Frames(5);
        Assert.True(MemoriesModifier.currentChLinking.link12_34);
        // A Please wait box shows after linking, and 600 frames are allowed for it to close.
        Assert.NotNull(Box("Please wait"));
        Frames(600);
        Assert.DoesNotContain(Shown(), m => m.messageToShow.text.Contains("Please wait"));
        // Once linked, the level and mono set on output 0 show up on output 1, and the link button
        // turns UI_BLUE.
        Drag(summing.levelStereoSlider, -12);
        summing.monoBtn.onClick.Invoke();
        Frames(2);
        Assert.Equal(-12f, linked.levelLeft);
        Assert.True(linked.monoOn);
        Assert.Equal(StaticVars.UI_BLUE, summing.linkBtn.image.color);

        // Unlinking happens at once, without an overwrite box.
        summing.linkBtn.onClick.Invoke();
        Assert.False(MemoriesModifier.currentChLinking.link12_34);
        Assert.DoesNotContain(Shown(), m => m.messageToShow.text.Contains("overwrite"));
    }

    [Fact]
    public void CrossoverFollowsDualSliderTypedHzArrowKeysAndSlopes()
    {
        CrossoverOutDelayModifier crossover = Output(0).crossover;
        OutputChannel channel = Device.outputChannels[0];
        // Positions 0.45 and 0.8 give 550 Hz and 10500 Hz once PointerUp fires, shown as 550.0Hz
        // and 10.5KHz.
        crossover.crossoverSlider.minSlider.value = 0.45f;
        crossover.crossoverSlider.maxSlider.value = 0.8f;
        Fire(crossover.crossoverSlider.maxSlider, EventTriggerType.PointerUp);
        Frames(1);
        Assert.Equal(550f, channel.xoverLowFreq, 0.01);
        Assert.Equal(10500f, channel.xoverHighFreq, 0.01);
        Assert.Equal(("550.0Hz", "10.5KHz"), (crossover.lowFreqText.text, crossover.highFreqText.text));

        Type(crossover.lowFreqText, "80");
        Type(crossover.highFreqText, "3000");
        Assert.Equal((80f, 3000f), (channel.xoverLowFreq, channel.xoverHighFreq));
        // An arrow step is not a fixed number of Hz: right from 80 gives 85, and left from 3000
        // gives 2750.
        Arrow(crossover.crossoverSlider.minSlider, KeyCode.RightArrow);
        Arrow(crossover.crossoverSlider.maxSlider, KeyCode.LeftArrow);
        Assert.Equal(85f, channel.xoverLowFreq, 0.01);
        Assert.Equal(2750f, channel.xoverHighFreq, 0.01);

        // Low slope 12 marks low12 blue and low24 black, and high slope 18 sets the high text to
        // Low Pass Butterworth.
        crossover.lowSlope12Btn.onClick.Invoke();
        crossover.highSlope18Btn.onClick.Invoke();
        Frames(1);
        Assert.Equal((12, 18), (channel.xoverLowSlope, channel.xoverHighSlope));
        Assert.Equal((StaticVars.UI_BLUE, Color.black), (crossover.low12.color, crossover.low24.color));
        Assert.Equal("Low Pass Butterworth", crossover.crossoverTxtHigh.text);
    }

    [Fact]
    public void CrossoverClampsTypedHzAndKeepsLowUnderHigh()
    {
        CrossoverOutDelayModifier crossover = Output(0).crossover;
        OutputChannel channel = Device.outputChannels[0];
        // Typed values are clamped to 20 to 20000 Hz, and at 20 Hz the low text reads Bypass.
        Type(crossover.highFreqText, "50000");
        Type(crossover.lowFreqText, "5");
        Frames(1);
        Assert.Equal((20f, 20000f), (channel.xoverLowFreq, channel.xoverHighFreq));
        Assert.Equal("Bypass", crossover.lowFreqText.text);

        // A low typed above the high stops at about 2000, the high; a high typed under the low
        // ends equal to it.
        Type(crossover.highFreqText, "2000");
        Type(crossover.lowFreqText, "9000");
        Assert.Equal(2000f, channel.xoverLowFreq, 0.5);
        Type(crossover.highFreqText, "500");
        Assert.Equal(channel.xoverLowFreq, channel.xoverHighFreq, 0.5);
        // Even a slider position beyond the high keeps the low at or under the high.
        crossover.crossoverSlider.minSlider.value = 0.9f;
        Frames(1);
        Assert.True(channel.xoverLowFreq <= channel.xoverHighFreq);

        float low = channel.xoverLowFreq;
        // Non-numeric text leaves the frequency as it was.
        Type(crossover.lowFreqText, "abc");
        Frames(1);
        Assert.Equal(low, channel.xoverLowFreq);
    }

    [Fact]
    public void OutputDelayInInchesCentimetresAndMillisecondsAndPhase()
    {
        CrossoverOutDelayModifier crossover = Output(0).crossover;
        OutputChannel channel = Device.outputChannels[0];
        // Left delay is set by drag, and right is typed as 144 then stepped once; the channel
        // holds 0.75 and 0.495, shown as 72.0in and 145.4in.
        Drag(crossover.leftDelaySlider, 0.25f);
        Type(crossover.rightDelayOutputsText, "144");
        Arrow(crossover.rightDelaySlider, KeyCode.RightArrow);
        Frames(1);
        Assert.Equal(0.75f, channel.leftDelay, 0.001);
        Assert.Equal(0.495f, channel.rightDelay, 0.001);
        Assert.Equal(("72.0in", "145.4in"), (crossover.leftDelayOutputsText.text, crossover.rightDelayOutputsText.text));

        Dropdown tools = Header.ToolsDropdown;
        // Each pick of this Tools entry moves to the next delay unit: inches, then cm, then mS.
        int unit = tools.options.FindIndex(o => o.text.StartsWith("Change output delay unit"));
        tools.value = unit;
        Frames(1);
        Assert.Equal("182.9cm", crossover.leftDelayOutputsText.text);
        // A Dropdown reports only a change of value, so picking another entry in between makes the
        // second pick of the unit entry count.
        tools.value = tools.options.FindIndex(o => o.text == "Language...");
        tools.value = unit;
        Frames(1);
        // Only the display changes: 0.75 reads 182.9cm, then 16.0mS, and the slider stays at 0.75.
        Assert.Equal("16.0mS", crossover.leftDelayOutputsText.text);
        Assert.Equal(0.75f, crossover.leftDelaySlider.value, 0.001);
        Type(crossover.leftDelayOutputsText, "5.0");
        // Typed milliseconds are stored divided by 21.295475, so 0.75 times that factor is about
        // 15.97, shown as 16.0mS.
        Assert.Equal(5.0f / 21.295475f, channel.leftDelay, 0.001);

        // Phase buttons toggle: left pressed once is on, and right pressed twice is off again.
        crossover.degBtnLeft.onClick.Invoke();
        crossover.degBtnRight.onClick.Invoke();
        crossover.degBtnRight.onClick.Invoke();
        Frames(1);
        Assert.True(channel._180degOnLeft && !channel._180degOnRight);
        Assert.Equal(StaticVars.UI_BLUE, crossover.degBtnLeft.image.color);

        // Output 4 shows the mono controls; its mono delay and phase button write monoDelay and
        // _180degOnLeft.
        crossover = Output(4).crossover;
        Assert.True(crossover.mono.activeSelf);
        Drag(crossover.monoDelaySlider, 0.5f);
        crossover.monoDegBtn.onClick.Invoke();
        Assert.Equal(0.5f, Device.outputChannels[4].monoDelay, 0.001);
        Assert.True(Device.outputChannels[4]._180degOnLeft);
    }

    [Fact]
    public void AccuBassThresholdLevelAndBypass()
    {
        AccuBassModifier accuBass = Output(1).accuBass;
        OutputChannel channel = Device.outputChannels[1];
        // Threshold, level and bypass are written to the channel, and bypass turns the button
        // UI_BLUE.
        accuBass.thresholdSlider.value = 0.4f;
        accuBass.levelSlider.value = 0.7f;
        accuBass.bypassBtn.onClick.Invoke();
        Frames(1);
        Assert.Equal((0.4f, 0.7f, true), (channel.accubassThres, channel.accubassLevel, channel.accubassBypassOn));
        Assert.Equal(StaticVars.UI_BLUE, accuBass.bypassBtn.image.color);

        // Selecting another output and coming back reloads the panel, which must show the
        // channel's stored values.
        Output(0);
        accuBass = Output(1).accuBass;
        Assert.Equal((0.4f, 0.7f), (accuBass.thresholdSlider.value, accuBass.levelSlider.value));
    }
}
