// The MainScene scene as code: header, channel views, input/output/dashboard panels, memories, EQ popup and About.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static UnityEngine.EventSystems.EventTriggerType;

public static partial class Scenes
{
    /// <summary>
    /// Builds the whole MainScene hierarchy under one Canvas. Order matters: prefabs first because
    /// panels copy their references, the popup before any EQ that points at it, and the view
    /// selector last.
    /// </summary>
    static void BuildMainScene()
    {
        // Returns at once when the prefabs already exist, so building this scene after AppLoader
        // reuses the same templates.
        MakePrefabs();
        Transform canvas = new GameObject("Canvas").transform;

        // Fill runs before the listeners are added because it creates the dropdown objects they
        // attach to.
        HeaderPanel header = Fill(Add<HeaderPanel>(canvas, "HeaderPanel"));
        header.messageBoxPrefab = messageBoxPrefab;
        header.inputBoxPrefab = inputBoxPrefab;
        // The dropdown's new value is ignored; each handler is given the dropdown itself and reads
        // its state from there.
        header.SiteFileDropdown.onValueChanged.AddListener(v => header.OnValueChangeSiteFileDropdown(header.SiteFileDropdown));
        header.ToolsDropdown.onValueChanged.AddListener(v => header.OnValueChangedToolsDropdown(header.ToolsDropdown));
        header.HelpDropdown.onValueChanged.AddListener(v => header.OnValueChangeHelpDropdown(header.HelpDropdown));

        // popup first (the EQs point at it), inactive until Maximize
        PopupEQ_RTA popup = Add<PopupEQ_RTA>(canvas, "PopupEQ_RTA");
        popup.gameObject.SetActive(false);
        // The popup's RTA shows memory bars and its EQ is the expanded one, so it has no popup of
        // its own and no maximize button.
        popup.RTA = Rta(popup.transform, false, true);
        popup.EQ = Eq(popup.transform, null, popup.RTA, true);
        Make<Button>(popup.transform, "CloseBtn").onClick.AddListener(popup.HidePopup);

        // panels before the view selector, so that their Starts run before it hides them
        InputPanel input = Add<InputPanel>(canvas, "InputPanel");
        input.gain = Gain(input.transform);
        input.rta = Rta(input.transform, false, false);
        // Fill comes after the sub-controllers are attached, so it only generates children for the
        // UI fields still empty.
        Fill(input);

        OutputPanel output = Add<OutputPanel>(canvas, "OutputPanel");
        output.summing = Summing(output.transform);
        output.crossover = Crossover(output.transform);
        output.accuBass = Fill(Add<AccuBassModifier>(output.transform, "AccuBass"));
        output.rta = Rta(output.transform, false, true);
        // The output EQ draws against the output panel's RTA and opens the shared popup when
        // maximized.
        output.eq = Eq(output.transform, popup, output.rta, false);
        output.allPass = AllPass(output.transform);
        Fill(output);
        // The scrollbar exists only after Fill has created it.
        On(output.verticalScrollBar, Select, output.OnSelectVerticalScrollBar);

        DashboardPanel dashboard = Add<DashboardPanel>(canvas, "DashboardPanel");
        dashboard.gain = Gain(dashboard.transform);
        dashboard.summing = Summing(dashboard.transform);
        dashboard.crossover = Crossover(dashboard.transform);
        dashboard.accuBass = Fill(Add<AccuBassModifier>(dashboard.transform, "AccuBass"));
        // This RTA is flagged as the dashboard one and the dashboard EQ draws against it.
        dashboard.outRTA = Rta(dashboard.transform, true, false);
        dashboard.eqLeft = Eq(dashboard.transform, popup, dashboard.outRTA, false);
        dashboard.allPass = AllPass(dashboard.transform);
        Fill(dashboard);

        MemoriesModifier memories = Add<MemoriesModifier>(canvas, "Memories");
        memories.messageBoxPrefab = messageBoxPrefab;
        Fill(memories);
        Make<Text>(memories.transform, "MemoriesTitle");
        // Fixed four-entry arrays, so StaticVars.cMaxNumPresets must not exceed 4 or the loop
        // below indexes past them.
        Button[] memoryButtons = { memories.memory1Btn, memories.memory2Btn, memories.memory3Btn, memories.memory4Btn };
        Text[] memoryTexts = { memories.textMem1, memories.textMem2, memories.textMem3, memories.textMem4 };
        for (int i = 0; i < StaticVars.cMaxNumPresets; i++)
        {
            // Copy of the loop counter for the lambdas; capturing i directly would give every
            // button the value left after the loop.
            int memory = i;
            On(memoryButtons[i], PointerDown, () => memories.OnPointerDown(memory));
            On(memoryButtons[i], PointerClick, () => memories.OnPointerClick(memory));
            On(memoryTexts[i], PointerClick, () => memories.clickOnTextBox(memory));
        }

        AboutMenuModifier about = Fill(Add<AboutMenuModifier>(canvas, "About"));
        // Hidden until the header opens it.
        about.gameObject.SetActive(false);
        Add<BuildDate>(about.transform, "BuildDate");
        Make<Button>(about.transform, "CloseBtn").onClick.AddListener(about.closeWindow);
        // The header needs this reference to show About from its Help menu.
        header.aboutMenu = about;

        ViewSelectorPanel views = Add<ViewSelectorPanel>(canvas, "ViewSelectorPanel");
        views.channelPref = viewChannelPrefab;
        views.inputPanel = input;
        views.outputPanel = output;
        views.dashboardPanel = dashboard;
        Fill(views);
    }

