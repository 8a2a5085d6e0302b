/*
 * Drives the output channel's EQ editor, the all-pass panel and the RTA controls through their
 * buttons, sliders, typed fields and pointer events. It then checks the values written into the
 * first output channel of the current device and the RTA settings kept in Persister. Most tests
 * first call OutputEq, because the EQ, all-pass and output RTA controllers are read from the
 * output panel only after a channel has been selected there. Frames lets the app run its update
 * loops before anything is asserted. The RTA memory tests connect a FakeDsp that feeds output RTA
 * readings, so Store, Recall and Average have data to work on.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Offline editing: EQ, all-pass filter, RTA scale and response, RTA memories.
public class EqRtaTests : App
{
    /// <summary>
    /// Looked up again on every access through the persister's current device, so assertions always
    /// see the channel object that is current at that moment.
    /// </summary>
    OutputChannel Ch => Persister.instance.currentDevice.outputChannels[0];

    public EqRtaTests() { Start(); }

    /// <summary>
    /// Opens the output view and clicks the first channel button, then runs three frames so the
    /// panel is bound to that channel before its EQ controller is returned.
    /// </summary>
    EQBaseController OutputEq()
    {
        Views.outputViewBtn.onClick.Invoke();
        Views.outputChannelsCont.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Frames(3);
        return Views.outputPanel.eq;
    }

    /// <summary>
    /// Band i is the i-th child of the container in layout order; in the PEQ container, index 4
    /// writes PEQ band 1 and index 7 writes band 2, as the asserts below show.
    /// </summary>
    static Slider Band(Transform container, int i) => container.GetChild(i).GetComponent<Slider>();

    /// <summary>
    /// Takes the first descendant button with exactly that name; First throws when none matches,
    /// which fails the test.
    /// </summary>
    static Button Named(Component parent, string name) => parent.GetComponentsInChildren<Button>().First(b => b.name == name);

    /// <summary>
    /// A control counts as chosen when its Image colour equals the UI blue; the button tests use
    /// this to check that only the picked one is highlighted.
    /// </summary>
    static bool Blue(Component c) => c.GetComponent<Image>().color.Equals(StaticVars.UI_BLUE);

    [Fact]
    public void EqModesAndBandSlidersSetTheChannel()
    {
        EQBaseController eq = OutputEq();
        // The new value lands on both the left and right arrays, because the channel starts in a
        // state where edits apply to both sides.
        Band(eq.SlidersContainer, 5).value = 6;
        Frames(3);
        Assert.Equal(new[] { 6f, 6f }, new[] { Ch.EQValuesLeft[5], Ch.EQValuesRight[5] });

        // The 14-band button sets the global EQ type to Simple: slider 7 is still shown, slider 8
        // is hidden, and the button turns blue.
        eq.bands14Btn.onClick.Invoke();
        Frames(3);
        Assert.Equal((int)EQTypeEnum.Simple, EQObject.eqType);
        Assert.True(Band(eq.SlidersContainer, 7).gameObject.activeSelf);
        Assert.False(Band(eq.SlidersContainer, 8).gameObject.activeSelf);
        Assert.True(Blue(eq.bands14Btn));

        // The 10-band button switches to PEQ: the graphic slider container is hidden and the PEQ
        // container carries the bands.
        eq.bands10Btn.onClick.Invoke();
        Frames(3);
        Assert.Equal((int)EQTypeEnum.PEQ, EQObject.eqType);
        Assert.False(eq.SlidersContainer.gameObject.activeSelf);
        Band(eq.PEQSlidersContainer, 4).value = -3;
        Frames(3);
        Assert.Equal(new[] { -3f, -3f }, new[] { Ch.PEQValuesLeft[1], Ch.PEQValuesRight[1] });
        Assert.True(Blue(eq.bands10Btn));
    }

    [Fact]
    public void FlatAsksFirstBypassAndOddLinkEven()
    {
        EQBaseController eq = OutputEq();
        Slider band = Band(eq.SlidersContainer, 3);
        band.value = 4;
        Frames(3);
        // Flat asks for confirmation first: the left answer leaves band 3 at 4, and only the right
        // answer zeroes both the channel value and the slider.
        eq.flatBtn.onClick.Invoke();
        Box("reset the current EQ").leftButton.onClick.Invoke();
        Frames(3);
        Assert.Equal(4, Ch.EQValuesLeft[3]);
        eq.flatBtn.onClick.Invoke();
        Box("reset the current EQ").rightButton.onClick.Invoke();
        Frames(3);
        Assert.Equal(0, Ch.EQValuesLeft[3]);
        Assert.Equal(0, band.value);

        // Bypass sets the channel flag and disables the sliders; the second click turns it off
        // again, so the link steps below work on editable sliders.
        eq.bypassBtn.onClick.Invoke();
        Frames(3);
        Assert.True(Ch.EQBypass);
        Assert.False(band.interactable);
        eq.bypassBtn.onClick.Invoke();

        // With even selected, -4 is written to the right side. Odd then sets link state LEFT and
        // reloads the slider from the left value 0, so the next edit of 5 gives {5, -4}, and the
        // link button reads "1-2".
        eq.evenEQBtn.onClick.Invoke();
        Frames(3);
        band.value = -4;
        Frames(3);
        eq.oddEQBtn.onClick.Invoke();
        Frames(3);
        Assert.Equal((byte)LinkStateEnum.LEFT, Ch.EQLinkState);
        Assert.Equal(0, band.value);
        band.value = 5;
        Frames(3);
        Assert.Equal(new[] { 5f, -4f }, new[] { Ch.EQValuesLeft[3], Ch.EQValuesRight[3] });
        Assert.Equal("1-2", eq.linkEQBtn.GetComponentInChildren<Text>().text);

        // Linking asks which side to copy; the right answer copies from the odd channel, so right
        // band 3 becomes 5 and the state becomes SUMMED.
        eq.linkEQBtn.onClick.Invoke();
        Box("copy settings from the odd channel").rightButton.onClick.Invoke();
        Frames(3);
        Assert.Equal((byte)LinkStateEnum.SUMMED, Ch.EQLinkState);
        Assert.Equal(5, Ch.EQValuesRight[3]);
        Assert.True(Blue(eq.linkEQBtn));
    }

    [Fact]
    public void PeqFrequencyAndQTypedAndBySlider()
    {
        EQBaseController eq = OutputEq();
        eq.bands10Btn.onClick.Invoke();
        Frames(3);
        Slider band = Band(eq.PEQSlidersContainer, 4);
        // Clicking a PEQ band selects it as the band that the Q and frequency fields edit.
        Fire(band, EventTriggerType.PointerClick);
        Frames(3);

        Type(eq.QFilterText, "5");
        Type(eq.FrequencyInputText, "500");
        Assert.Equal(new[] { 5f, 500f }, new[] { Ch.QValuesLeft[1], Ch.PEQFrequencyLeft[1] });
        // The typed frequency is shown back with one decimal and an Hz suffix.
        Assert.Equal("500.0Hz", eq.FrequencyInputText.text);

        eq.QFilterSlider.value = 8;
        Fire(eq.QFilterSlider, EventTriggerType.Drag);
        Assert.Equal(8, Ch.QValuesLeft[1]);

        // a drag of 40 px on the scene's 600 px wide curve: 500 Hz to about 790 Hz
        Frames(3);
        // Select and PointerDown are fired with the mouse at the slider's own x, so the drag
        // starts with no offset; the 40 px move is picked up in the frames between down and up.
        float x = band.transform.position.x;
        Input.mousePosition = new Vector3(x, 0);
        Fire(band, EventTriggerType.Select);
        Fire(band, EventTriggerType.PointerDown);
        Frames(3);
        Input.mousePosition = new Vector3(x + 40, 0);
        Frames(3);
        Fire(band, EventTriggerType.PointerUp);
        Frames(3);
        Assert.InRange(Ch.PEQFrequencyLeft[1], 700, 900);
        Assert.Equal(x + 40, band.transform.position.x, 3f);
    }

    [Fact]
    public void DrawEqFollowsThePointerOverTheBands()
    {
        EQBaseController eq = OutputEq();
        eq.drawEQBtn.onClick.Invoke();
        Frames(3);
        Assert.True(eq.DrawEQArea.gameObject.activeSelf);
        // a rising line over bands 10-18 on the scene's layout (band i from x = 20 i + 10, 10 px a dB)
        Fire(eq.DrawEQArea, EventTriggerType.PointerDown);
        for (int i = 10; i <= 18; i++)
        {
            Input.mousePosition = new Vector3(20 * i + 20, 10 * (i - 9));
            Frames(1);
        }
        Fire(eq.DrawEQArea, EventTriggerType.PointerUp);
        Frames(3);
        Assert.Equal(new float[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }, Ch.EQValuesLeft.Skip(9).Take(11));
    }

    [Fact]
    public void MaximizeIntoThePopupAndBackKeepsTheChannel()
    {
        EQBaseController eq = OutputEq();
        Band(eq.SlidersContainer, 2).value = 3;
        Frames(3);
        // The popup's EQ is bound to the same channel object and starts from its values; an edit
        // in the popup reaches the channel, and after closing, the panel's slider shows it too.
        Named(eq, "MaximizeBtn").onClick.Invoke();
        Frames(3);
        PopupEQ_RTA popup = Find<PopupEQ_RTA>();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Same(Ch, popup.EQ.channel);
        Assert.Equal(3, Band(popup.EQ.SlidersContainer, 2).value);
        Band(popup.EQ.SlidersContainer, 9).value = -7;
        Frames(3);
        Named(popup, "CloseBtn").onClick.Invoke();
        Frames(3);
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(-7, Ch.EQValuesLeft[9]);
        Assert.Equal(-7, Band(eq.SlidersContainer, 9).value);
    }

    [Fact]
    public void TypedEqAndAllPassValuesAreClampedAndNonNumbersIgnored()
    {
        EQBaseController eq = OutputEq();
        eq.bands10Btn.onClick.Invoke();
        Frames(3);
        Fire(Band(eq.PEQSlidersContainer, 7), EventTriggerType.PointerClick);
        Frames(3);
        // Out-of-range entries are clamped: Q 100 becomes 30 and frequency 5 becomes 25. The
        // non-numeric entries that follow leave both values unchanged.
        Type(eq.QFilterText, "100");
        Type(eq.FrequencyInputText, "5");
        Type(eq.QFilterText, "abc");
        Type(eq.FrequencyInputText, "high");
        Assert.Equal(30, Ch.QValuesLeft[2]);
        Assert.Equal(25, Ch.PEQFrequencyLeft[2]);

        Choose(Header.ToolsDropdown, "Enable All Pass Filter Settings");
        OutputAllPassModifier ap = Views.outputPanel.allPass;
        // Second order makes the Q field usable. Q 0.1 clamps to 0.25 and 30000 Hz clamps to
        // 20000, while "x" and an empty field keep those values.
        ap.secondOrder_2.onClick.Invoke();
        Frames(2);
        Type(ap.QText_2, "0.1");
        Type(ap.FreqText_2, "30000");
        Type(ap.QText_2, "x");
        Type(ap.FreqText_2, "");
        Assert.Equal(0.25f, Ch.APFQLeft[1]);
        Assert.Equal(20000, Ch.APFFreqLeft[1], 1f);
    }

    [Fact]
    public void AllPassPanelFromToolsAndItsBands()
    {
        HeaderPanel header = Header;
        OutputEq();
        OutputAllPassModifier ap = Views.outputPanel.allPass;
        Assert.False(ap.gameObject.activeSelf);
        // The all-pass panel stays hidden until this Tools item enables it, and the Disable item
        // at the end hides it again.
        Choose(header.ToolsDropdown, "Enable All Pass Filter Settings");
        Frames(2);
        Assert.True(ap.gameObject.activeSelf);

        ap.secondOrder_1.onClick.Invoke();
        Frames(2);
        Assert.Equal(2, Ch.APFOrderOptionLeft[0]);
        Assert.True(ap.QText_1.interactable);
        Type(ap.QText_1, "2.5");
        Assert.Equal(2.5f, Ch.APFQLeft[0]);
        Type(ap.FreqText_1, "200");
        Frames(1);
        Assert.Equal(200, Ch.APFFreqLeft[0], 1f);
        Assert.Equal("200.0Hz", ap.FreqText_1.text);
        // A slider value of 0.15 maps to 60 Hz; one Move event with RightArrow held raises it to
        // 65 Hz, so the key is held only for that event's frame.
        ap.allPassOneSlider.value = 0.15f;
        Assert.Equal(60, Ch.APFFreqLeft[0], 1f);
        Input.SetKey(KeyCode.RightArrow, true);
        Fire(ap.allPassOneSlider, EventTriggerType.Move);
        Frames(1);
        Input.SetKey(KeyCode.RightArrow, false);
        Assert.Equal(65, Ch.APFFreqLeft[0], 1f);

        // First order stores option 1 and disables the Q field, since a first-order all-pass has
        // no Q.
        ap.firstOrder_2.onClick.Invoke();
        Frames(2);
        Assert.Equal(1, Ch.APFOrderOptionLeft[1]);
        Assert.False(ap.QText_2.interactable);
        Assert.True(Blue(ap.firstOrder_2));

        // Even shows the right side, whose band-1 order is still 0; the slider is disabled and the
        // button reads "2". Going back to odd reloads the left values, so Q 2.5 shows as "2.50Q".
        ap.evenChannelState.onClick.Invoke();
        Frames(2);
        Assert.Equal(StaticVars.cAPFChStateEven, Ch.APFChState);
        Assert.Equal(0, Ch.APFOrderOptionRight[0]);
        Assert.False(ap.allPassOneSlider.interactable);
        Assert.Equal("2", ap.evenChannelState.GetComponentInChildren<Text>().text);
        ap.oddChannelState.onClick.Invoke();
        Frames(2);
        Assert.Equal(StaticVars.cAPFChStateOdd, Ch.APFChState);
        Assert.Equal("2.50Q", ap.QText_1.text);

        Choose(header.ToolsDropdown, "Disable All Pass Filter Settings");
        Frames(2);
        Assert.False(ap.gameObject.activeSelf);
    }

    [Fact]
    public void RtaScaleAndResponseButtonsMarkTheChosenOne()
    {
        // The input RTA is reachable without opening the output view, and its scale is stored
        // apart from the output scale, so choosing 4 on the output leaves the input at 2.
        RTABaseController input = Views.inputPanel.rta;
        input.dBButtonsContainer.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, Persister.instance.inputRTAScale);
        Assert.Equal(new[] { false, false, true, false, false }, input.dBButtonsContainer.Cast<Transform>().Select(Blue));

        OutputEq();
        RTABaseController output = Views.outputPanel.rta;
        output.dBButtonsContainer.GetChild(4).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(4, Persister.instance.outputRTAScale);
        Assert.Equal(2, Persister.instance.inputRTAScale);
        Assert.True(Blue(output.dBButtonsContainer.GetChild(4)));
        Assert.False(Blue(output.dBButtonsContainer.GetChild(2)));

        // The FMSButton's children are the response-time buttons; picking 2 and then 0 moves the
        // highlight each time.
        output.FMSButton.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, Persister.instance.outputRTAResponseTime);
        Assert.Equal(new[] { false, false, true }, output.FMSButton.transform.Cast<Transform>().Select(Blue));
        output.FMSButton.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new[] { true, false, false }, output.FMSButton.transform.Cast<Transform>().Select(Blue));
    }

    [Fact]
    public void RtaMemoriesStoreRecallAverageTargetAndClear()
    {
        using FakeDsp dsp = new FakeDsp();
        Connect(dsp);
        OutputEq();
        RTABaseController rta = Views.outputPanel.rta;
        Dropdown menu = rta.RTARecallDropdown;
        LayoutElement memBar = rta.MemBarsContainer.GetChild(0).GetComponent<LayoutElement>();
        // Output RTA band 0 reads 102 and every other band reads 0.
        StreamOutputRta(dsp, i => (byte)(i == 0 ? 102 : 0));

        // Store 2 writes row 1, because memories are indexed from 0. Recall 2 then sets the
        // current memory to 1 and draws bar 0 at 325 × 102 / 255 = 130 px, and the menu marks the
        // entry with ">> ".
        Choose(menu, "Store 2");
        Box("store the current RTA reading to memory 2?").leftButton.onClick.Invoke();
        Assert.Equal(102, Persister.instance.RecallMemory[1, 0]);
        Choose(menu, "Recall 2");
        Assert.Equal(1, Persister.instance.currentRecalledMemory);
        Assert.Equal(130, memBar.preferredHeight);
        Assert.Contains(">> Recall 2", menu.options.Select(o => o.text));
        Choose(menu, "Deselect current memory");
        Assert.Equal(-1, Persister.instance.currentRecalledMemory);
        Assert.Equal(0, memBar.preferredHeight);

        // Average stores into row 6 and recalls it; band 0 comes out at 17, which fits 102 held in
        // one of six memories and 0 in the rest (102 / 6 = 17).
        Choose(menu, "Average all memories");
        Assert.Equal(17, Persister.instance.RecallMemory[6, 0]);
        Assert.Equal(6, Persister.instance.currentRecalledMemory);
        // The house-curve entry is row 7 with band 0 at 123, so its bar is (int)(325 × 123 / 255)
        // = 156 px.
        Choose(menu, "WelneVan House Curve");
        Assert.Equal(7, Persister.instance.currentRecalledMemory);
        Assert.Equal(123, Persister.instance.RecallMemory[7, 0]);
        Assert.Equal((int)(325 * 123 / 255.0), memBar.preferredHeight);

        // Clearing zeroes the stored rows and drops the recalled memory back to -1.
        Choose(menu, "Clear all memories");
        Box("clear all memories?").leftButton.onClick.Invoke();
        Assert.Equal(0, Persister.instance.RecallMemory[1, 0]);
        Assert.Equal(-1, Persister.instance.currentRecalledMemory);
    }

    [Fact]
    public void RtaMemoryQuestionsAnsweredNoChangeNothing()
    {
        using FakeDsp dsp = new FakeDsp();
        Connect(dsp);
        OutputEq();
        Dropdown menu = Views.outputPanel.rta.RTARecallDropdown;
        StreamOutputRta(dsp, i => 50);
        Choose(menu, "Store 1");
        // Right is the "no" answer here: the store is skipped, leaving row 0 at 0. Left stores 50,
        // and right on the clear question keeps it.
        Box("memory 1?").rightButton.onClick.Invoke();
        Assert.Equal(0, Persister.instance.RecallMemory[0, 0]);
        Choose(menu, "Store 1");
        Box("memory 1?").leftButton.onClick.Invoke();
        Choose(menu, "Clear all memories");
        Box("clear all memories?").rightButton.onClick.Invoke();
        Assert.Equal(50, Persister.instance.RecallMemory[0, 0]);
    }
}
