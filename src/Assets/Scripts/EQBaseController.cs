/*
 * Drives one output channel's equalizer panel by mirroring the channel's gain, frequency and Q
 * lists into UI sliders, drawing a response curve from them, and packing each change into byte
 * commands for the hardware. Awake wires button and slider listeners that read the channel, EQ
 * object and message boxes, but those are supplied later by Initialize, so Initialize must run
 * before any of them fire. Each frame, Update applies arrow-key nudges, then on a fixed interval
 * copies slider values back into the channel, rebuilds the curve and advances the Auto EQ step
 * sequence. Whether the left or right lists are read or written follows the channel's link state,
 * and the band layout follows the static EQ type shared by every instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System;

/// <summary>
/// The two static drag flags and EQObject.eqType are shared by every instance, so a dashboard panel
/// and an expanded popup see the same mode and drag state.
/// </summary>
public class EQBaseController : MonoBehaviour
{
    /// <summary>
    /// Read by Auto EQ step 4, which averages outputRTA.rta.rtaData, so it must be assigned through
    /// the three-argument Initialize or the inspector before Auto EQ runs.
    /// </summary>
    public RTABaseController outputRTA;
    /// <summary>
    /// Maximize activates this panel and hands it this controller and outputRTA.
    /// </summary>
    public PopupEQ_RTA popupPanel;

    //Sliders
    public Transform SlidersContainer;
    /// <summary>
    /// Holds the UILineRenderer fetched in Awake, and curve points are converted into this
    /// transform's local space before being drawn.
    /// </summary>
    public Transform LinesContainer;
    /// <summary>
    /// Children are matched to PEQsliders by order, and only children 1, 4, 7 … 28 carry PEQ bands
    /// (see GetPEQValuesIdx).
    /// </summary>
    public Transform PEQSlidersContainer;
    /// <summary>
    /// Its world corners give the left and right x limits that every frequency-to-position
    /// conversion and Q bubble clamp uses.
    /// </summary>
    public Transform PEQCurveLimits;
    /// <summary>
    /// Its world corners give the top and bottom y limits that clip the PEQ curve points.
    /// </summary>
    public Transform PEQCurveYLimits;
    /// <summary>
    /// Sits at the lower cutoff frequency of the selected PEQ band, and dragging it changes that
    /// band's Q while the right bubble mirrors the move.
    /// </summary>
    public Image LeftQBubble;
    public Image RightQBubble;

    /// <summary>
    /// Shown only if assigned, and its text is set in Awake from JsonController with a fallback
    /// string.
    /// </summary>
    public Text tapToExpand;
    public Text EQLabel;
    public Button flatBtn;
    public Button drawEQBtn;
    public Button bypassBtn;
    public Button autoEQBtn;
    public Button bands10Btn;
    public Button bands14Btn;
    public Button bands30Btn;
    public Button DrawEQArea;
    public Button oddEQBtn;
    public Button linkEQBtn;
    public Button evenEQBtn;
    /// <summary>
    /// Floats above the selected slider's handle showing "frequency / gain", and is hidden whenever
    /// no slider is selected.
    /// </summary>
    public Text dB_Text;
    public Slider QFilterSlider;
    public InputField QFilterText;
    /// <summary>
    /// Shows the selected PEQ band's frequency; losing focus after editing parses the text and
    /// stores the value clamped to cEQMinFreq..cEQMaxFreq.
    /// </summary>
    public InputField FrequencyInputText;
    [HideInInspector]
    public EQObject eq;
    [HideInInspector]
    public OutputChannel channel;
    /// <summary>
    /// When true, the panel behaves as in the Output view even on the dashboard, showing Q controls
    /// and tracking input-field focus.
    /// </summary>
    public bool isEQExpandedPopup;

    /// <summary>
    /// Accumulates Time.deltaTime and keeps the remainder after each pass, so the slower UI work
    /// runs on average once every slidersUpdateTime seconds.
    /// </summary>
    float timer;

    /// <summary>
    /// Makes ResizeSlidersHandlers run once, on the first timed pass, which also keeps its
    /// value-changed listeners from being added twice.
    /// </summary>
    bool handlersResized = false;

    UILineRenderer lineRend;

    /// <summary>
    /// Passed to the Catmull-Rom interpolation as the segment count between neighbouring curve
    /// points.
    /// </summary>
    public int curveSegments = 4;
    /// <summary>
    /// Interval in seconds for the curve rebuild, slider-to-channel copy and band visibility
    /// refresh.
    /// </summary>
    public float slidersUpdateTime = 0.05f;

    public MessageBox messageBoxPrefab;
    MessageBox flatEQMessage;
    MessageBox autoEQMessage;
    MessageBox acceptAutoEQMessage;
    MessageBox errorAutoEQMessage;
    MessageBox enquireLinkedEQMessage;

    /// <summary>
    /// Main gain sliders in SlidersContainer child order, so the list index is the band index into
    /// EQValuesLeft/EQValuesRight.
    /// </summary>
    List<Slider> sliders = new List<Slider>();
    /// <summary>
    /// PEQ sliders in child order; the index is a slider index, which GetPEQValuesIdx turns into a
    /// 0–9 index into the PEQ lists.
    /// </summary>
    List<Slider> PEQsliders = new List<Slider>();

    /// <summary>
    /// Vector3.zero marks "not measured yet"; ResizeSlidersHandlers fills it from the first slider
    /// handle and every handle is later reset to it or to 1.3 times it.
    /// </summary>
    Vector3 originalHandleScale = Vector3.zero;

    /// <summary>
    /// Time accumulated since the last Draw EQ bulk send; a send happens once it exceeds 0.15 and
    /// then it is reset to zero.
    /// </summary>
    float _drawEQParametersTimeout = 0;

    /// <summary>
    /// Set by PointerDownOnDrawEQArea and cleared after the first send following pointer release,
    /// so one final send captures the last drawn shape.
    /// </summary>
    bool _sendingDrawEQToHW = true;
    bool _pointerDownOnDrawEQArea = false;
    bool _pointerDownEQSlider = false;
    bool _pointerDownLeftQbubble = false;
    bool _pointerDownRightQbubble = false;
    [HideInInspector]
    public static bool _movingPEQSlider = false;
    [HideInInspector]
    public static bool _movingQbubble = false;
    /// <summary>
    /// Pointer x values captured during drags; -1 means no drag has happened yet.
    /// </summary>
    float _movePEQPointerLocationX = -1;
    float _startPEQPointerLocationX = -1;
    float _moveQbubblePointerLocationX = -1;
    /// <summary>
    /// Last applied bubble x, used to skip moving both bubbles again when the pointer has not moved
    /// since the previous pass.
    /// </summary>
    float _moveQbubblePointerLocationX_Prev = -1;
    float _startQbubblePointerLocationX = -1;
    /// <summary>
    /// The opposite bubble's x when the drag began, so the mirrored bubble moves relative to where
    /// it started.
    /// </summary>
    float _startQbubblePointerLocationXSecondBubble = -1;

    /// <summary>
    /// Selection flags set by the slider select callbacks and checked by Update before arrow keys
    /// change gains or Q.
    /// </summary>
    bool _isEQSelected = false;
    bool _isPEQSelected = false;
    bool _isQFilterSelected = false;

    // Drop down list Q
    bool QFilterTextWasFocused = false;
    /// <summary>
    /// Previous frame's focus state, used to detect the frame when an input field loses focus;
    /// updated only in the Output view or the expanded popup.
    /// </summary>
    bool FrequencyInputTextWasFocused = false;

    /// <summary>
    /// Number of points on the computed PEQ curve and number of equal x steps across the curve area
    /// used by the position and frequency conversions.
    /// </summary>
    static int freqToPlot = 233;

    /// <summary>
    /// One row per plotted frequency and 12 columns: column 0 is a high-frequency roll-off term,
    /// columns 1–10 the PEQ bands, column 11 a low-end term.
    /// </summary>
    double[,] dBCalcResult;
    /// <summary>
    /// Row sums of dBCalcResult, i.e. the total response in dB at each plotted frequency.
    /// </summary>
    double[] dBToPlot;

    //Auto EQ
    bool _autoEQSamplingRunning = false;
    /// <summary>
    /// True from the Auto EQ confirmation until step 8 finishes; Update calls processAutoEQ each
    /// frame while it is set.
    /// </summary>
    bool _runAutoEQ = false;
    /// <summary>
    /// Set when sampling fails so step 8 skips the accept prompt.
    /// </summary>
    bool _autoEQAborted = false;
    float _autoEQSamplingTime = 0f;
    /// <summary>
    /// Left gains saved when Auto EQ starts; if the user rejects the result they are written back
    /// to both sides.
    /// </summary>
    float[] _prevEQValues;

    /// <summary>
    /// Summed RTA band readings during sampling, turned into per-band averages when sampling ends.
    /// </summary>
    float[] _outputRTAAverage;
    /// <summary>
    /// Seconds to wait before the next Auto EQ step; it counts down only while sampling is not
    /// running.
    /// </summary>
    float _autoEQStateMachineTimeout = 0;
    int _numRTASamples = 0;
    /// <summary>
    /// Auto EQ step index 0–8, advanced by processAutoEQ; the abort path jumps straight to 6.
    /// </summary>
    int _autoEQStateMachine = 0;


    /// <summary>
    /// 59 frequencies; main band i uses entry 2*i, so band 0 is 25 Hz, band 14 is 630 Hz and band
    /// 29 is entry 58, 20000 Hz, while the odd entries fall between bands.
    /// </summary>
    public static double[] ISOBands = {25, 28, 31.5, 35.5,
                                      40, 45, 50, 56, 63,
                                      71, 80, 89, 100, 112,
                                      125, 141.5, 160, 180,
                                      200, 225, 250, 283, 315,
                                      350, 400, 450, 500, 565,
                                      630, 710, 800, 900, 1000,
                                      1130, 1250, 1425, 1600, 1800,
                                      2000, 2260, 2500, 2850, 3150,
                                      3600, 4000, 4500, 5000, 5700,
                                      6300, 7200, 8000, 9000, 10000,
                                      11400, 12500, 14400, 16000, 18100, 20000};

    /// <summary>
    /// Default centre frequencies for the 10 PEQ bands, restored by the flat reset in PEQ mode.
    /// </summary>
    public static double[] ISOPEQBands = { 31.5, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };

    /// <summary>
    /// Initialize enables both layout groups again, so the panel must be re-initialized after being
    /// disabled.
    /// </summary>
    private void OnDisable()
    {
        //Need to disable, otherwise error on exit happens
        SlidersContainer.GetComponent<LayoutGroup>().enabled = false;
        PEQSlidersContainer.GetComponent<LayoutGroup>().enabled = false;
    }

    /// <summary>
    /// Binds the panel to one channel and EQ object, refreshes sliders and band visibility, and
    /// creates five message boxes under the scene root; every call instantiates a fresh set.
    /// </summary>
    public void Initialize(OutputChannel outputChannel, EQObject eqObject)
    {
        eq = eqObject;
        channel = outputChannel;

        SlidersContainer.GetComponent<LayoutGroup>().enabled = true;
        PEQSlidersContainer.GetComponent<LayoutGroup>().enabled = true;

        // eqType is static on EQObject, so the mode is read from the class rather than from
        // eqObject.
        if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
        {
            // -1 means no PEQ band was chosen; slider index 1 is the first PEQ band, so the Q
            // readout has a valid band to show.
            if (eq.lastPEQSliderUsedIdx == -1) eq.lastPEQSliderUsedIdx = 1;

            UpdateQFilterUIElements();
        }
        UpdateEQSliders();
        EnableBands();

        // SetParent with worldPositionStays false keeps the prefab's local layout under the root
        // canvas.
        flatEQMessage = Instantiate(messageBoxPrefab);
        flatEQMessage.gameObject.transform.SetParent(this.transform.root, false);

        flatEQMessage.setRightBtnDelegate(yesBtnflatEQMessage);


        autoEQMessage = Instantiate(messageBoxPrefab);
        autoEQMessage.gameObject.transform.SetParent(this.transform.root, false);

        autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
        autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);

        acceptAutoEQMessage = Instantiate(messageBoxPrefab);
        acceptAutoEQMessage.gameObject.transform.SetParent(this.transform.root, false);

        acceptAutoEQMessage.setRightBtnDelegate(yesBtnAcceptAutoEQMessage);
        acceptAutoEQMessage.setLeftBtnDelegate(noBtnAcceptAutoEQMessage);

        errorAutoEQMessage = Instantiate(messageBoxPrefab);
        errorAutoEQMessage.gameObject.transform.SetParent(this.transform.root, false);

        enquireLinkedEQMessage = Instantiate(messageBoxPrefab);
        enquireLinkedEQMessage.gameObject.transform.SetParent(this.transform.root, false);

        enquireLinkedEQMessage.setRightBtnDelegate(yesBtnEnquireLinkedEQMessage);

        // Clears the output scroll bar selection so arrow keys reach the EQ instead of scrolling.
        if (Persister.instance != null)
            Persister.instance._isSelectedOutVerticalScrollBar = false;
    }

    /// <summary>
    /// Sets outputRTA first so Auto EQ can read RTA data once the rest of Initialize has run.
    /// </summary>
    public void Initialize(OutputChannel outputChannel, EQObject eqObject, RTABaseController outputRTA)
    {
        this.outputRTA = outputRTA;
        Initialize(outputChannel, eqObject);
    }

    /// <summary>
    /// Runs before Initialize, so listeners registered here must only dereference channel, eq and
    /// the message boxes when they fire, not now.
    /// </summary>
    void Awake()
    {
        // The arrays are allocated once and kept across later Awake calls or re-initialization.
        if (_outputRTAAverage == null)
        {
            _outputRTAAverage = new float[StaticVars.cMaxNumRTABands];
            _prevEQValues = new float[StaticVars.cMaxNumEQBands];
        }

        lineRend = LinesContainer.gameObject.GetComponent<UILineRenderer>();

        GetSliders();
        GetPEQSliders();

        // Only shows the confirmation; the reset itself runs in yesBtnflatEQMessage when the right
        // button is pressed.
        flatBtn.onClick.AddListener(delegate
        {
            flatEQMessage.Show(JsonController.GetText(TextID.reset_eq_settings, "Are you sure you'd like to reset the current EQ settings?"),
                                           JsonController.GetText(TextID.no, "No"),
                                           JsonController.GetText(TextID.yes, "Yes"));
        });

        if (drawEQBtn != null)
        {
            drawEQBtn.onClick.AddListener(delegate
            {
                // Turning Draw EQ on also selects the EQ for keyboard input; turning it off leaves
                // the selection as it was.
                eq.drawEQEnabled = !eq.drawEQEnabled;

                if (eq.drawEQEnabled)
                {
                    _isEQSelected = true;

                    if (Persister.instance != null)
                        Persister.instance._isSelectedOutVerticalScrollBar = false;
                }
            });
        }

        // Toggles bypass in the model, marks memory as changed and sends the new bypass state at
        // once.
        bypassBtn.onClick.AddListener(delegate
        {
            channel.EQBypass = !channel.EQBypass;
            Persister.instance.memParamChanged = true;
            sendEQBypassToDSP();
        });

        if (autoEQBtn != null)
        {
            autoEQBtn.onClick.AddListener(delegate
            {
                // The flag is only a request here; the run starts when the user confirms, and
                // choosing No sets it back to false in noBtnAutoEQMessage.
                eq.autoEQOn = !eq.autoEQOn;

                if (eq.autoEQOn)
                {
                    autoEQMessage.Show(
                        JsonController.GetText(TextID.auto_eq_message, "Optimal results are obtained when:\n- Pink noise is played through the speakers.\n- Output RTA is NOT clipping.\n- RTA shows sufficient level.\nAlso, EQ will be changed to 30-band mode and Linked mode.\n\nWould you like to continue?"),
                        JsonController.GetText(TextID.no, "No"),
                        JsonController.GetText(TextID.yes, "Yes"));

                    // Re-attaches the handlers because yesBtnAutoEQMessage clears them when it
                    // reuses the box as a progress notice.
                    autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
                    autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);
                }
            });
        }
        
        if (bands10Btn != null)
        {
            // Switches to PEQ layout: refreshes sliders and visibility, picks band slider 1 if
            // none is set, shows the Q controls and tells the hardware the new model.
            bands10Btn.onClick.AddListener(delegate
            {
                EQObject.eqType = (byte)EQTypeEnum.PEQ;
                UpdateEQSliders();
                EnableBands();

                if (eq.lastPEQSliderUsedIdx == -1)
                    eq.lastPEQSliderUsedIdx = 1;

                EnableQFiltersAndSliders(true);

                sendEQTypeToDSP((byte)EQTypeEnum.PEQ, channel.chNumber);
            });

            // The 14-band layout uses the main sliders with IsBandEnabled hiding the unused ones,
            // so the Q controls are hidden.
            bands14Btn.onClick.AddListener(delegate
            {
                EQObject.eqType = (byte)EQTypeEnum.Simple;
                UpdateEQSliders();
                EnableBands();
                EnableQFiltersAndSliders(false);

                sendEQTypeToDSP((byte)EQTypeEnum.Simple, channel.chNumber);
            });

            bands30Btn.onClick.AddListener(delegate
            {
                EQObject.eqType = (byte)EQTypeEnum.ISO;
                UpdateEQSliders();
                EnableBands();
                EnableQFiltersAndSliders(false);

                sendEQTypeToDSP((byte)EQTypeEnum.ISO, channel.chNumber);
            });
        }

        // Editing only the odd side: later reads and writes use the left lists, and one band is
        // resent (PEQ slider 1 or EQ band 0) so the hardware receives the new link state.
        if (oddEQBtn != null)
        {
            oddEQBtn.onClick.AddListener(delegate
            {
                channel.EQLinkState = (byte)LinkStateEnum.LEFT;
                Persister.instance.memParamChanged = true;
                UpdateEQSliders();
                if (EQObject.eqType == (byte)EQTypeEnum.PEQ) sendPEQBandToDSP(1); else sendEQBandToDSP(0);
            });

            linkEQBtn.onClick.AddListener(delegate
            {
                // Linking first asks whether to copy from the currently edited side; the copy and
                // the switch to SUMMED happen in yesBtnEnquireLinkedEQMessage. If the state is
                // already SUMMED no prompt appears.
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT)
                {
                    enquireLinkedEQMessage.Show(
                        JsonController.GetText(TextID.copy_settings_odd_channel, "Would you like to copy settings from the odd channel? Also the lowest odd/even output level will be assigned to the stereo level."),
                        JsonController.GetText(TextID.no, "No"),
                        JsonController.GetText(TextID.yes, "Yes")
                    );
                }

                if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
                {

                    enquireLinkedEQMessage.Show(
                        JsonController.GetText(TextID.copy_settings_even_channel, "Would you like to copy settings from the even channel? Also the lowest odd/even output level will be assigned to the stereo level."),
                        JsonController.GetText(TextID.no, "No"),
                        JsonController.GetText(TextID.yes, "Yes")
                    );
                }
            });

            // Same as the odd button, but selects the right lists.
            evenEQBtn.onClick.AddListener(delegate
            {
                channel.EQLinkState = (byte)LinkStateEnum.RIGHT;
                Persister.instance.memParamChanged = true;
                UpdateEQSliders();
                if (EQObject.eqType == (byte)EQTypeEnum.PEQ) sendPEQBandToDSP(1); else sendEQBandToDSP(0);
            });
        }

        // Every PEQ slider reports eq.lastPEQSliderUsedIdx, read when the value changes, rather
        // than its own position, so a change is sent for whichever band was last selected.
        foreach (Transform sliderTransform in PEQSlidersContainer)
        {
            Slider slider = sliderTransform.GetComponentInChildren<Slider>();
            if (slider != null)
            {
                slider.onValueChanged.AddListener((float newValue) => SliderChanged(eq.lastPEQSliderUsedIdx, true));                                                                              
            }
            
        }

        if (tapToExpand != null)
        {
            tapToExpand.text = JsonController.GetText(TextID.tap_to_expand, "Tap to expand");
        }

        if (dB_Text != null)
        {
            dB_Text.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Order each frame: keyboard gain and Q edits, the timed UI and model refresh, Draw EQ
    /// painting, button visibility and colours, input-field commits, then the focus snapshot used
    /// next frame.
    /// </summary>
    void Update()
    {
        // Nothing can be drawn or edited until Initialize has supplied the channel and EQ object.
        if (channel == null || eq == null)
            return;

        bool vsb = false;

        if (Persister.instance != null)
            vsb = Persister.instance._isSelectedOutVerticalScrollBar;

        // Keyboard edits are ignored while the output scroll bar owns the selection.
        if (_isEQSelected && !vsb)
        {
            float newValue = 0f;

            // Each Up press adds 0.5 dB to the selected band, capped at cMaxEQGain; SUMMED edits
            // the left list and UpdateValues later copies the slider value to both sides.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                int idx = eq.lastSliderUsedIdx;
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    newValue = channel.EQValuesLeft[idx];
                    newValue += 0.5f;
                    if (newValue > StaticVars.cMaxEQGain) newValue = StaticVars.cMaxEQGain;
                    channel.EQValuesLeft[idx] = newValue;
                }
                else
                {
                    newValue = channel.EQValuesRight[idx];
                    newValue += 0.5f;
                    if (newValue > StaticVars.cMaxEQGain) newValue = StaticVars.cMaxEQGain;
                    channel.EQValuesRight[idx] = newValue;
                }
                // Setting the slider also raises its value-changed listener, which sends the band
                // to the hardware unless Draw EQ is on.
                sliders[idx].value = newValue;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                int idx = eq.lastSliderUsedIdx;
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    newValue = channel.EQValuesLeft[idx];
                    newValue -= 0.5f;
                    if (newValue < StaticVars.cMinEQGain) newValue = StaticVars.cMinEQGain;
                    channel.EQValuesLeft[idx] = newValue;
                }
                else
                {
                    newValue = channel.EQValuesRight[idx];
                    newValue -= 0.5f;
                    if (newValue < StaticVars.cMinEQGain) newValue = StaticVars.cMinEQGain;
                    channel.EQValuesRight[idx] = newValue;
                }
                sliders[idx].value = newValue;
            }
        }

        // PEQ keyboard edits are blocked during slider or bubble drags so they do not fight the
        // pointer.
        if (_isPEQSelected && !_movingPEQSlider && !_movingQbubble && !vsb)
        {
            float newValue = 0f;

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                int idx = eq.lastPEQSliderUsedIdx;
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    // The slider index is mapped to the 0–9 PEQ list index, e.g. slider 4 edits
                    // element 1.
                    newValue = channel.PEQValuesLeft[GetPEQValuesIdx(idx)];
                    newValue += 0.5f;
                    if (newValue > StaticVars.cMaxEQGain) newValue = StaticVars.cMaxEQGain;
                    channel.PEQValuesLeft[GetPEQValuesIdx(idx)] = newValue;
                }
                else
                {
                    newValue = channel.PEQValuesRight[GetPEQValuesIdx(idx)];
                    newValue += 0.5f;
                    if (newValue > StaticVars.cMaxEQGain) newValue = StaticVars.cMaxEQGain;
                    channel.PEQValuesRight[GetPEQValuesIdx(idx)] = newValue;
                }
                PEQsliders[idx].value = newValue;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                int idx = eq.lastPEQSliderUsedIdx;
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    newValue = channel.PEQValuesLeft[GetPEQValuesIdx(idx)];
                    newValue -= 0.5f;
                    if (newValue < StaticVars.cMinEQGain) newValue = StaticVars.cMinEQGain;
                    channel.PEQValuesLeft[GetPEQValuesIdx(idx)] = newValue;
                }
                else
                {
                    newValue = channel.PEQValuesRight[GetPEQValuesIdx(idx)];
                    newValue -= 0.5f;
                    if (newValue < StaticVars.cMinEQGain) newValue = StaticVars.cMinEQGain;
                    channel.PEQValuesRight[GetPEQValuesIdx(idx)] = newValue;
                }
                PEQsliders[idx].value = newValue;
            }
        }

        // Q changes with Left/Right only after a Q slider has been used; the Q edited belongs to
        // the selected PEQ band.
        if (_isQFilterSelected && eq.lastQFilterSliderUsedIdx != -1 && !_movingPEQSlider)
        {
            float newValue = 0f;

            int idx = eq.lastQFilterSliderUsedIdx;
            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                newValue = channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
            }
            else
            {
                newValue = channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
            }

            bool specialSequence;

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                // The key's direction depends on the parity of lastQFilterSliderUsedIdx: for an
                // even index Right lowers Q by 0.5, for an odd index Right raises it, each clamped
                // to cMinQValue..cMaxQValue.
                if (idx % 2 == 0)
                {
                    specialSequence = true;
                    newValue -= 0.5f;
                    if (newValue < StaticVars.cMinQValue)
                        newValue = StaticVars.cMinQValue;
                }
                else
                {
                    specialSequence = false;
                    newValue += 0.5f;
                    if (newValue > StaticVars.cMaxQValue)
                        newValue = StaticVars.cMaxQValue;
                }

                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                }
                else
                {
                    channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                }

                //Previous Band Fix 1 - start
                if (specialSequence)
                {
                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                    else
                    {
                        channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                }
                else
                {
                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                    else
                    {
                        channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                }
                //Previous Band Fix 1 - end
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                if (idx % 2 == 0)
                {
                    specialSequence = true;
                    newValue += 0.5f;
                    if (newValue > StaticVars.cMaxQValue)
                        newValue = StaticVars.cMaxQValue;
                }
                else
                {
                    specialSequence = false;
                    newValue -= 0.5f;
                    if (newValue < StaticVars.cMinQValue)
                        newValue = StaticVars.cMinQValue;
                }

                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                }
                else
                {
                    channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                }

                //Previous Band Fix 2 - start
                if (specialSequence)
                {
                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                    else
                    {
                        channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                }
                else
                {
                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                    else
                    {
                        channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
                    }
                }
                //Previous Band Fix 2 - end
            }
        }

        // Example with slidersUpdateTime 0.05: a 0.12 s frame makes timer 0.12, one pass runs and
        // leaves 0.07, so the next frame runs another pass to catch up.
        timer += Time.deltaTime;
        if (timer > slidersUpdateTime)
        {
            // Handle scaling needs laid-out rect sizes, so it waits for the first timed pass
            // instead of running in Awake.
            if (!handlersResized)
            {
                ResizeSlidersHandlers();
                handlersResized = true;
            }

            if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
            {
                // Pointer-driven frequency and Q drags apply only while Draw EQ is off.
                if (!eq.drawEQEnabled)
                {
                    if (_pointerDownEQSlider)
                    {
                        UpdatePEQFrequency();
                    }

                    if (_pointerDownLeftQbubble)
                    {
                        UpdateQfactor(true);
                    }

                    if (_pointerDownRightQbubble)
                    {
                        UpdateQfactor(false);
                    }
                }
                // After a drag ends the Q controls are re-shown and every PEQ slider is moved back
                // to the x position of its stored frequency.
                if (!_movingPEQSlider && !_movingQbubble)
                {
                    EnableQFiltersAndSliders(true);
                    setPEQFrequencySliderPosition();
                }
            }
            else
            {
                EnableQFiltersAndSliders(false);
            }

            // The curve is frozen during drags; UpdateValues still runs so slider values reach the
            // channel.
            if (!_movingPEQSlider && !_movingQbubble) UpdateCurve();
            UpdateValues();

            if (!_movingPEQSlider && !_movingQbubble) EnableBands();

            // Subtracting rather than zeroing keeps the leftover time for the next interval.
            timer -= slidersUpdateTime;
        }

        //Handle looked up Draw EQ Curve magnitudes
        if (EQObject.eqType != (byte)EQTypeEnum.PEQ && _pointerDownOnDrawEQArea && DrawEQArea != null)
        {
            //Calculate Boundaries
            RectTransform myRT = DrawEQArea.GetComponent<RectTransform>();
            // Vertical pointer offset from the area's transform position, doubled and divided by
            // the area height, so an offset of half the height gives yPos 1 and a gain of 12.
            float height = myRT.rect.height;
            float xPos = Input.mousePosition.x;
            float yPos = 2 * (Input.mousePosition.y - DrawEQArea.transform.position.y) / height;

            // Each slider owns a column one-thirtieth of the area wide starting at its own x
            // position.
            float width = myRT.rect.width / 30;
            int idx = 0;
            // In the 14-band layout the walk starts at slider 1, otherwise at 0.
            if (EQObject.eqType == (byte)EQTypeEnum.PEQ || EQObject.eqType == (byte)EQTypeEnum.Simple)
                idx = 1;

            // GetComponentsInChildren skips inactive sliders, so the idx sequence below has to
            // step through exactly the enabled bands, matching IsBandEnabled.
            foreach (Slider slider in SlidersContainer.GetComponentsInChildren<Slider>())
            {
                float leftLimit = slider.transform.position.x;
                float rightLimit = slider.transform.position.x + width;
                if (xPos > leftLimit && xPos < rightLimit && IsBandEnabled(idx))
                {
                    // Assigning the value raises the slider listener; since Draw EQ is on it does
                    // not send, and the bulk send in UpdateValues carries the change.
                    sliders[idx].value = 12 * yPos;
                }

                if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
                    idx += 3;
                else if (EQObject.eqType == (byte)EQTypeEnum.Simple)
                {
                    // 14-band stepping: 1, 2 … 7, then 10, 13 … 28, the same set IsBandEnabled
                    // accepts.
                    if (idx < 7)
                        idx += 1;
                    else
                        idx += 3;
                }
                else
                    idx += 1;
            }
        }

        //Enable/Disable Draw EQ button
        if (EQObject.eqType != (byte)EQTypeEnum.PEQ && DrawEQArea != null)
        {
            // The painting overlay follows the Draw EQ toggle in the non-PEQ layouts.
            if (eq.drawEQEnabled)
            {
                DrawEQArea.gameObject.SetActive(true);
            }
            else
            {
                DrawEQArea.gameObject.SetActive(false);
            }
        }

        //Enable/Disable Auto EQ button
        if (EQObject.eqType != (byte)EQTypeEnum.PEQ && autoEQBtn != null)
        {
            // Auto EQ is only offered and advanced while the hardware is reported alive; if it
            // drops mid-run, the step sequence pauses until it returns.
            if (Persister.instance.hardwareIsAlive)
            {
                autoEQBtn.gameObject.SetActive(true);

                if (_runAutoEQ)
                {
                    processAutoEQ();
                }
            }
            else
            {
                autoEQBtn.gameObject.SetActive(false);
            }
            // The button colour reflects the request flag, which stays on for the whole run.
            autoEQBtn.image.color = eq.autoEQOn ? StaticVars.UI_BLUE : Color.black;
        }

        if (!_movingPEQSlider && !_movingQbubble)
        {
            //Change color of Draw EQ button
            if (drawEQBtn != null) drawEQBtn.image.color = eq.drawEQEnabled ? StaticVars.UI_BLUE : Color.black;

            //Change color of Bypass button
            bypassBtn.image.color = channel.EQBypass ? StaticVars.UI_BLUE : Color.black;

            //Change color of Bands buttons
            if (bands10Btn != null)
            {
                bands10Btn.image.color = EQObject.eqType == (byte)EQTypeEnum.PEQ ? StaticVars.UI_BLUE : Color.black;
                bands14Btn.image.color = EQObject.eqType == (byte)EQTypeEnum.Simple ? StaticVars.UI_BLUE : Color.black;
                bands30Btn.image.color = EQObject.eqType == (byte)EQTypeEnum.ISO ? StaticVars.UI_BLUE : Color.black;
            }
        }
            
        //Change color of Odd Even Link buttons
        if (oddEQBtn != null && !_movingPEQSlider && !_movingQbubble)
        {
            // Stereo channels get odd/even/link buttons labelled from the channel number, e.g.
            // chNumber 2 shows 5, 5-6 and 6; mono channels hide them.
            if (!channel.isChMono)
            {
                oddEQBtn.gameObject.SetActive(true);
                linkEQBtn.gameObject.SetActive(true);
                evenEQBtn.gameObject.SetActive(true);

                oddEQBtn.GetComponentInChildren<Text>().text = (2 * channel.chNumber + 1).ToString();
                linkEQBtn.GetComponentInChildren<Text>().text = (2 * channel.chNumber + 1).ToString() + "-" + (2 * channel.chNumber + 2).ToString();
                evenEQBtn.GetComponentInChildren<Text>().text = (2 * channel.chNumber + 2).ToString();

                oddEQBtn.image.color = channel.EQLinkState == (byte)LinkStateEnum.LEFT ? StaticVars.UI_BLUE : Color.black;
                linkEQBtn.image.color = channel.EQLinkState == (byte)LinkStateEnum.SUMMED ? StaticVars.UI_BLUE : Color.black;
                evenEQBtn.image.color = channel.EQLinkState == (byte)LinkStateEnum.RIGHT ? StaticVars.UI_BLUE : Color.black;
            }
            else
            {
                oddEQBtn.gameObject.SetActive(false);
                linkEQBtn.gameObject.SetActive(false);
                evenEQBtn.gameObject.SetActive(false);
            }
        }
        
        //Handle InputText Q and Freq
        if (!_movingPEQSlider && !_movingQbubble)
        {
            try
            {
                //Handle InputText Q
                if (!QFilterText.isFocused && QFilterTextWasFocused)
                {
                    // Runs on the frame the Q field loses focus; text that float.Parse rejects,
                    // such as a value still carrying the "Q" suffix, throws into the catch below
                    // and only logs, leaving Q unchanged.
                    float newVal = float.Parse(QFilterText.text);
                    if (newVal < StaticVars.cMinQValue)
                        newVal = StaticVars.cMinQValue;
                    else if (newVal > StaticVars.cMaxQValue)
                        newVal = StaticVars.cMaxQValue;

                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newVal;
                    }
                    else
                    {
                        channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newVal;
                    }
                    UpdateQFilterUIElements();
                    // The Q is sent without waiting for an acknowledgment of the previous command.
                    sendQFilterToDSP(eq.lastPEQSliderUsedIdx, false);
                }

                //Handle InputText Freq
                if (!FrequencyInputText.isFocused && FrequencyInputTextWasFocused)
                {
                    // Same focus-loss commit for the frequency field; the value is clamped to
                    // cEQMinFreq..cEQMaxFreq before it is stored.
                    float newFreq = float.Parse(FrequencyInputText.text);
                    if (newFreq < StaticVars.cEQMinFreq)
                        newFreq = StaticVars.cEQMinFreq;
                    else if (newFreq > StaticVars.cEQMaxFreq)
                        newFreq = StaticVars.cEQMaxFreq;

                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.PEQFrequencyLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newFreq;
                    }
                    else
                    {
                        channel.PEQFrequencyRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newFreq;
                    }

                    //Update text

                    string freqText;

                    // Display rule: 1500 becomes "1.5kHz", 250 becomes "250.0Hz".
                    if (newFreq >= 1000)
                    {
                        newFreq = (newFreq / 1000);
                        freqText = newFreq.ToString("0.0") + "kHz";
                    }
                    else
                        freqText = newFreq.ToString("0.0") + "Hz";

                    FrequencyInputText.text = freqText;

                    // The stored frequency, not the formatted text, is what gets sent.
                    sendPEQFreqToDSP(eq.lastPEQSliderUsedIdx);
                }

            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        // The snapshot is taken last so the next frame can see a focused-to-unfocused transition.
        if (ViewSelectorPanel.currentView == ViewSelectorPanel.ActiveView.Output || isEQExpandedPopup)
        {
            QFilterTextWasFocused = QFilterText.isFocused;
            FrequencyInputTextWasFocused = FrequencyInputText.isFocused;
        }
    }

    /// <summary>
    /// Sends one flat command when the hardware is alive, then zeroes the main and PEQ sliders and
    /// the model for the edited side or both sides when SUMMED.
    /// </summary>
    private void yesBtnflatEQMessage()
    {
        if (Persister.instance.hardwareIsAlive)
        {
            Persister.instance.memParamChanged = true;
            MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f, false);
            sendSetEQFlatToDSP(); //send everything in one packet
        }

        if (channel != null)
        {
            // PEQsliders is indexed up to cMaxNumEQBands here, so it needs at least that many
            // children.
            for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
            {
                //update sliders
                sliders[i].value = 0;
                // Zeroing sliders raises their listeners too, so unless Draw EQ is on each main
                // band change is also sent individually.
                PEQsliders[i].value = 0;

                //update datamodel
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT)
                {
                    channel.EQValuesLeft[i] = 0;
                }
                else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
                {
                    channel.EQValuesRight[i] = 0;
                }
                else if (channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    channel.EQValuesLeft[i] = 0;
                    channel.EQValuesRight[i] = 0;
                }
            }


            // In PEQ mode the frequencies and Q are reset as well; gain lists for the main bands
            // are zeroed in every mode.
            if(EQObject.eqType == (byte)EQTypeEnum.PEQ)
            {
                for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++)
                {
                    //update datamodel
                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT)
                    {
                        channel.PEQFrequencyLeft[i] = (float)ISOPEQBands[i];
                        channel.QValuesLeft[i] = 2.87f;
                        channel.PEQValuesLeft[i] = 0;
                    }
                    else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
                    {
                        channel.PEQFrequencyRight[i] = (float)ISOPEQBands[i];
                        channel.QValuesRight[i] = 2.87f;
                        channel.PEQValuesRight[i] = 0;
                    }
                    else if (channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.PEQFrequencyLeft[i] = (float)ISOPEQBands[i];
                        channel.PEQFrequencyRight[i] = (float)ISOPEQBands[i];
                        channel.QValuesLeft[i] = 2.87f;
                        channel.QValuesRight[i] = 2.87f;
                        channel.PEQValuesLeft[i] = 0;
                        channel.PEQValuesRight[i] = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepting keeps the new gains and only restores the Auto EQ box's button handlers.
    /// </summary>
    void yesBtnAcceptAutoEQMessage()
    {
        autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
        autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);
    }

    /// <summary>
    /// Rejecting restores the handlers, writes the saved left gains to both sides, sends them all
    /// at once and reloads the sliders.
    /// </summary>
    void noBtnAcceptAutoEQMessage()
    {
        autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
        autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);

        //Undo all changes
        for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
        {
            channel.EQValuesLeft[i] = _prevEQValues[i];
            channel.EQValuesRight[i] = _prevEQValues[i];
        }

        //Update values
        sendEQAllBandsToDSP();
        MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f, false);
        UpdateEQSliders();
    }

    /// <summary>
    /// Copies the currently edited side's main gains, PEQ gains, frequencies, Q and mute to the
    /// other side, then sets both output levels to the lower one and switches to SUMMED.
    /// </summary>
    void yesBtnEnquireLinkedEQMessage()
    {
        Persister.instance.memParamChanged = true;

        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT)
        {
            //Even channels settings : take same settings of the odd channels.
            for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
            {
                channel.EQValuesRight[i] =  channel.EQValuesLeft[i];
            }

            for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++)
            {
                channel.PEQValuesRight[i] = channel.PEQValuesLeft[i];
                channel.PEQFrequencyRight[i] = channel.PEQFrequencyLeft[i];
                channel.QValuesRight[i] = channel.QValuesLeft[i];

                UpdateQFilterUIElements();
            }

            channel.muteOnRight = channel.muteOnLeft;
        }
        else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
        {
            //Odd channels settings : take same settings of the even channels
            for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
            {
                channel.EQValuesLeft[i] = channel.EQValuesRight[i];
            }

            for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++)
            {
                channel.PEQValuesLeft[i] = channel.PEQValuesRight[i];
                channel.PEQFrequencyLeft[i] = channel.PEQFrequencyRight[i];
                channel.QValuesLeft[i] = channel.QValuesRight[i];

                UpdateQFilterUIElements();
            }

            channel.muteOnLeft = channel.muteOnRight;
        }

        // Example: left -3, right -6 gives both -6; equal levels are left alone.
        if(channel.levelLeft < channel.levelRight)
        {
            channel.levelRight = channel.levelLeft;
        }
        else if (channel.levelRight < channel.levelLeft)
        {
            channel.levelLeft = channel.levelRight;
        }

        SummingModifier.updateLevelSliders = true;

        // UpdateEQSliders runs after the switch so the sliders show the left lists, which SUMMED
        // mode edits.
        channel.EQLinkState = (byte)LinkStateEnum.SUMMED;

        UpdateEQSliders();

        // The four hardware updates are sent by a coroutine so they are spread out rather than
        // sent in one frame.
        StartCoroutine("sendEQLinkedDataToDSPs");
    }

    /// <summary>
    /// Sends level, mute, main gains and PEQ gains in that order, waiting 0.2 s after each, so the
    /// last send happens 0.6 s after the first.
    /// </summary>
    IEnumerator sendEQLinkedDataToDSPs()
    {
        for (int i = 0; i < 4; i++)
        {
            if (i == 0)
            {
                //Update output level
                SummingModifier.sendOutputLevelToDSPs(channel.chNumber, channel.levelLeft, channel.levelRight);
            }
            else if (i == 1)
            {
                //Update output mute
                SummingModifier.sendOutputMuteToDSP(channel.chNumber, channel.muteOnLeft, channel.muteOnRight);
            }
            else if (i == 2)
            {
                //Update 30-ch EQ
                sendEQAllBandsToDSP(channel.chNumber, channel.EQValuesLeft, (byte)LinkStateEnum.SUMMED);
            }
            else if (i == 3)
            {
                //Update 10-ch PEQ
                sendPEQAllBandsToDSP(channel.chNumber, channel.PEQValuesLeft, (byte)LinkStateEnum.SUMMED);
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Resets sampling state, saves the current left gains for a possible undo, and turns the
    /// question box into a progress notice with no button handlers.
    /// </summary>
    void yesBtnAutoEQMessage()
    {
        _runAutoEQ = true;
        _autoEQAborted = false;

        //Init timeout
        _autoEQSamplingTime = 0;
        _autoEQStateMachine = _numRTASamples = 0;
        _autoEQStateMachineTimeout = 0f;

        // The loop bound is fixed at 30, so both arrays must hold at least 30 elements.
        for (int i = 0; i < 30; i++)
        {
            _outputRTAAverage[i] = 0;

            _prevEQValues[i] = channel.EQValuesLeft[i];
        }

        autoEQMessage.setRightBtnDelegate(null);
        autoEQMessage.setLeftBtnDelegate(null);
        autoEQMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
    }

    void noBtnAutoEQMessage()
    {
        eq.autoEQOn = false;
    }

    /// <summary>
    /// One step per call; each step sets a delay that the guard below counts down across frames
    /// before the next step runs.
    /// </summary>
    void processAutoEQ()
    {
        // While sampling is running the delay is ignored so every frame adds an RTA reading.
        if (_autoEQStateMachineTimeout > 0 && !_autoEQSamplingRunning)
        {
            _autoEQStateMachineTimeout -= Time.deltaTime;
            return;
        }

        switch (_autoEQStateMachine)
        {
            case 0:

                // Step 0 bypasses AccuBass unless the channel already has it bypassed; step 7
                // reverses it with the same check.
                if(!channel.accubassBypassOn)
                    AccuBassModifier.sendAccubassBypassToDSPs(channel.chNumber, true);

                _autoEQStateMachineTimeout = 1.0f;

                _autoEQStateMachine++;

                break;
            // Step 1 forces the 30-band ISO layout on the hardware and in the UI, then waits 2 s.
            case 1:

                //Set 30 bands mode
                sendEQTypeToDSP((byte)EQTypeEnum.ISO, channel.chNumber);
                EQObject.eqType = (byte)EQTypeEnum.ISO;
                EnableBands();

                _autoEQStateMachineTimeout = 2.0f;

                _autoEQStateMachine++;

                break;
            case 2:

                //Set linked mode
                channel.EQLinkState = (byte)LinkStateEnum.SUMMED;

                sendEQAllBandsToDSP();

                //Update 10-ch PEQ
                StartCoroutine("sendPEQAllBandsGainToDSPs");

                _autoEQStateMachineTimeout = 2.0f;

                _autoEQStateMachine++;

                break;
            case 3:

                // Step 3 sends an RMS time constant setting for the RTA; step 6 sends the stored
                // response time back.
                RTABaseController.sendRTA_RMS_TC_ToDSPs(10, true);

                _autoEQStateMachineTimeout = 0.5f;

                _autoEQStateMachine++;

                break;
            case 4:
                // Step 4 first runs once the 0.5 s delay from step 3 expires; from then on it runs
                // every frame, summing one reading per band.
                _autoEQSamplingRunning = true;

                _autoEQSamplingTime += Time.deltaTime;

                _numRTASamples++;
                for (int i = 0; i < StaticVars.cMaxNumRTABands; i++)
                {
                    _outputRTAAverage[i] += outputRTA.rta.rtaData[i];
                }

                // After more than 2 s of sampling the sums become averages by dividing by the
                // sample count.
                if (_autoEQSamplingTime > 2.0f)
                {
                    bool exitAutoEQ = false;

                    //Calculate average of the RTA inside the xover freqs. (NEW ALGORITHM 12/MARCH/2020)
                    double rtaFrequenciesAverage = 0;
                    double nBandsEnglobed = 0;
                    for (int i = 0; i < 30; i++)
                    {
                        _outputRTAAverage[i] /= _numRTASamples;

                        // RTA band i is matched to ISOBands[2*i], the same mapping the sliders
                        // use.
                        int ISOBandsIdx = i * 2;
                        // Only bands whose frequency lies inside the channel's crossover range
                        // contribute to the reference level.
                        if (ISOBands[ISOBandsIdx] >= channel.xoverLowFreq && ISOBands[ISOBandsIdx] <= channel.xoverHighFreq)
                        {
                            rtaFrequenciesAverage += _outputRTAAverage[i];
                            nBandsEnglobed += 1;
                        }
                    }

                    // With no band inside the crossover range there is no reference, so the run is
                    // aborted with an error box.
                    if(nBandsEnglobed != 0)
                    {
                        rtaFrequenciesAverage /= nBandsEnglobed;
                    }
                    else
                    {
                        autoEQMessage.Hide();
                        errorAutoEQMessage.Show(JsonController.GetText(TextID.no_eq_bands_included, "No EQ bands are included within the XOver freqs.\nPlease change the XOver freqs and try again."), "", JsonController.GetText(TextID.ok, "OK"));
                        exitAutoEQ = true;
                    }

                    if (!exitAutoEQ)
                    {
                        //Update EQ values with average RTA and apply the update to the DSPs
                        for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
                        {
                            float newStdEQVal = 0f;

                            // A zero reference also aborts, and the error box is shown again for
                            // each remaining band in this loop.
                            if (rtaFrequenciesAverage != 0)
                            {
                                // Correction is 20·log10(reference / band average): a band
                                // averaging half the reference gets +6.02 dB, one twice as loud
                                // gets -6.02 dB; a band with zero average gets no change.
                                if (_outputRTAAverage[i] != 0)
                                {
                                    //For (x-y)/(y-x)
                                    newStdEQVal = 20 * (float)Math.Log10(rtaFrequenciesAverage / _outputRTAAverage[i]);
                                }
                                else
                                {
                                    //infinity
                                    newStdEQVal = 0;
                                }
                            }
                            else
                            {
                                autoEQMessage.Hide();
                                errorAutoEQMessage.Show(JsonController.GetText(TextID.error_calculating_auto_eq_values, "There was an error while calculating the Auto EQ values.\n\nPlease check there is audio signal at the input and that pink noise is playing.\n\nAuto EQ process aborted!"), "", JsonController.GetText(TextID.ok, "OK"));
                                exitAutoEQ = true;
                            }

                            if (!exitAutoEQ)
                            {
                                int ISOBandsIdx = i * 2;
                                double ISOBand;
                                float tolerance = 1.4f;

                                ISOBand = ISOBands[ISOBandsIdx];

                                // A band is corrected only if it sits at least a factor of 1.4
                                // inside both crossover edges, e.g. with a 100 Hz low edge a 125
                                // Hz band is skipped (125/1.4 ≈ 89) while 141.5 Hz is corrected.
                                if ((ISOBand / tolerance >= channel.xoverLowFreq && tolerance * ISOBand <= channel.xoverHighFreq))
                                {
                                    channel.EQValuesLeft[i] += newStdEQVal;
                                    channel.EQValuesRight[i] += newStdEQVal;
                                }
                                else
                                {
                                    Debug.Log("Out of freq. >> " + ISOBands[ISOBandsIdx]);
                                }

                                //Cap to +-12 dB
                                if (channel.EQValuesLeft[i] > StaticVars.cMaxEQGain)
                                {
                                    channel.EQValuesLeft[i] = StaticVars.cMaxEQGain;
                                    channel.EQValuesRight[i] = StaticVars.cMaxEQGain;
                                }
                                else if (channel.EQValuesLeft[i] < StaticVars.cMinEQGain)
                                {
                                    channel.EQValuesLeft[i] = StaticVars.cMinEQGain;
                                    channel.EQValuesRight[i] = StaticVars.cMinEQGain;
                                }

                                // The slider refresh runs inside the band loop, so it happens once
                                // per band.
                                MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f, false);
                                UpdateEQSliders();
                            }
                        }
                    }

                    // On success the next step, after 1 s, sends all corrected gains.
                    if (!exitAutoEQ)
                    {
                        _autoEQSamplingRunning = false;
                        _autoEQSamplingTime = 0;

                        _autoEQStateMachineTimeout = 1.0f;

                        _autoEQStateMachine++;
                    }
                    else
                    {
                        //Aborted: restore response time and bass bypass (steps 6 and 7), then finish without asking
                        eq.autoEQOn = false;
                        _autoEQAborted = true;
                        _autoEQSamplingRunning = false;

                        _autoEQStateMachineTimeout = 0.5f;

                        _autoEQStateMachine = 6;
                    }
                }

                break;
            // Step 5 sends the corrected main gains and, 0.2 s later, the PEQ gains, then waits
            // 2.5 s before restoring the RTA settings.
            case 5:

                //Update 30-ch EQ
                sendEQAllBandsToDSP();

                //Update 10-ch PEQ
                StartCoroutine("sendPEQAllBandsGainToDSPs");

                _autoEQStateMachineTimeout = 2.5f;

                _autoEQStateMachine++;

                break;
            case 6:

                //Return to original response time
                RTABaseController.sendRTAResponseTimeToHardware(true);

                _autoEQStateMachineTimeout = 0.5f;

                _autoEQStateMachine++;

                break;
            case 7:

                if(!channel.accubassBypassOn)
                    AccuBassModifier.sendAccubassBypassToDSPs(channel.chNumber, false);

                _autoEQStateMachineTimeout = 0.1f;

                _autoEQStateMachine++;

                break;
            // Step 8 ends the run and asks whether to keep the new gains, unless the run was
            // aborted.
            case 8:

                //Finish
                eq.autoEQOn = false;
                autoEQMessage.Hide();
                _runAutoEQ = false;

                if (!_autoEQAborted)
                    acceptAutoEQMessage.Show(JsonController.GetText(TextID.accept_eq_settings, "Do you accept the new EQ settings?"),
                                           JsonController.GetText(TextID.no, "No"),
                                           JsonController.GetText(TextID.yes, "Yes"));
                break;
        }
    }

    /// <summary>
    /// Click only records the band: PEQ clicks refresh the Q readout for it, other layouts set the
    /// main slider index.
    /// </summary>
    public void sliderEQOnClick(int bandIdx)
    {
        if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
        {
            eq.lastPEQSliderUsedIdx = bandIdx;
            UpdateQFilterUIElements();
        }
        else
        {
            eq.lastSliderUsedIdx = bandIdx;
        }
    }

    /// <summary>
    /// Selecting a PEQ slider returns early, so the navigation override below applies only to main
    /// sliders.
    /// </summary>
    public void sliderEQOnSelect(int bandIdx)
    {
        if (Persister.instance != null)
            Persister.instance._isSelectedOutVerticalScrollBar = false;

        if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
        {
            eq.lastPEQSliderUsedIdx = bandIdx;
            _isEQSelected = false;
            _isPEQSelected = true;
            return;
        }
        else
        {
            eq.lastSliderUsedIdx = bandIdx;
            _isEQSelected = true;
            _isPEQSelected = false;
        }

        // In the 14-band layout sliders 26 and 27 are hidden, so from slider 28 Left goes straight
        // to 25 and Right stays on 28; other layouts use automatic navigation.
        if (bandIdx == 28) //The last one
        {
            Navigation customNav = new Navigation();

            Slider slider = sliders[bandIdx].GetComponent<Slider>();

            if (EQObject.eqType == (byte)EQTypeEnum.Simple)
            {
                customNav.mode = Navigation.Mode.Explicit;
                customNav.selectOnLeft = sliders[25].gameObject.GetComponent<Slider>();
                customNav.selectOnRight = sliders[28].gameObject.GetComponent<Slider>();
            }
            else
            {
                customNav.mode = Navigation.Mode.Automatic; 
            }

            slider.navigation = customNav;
        } 
    }

    /// <summary>
    /// A deselect caused by Left or Right this frame keeps the selection, since arrow navigation
    /// moves between sliders rather than leaving the EQ.
    /// </summary>
    public void sliderEQOnDeselect()
    {
        bool leftKeyDown = Input.GetKeyDown(KeyCode.LeftArrow);
        bool rightKeyDown = Input.GetKeyDown(KeyCode.RightArrow);

        if (!rightKeyDown && !leftKeyDown)
        {
            _isEQSelected = false;
            _isPEQSelected = false;

            dB_Text.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts a possible frequency drag; UpdatePEQFrequency checks each timed pass whether the
    /// pointer began close enough to the selected slider.
    /// </summary>
    public void sliderEQPointerDown()
    {
        _pointerDownEQSlider = true;
    }

    public void leftQbubblePointerDown()
    {
        _pointerDownLeftQbubble = true;
    }

    /// <summary>
    /// Releasing a bubble ends the drag and commits the resulting Q.
    /// </summary>
    public void leftQbubblePointerUp()
    {
        _pointerDownLeftQbubble = false;
        calcQfactorMovingBubbles();
    }

    public void rightQbubblePointerDown()
    {
        _pointerDownRightQbubble = true;
    }

    public void rightQbubblePointerUp()
    {
        _pointerDownRightQbubble = false;
        calcQfactorMovingBubbles();
    }

    /// <summary>
    /// Arms Draw EQ painting and the throttled bulk sends in UpdateValues.
    /// </summary>
    public void PointerDownOnDrawEQArea()
    {
        _pointerDownOnDrawEQArea = true;
        _sendingDrawEQToHW = true;
    }

    public void PointerUpOnDrawEQArea()
    {
        _pointerDownOnDrawEQArea = false;
    }

    /// <summary>
    /// Runs only if a bubble drag actually started; without movement Q is unchanged, but the flag
    /// is cleared and the current Q is resent either way.
    /// </summary>
    void calcQfactorMovingBubbles()
    {
        if (EQObject.eqType == (byte)EQTypeEnum.PEQ && _movingQbubble)
        {
            if (_startQbubblePointerLocationX != _moveQbubblePointerLocationX)
            {
                // The dragged bubble's x is turned back into a frequency on the curve's grid.
                double cutoffFrequency = calcFrequencyFromPosition(_moveQbubblePointerLocationX);
                double fcenter;

                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    fcenter = channel.PEQFrequencyLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
                }
                else
                {
                    fcenter = channel.PEQFrequencyRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
                }

                //The other cutoff frequency is symmetric around the center frequency (geometric mean)
                double otherCutoffFrequency = Math.Pow(fcenter, 2) / cutoffFrequency;
                double Q;

                // The other edge is fc²/cutoff, and Q is fc over the gap: with fc 1000 and the
                // bubble at 618 Hz the other edge is about 1618 Hz and Q = 1000/1000 = 1.
                if (otherCutoffFrequency > cutoffFrequency)
                    Q = fcenter / (otherCutoffFrequency - cutoffFrequency);
                else
                    Q = fcenter / (cutoffFrequency - otherCutoffFrequency);

                if (Q < StaticVars.cMinQValue)
                    Q = StaticVars.cMinQValue;
                else if (Q > StaticVars.cMaxQValue)
                    Q = StaticVars.cMaxQValue;

                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = (float)Q;
                }
                else
                {
                    channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = (float)Q;
                }
            }

            _movingQbubble = false;
            UpdateQFilterUIElements();
            sendQFilterToDSP(eq.lastPEQSliderUsedIdx, false);
        }
    }

    /// <summary>
    /// Decides which slider indices are visible: PEQ allows 1, 4 … 28 (10 bands), the 14-band
    /// layout 1–7 plus 10, 13 … 28, and ISO every index.
    /// </summary>
    public static bool IsBandEnabled(int bandId)
    {
        bool ret = false;

        switch (EQObject.eqType)
        {
            case (byte)EQTypeEnum.PEQ:
                if (bandId == 1 || bandId == 4 || bandId == 7 || bandId == 10 || bandId == 13 ||
                    bandId == 16 || bandId == 19 || bandId == 22 || bandId == 25 || bandId == 28)
                    ret = true;
                break;
            case (byte)EQTypeEnum.Simple:
                if ((bandId >= 1 && bandId <= 7) || bandId == 10 || bandId == 13 ||
                    bandId == 16 || bandId == 19 || bandId == 22 || bandId == 25 || bandId == 28)
                    ret = true;
                break;
            default: //ISO
                ret = true;
                break;
        }

        return ret;
    }

    /// <summary>
    /// Reads every child once in order; a child without a Slider adds a null entry so indices still
    /// match child positions.
    /// </summary>
    void GetSliders()
    {
        foreach (Transform sliderTransform in SlidersContainer)
        {
            sliders.Add(sliderTransform.GetComponentInChildren<Slider>());
        }
    }

    void GetPEQSliders()
    {
        foreach (Transform sliderTransform in PEQSlidersContainer)
        {
            PEQsliders.Add(sliderTransform.GetComponentInChildren<Slider>());
        }
    }

    /// <summary>
    /// Scales each handle so its height matches its width on screen and registers the main slider
    /// change listeners; it must run only once.
    /// </summary>
    void ResizeSlidersHandlers()
    {
        int idx = 0;

        foreach (Transform sliderTransform in SlidersContainer)
        {
            Slider slider = sliderTransform.GetComponentInChildren<Slider>();
            if (slider != null)
            {
                // The scale comes from the first slider: a 20×40 handle at x scale 1 gets y scale
                // 0.5, and every handle then uses that.
                if (originalHandleScale == Vector3.zero)
                {
                    float fixedWidth = slider.handleRect.rect.width;
                    float fixedHeight = slider.handleRect.rect.height;
                    float ratio = fixedWidth / fixedHeight;
                    Vector3 localScale = slider.handleRect.localScale;
                    localScale.y = localScale.x * ratio;
                    originalHandleScale = localScale;
                }

                slider.handleRect.localScale = originalHandleScale;

                // Copying idx gives each lambda its own band number; capturing idx itself would
                // leave every listener with the final count.
                int tmpIdx = idx;

                slider.onValueChanged.AddListener((float newValue) => SliderChanged(tmpIdx, false));

                idx++;
            }
        }

        foreach (Transform sliderTransform in PEQSlidersContainer)
        {
            Slider slider = sliderTransform.GetComponentInChildren<Slider>();
            if (slider != null)
            {
                if (originalHandleScale == Vector3.zero)
                {
                    float fixedWidth = slider.handleRect.rect.width;
                    float fixedHeight = slider.handleRect.rect.height;
                    float ratio = fixedWidth / fixedHeight;
                    Vector3 localScale = slider.handleRect.localScale;
                    localScale.y = localScale.x * ratio;
                    originalHandleScale = localScale;
                }

                slider.handleRect.localScale = originalHandleScale;
            }
        }
    }

    /// <summary>
    /// Records which slider changed; sends are skipped while Draw EQ is on, and for PEQ also during
    /// slider or bubble drags, because those paths send separately.
    /// </summary>
    void SliderChanged(int idx, bool wasCallFromPEQ)
    {
        if (wasCallFromPEQ)
        {
            eq.lastPEQSliderUsedIdx = idx;
            if (idx != -1 && !eq.drawEQEnabled && !_movingPEQSlider && !_movingQbubble)
            {
                sendPEQBandToDSP(idx); //iterate eqs
            }
        }
        else
        {
            eq.lastSliderUsedIdx = idx;
            if (idx != -1 && !eq.drawEQEnabled)
            {
                sendEQBandToDSP(idx); //iterate eqs
            }
        }
    }

    /// <summary>
    /// Model-to-slider copy; each changed slider value raises its listener, so a refresh can also
    /// send bands to the hardware.
    /// </summary>
    void UpdateEQSliders()
    {
        for (int i = 0; i < sliders.Count; i++)
        {
            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                // An empty list leaves the sliders untouched; otherwise the list needs one entry
                // per slider.
                if (channel.EQValuesLeft.Count > 0)
                    sliders[i].value = channel.EQValuesLeft[i];
            }
            else
            {
                if (channel.EQValuesRight.Count > 0)
                    sliders[i].value = channel.EQValuesRight[i];
            }
        }

        // PEQ sliders with no band (GetPEQValuesIdx returns -1) are set to 0.
        for (int a = 0; a < PEQsliders.Count; a++)
        {
            if (GetPEQValuesIdx(a) != -1)
            {
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    if (channel.PEQValuesLeft.Count > 0)
                        PEQsliders[a].value = channel.PEQValuesLeft[GetPEQValuesIdx(a)];
                }
                else
                {
                    if (channel.PEQValuesRight.Count > 0)
                        PEQsliders[a].value = channel.PEQValuesRight[GetPEQValuesIdx(a)];
                }
            }
            else
            {
                PEQsliders[a].value = 0;
            }
        }
    }

    /// <summary>
    /// Greys and disables the Q field and slider while the EQ is bypassed, then shows the selected
    /// band's Q rounded to two places, e.g. 2.8712 becomes "2.87Q".
    /// </summary>
    void UpdateQFilterUIElements()
    {
        QFilterText.interactable = !channel.EQBypass;
        if (!QFilterText.interactable)
        {
            QFilterText.image.color = Color.gray;
        }
        else
        {
            QFilterText.image.color = Color.black;
        }

        QFilterSlider.interactable = !channel.EQBypass;

        if (eq.lastPEQSliderUsedIdx != -1)
        {
            float tmpQValue = 0;
            if(channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                tmpQValue = channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
            }
            else
            {
                tmpQValue = channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
            }

            QFilterText.text = Math.Round(tmpQValue, 2).ToString();
            QFilterText.text += "Q";
            QFilterSlider.value = tmpQValue;
        }
    }

    /// <summary>
    /// Slider-to-model copy run every timed pass: sliders are the source of truth while shown,
    /// writing to the left, right or both lists by link state.
    /// </summary>
    void UpdateValues()
    {
        if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
        {
            for (int i = 0; i < PEQsliders.Count; i++)
            {
                if (GetPEQValuesIdx(i) != -1)
                {
                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT)
                    {
                        channel.PEQValuesLeft[GetPEQValuesIdx(i)] = PEQsliders[i].value;
                    }
                    else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
                    {
                        channel.PEQValuesRight[GetPEQValuesIdx(i)] = PEQsliders[i].value;
                    }
                    else if (channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        float newValue = PEQsliders[i].value;
                        channel.PEQValuesLeft[GetPEQValuesIdx(i)] = newValue;
                        channel.PEQValuesRight[GetPEQValuesIdx(i)] = newValue;
                    }
                }

                // The selected slider's handle is enlarged 1.3 times and, when selected for
                // keyboard input, shows its frequency and gain above the handle.
                if (i == eq.lastPEQSliderUsedIdx)
                {
                    PEQsliders[i].handleRect.localScale = originalHandleScale * 1.3f;
                    //Display dB
                    if (dB_Text != null && _isPEQSelected)
                    {
                        dB_Text.gameObject.SetActive(true);
                        float xPos = PEQsliders[i].transform.position.x;
                        // The label sits one handle width plus 4 units above the handle centre.
                        float yPos = PEQsliders[i].handleRect.position.y + PEQsliders[i].handleRect.rect.width + 4;
                        dB_Text.transform.position = new Vector3(xPos, yPos);

                        double frequency;

                        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                        {
                            frequency = channel.PEQFrequencyLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
                        }
                        else
                        {
                            frequency = channel.PEQFrequencyRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
                        }

                        string freqText;

                        // Frequencies of 1000 Hz and above are shown in kHz with one decimal.
                        if (frequency >= 1000)
                        {
                            frequency = (frequency / 1000);
                            freqText = frequency.ToString("0.0") + "kHz";
                        }
                        else
                            freqText = frequency.ToString("0.0") + "Hz";

                        dB_Text.text = freqText + " / " + PEQsliders[i].value.ToString("0.0");

                        //Update the InputFreq Txt
                        FrequencyInputText.transform.position = new Vector3(PEQsliders[i].transform.position.x, FrequencyInputText.transform.position.y);
                        FrequencyInputText.text = freqText;

                        UpdateQFilterUIElements();
                    }
                    else if (dB_Text != null)
                    {
                        dB_Text.gameObject.SetActive(false);
                    }
                }
                else
                {
                    PEQsliders[i].handleRect.localScale = originalHandleScale;
                }
            }
        }
        else
        {
            // A non-empty list is required before writing; in SUMMED mode each side is checked
            // separately.
            for (int i = 0; i < sliders.Count; i++)
            {
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT && channel.EQValuesLeft.Count > 0)
                {
                    channel.EQValuesLeft[i] = sliders[i].value;
                }
                else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT && channel.EQValuesRight.Count > 0)
                {
                    channel.EQValuesRight[i] = sliders[i].value;
                }
                else if(channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    float newValue = sliders[i].value;

                    if (channel.EQValuesLeft.Count > 0)
                        channel.EQValuesLeft[i] = newValue;
                    if (channel.EQValuesRight.Count > 0)
                        channel.EQValuesRight[i] = newValue;
                }

                if (i == eq.lastSliderUsedIdx)
                {
                    sliders[i].handleRect.localScale = originalHandleScale * 1.3f;

                    //Display dB
                    if (dB_Text != null && _isEQSelected)
                    {
                        dB_Text.gameObject.SetActive(true);
                        float xPos = sliders[i].transform.position.x;
                        float yPos = sliders[i].handleRect.position.y + sliders[i].handleRect.rect.width + 4;
                        dB_Text.transform.position = new Vector3(xPos, yPos);

                        //Sets the band frequencies
                        double frequency;
                        string freqText;
                        int ISOBandsIdx;
                        // Main band i shows ISOBands[2*i], e.g. band 1 shows "31.5Hz".
                        ISOBandsIdx = i * 2;
                        frequency = ISOBands[ISOBandsIdx];
                        if (frequency >= 1000)
                        {
                            frequency = (frequency / 1000);
                            freqText = frequency.ToString("0.0") + "kHz";
                        }
                        else
                            freqText = frequency.ToString("0.0") + "Hz";

                        dB_Text.text = freqText + " / " + sliders[i].value.ToString("0.0");
                    }
                    else if (dB_Text != null)
                    {
                        dB_Text.gameObject.SetActive(false);
                    }
                }
                else
                {
                    sliders[i].handleRect.localScale = originalHandleScale;
                }
            }
        }

        //Send eqs Draw EQ to HW
        if (eq.drawEQEnabled)
        {
            // Draw EQ sends are throttled by adding the frame's deltaTime once per timed pass
            // until the total exceeds 0.15, then one bulk send; after pointer release the next
            // send is the last.
            if (_sendingDrawEQToHW && _drawEQParametersTimeout > 0.15f)
            {
                Debug.Log("Sending Draw EQ data...");
                sendEQAllBandsToDSP();
                _drawEQParametersTimeout = 0;
                if (!_pointerDownOnDrawEQArea)
                {
                    _sendingDrawEQToHW = false;
                }
            }
            else
            {
                _drawEQParametersTimeout += Time.deltaTime;
            }
        }

        //Disable Draw EQ, 30 Bands and Auto EQ on Output Page
        if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
        {
            // In PEQ mode Draw EQ and Auto EQ are turned off and their buttons hidden in the
            // Output view and popup.
            if (ViewSelectorPanel.currentView == ViewSelectorPanel.ActiveView.Output || isEQExpandedPopup)
            {
                drawEQBtn.gameObject.SetActive(false);
                eq.drawEQEnabled = false;

                autoEQBtn.gameObject.SetActive(false);
                eq.autoEQOn = false;
            }    
        }
        else
        {
            // Bypass hides Draw EQ and turns it off so painting cannot change a bypassed EQ.
            if (drawEQBtn != null)
            {
                if (channel.EQBypass)
                {
                    drawEQBtn.gameObject.SetActive(false);
                    eq.drawEQEnabled = false;
                }
                else
                    drawEQBtn.gameObject.SetActive(true);
            }
        }
    }

    /************ POPUP START ************/
    public void Maximize()
    {
        popupPanel.gameObject.SetActive(true);
        popupPanel.ShowEQ(this, outputRTA);
    }
    /************ POPUP END ************/

    void EnableBands()
    {
        // Sets slider visibility from IsBandEnabled and, in PEQ mode with a selected band, moves
        // the Q bubbles to match its frequency and Q.
        if (eq != null)
        {
            if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
            {
                for (int i = 0; i < PEQsliders.Count; i++)
                {
                    PEQsliders[i].gameObject.SetActive(IsBandEnabled(i));
                }

                if (eq.lastPEQSliderUsedIdx != -1)
                    calcCutoffFrequencies();
            }
            else
            {
                for (int i = 0; i < sliders.Count; i++)
                {
                    sliders[i].gameObject.SetActive(IsBandEnabled(i));
                }
            }
        }
    }

    /// <summary>
    /// Bubbles sit at the band edges fc·(ka − kb) and fc·(ka + kb), whose product is fc² and
    /// difference fc/Q; with fc 1000 and Q 1 they land at about 618 and 1618 Hz.
    /// </summary>
    void calcCutoffFrequencies()
    {
        //Convert from dB response to Q response
        double fcenter;
        double Q;

        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
        {
            fcenter = channel.PEQFrequencyLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
            Q = channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
        }
        else
        {
            fcenter = channel.PEQFrequencyRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
            Q = channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)];
        }

        double ka = Math.Sqrt(1 + (1 / (4 * Math.Pow(Q, 2))));
        double kb = 1 / (2 * Q);
        double fLeft = fcenter * (ka - kb);
        double fRight = fcenter * (ka + kb);

        float newXPosition = calcPositionFromFrequency(fLeft);
        LeftQBubble.transform.position = new Vector3(newXPosition, LeftQBubble.transform.position.y);

        newXPosition = calcPositionFromFrequency(fRight);
        RightQBubble.transform.position = new Vector3(newXPosition, RightQBubble.transform.position.y);
    }

    /// <summary>
    /// Shows either the PEQ sliders or the main sliders, never both, and hides a Q bubble that has
    /// reached or passed the curve edge.
    /// </summary>
    void EnableQFiltersAndSliders(bool state)
    {
        //Avoid half-collapsed menu (Dashboard EQ Popup has up-down animations active...)
        if (ViewSelectorPanel.currentView == ViewSelectorPanel.ActiveView.Dashboard && !isEQExpandedPopup)
        {
            // On the collapsed dashboard view the Q controls stay hidden whatever state is
            // requested.
            QFilterSlider.gameObject.SetActive(false);
            QFilterText.gameObject.SetActive(false);
        }
        else
        {
            QFilterSlider.gameObject.SetActive(state);
            QFilterText.gameObject.SetActive(state);
            FrequencyInputText.gameObject.SetActive(state);
        }

        PEQSlidersContainer.gameObject.SetActive(state);
        SlidersContainer.gameObject.SetActive(!state);

        if (!channel.EQBypass)
        {
            float leftLimit = calcxLeftLimit();
            float rightLimit = calcxRightLimit();

            // Positions are truncated to whole units before comparing, so a bubble within one unit
            // of the edge counts as at the edge.
            if ((int)LeftQBubble.transform.position.x <= (int)leftLimit)
            {
                LeftQBubble.enabled = false;
            }
            else
            {
                LeftQBubble.enabled = state;
            }

            if ((int)RightQBubble.transform.position.x >= (int)rightLimit)
            {
                RightQBubble.enabled = false;
            }
            else
            {
                RightQBubble.enabled = state;
            }
        }
        else
        {
            LeftQBubble.enabled = false;
            RightQBubble.enabled = false;
        }
    }

    /// <summary>
    /// Maps PEQ slider positions to PEQ list indices: 1→0, 4→1 … 28→9, i.e. (index − 1) / 3; any
    /// other index gives -1.
    /// </summary>
    int GetPEQValuesIdx(int peqSliderIdx)
    {
        if (peqSliderIdx == 1)
            return 0;
        if (peqSliderIdx == 4)
            return 1;
        if (peqSliderIdx == 7)
            return 2;
        if (peqSliderIdx == 10)
            return 3;
        if (peqSliderIdx == 13)
            return 4;
        if (peqSliderIdx == 16)
            return 5;
        if (peqSliderIdx == 19)
            return 6;
        if (peqSliderIdx == 22)
            return 7;
        if (peqSliderIdx == 25)
            return 8;
        if (peqSliderIdx == 28)
            return 9;

        return -1;
    }

    /// <summary>
    /// Moves the selected PEQ slider with the pointer; the new frequency is computed and stored
    /// only when sendPEQBandToDSP sees the drag flag.
    /// </summary>
    void UpdatePEQFrequency()
    {
        //Check if pointerDown is on a valid place
        if (!_movingPEQSlider)
        {
            _startPEQPointerLocationX = Input.mousePosition.x;
        }

        // A drag starts only if the press began within one slider width either side of the
        // selected slider.
        float sliderWidth = PEQsliders[eq.lastPEQSliderUsedIdx].GetComponent<RectTransform>().rect.width;

        float leftLimit = PEQsliders[eq.lastPEQSliderUsedIdx].transform.position.x - sliderWidth;
        float rightLimit = PEQsliders[eq.lastPEQSliderUsedIdx].transform.position.x + sliderWidth;

        if (_movingPEQSlider || (!_movingPEQSlider && _startPEQPointerLocationX >= leftLimit && _startPEQPointerLocationX <= rightLimit))
        {
            if (!_movingPEQSlider)
            {
                _movingPEQSlider = true;
            }
            _movePEQPointerLocationX = Input.mousePosition.x;

            PEQsliders[eq.lastPEQSliderUsedIdx].transform.position = new Vector3(_movePEQPointerLocationX, PEQsliders[eq.lastPEQSliderUsedIdx].transform.position.y);
            FrequencyInputText.transform.position = new Vector3(_movePEQPointerLocationX, FrequencyInputText.transform.position.y);
        }
    }

    /// <summary>
    /// Moves the pressed bubble with the pointer and mirrors the other one, keeping both inside the
    /// curve area; the Q is committed on pointer up.
    /// </summary>
    void UpdateQfactor(bool isLeftQbubble)
    {
        //Check if pointerDown is on a valid place
        if (!_movingQbubble)
        {
            _startQbubblePointerLocationX = Input.mousePosition.x;

            if (isLeftQbubble)
                _startQbubblePointerLocationXSecondBubble = RightQBubble.transform.position.x;
            else
                _startQbubblePointerLocationXSecondBubble = LeftQBubble.transform.position.x;

        }

        // The left bubble's width serves as the grab tolerance for either bubble.
        float bubbleWidth = LeftQBubble.GetComponent<RectTransform>().rect.width;
        float leftLimit;
        float rightLimit;

        if (isLeftQbubble)
        {
            leftLimit = LeftQBubble.transform.position.x - bubbleWidth;
            rightLimit = LeftQBubble.transform.position.x + bubbleWidth;
        }
        else
        {
            leftLimit = RightQBubble.transform.position.x - bubbleWidth;
            rightLimit = RightQBubble.transform.position.x + bubbleWidth;
        }

        float EQcurveLeftLimit = calcxLeftLimit();
        float EQcurveRightLimit = calcxRightLimit();

        if (_movingQbubble || (!_movingQbubble && _startQbubblePointerLocationX >= leftLimit && _startQbubblePointerLocationX <= rightLimit))
        {
            if (!_movingQbubble)
            {
                _movingQbubble = true;
            }

            // A bubble cannot cross its partner: the left one stops at the right bubble's x and
            // vice versa.
            if (isLeftQbubble && Input.mousePosition.x > RightQBubble.transform.position.x)
                _moveQbubblePointerLocationX = RightQBubble.transform.position.x;
            else if (!isLeftQbubble && Input.mousePosition.x < LeftQBubble.transform.position.x)
                _moveQbubblePointerLocationX = LeftQBubble.transform.position.x;
            else
                _moveQbubblePointerLocationX = Input.mousePosition.x;

            //Cap the bubbles inside the limits
            if (_moveQbubblePointerLocationX > EQcurveRightLimit)
                _moveQbubblePointerLocationX = EQcurveRightLimit;
            else if (_moveQbubblePointerLocationX < EQcurveLeftLimit)
                _moveQbubblePointerLocationX = EQcurveLeftLimit;

            // The other bubble moves the same distance the opposite way from its start: pointer
            // from 400 to 380 moves a partner that began at 600 to 620, then it is clamped to the
            // curve edges.
            if (_moveQbubblePointerLocationX != _moveQbubblePointerLocationX_Prev)
            {
                //Move the other bubble
                float newPosition = _startQbubblePointerLocationXSecondBubble + (_moveQbubblePointerLocationX - _startQbubblePointerLocationX) * -1;
                if (newPosition > EQcurveRightLimit)
                    newPosition = EQcurveRightLimit;
                else if (newPosition < EQcurveLeftLimit)
                    newPosition = EQcurveLeftLimit;

                if (isLeftQbubble)
                {
                    LeftQBubble.transform.position = new Vector3(_moveQbubblePointerLocationX, LeftQBubble.transform.position.y);
                    RightQBubble.transform.position = new Vector3(newPosition, RightQBubble.transform.position.y);
                }
                else
                {
                    RightQBubble.transform.position = new Vector3(_moveQbubblePointerLocationX, RightQBubble.transform.position.y);
                    LeftQBubble.transform.position = new Vector3(newPosition, LeftQBubble.transform.position.y);
                }

                _moveQbubblePointerLocationX_Prev = _moveQbubblePointerLocationX;
            }
        }
    }

    /// <summary>
    /// Places PEQ slider i*3+1 at the x of band i's stored frequency, then moves the frequency
    /// field under the selected slider, or under slider 1 if none is selected.
    /// </summary>
    void setPEQFrequencySliderPosition()
    {
        //Update sliders position with new Freq data
        for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++)
        {
            float newFrequencyXPosition;

            double frequency;

            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                frequency = channel.PEQFrequencyLeft[i];
            }
            else
            {
                frequency = channel.PEQFrequencyRight[i];
            }

            newFrequencyXPosition = calcPositionFromFrequency(frequency);
            PEQsliders[i * 3 + 1].transform.position = new Vector3(newFrequencyXPosition, PEQsliders[i * 3 + 1].transform.position.y);
        }

        if (ViewSelectorPanel.currentView == ViewSelectorPanel.ActiveView.Output || isEQExpandedPopup)
        {
            if (eq.lastPEQSliderUsedIdx != -1)
                FrequencyInputText.transform.position = new Vector3(PEQsliders[eq.lastPEQSliderUsedIdx].transform.position.x, FrequencyInputText.transform.position.y);
            else
                FrequencyInputText.transform.position = new Vector3(PEQsliders[1].transform.position.x, FrequencyInputText.transform.position.y);
        }
    }

    /// <summary>
    /// Walks the frequency grid from 25 Hz, one x step per grid point, and returns the first grid
    /// frequency whose position is at or right of x, capped at cEQMaxFreq.
    /// </summary>
    double calcFrequencyFromPosition(float _newxPosition)
    {
        float EQCurveLeftLimit = calcxLeftLimit();
        float range = (calcxRightLimit() - EQCurveLeftLimit) / freqToPlot;
        float newEQCurvePosition = EQCurveLeftLimit;
        double frequency = ISOBands[0];

        //Convert range position to frequency
        for (; frequency <= StaticVars.cEQMaxFreq; frequency *= 1.029200527)
        {
            // An x at or left of the curve's left edge stops at once and gives 25 Hz.
            if (_newxPosition <= newEQCurvePosition)
                break;
            newEQCurvePosition += range;

        }

        if (frequency > StaticVars.cEQMaxFreq)
            frequency = StaticVars.cEQMaxFreq;

        return frequency;
    }

    /// <summary>
    /// Counts how many grid frequencies from 25 Hz are at or below the target and steps that many
    /// positions right of the left edge, minus one step.
    /// </summary>
    float calcPositionFromFrequency(double _newFrequency)
    {
        float EQCurveLeftLimit = calcxLeftLimit();
        float range = (calcxRightLimit() - EQCurveLeftLimit) / freqToPlot;
        float newEQCurvePosition = EQCurveLeftLimit;
        double frequency = ISOBands[0];

        //Convert frequency to range position
        for (; _newFrequency >= frequency; frequency *= 1.029200527)
        {
            newEQCurvePosition += range;
        }
        // With a target of 25 Hz the loop runs once, so the result is the left edge; a target
        // below 25 Hz runs zero times and lands one step left of the edge.
        newEQCurvePosition -= range;

        return newEQCurvePosition;
    }

    /// <summary>
    /// The frequency is read from the model after the one-second wait, so the latest stored value
    /// is sent.
    /// </summary>
    IEnumerator sendPEQFreqToDSP_coroutine(int _eqBand)
    {
        yield return new WaitForSeconds(1);

        sendPEQFreqToDSP(_eqBand);
    }

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right; index 1 is the left x
    /// and index 2 the right x.
    /// </summary>
    float calcxLeftLimit()
    {
        RectTransform myRT = PEQCurveLimits.GetComponent<RectTransform>();
        Vector3[] v = new Vector3[4];
        myRT.GetWorldCorners(v);

        return v[1].x;
    }

    float calcxRightLimit()
    {
        RectTransform myRT = PEQCurveLimits.GetComponent<RectTransform>();
        Vector3[] v = new Vector3[4];
        myRT.GetWorldCorners(v);

        return v[2].x;
    }

    /// <summary>
    /// Index 1 (top-left) gives the top y and index 0 (bottom-left) the bottom y.
    /// </summary>
    float calcyTopLimit()
    {
        RectTransform myRT = PEQCurveYLimits.GetComponent<RectTransform>();
        Vector3[] v = new Vector3[4];
        myRT.GetWorldCorners(v);

        return v[1].y;
    }

    float calcyBottomLimit()
    {
        RectTransform myRT = PEQCurveYLimits.GetComponent<RectTransform>();
        Vector3[] v = new Vector3[4];
        myRT.GetWorldCorners(v);

        return v[0].y;
    }

    /// <summary>
    /// PEQ mode plots the computed response; the other layouts join the visible slider handles;
    /// both are smoothed with Catmull-Rom and drawn in LinesContainer's local space.
    /// </summary>
    void UpdateCurve()
    {
        List<Vector3> points = new List<Vector3>();
        List<Vector3> eqPoints = new List<Vector3>();
        Vector3 curvePoint;
        if (EQObject.eqType == (byte)EQTypeEnum.PEQ)
        {
            for (int i = 0; i < PEQsliders.Count; i++)
            {
                PEQsliders[i].interactable = !channel.EQBypass;
            }

            PEQcurve_dB_response();
            float scaleY;
            if (ViewSelectorPanel.currentView == ViewSelectorPanel.ActiveView.Dashboard && !isEQExpandedPopup)
            {
                // Vertical scale is two-thirds of the relevant area's height, taken from the
                // slider container on the collapsed dashboard and from the draw area otherwise.
                scaleY = SlidersContainer.GetComponent<RectTransform>().rect.height / 1.5f;
            }
            else
            {
                scaleY = DrawEQArea.GetComponent<RectTransform>().rect.height / 1.5f;
                FrequencyInputText.interactable = !channel.EQBypass;
            }

            int dBscale = 15;

            float ratio, y;

            if (ViewSelectorPanel.currentView == ViewSelectorPanel.ActiveView.Dashboard && !isEQExpandedPopup)
            {
                y = PEQsliders[0].handleRect.position.y;
            }
            else
            {
                y = LeftQBubble.transform.position.y;
            }

            float xLeftLimit = calcxLeftLimit();
            float xRightLimit = calcxRightLimit();
            float yTopLimit = calcyTopLimit();
            float yBottomLimit = calcyBottomLimit();
            ratio = (xRightLimit - xLeftLimit) / freqToPlot;
            float tmpX = xLeftLimit;
            for (int i = 0; i < freqToPlot; i++)
            {
                // A point sits dB·scaleY/15 above the baseline: with a 300-unit area scaleY is
                // 200, so +6 dB rises 80 units before clamping.
                float newPointY = y + (float)(dBToPlot[i] * scaleY / dBscale);
                if (newPointY > yTopLimit)
                    newPointY = yTopLimit;
                if (newPointY < yBottomLimit)
                    newPointY = yBottomLimit;

                // Points are built in world space and converted so the line renderer can use them
                // as local coordinates.
                curvePoint = LinesContainer.transform.InverseTransformPoint(tmpX, newPointY, 0);

                points.Add(curvePoint);
                tmpX += ratio;
            }

            eqPoints = Interpolate.NewCatmullRom(points.ToArray(), curveSegments, false).ToList();
        }
        else
        {
            // Only active sliders contribute, so hidden bands do not bend the curve.
            for (int i = 0; i < sliders.Count; i++)
            {
                sliders[i].interactable = !channel.EQBypass;
                if (sliders[i].gameObject.activeSelf)
                {
                    curvePoint = LinesContainer.transform.InverseTransformPoint(sliders[i].handleRect.position);

                    points.Add(curvePoint);
                }
            }

            eqPoints = Interpolate.NewCatmullRom(points.ToArray(), curveSegments, false).ToList();
        }

        // convert points to Vector2
        Vector2[] newPoints = new Vector2[eqPoints.Count];

        for (int i = 0; i < eqPoints.Count; i++)
        {
            newPoints[i] = new Vector2(eqPoints[i].x, eqPoints[i].y);
        }


        lineRend.enabled = false;
        lineRend.Points = newPoints;
        lineRend.color = channel.EQBypass ? StaticVars.UI_GRAY : Color.gray;
        lineRend.enabled = true;
    }

    /// <summary>
    /// Evaluates each PEQ band's magnitude at every grid frequency from 25 Hz up, adds a high
    /// roll-off and a low term, and sums them into dBToPlot.
    /// </summary>
    void PEQcurve_dB_response()
    {
        // The arrays are recreated on every call; the 25–20000 range and the grid multiplier must
        // not produce more rows than freqToPlot.
        dBCalcResult = new double[freqToPlot, 12];
        dBToPlot = new double[freqToPlot];

        double gain;

        double fcenter;
        double Q;

        double[] a = new double[StaticVars.cMaxNumPEQBands];
        double[] b = new double[StaticVars.cMaxNumPEQBands];

        // Acos(-1) evaluates to π.
        double Pi = Math.Acos(-1);

        for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++)
        {
            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                fcenter = channel.PEQFrequencyLeft[i];
                gain = channel.PEQValuesLeft[i];
            }
            else
            {
                fcenter = channel.PEQFrequencyRight[i];
                gain = channel.PEQValuesRight[i];
            }

            // a is the linear gain of the band's absolute dB: +6 or -6 dB both give about 1.995; b
            // is the centre frequency in radians per second.
            a[i] = Math.Pow(10, Math.Abs(gain) / 20);
            b[i] = (2 * Pi * fcenter);
        }

        double omegaLow = 25;
        double omegaHigh = 100000;

        // The high roll-off is second order with its corner at 100000 Hz, so at 20 kHz it
        // subtracts only about 0.03 dB.
        double K = 2 * Pi * omegaHigh;
        double Q_high = 0.7;
        double tmp1 = K / Q_high;
        double tmp2_high = Math.Pow(K, 2);

        double omegaLow_low = 0;

        // With the low corner at 0, X_low equals ω² and Y is 1, so column 11 is always 0 dB.
        double K_low = 2 * Pi * omegaLow_low;
        double Q_low = 0.7;
        double tmp1_low = K_low / Q_low;
        double tmp2_low = Math.Pow(K_low, 2);

        double db;
        double Y;

        double X_high, Y_high, Bode_high;

        double X_low, Y_low, db_low;

        double Xi, Yi;
        int j = 0;
        while (omegaLow < 20000)
        {
            double omega = 2 * Pi * omegaLow;

            X_high = tmp2_high - Math.Pow(omega, 2);
            Y_high = omega * tmp1;
            Bode_high = Math.Sqrt(Math.Pow(X_high, 2) + Math.Pow(Y_high, 2));
            Bode_high = tmp2_high / Bode_high;
            double db_high = 40 * Math.Log10(Bode_high);
            dBCalcResult[j, 0] = db_high;

            for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) //Filters On
            {
                if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                {
                    gain = channel.PEQValuesLeft[i];
                    Q = channel.QValuesLeft[i];
                }
                else
                {
                    gain = channel.PEQValuesRight[i];
                    Q = channel.QValuesRight[i];
                }

                // At the centre (ω = b) the boost ratio reduces to a, e.g. +6 dB gain gives a
                // 1.995 ratio and 6 dB; far from the centre the ratio tends to 1 and 0 dB, with Q
                // setting the width.
                if (gain >= 0)
                {
                    //Boost
                    Xi = Math.Pow(Math.Pow(b[i], 2) - Math.Pow(omega, 2), 2) + Math.Pow((a[i] * omega * b[i] / Q), 2);
                    Yi = Math.Pow(Math.Pow(b[i], 2) - Math.Pow(omega, 2), 2) + Math.Pow(b[i] * omega / Q, 2);
                    Y = Math.Sqrt(Xi / Yi);
                    db = 20 * Math.Log10(Y);
                    dBCalcResult[j, i + 1] = db;
                }
                else
                {
                    //Attenuation
                    Xi = Math.Pow(Math.Pow(b[i], 2) - Math.Pow(omega, 2), 2) + Math.Pow(b[i] * omega / Q, 2);
                    // Cuts swap numerator and denominator of the boost form, so -6 dB at the
                    // centre yields -6 dB.
                    Yi = Math.Pow(Math.Pow(b[i], 2) - Math.Pow(omega, 2), 2) + Math.Pow(a[i] * omega * b[i] / Q, 2);
                    Y = Math.Sqrt(Xi / Yi);
                    db = 20 * Math.Log10(Y);
                    dBCalcResult[j, i + 1] = db;
                }
            }

            double X_6dB_slope = tmp2_low - Math.Pow(omega, 2);
            Y_low = omega * tmp1_low;
            X_low = Math.Sqrt(Math.Pow(X_6dB_slope, 2) + Math.Pow(Y_low, 2));
            Y = Math.Pow(omega, 2) / X_low;
            db_low = 40 * Math.Log10(Y);
            dBCalcResult[j, 11] = db_low;

            omegaLow *= 1.029200527;
            j++;
        }

        //Sum each filter response per frequency
        for (int i = 0; i < freqToPlot; i++)
        {
            // Rows past the last computed frequency stay at 0 and plot as a flat line.
            for (int k = 0; k < 12; k++)
            {
                dBToPlot[i] += dBCalcResult[i, k];
            }
        }
    }

    /// <summary>
    /// SUMMED sends the left list, since both sides hold the same values in that mode.
    /// </summary>
    public void sendEQAllBandsToDSP()
    {
        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
        {
            sendEQAllBandsToDSP(channel.chNumber, channel.EQValuesLeft, channel.EQLinkState);
        }
        else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
        {
            sendEQAllBandsToDSP(channel.chNumber, channel.EQValuesRight, channel.EQLinkState);
        }
    }

    public void sendPEQAllBandsToDSP()
    {
        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
        {
            sendPEQAllBandsToDSP(channel.chNumber, channel.PEQValuesLeft, channel.EQLinkState);
        }
        else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
        {
            sendPEQAllBandsToDSP(channel.chNumber, channel.PEQValuesRight, channel.EQLinkState);
        }
    }

    /// <summary>
    /// Packet: command, channel, link state, then 30 gain bytes, 33 bytes in total; nothing is sent
    /// while BaseChannelModifier.updateInProgress is set.
    /// </summary>
    public static void sendEQAllBandsToDSP(byte chNumber, List<float> EQValues, byte EQLinkState)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Debug.Log("sendEQAllBandsToDSP() called!");

            Persister.instance.memParamChanged = true;
            byte[] data = new byte[StaticVars.cMaxNumEQBands];

            //bytes
            for (byte i = 0; i < StaticVars.cMaxNumEQBands; i++)
            {
                float dB = EQValues[i];
                // Linear map of -12…+12 dB onto 0…255: 0 dB gives 127.5, truncated to 127; +12
                // gives 255; -12 gives 0.
                data[i] = (byte)((dB + 12d) / 24d * 255);
            }

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_ALL_FILTERS_VALUES, chNumber, EQLinkState,
                                                        data[0], data[1], data[2],
                                                        data[3], data[4], data[5],
                                                        data[6], data[7], data[8],
                                                        data[9], data[10], data[11],
                                                        data[12], data[13], data[14],
                                                        data[15], data[16], data[17],
                                                        data[18],data[19],data[20],
                                                        data[21],data[22], data[23],
                                                        data[24],data[25],data[26],
                                                        data[27],data[28],data[29]});
        }
        else
        {
            Debug.Log("ERROR!!! sendEQAllBandsToDSP() missed!");
        }
    }

    /// <summary>
    /// Same scheme as the main bands, with the 10 PEQ gains after command, channel and link state,
    /// 13 bytes in total.
    /// </summary>
    public static void sendPEQAllBandsToDSP(byte chNumber, List<float> PEQValues, byte EQLinkState)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Debug.Log("sendPEQAllBandsToDSP() called!");

            Persister.instance.memParamChanged = true;
            byte[] data = new byte[StaticVars.cMaxNumPEQBands];

            //bytes
            for (byte i = 0; i < StaticVars.cMaxNumPEQBands; i++)
            {
                float dB = PEQValues[i];
                data[i] = (byte)((dB + 12d) / 24d * 255);
            }

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_ALL_PEQ_GAINS, chNumber, EQLinkState,
                                                        data[0], data[1], data[2],
                                                        data[3], data[4], data[5],
                                                        data[6], data[7], data[8],
                                                        data[9]});
        }
        else
        {
            Debug.Log("ERROR!!! sendPEQAllBandsToDSP() missed!");
        }
    }

    /// <summary>
    /// Single-band packet: command, channel, band, gain byte, then link state last, unlike the bulk
    /// packets where link state is third.
    /// </summary>
    public void sendEQBandToDSP(int eqBand)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Debug.Log("sendEQBandToDSP() called!");

            byte data = 0;

            Persister.instance.memParamChanged = true;

            float val = 0;
            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                val = channel.EQValuesLeft[eqBand];
            }
            else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
            {
                val = channel.EQValuesRight[eqBand];
            }
            data = (byte)((val + 12d) / 24d * 255);

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_FILTER_VALUE,          
                                                        channel.chNumber, (byte)eqBand, data, channel.EQLinkState });
        }
        else
        {
            Debug.Log("ERROR!!! sendEQBandToDSP() missed!");
        }
    }

    /// <summary>
    /// Sends the gain of the band at the given slider index using its 0–9 list index, then, if a
    /// frequency drag is in progress, commits the dragged frequency and schedules its send.
    /// </summary>
    public void sendPEQBandToDSP(int peqBand)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Debug.Log("sendPEQBandToDSP() called!");

            byte data = 0;

            Persister.instance.memParamChanged = true;

            float val = 0;
            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                val = channel.PEQValuesLeft[GetPEQValuesIdx(peqBand)];
            }
            else if (channel.EQLinkState == (byte)LinkStateEnum.RIGHT)
            {
                val = channel.PEQValuesRight[GetPEQValuesIdx(peqBand)];
            }
            data = (byte)((val + 12d) / 24d * 255);

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_PEQ_FILTER_GAIN_VALUE,          
                                                        channel.chNumber, (byte)GetPEQValuesIdx(peqBand), data, channel.EQLinkState });

            // Clearing the press flag stops UpdatePEQFrequency from being called again on later
            // timed passes.
            if (_pointerDownEQSlider)
            {
                _pointerDownEQSlider = false;
            }

            if (_movingPEQSlider)
            {
                if (_startPEQPointerLocationX != _movePEQPointerLocationX)
                {
                    // The slider's last dragged x becomes a grid frequency; an unmoved press keeps
                    // the stored frequency.
                    double newFrequency = calcFrequencyFromPosition(_movePEQPointerLocationX);

                    if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
                    {
                        channel.PEQFrequencyLeft[GetPEQValuesIdx(peqBand)] = (float)newFrequency;
                    }
                    else
                    {
                        channel.PEQFrequencyRight[GetPEQValuesIdx(peqBand)] = (float)newFrequency;
                    }
                }

                _movingPEQSlider = false;
                // The frequency goes out one second later via the coroutine, separate from the
                // gain packet just sent.
                StartCoroutine(
                    sendPEQFreqToDSP_coroutine(peqBand)
                );


            }
        }
        else
        {
            Debug.Log("ERROR!!! sendPEQBandToDSP() missed!");
        }
    }

    /// <summary>
    /// The 0.2 s wait separates the PEQ gain packet from the main gain packet sent in the same
    /// step.
    /// </summary>
    IEnumerator sendPEQAllBandsGainToDSPs()
    {
        yield return new WaitForSeconds(0.2f);

        sendPEQAllBandsToDSP();
    }

    void sendSetEQFlatToDSP()
    {
        sendSetEQFlatToDSP(channel.chNumber, channel.EQLinkState);
    }

    /// <summary>
    /// Asks CommManager to wait for a reply to this command.
    /// </summary>
    public static void sendSetEQFlatToDSP(byte chNumber, byte linkState)
    {
        CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_FLAT_RESPONSE, chNumber, linkState }, mustWaitForReply: true);
    }

    void sendEQBypassToDSP()
    {
        sendEQBypassToDSP(channel.chNumber, channel.EQBypass);
    }

    public static void sendEQBypassToDSP(byte chNumber, bool EQBypass)
    {
        // Convert.ToByte maps true to 1 and false to 0.
        CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_BYPASS_VALUE, chNumber, Convert.ToByte(EQBypass) });
    }

    public static void sendEQTypeToDSP(byte eqType, byte chNumber)
    {
        CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_EQ_MODEL_VALUE, chNumber, eqType });
    }

    /// <summary>
    /// Rounds the stored frequency to the nearest integer (e.g. 1000.6 Hz gives 1001), clamps it to
    /// 25…20000 and sends it with the slider index passed in as the band byte.
    /// </summary>
    public void sendPEQFreqToDSP(int eqBand)
    {
        Debug.Log("sendPEQFreqToDSP() called!");

        Persister.instance.memParamChanged = true;

        int data = 0;

        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
        {
            data = Convert.ToInt32(channel.PEQFrequencyLeft[GetPEQValuesIdx(eqBand)]);
        }
        else
        {
            data = Convert.ToInt32(channel.PEQFrequencyRight[GetPEQValuesIdx(eqBand)]);
        }

        if (data < 25)
            data = 25;
        else if (data > 20000)
            data = 20000;

        sendPEQFreqToDSP(channel.chNumber, (byte)eqBand, data, channel.EQLinkState);
    }

    /// <summary>
    /// The ushort is copied in the platform's byte order, so on little-endian machines 1000 Hz
    /// (0x03E8) goes out as 0xE8 then 0x03.
    /// </summary>
    public static void sendPEQFreqToDSP(byte chNumber, byte eqBand, int PEQFreq, byte linkState)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            ushort[] data1 = new ushort[1];
            byte[] data = new byte[2];

            data1[0] = (ushort)PEQFreq;
            Buffer.BlockCopy(data1, 0, data, 0, 2);

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_PEQ_FILTER_FREQ_VALUE,          
                                                        chNumber, eqBand, data[0], data[1], linkState });
        }
        else
        {
            Debug.Log("ERROR!!! sendPEQFreqToDSP() missed!");
        }
    }


    /// <summary>
    /// Packs 10 frequencies as two bytes each after command, channel and link state; the ushort
    /// cast truncates, so 31.5 Hz is sent as 31, and values are not clamped here.
    /// </summary>
    public static void sendPEQAllFreqsToDSP(byte chNumber, List<float> PEQFreq, byte linkState)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Debug.Log("sendPEQAllFreqsToDSP() called!");

            Persister.instance.memParamChanged = true;

            byte[] dataPack = new byte[20];

            for (byte i = 0; i < StaticVars.cMaxNumPEQBands; i++) //Update 10 bands
            {
                ushort[] data1 = new ushort[1];
                byte[] data = new byte[2];

                data1[0] = (ushort)PEQFreq[i];
                Buffer.BlockCopy(data1, 0, data, 0, 2);

                dataPack[i * 2] = data[0];
                dataPack[i * 2 + 1] = data[1];
            }

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_ALL_PEQ_FREQS, chNumber, linkState,
                                                        dataPack[0], dataPack[1], dataPack[2],
                                                        dataPack[3], dataPack[4], dataPack[5],
                                                        dataPack[6],dataPack[7],dataPack[8],
                                                        dataPack[9],dataPack[10], dataPack[11],
                                                        dataPack[12],dataPack[13],dataPack[14],
                                                        dataPack[15],dataPack[16],dataPack[17], dataPack[18],dataPack[19]});
        }
        else
        {
            Debug.Log("ERROR!!! sendPEQAllFreqsToDSP() missed!");
        }
    }

    /// <summary>
    /// Reads the selected band's Q from the edited side and sends it with the slider index as the
    /// band byte.
    /// </summary>
    public void sendQFilterToDSP(int eqBand, bool mustWaitForResponse)
    {
        Debug.Log("sendQFilterToDSP() called!");

        Persister.instance.memParamChanged = true;

        float QFilter = 0f;

        if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
        {
            QFilter = channel.QValuesLeft[GetPEQValuesIdx(eqBand)];
        }
        else
        {
            QFilter = channel.QValuesRight[GetPEQValuesIdx(eqBand)];
        }

        sendQFilterToDSP(channel.chNumber, (byte)eqBand, QFilter, channel.EQLinkState, mustWaitForResponse);
    }

    /// <summary>
    /// With mustWaitForResponse set, the Q is sent only if CommManager reports the previous command
    /// as received; otherwise, or during an update in progress, it is just logged.
    /// </summary>
    public static void sendQFilterToDSP(byte chNumber, byte eqBand, float QFilter, byte linkState, bool mustWaitForResponse)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            if ((!mustWaitForResponse) || (mustWaitForResponse && CommManager.wasLastCmdReceivedSuccessfully))
            {
                ushort[] data1 = new ushort[1];
                byte[] data = new byte[2];

                // Q is mapped from 0.25…30.25 onto 0…65535: Q 1 gives 0.75/30·65535 = 1638.4, sent
                // as 1638.
                data1[0] = (ushort)(((QFilter - 0.25f) / 30f) * 65535);
                Buffer.BlockCopy(data1, 0, data, 0, 2);

                CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_PEQ_FILTER_QFILTER_VALUE,
                                                        chNumber, eqBand, data[0], data[1], linkState });
                return;
            }
        }

        Debug.Log("ERROR!!! sendQFilterToDSP() missed!");
    }

    /// <summary>
    /// Bulk form of the Q encoding: 10 values, two bytes each, after command, channel and link
    /// state.
    /// </summary>
    public static void sendPEQAllQFilterToDSP(byte chNumber, List<float> QFilter, byte linkState)
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Persister.instance.memParamChanged = true;

            byte[] dataPack = new byte[20];

            for (byte i = 0; i < StaticVars.cMaxNumPEQBands; i++) //Update 10 bands
            {

                ushort[] data1 = new ushort[1];
                byte[] data = new byte[2];

                data1[0] = (ushort)(((QFilter[i] - 0.25f) / 30f) * 65535);
                Buffer.BlockCopy(data1, 0, data, 0, 2);

                dataPack[i * 2] = data[0];
                dataPack[i * 2 + 1] = data[1];
            }

            CommManager.sendDataToHardware(new byte[] { (byte)CommManager.CommCmd.EQ_SET_ALL_PEQ_QFILTERS, chNumber, linkState,
                                                        dataPack[0], dataPack[1], dataPack[2],
                                                        dataPack[3], dataPack[4], dataPack[5],
                                                        dataPack[6],dataPack[7],dataPack[8],
                                                        dataPack[9],dataPack[10], dataPack[11],
                                                        dataPack[12],dataPack[13],dataPack[14],
                                                        dataPack[15],dataPack[16],dataPack[17], dataPack[18],dataPack[19]});
        }
        else
        {
            Debug.Log("ERROR!!! sendPEQAllQFilterToDSP() missed!");
        }
    }

    /// <summary>
    /// The release sends unconditionally so the final Q reaches the hardware even if drag-time
    /// sends were skipped.
    /// </summary>
    public void sliderQFilterMainPointerUp()
    {
        sendQFilterToDSP(eq.lastPEQSliderUsedIdx, false);
    }

    /// <summary>
    /// Click, drag and move all run the same update.
    /// </summary>
    public void sliderQFilterMainOnClick()
    {
        updateQFilterMainSlider();
    }

    public void sliderQFilterMainDrag()
    {
        updateQFilterMainSlider();
    }

    public void sliderQFilterMainMove()
    {
        updateQFilterMainSlider();
    }

    /// <summary>
    /// Clamps the slider value to cMinQValue…cMaxQValue, stores it for the selected band, refreshes
    /// the readout and sends only if the previous command was acknowledged.
    /// </summary>
    private void updateQFilterMainSlider()
    {
        if (!BaseChannelModifier.updateInProgress)
        {
            Persister.instance.memParamChanged = true;

            float newValue = QFilterSlider.value;
            if (newValue < StaticVars.cMinQValue)
                newValue = StaticVars.cMinQValue;
            if (newValue > StaticVars.cMaxQValue)
                newValue = StaticVars.cMaxQValue;

            if (channel.EQLinkState == (byte)LinkStateEnum.LEFT || channel.EQLinkState == (byte)LinkStateEnum.SUMMED)
            {
                channel.QValuesLeft[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
            }
            else
            {
                channel.QValuesRight[GetPEQValuesIdx(eq.lastPEQSliderUsedIdx)] = newValue;
            }
            UpdateQFilterUIElements();
            
            sendQFilterToDSP(eq.lastPEQSliderUsedIdx, true);
        }
    }
}