    /// <summary>
    /// Input gain has a range and a keyboard Move entry only, with no Drag entry.
    /// </summary>
    static InputGainModifier Gain(Transform parent)
    {
        InputGainModifier gain = Fill(Add<InputGainModifier>(parent, "InputGain"));
        Range(gain.inputGainSlider, StaticVars.cMinInputGain, StaticVars.cMaxInputGain);
        On(gain.inputGainSlider, Move, gain.sliderMove);
        return gain;
    }

    static SummingModifier Summing(Transform parent)
    {
        SummingModifier summing = Add<SummingModifier>(parent, "Summing");
        summing.channelPref = summingChannelPrefab;
        summing.messageBoxPrefab = messageBoxPrefab;
        Fill(summing);
        Wire(Range(summing.levelStereoSlider, StaticVars.cMinOutputLevel, StaticVars.cMaxOutputLevel), summing.sliderOutputLevelStereoOnDrag, summing.sliderOutputLevelLeftOnMove);
        Wire(Range(summing.levelLeftSlider, StaticVars.cMinOutputLevel, StaticVars.cMaxOutputLevel), summing.sliderOutputLevelLeftOnDrag, summing.sliderOutputLevelLeftOnMove);
        Wire(Range(summing.levelRightSlider, StaticVars.cMinOutputLevel, StaticVars.cMaxOutputLevel), summing.sliderOutputLevelRightOnDrag, summing.sliderOutputLevelRightOnMove);
        // The dropdown value is ignored; the handlers read the dropdowns themselves.
        summing.ADSRoutingLeft.onValueChanged.AddListener(v => summing.OnValueChangedADSRoutingLeftDropdown());
        summing.ADSRoutingRight.onValueChanged.AddListener(v => summing.OnValueChangedADSRoutingRightDropdown());
        return summing;
    }

    static CrossoverOutDelayModifier Crossover(Transform parent)
    {
        CrossoverOutDelayModifier crossover = Add<CrossoverOutDelayModifier>(parent, "CrossoverOutDelay");
        crossover.crossoverSlider = Fill(Add<DualSliderController>(crossover.transform, "crossoverSlider"));
        // Slider defaults are 0 to 1 with value 0, so this puts the high handle at the top and the
        // two handles span the whole range.
        crossover.crossoverSlider.maxSlider.value = 1;
        Fill(crossover);
        // The crossover handles have no Drag entry; they react on Move and send on PointerUp.
        Wire(crossover.crossoverSlider.minSlider, null, crossover.sliderXOverLowMove, crossover.sliderXOverLowPointerUp);
        Wire(crossover.crossoverSlider.maxSlider, null, crossover.sliderXOverHighMove, crossover.sliderXOverHighPointerUp);
        Wire(crossover.monoDelaySlider, crossover.sliderDelayMonoDrag, crossover.sliderMonoDelayMove);
        Wire(crossover.leftDelaySlider, crossover.sliderDelayLeftDrag, crossover.sliderLeftDelayMove);
        Wire(crossover.rightDelaySlider, crossover.sliderDelayRightDrag, crossover.sliderRightDelayMove);
        return crossover;
    }

    static OutputAllPassModifier AllPass(Transform parent)
    {
        OutputAllPassModifier allPass = Fill(Add<OutputAllPassModifier>(parent, "AllPass"));
        Wire(allPass.allPassOneSlider, null, allPass.sliderAllPassOneMove, allPass.sliderAllPassOnePointerUp);
        Wire(allPass.allPassTwoSlider, null, allPass.sliderAllPassTwoMove, allPass.sliderAllPassTwoPointerUp);
        return allPass;
    }

    // A slider's EventTrigger entries: Drag, Move (arrow keys), PointerUp
    static void Wire(Slider slider, UnityAction drag, UnityAction move, UnityAction up = null)
    {
        if (drag != null)
            On(slider, Drag, drag);
        On(slider, Move, move);
        if (up != null)
            On(slider, PointerUp, up);
    }

    /// <summary>
    /// The two flags mark the dashboard RTA and whether memory bars are drawn.
    /// </summary>
    static RTABaseController Rta(Transform parent, bool dashboard, bool memories)
    {
        RTABaseController rta = Add<RTABaseController>(parent, "RTA");
        rta.messageBoxPrefab = messageBoxPrefab;
        rta.isDashboardRTA = dashboard;
        rta.visualizeRTAMem = memories;
        rta.BarsContainer = Bars(rta.transform, "Bars");
        rta.MemBarsContainer = Bars(rta.transform, "MemBars");
        rta.dBButtonsContainer = Child(rta.transform, "dBButtons").transform;
        // Five buttons named dB50 to dB90 (i = 4 gives "dB90"); those names are the localization
        // keys in Labels.
        for (int i = 0; i < 5; i++)
            Make<Button>(rta.dBButtonsContainer, "dB" + (50 + 10 * i));
        // Built by hand rather than through Make, so the button's image has to be assigned here.
        GameObject fms = Child(rta.transform, "FMSButton");
        fms.AddComponent<Image>();
        rta.FMSButton = fms.AddComponent<Button>();
        rta.FMSButton.image = fms.GetComponent<Image>();
        Make<Button>(fms.transform, "Fast").onClick.AddListener(rta.setRTAResponseTimeFast);
        Make<Button>(fms.transform, "Medium").onClick.AddListener(rta.setRTAResponseTimeMedium);
        Make<Button>(fms.transform, "Slow").onClick.AddListener(rta.setRTAResponseTimeSlow);
        return Fill(rta);
    }

    /// <summary>
    /// One LayoutElement per RTA band, named Bar0, Bar1 and so on.
    /// </summary>
    static Transform Bars(Transform parent, string name)
    {
        Transform bars = Add<HorizontalLayoutGroup>(parent, name).transform;
        for (int i = 0; i < StaticVars.cMaxNumRTABands; i++)
            Add<LayoutElement>(bars, "Bar" + i);
        return bars;
    }

    static EQBaseController Eq(Transform parent, PopupEQ_RTA popup, RTABaseController rta, bool expanded)
    {
        EQBaseController eq = Add<EQBaseController>(parent, "EQ");
        eq.messageBoxPrefab = messageBoxPrefab;
        eq.popupPanel = popup;
        eq.outputRTA = rta;
        eq.isEQExpandedPopup = expanded;
        eq.LinesContainer = Add<UILineRenderer>(eq.transform, "Lines").transform;
        eq.SlidersContainer = Bands(eq, "Sliders", false);
        eq.PEQSlidersContainer = Bands(eq, "PEQSliders", true);
        // Only the inline EQs get a maximize button; in the expanded popup Fill gives tapToExpand
        // a plain child instead.
        if (!expanded)
        {
            Button maximize = Make<Button>(eq.transform, "MaximizeBtn");
            maximize.onClick.AddListener(eq.Maximize);
            eq.tapToExpand = maximize.GetComponentInChildren<Text>();
        }
        Fill(eq);
        // the layout Unity would give: the band sliders across a 600 x 240 area (0 dB at y = 0), which the draw area and
        // the PEQ curve limits cover; the Q bubbles on the 0 dB line
        foreach (Component area in new Component[] { eq.SlidersContainer, eq.PEQSlidersContainer, eq.DrawEQArea, eq.PEQCurveLimits, eq.PEQCurveYLimits })
            Place(area, 300, 0, 600, 240);
        // The Q bubbles are 20 x 20 and start at the origin, which is the 0 dB line.
        Place(eq.LeftQBubble, 0, 0, 20, 20);
        Place(eq.RightQBubble, 0, 0, 20, 20);
        Range(eq.QFilterSlider, StaticVars.cMinQValue, StaticVars.cMaxQValue);
        // The Q slider reacts to drag, keyboard move, pointer up and click.
        Wire(eq.QFilterSlider, eq.sliderQFilterMainDrag, eq.sliderQFilterMainMove, eq.sliderQFilterMainPointerUp);
        On(eq.QFilterSlider, PointerClick, eq.sliderQFilterMainOnClick);
        On(eq.DrawEQArea, PointerDown, eq.PointerDownOnDrawEQArea);
        On(eq.DrawEQArea, PointerUp, eq.PointerUpOnDrawEQArea);
        On(eq.LeftQBubble, PointerDown, eq.leftQbubblePointerDown);
        On(eq.LeftQBubble, PointerUp, eq.leftQbubblePointerUp);
        On(eq.RightQBubble, PointerDown, eq.rightQbubblePointerDown);
        On(eq.RightQBubble, PointerUp, eq.rightQbubblePointerUp);
        return eq;
    }

    // A Unity layout's result as plain numbers: the object's centre and size
    static void Place(Component c, float x, float y, float width, float height)
    {
        RectTransform rect = (RectTransform)c.transform;
        rect.position = new Vector3(x, y);
        rect.sizeDelta = new Vector2(width, height);
    }

    // 30 band sliders (-12..12 dB) side by side, 20 wide; the PEQ ones also start a frequency drag on pointer down and end it on pointer up
    static Transform Bands(EQBaseController eq, string name, bool peq)
    {
        Transform bands = Add<HorizontalLayoutGroup>(eq.transform, name).transform;
        for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
        {
            // Copy of the loop counter so each slider's lambdas keep their own band.
            int band = i;
            Slider slider = Range(Make<Slider>(bands, "Band" + i), StaticVars.cMinEQGain, StaticVars.cMaxEQGain);
            // x is the slider's centre: band 0 sits at 10 and band 29 at 590, so 30 bands of 20
            // fill 0..600.
            Place(slider, 20 * i + 10, 0, 20, 240);
            // The handle starts at the slider's centre, on the 0 dB line.
            slider.handleRect.position = slider.transform.position;
            On(slider, PointerClick, () => eq.sliderEQOnClick(band));
            On(slider, Select, () => eq.sliderEQOnSelect(band));
            // Deselect carries no band index.
            On(slider, Deselect, eq.sliderEQOnDeselect);
            if (peq)
            {
                On(slider, PointerDown, eq.sliderEQPointerDown);
                // A PEQ band is sent on pointer up, once the drag is over.
                On(slider, PointerUp, () => eq.sendPEQBandToDSP(band));
            }
        }
        return bands;
    }
}
