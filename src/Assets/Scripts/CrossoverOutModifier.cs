/*
 * Keeps one output channel's crossover, delay and polarity settings in step across three places:
 * the Unity controls, the shared outputChannel model, and the DSP hardware reached through
 * CommManager. SetHandlers wires the slope and polarity buttons so they change the model and send
 * a command. UpdateChannelAndUI reads slider positions into the model, commits a text field's
 * typed value on the call where it loses focus, and otherwise rewrites the texts and button
 * colours from the model. Arrow-key and drag handlers change the model directly, and the static
 * send methods pack the values into byte commands. The send paths stay silent while
 * updateInProgress is true, and the static delayUnit and mustUpdateDelaySliders are shared by
 * every instance.
 */
using System;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class CrossoverOutDelayModifier : OutputChannelModifier
{
    /// <summary>
    /// Exactly one of these two panels is active, chosen by InitUIElements from
    /// outputChannel.isChMono.
    /// </summary>
    public GameObject mono;
    public GameObject stereo;
    /// <summary>
    /// minSlider drives the low crossover frequency (the high-pass text) and maxSlider the high one
    /// (the low-pass text). Both run from 0 to 1 in three pieces: 0–0.3 covers 20–100 Hz, 0.3–0.6
    /// covers 100–1000 Hz and 0.6–1 covers 1000–20000 Hz.
    /// </summary>
    public DualSliderController crossoverSlider;
    public Text crossoverTxtLow;
    public Button lowSlope12Btn;
    public Button lowSlope18Btn;
    public Button lowSlope24Btn;
    public Text crossoverTxtHigh;
    public Button highSlope12Btn;
    public Button highSlope18Btn;
    public Button highSlope24Btn;
    /// <summary>
    /// UpdateChannelAndUI tints each of these six images with UI_BLUE when its slope value is the
    /// selected one for that side, and black otherwise.
    /// </summary>
    public Image low12;
    public Image low18;
    public Image low24;
    public Image high12;
    public Image high18;
    public Image high24;

    /// <summary>
    /// The model stores each delay as a fraction from 0 to 1. In milliseconds the slider shows that
    /// fraction as it is; in inches or centimeters it shows 1 minus the fraction.
    /// </summary>
    public Slider monoDelaySlider;
    public Slider leftDelaySlider;
    public Slider rightDelaySlider;

    /// <summary>
    /// While a field has focus, its text is left alone. On the call where it loses focus, the text
    /// is parsed back into a delay.
    /// </summary>
    public InputField monoDelayOutputsText;
    public InputField leftDelayOutputsText;
    public InputField rightDelayOutputsText;

    // for mono sound
    public Button monoDegBtn;

    // for stereo
    public Button degBtnLeft;
    public Button degBtnRight;

    public InputField lowFreqText;
    public InputField highFreqText;

    /// <summary>
    /// These hold each field's isFocused value from the previous UpdateChannelAndUI call. A change
    /// from true to false marks the moment to commit typed text.
    /// </summary>
    private bool lowFreqTextWasFocused = false;
    private bool highFreqTextWasFocused = false;

    private bool monoTimeTextWasFocused = false;
    private bool leftTimeTextWasFocused = false;
    private bool rightTimeTextWasFocused = false;

    public MessageBox nonNumericValueMessage;

    public enum DelayUnit
    {
        milliseconds,
        inches,
        centimeters
    }

    /// <summary>
    /// This is static, so every instance formats, parses and orients delays in the same unit.
    /// Changing it does not move the sliders; mustUpdateDelaySliders triggers that.
    /// </summary>
    public static DelayUnit delayUnit = DelayUnit.inches;
    /// <summary>
    /// The first instance whose UpdateChannelAndUI sees this flag set redraws its delay sliders and
    /// then clears it, so other instances do not see it.
    /// </summary>
    public static bool mustUpdateDelaySliders = false;

    /// <summary>
    /// The model changes even while updateInProgress is true, so the UI still matches it. Only the
    /// dirty flag and the hardware command are held back. Each slope command always carries both
    /// the low and the high slope.
    /// </summary>
    protected override void SetHandlers()
    {
        lowSlope12Btn.onClick.AddListener(() =>
        {
            outputChannel.xoverLowSlope = 12;

            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                sendXOverSlopeToDSPs(outputChannel.chNumber, outputChannel.xoverLowSlope,  outputChannel.xoverHighSlope);
            }
        });

        lowSlope18Btn.onClick.AddListener(() =>
        {
            outputChannel.xoverLowSlope = 18;

            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                sendXOverSlopeToDSPs(outputChannel.chNumber, outputChannel.xoverLowSlope,  outputChannel.xoverHighSlope);
            }
        });

        lowSlope24Btn.onClick.AddListener(() =>
        {
            outputChannel.xoverLowSlope = 24;

            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                sendXOverSlopeToDSPs(outputChannel.chNumber, outputChannel.xoverLowSlope,  outputChannel.xoverHighSlope);
            }
        });

        highSlope12Btn.onClick.AddListener(() =>
        {
            outputChannel.xoverHighSlope = 12;

            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                sendXOverSlopeToDSPs(outputChannel.chNumber, outputChannel.xoverLowSlope,  outputChannel.xoverHighSlope);
            }
        });

        highSlope18Btn.onClick.AddListener(() =>
        {
            outputChannel.xoverHighSlope = 18;
            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                sendXOverSlopeToDSPs(outputChannel.chNumber, outputChannel.xoverLowSlope,  outputChannel.xoverHighSlope);
            }
        });

        highSlope24Btn.onClick.AddListener(() =>
        {
            outputChannel.xoverHighSlope = 24;

            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                sendXOverSlopeToDSPs(outputChannel.chNumber, outputChannel.xoverLowSlope,  outputChannel.xoverHighSlope);
            }
        });

        // A slider move only marks the memory as changed. The frequency itself is read in
        // UpdateChannelAndUI and sent by the arrow-key or pointer-up handlers.
        crossoverSlider.minSlider.onValueChanged.AddListener(delegate (float a)
        {
            if (!updateInProgress)
                Persister.instance.memParamChanged = true;
        });

        crossoverSlider.maxSlider.onValueChanged.AddListener(delegate (float a)
        {
            if (!updateInProgress)
                Persister.instance.memParamChanged = true;
        });

        // The second argument picks the side: 0 is left and 1 is right, matching degBtnRight
        // below.
        degBtnLeft.onClick.AddListener(() =>
        {
            outputChannel._180degOnLeft = !outputChannel._180degOnLeft;
            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                CrossoverOutDelayModifier.sendOutput180degToDSP(outputChannel.chNumber, 0, outputChannel._180degOnLeft);
            }
        });

        degBtnRight.onClick.AddListener(() =>
        {
            outputChannel._180degOnRight = !outputChannel._180degOnRight;
            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                CrossoverOutDelayModifier.sendOutput180degToDSP(outputChannel.chNumber, 1, outputChannel._180degOnRight);
            }
        });


        // In mono, polarity reuses the left-side flag and side 0. Mono and stereo left therefore
        // share one state, and both buttons show it.
        monoDegBtn.onClick.AddListener(() =>
        {
            outputChannel._180degOnLeft = !outputChannel._180degOnLeft;
            if (!updateInProgress)
            {
                Persister.instance.memParamChanged = true;
                CrossoverOutDelayModifier.sendOutput180degToDSP(outputChannel.chNumber, 0, outputChannel._180degOnLeft);
            }
        });

    }

    /// <summary>
    /// Calls crossoverSlider.Initialize() after the active panel has been chosen.
    /// </summary>
    protected override void InitUIElements()
    {
        mono.SetActive(outputChannel.isChMono);
        stereo.SetActive(!outputChannel.isChMono);

        crossoverSlider.Initialize();

    }

    protected override void UpdateChannelAndUI()
    {

        // Returns before any field, flag or colour is touched, so the focus history below is not
        // updated for a missing channel.
        if (outputChannel == null) return;

        // Slider-to-frequency conversion pauses while either frequency field is being edited, so
        // the model keeps the value until the typed text is committed. For example, a slider at
        // 0.3 falls in the middle segment, whose start is 100 Hz.
        if (lowFreqText.isFocused == false && highFreqText.isFocused == false)
        {
            if (crossoverSlider.minSlider.value < 0.3f)
            {
                outputChannel.xoverLowFreq = crossoverSlider.minSlider.value.ScaleInRange(0.0f, 0.3f, 20.0f, 100.0f);
            }
            else if (crossoverSlider.minSlider.value >= 0.3f && crossoverSlider.minSlider.value < 0.6f)
            {
                outputChannel.xoverLowFreq = crossoverSlider.minSlider.value.ScaleInRange(0.3f, 0.6f, 100.0f, 1000.0f);
            }
            else
            {
                outputChannel.xoverLowFreq = crossoverSlider.minSlider.value.ScaleInRange(0.6f, 1.0f, 1000.0f, 20000.0f);
            }



            if (crossoverSlider.maxSlider.value < 0.3f)
            {
                outputChannel.xoverHighFreq = crossoverSlider.maxSlider.value.ScaleInRange(0.0f, 0.3f, 20.0f, 100.0f);
            }
            else if (crossoverSlider.maxSlider.value >= 0.3f && crossoverSlider.maxSlider.value < 0.6f)
            {
                outputChannel.xoverHighFreq = crossoverSlider.maxSlider.value.ScaleInRange(0.3f, 0.6f, 100.0f, 1000.0f);
            }
            else
            {
                outputChannel.xoverHighFreq = crossoverSlider.maxSlider.value.ScaleInRange(0.6f, 1.0f, 1000.0f, 20000.0f);
            }
        }

        // float.Parse uses the current culture and throws on text that is not a number. The catch
        // logs the message and skips the rest of this block for this call. The focus flags below
        // are still updated, so the next call rewrites the field from the model or slider instead
        // of trying the bad text again.
        try
        {

            // Commits only on the focus-loss edge: the field is not focused now but was on the
            // previous call.
            if (lowFreqText.isFocused == false && lowFreqTextWasFocused == true)
            {
                float freqText = float.Parse(lowFreqText.text);

                // The typed low frequency is first capped at the current high frequency and then
                // held within the global limits. For example, typing 5000 while the high frequency
                // is 3000 stores 3000.
                if (freqText > outputChannel.xoverHighFreq)
                {
                    freqText = outputChannel.xoverHighFreq;
                }

                if (freqText < StaticVars.cXOverMinFreq)
                {
                    freqText = StaticVars.cXOverMinFreq;
                }
                else if (freqText > StaticVars.cXOverMaxFreq)
                {
                    freqText = StaticVars.cXOverMaxFreq;
                }
                outputChannel.xoverLowFreq = freqText;

                // This places the slider on the segment that contains the committed frequency, the
                // reverse of the mapping used above.
                if (freqText < 100.0f)
                {
                    crossoverSlider.minSlider.value = freqText.ScaleInRange(20.0f, 100.0f, 0.0f, 0.3f);
                }
                else if (freqText >= 100.0f && freqText < 1000.0f)
                {
                    crossoverSlider.minSlider.value = freqText.ScaleInRange(100.0f, 1000.0f, 0.3f, 0.6f);
                }
                else
                {
                    crossoverSlider.minSlider.value = freqText.ScaleInRange(1000.0f, 20000.0f, 0.6f, 1.0f);
                }

                //The only exception to having the "Hz" unit symbol in front is when slider reaches the 20Hz minimun, and it displays "Bypass" in front, not 20Hz
                lowFreqText.text += "Hz";

                sendXOverLowFreqToDSPs(false); // do not wait for response, that is only necessary when move is continuous when using the slider, not using the text field
            }
            else if (lowFreqText.isFocused == false)//actualize text of Freq
            {
                String text = GetSliderHertz(crossoverSlider.minSlider.value);

                if (text == "20.0Hz")
                {
                    lowFreqText.text = "Bypass";
                }
                else
                {
                    lowFreqText.text = text;
                }
            }

            // This mirrors the low path, but the typed high frequency is raised to at least the
            // current low frequency before the global limits are applied.
            if (highFreqText.isFocused == false && highFreqTextWasFocused == true)
            {
                float freqText = float.Parse(highFreqText.text);

                if (freqText < outputChannel.xoverLowFreq)
                {
                    freqText = outputChannel.xoverLowFreq;
                }

                if (freqText < StaticVars.cXOverMinFreq)
                {
                    freqText = StaticVars.cXOverMinFreq;
                }
                else if (freqText > StaticVars.cXOverMaxFreq)
                {
                    freqText = StaticVars.cXOverMaxFreq;
                }
                outputChannel.xoverHighFreq = freqText;


                if (freqText < 100.0f)
                {
                    crossoverSlider.maxSlider.value = freqText.ScaleInRange(20.0f, 100.0f, 0.0f, 0.3f);
                }
                else if (freqText >= 100.0f && freqText < 1000.0f)
                {
                    crossoverSlider.maxSlider.value = freqText.ScaleInRange(100.0f, 1000.0f, 0.3f, 0.6f);
                }
                else
                {
                    crossoverSlider.maxSlider.value = freqText.ScaleInRange(1000.0f, 20000.0f, 0.6f, 1.0f);
                }

                //The only exception to having the "Hz" unit symbol in front is when slider reaches the 20Hz minimun, and it displays "Bypass" in front, not 20Hz
                highFreqText.text += "Hz";

                sendXOverHighFreqToDSPs(false); // do not wait for response, that is only necessary when move is continuous when using the slider, not using the text field
            }
            else if (highFreqText.isFocused == false)//actualize text of Freq
            {
                String text = GetSliderHertz(crossoverSlider.maxSlider.value);

                // The top slider position gives 20000 / 1000 with the KHz unit, which formats as
                // "20.0KHz". That exact text is shown as "Bypass".
                if (text == "20.0KHz")
                {
                    highFreqText.text = "Bypass";
                }
                else
                {
                    highFreqText.text = text;
                }
            }

            // calculateDelayFromText both moves the slider and returns the stored fraction. Mono
            // delay goes out through the same command as the left delay.
            if (monoDelayOutputsText.isFocused == false && monoTimeTextWasFocused == true)
            {
                float valLue = calculateDelayFromText(ref monoDelayOutputsText,ref monoDelaySlider);

                outputChannel.monoDelay = valLue;

                sendOutputDelayLeftMonoToDSPs(outputChannel.chNumber, valLue);
            }
            else if (monoDelayOutputsText.isFocused == false)
            {
                // While idle, the field shows the stored delay as a distance or a time, depending
                // on the shared unit.
                if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
                {
                    monoDelayOutputsText.text = GetDistanceDelay(outputChannel.monoDelay);
                }
                else if (delayUnit == DelayUnit.milliseconds)
                {
                    monoDelayOutputsText.text = GetTimeDelay(outputChannel.monoDelay);
                }
            }

            if (leftDelayOutputsText.isFocused == false && leftTimeTextWasFocused == true)
            {
                float valLue = calculateDelayFromText(ref leftDelayOutputsText, ref leftDelaySlider);

                outputChannel.leftDelay = valLue;

                sendOutputDelayLeftMonoToDSPs(outputChannel.chNumber, valLue);
            }
            else if (leftDelayOutputsText.isFocused == false)
            {
                if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
                {
                    leftDelayOutputsText.text = GetDistanceDelay(outputChannel.leftDelay);
                }
                else if (delayUnit == DelayUnit.milliseconds)
                {
                    leftDelayOutputsText.text = GetTimeDelay(outputChannel.leftDelay);
                }
            }

            if (rightDelayOutputsText.isFocused == false && rightTimeTextWasFocused == true)
            {
                float valLue = calculateDelayFromText(ref rightDelayOutputsText, ref rightDelaySlider);

                outputChannel.rightDelay = valLue;

                sendOutputDelayRightToDSPs(outputChannel.chNumber, valLue);
            }
            else if (rightDelayOutputsText.isFocused == false)
            {
                if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
                {
                    rightDelayOutputsText.text = GetDistanceDelay(outputChannel.rightDelay);
                }
                else if (delayUnit == DelayUnit.milliseconds)
                {
                    rightDelayOutputsText.text = GetTimeDelay(outputChannel.rightDelay);
                }
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        // These are recorded after the try block so the next call's focus-loss check works even
        // when parsing failed.
        lowFreqTextWasFocused = lowFreqText.isFocused;
        highFreqTextWasFocused = highFreqText.isFocused;

        monoTimeTextWasFocused = monoDelayOutputsText.isFocused;
        leftTimeTextWasFocused = leftDelayOutputsText.isFocused;
        rightTimeTextWasFocused = rightDelayOutputsText.isFocused;

        low12.color = (outputChannel.xoverLowSlope == 12) ? StaticVars.UI_BLUE : Color.black;
        low18.color = (outputChannel.xoverLowSlope == 18) ? StaticVars.UI_BLUE : Color.black;
        low24.color = (outputChannel.xoverLowSlope == 24) ? StaticVars.UI_BLUE : Color.black;
        high12.color = (outputChannel.xoverHighSlope == 12) ? StaticVars.UI_BLUE : Color.black;
        high18.color = (outputChannel.xoverHighSlope == 18) ? StaticVars.UI_BLUE : Color.black;
        high24.color = (outputChannel.xoverHighSlope == 24) ? StaticVars.UI_BLUE : Color.black;

        // Only slope 18 is labelled Butterworth; any other slope value (12 or 24 from the buttons)
        // is labelled Linkwitz-Riley.
        crossoverTxtLow.text = (outputChannel.xoverLowSlope == 18) ? "High Pass Butterworth" : "High Pass Linkwitz-Riley";
        crossoverTxtHigh.text = (outputChannel.xoverHighSlope == 18) ? "Low Pass Butterworth" : "Low Pass Linkwitz-Riley";

        
        // The mono and left polarity buttons both reflect the same _180degOnLeft flag.
        monoDegBtn.image.color = outputChannel._180degOnLeft ? StaticVars.UI_BLUE : Color.black;

        degBtnLeft.image.color = outputChannel._180degOnLeft ? StaticVars.UI_BLUE : Color.black;

        degBtnRight.image.color = outputChannel._180degOnRight ? StaticVars.UI_BLUE : Color.black;

        // The static flag is cleared right after this instance uses it.
        if (mustUpdateDelaySliders)
        {
            updateDelaySliders();
            mustUpdateDelaySliders = false;
        }
    }

    /// <summary>
    /// This parses the field's number in the current unit, moves the slider, and returns the
    /// fraction to store. In a distance unit, the stored value is 1 − text/max and the slider is
    /// text/max: for a text of half of cMaxDelayInches, both are 0.5. A text of 0 stores 1 and puts
    /// the slider at 0. A negative text counts as 0 distance (stored 1), and a text above the
    /// maximum stores 0. In milliseconds, the stored value is text/max, limited to 0–1. A parse
    /// failure throws to the caller.
    /// </summary>
    private float calculateDelayFromText(ref InputField delayOutputsText, ref Slider delaySlider) {

        float valLue = -1.0f;

        float delayText = float.Parse(delayOutputsText.text);

        if (delayUnit == DelayUnit.inches)
        {
            if (delayText >= 0 && delayText <= StaticVars.cMaxDelayInches)
            {
                valLue = 1.0f - (float.Parse(delayOutputsText.text) / StaticVars.cMaxDelayInches);
            }
            else if (delayText < 0)
            {
                valLue = 1.0f;
            }
            else if (delayText > StaticVars.cMaxDelayInches)
            {
                valLue = 0.0f;
            }

            delaySlider.value = 1.0f - valLue;
        }
        else if (delayUnit == DelayUnit.centimeters)
        {
            if (delayText >= 0 && delayText <= StaticVars.cMaxDelayCentimeters)
            {
                valLue = 1.0f - (float.Parse(delayOutputsText.text) / StaticVars.cMaxDelayCentimeters);
            }
            else if (delayText < 0)
            {
                valLue = 1.0f;
            }
            else if (delayText > StaticVars.cMaxDelayCentimeters)
            {
                valLue = 0.0f;
            }

            delaySlider.value = 1.0f - valLue;
        }
        else if (delayUnit == DelayUnit.milliseconds)
        {
            if (delayText >= 0 && delayText <= StaticVars.cMaxDelay_mS)
            {
                valLue = float.Parse(delayOutputsText.text) / StaticVars.cMaxDelay_mS;
            }
            else if (delayText < 0)
            {
                valLue = 0.0f;
            }
            else if (delayText > StaticVars.cMaxDelay_mS)
            {
                valLue = 1.0f;
            }

            delaySlider.value = valLue;
        }
        return valLue;
    }

    /// <summary>
    /// This pushes the model's frequencies and delays onto the sliders. updateInProgress is held
    /// true meanwhile, so the slider value-changed handlers do not mark the memory as changed and
    /// the guarded send methods do not send.
    /// </summary>
    protected override void GetDefaultValues() {

        bool lastupdateInProgress = false;
        if (updateInProgress)
        {
            lastupdateInProgress = true; // respect a previous "true" flag set from somewhere else
        }
        else
        {
            updateInProgress = true;
        }


        // At exactly 100 Hz this uses the lowest segment, where the text path uses the middle one;
        // both segments meet at slider position 0.3.
        if (outputChannel.xoverLowFreq <= 100.0f)
        {
            crossoverSlider.minSlider.value = outputChannel.xoverLowFreq.ScaleInRange(20.0f, 100.0f, 0.0f, 0.3f);
        }
        else if (outputChannel.xoverLowFreq > 100.0f && outputChannel.xoverLowFreq < 1000.0f)
        {
            crossoverSlider.minSlider.value = outputChannel.xoverLowFreq.ScaleInRange(100.0f, 1000.0f, 0.3f, 0.6f);
        }
        else
        {
            crossoverSlider.minSlider.value = outputChannel.xoverLowFreq.ScaleInRange(1000.0f, 20000.0f, 0.6f, 1.0f);
        }



        if (outputChannel.xoverHighFreq <= 100.0f)
        {
            crossoverSlider.maxSlider.value = outputChannel.xoverHighFreq.ScaleInRange(20.0f, 100.0f, 0.0f, 0.3f);
        }
        else if (outputChannel.xoverHighFreq > 100.0f && outputChannel.xoverHighFreq < 1000.0f)
        {
            crossoverSlider.maxSlider.value = outputChannel.xoverHighFreq.ScaleInRange(100.0f, 1000.0f, 0.3f, 0.6f);
        }
        else
        {
            crossoverSlider.maxSlider.value = outputChannel.xoverHighFreq.ScaleInRange(1000.0f, 20000.0f, 0.6f, 1.0f);
        }


        updateDelaySliders();
        // The flag is reset only if this method set it, so an update already running elsewhere
        // keeps its flag.
        if (lastupdateInProgress == false)
        {
            updateInProgress = false;
        }
    }

    /// <summary>
    /// Arrow keys step the stored fraction by 0.005. In distance units the slider is inverted, so
    /// the right arrow lowers the stored value. For example, in inches 0.5 becomes 0.495 and the
    /// slider goes to 0.505; in milliseconds 0.5 becomes 0.505.
    /// </summary>
    public void sliderLeftDelayMove()
    {

        Debug.Log("sliderLeftDelayMove() called!");

        Persister.instance.memParamChanged = true;

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
        {
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.leftDelay -= 0.005f;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.leftDelay += 0.005f;
            }
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
        {
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.leftDelay += 0.005f;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.leftDelay -= 0.005f;
            }
        }


        // The result is held within 0 to 1. With no arrow key held, the current value is simply
        // clamped, placed on the slider and sent again.
        if (outputChannel.leftDelay < 0)
        {
            outputChannel.leftDelay = 0;
        }
        else if (outputChannel.leftDelay > 1)
        {
            outputChannel.leftDelay = 1;
        }


        // counter the 2 blocks code above in updateDelaySliders()
        if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
        {
            // Uses the same orientation rule as updateDelaySliders, so the slider and the model
            // agree after the step.
            leftDelaySlider.value = 1.0f - outputChannel.leftDelay;
        }
        else if (delayUnit == DelayUnit.milliseconds)
        {
            leftDelaySlider.value = outputChannel.leftDelay;
        }

        // This sends even outside an update check here; the static sender itself drops the command
        // while updateInProgress is true.
        sendOutputDelayLeftMonoToDSPs(outputChannel.chNumber, outputChannel.leftDelay);
        
    }

    /// <summary>
    /// Same stepping, clamping and slider orientation as sliderLeftDelayMove, applied to the right
    /// delay and sent with the right-delay command.
    /// </summary>
    public void sliderRightDelayMove()
    {
        Debug.Log("sliderRightDelayMove() called!");

        Persister.instance.memParamChanged = true;

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
        {
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.rightDelay -= 0.005f;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.rightDelay += 0.005f;
            }
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
        {
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.rightDelay += 0.005f;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.rightDelay -= 0.005f;
            }
        }


        if (outputChannel.rightDelay < 0)
        {
            outputChannel.rightDelay = 0;
        }
        else if (outputChannel.rightDelay > 1)
        {
            outputChannel.rightDelay = 1;
        }


        // counter the 2 blocks code above in updateDelaySliders()
        if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
        {
            rightDelaySlider.value = 1.0f - outputChannel.rightDelay;
        }
        else if (delayUnit == DelayUnit.milliseconds)
        {
            rightDelaySlider.value = outputChannel.rightDelay;
        }

        sendOutputDelayRightToDSPs(outputChannel.chNumber, outputChannel.rightDelay);
    }

    /// <summary>
    /// Same as the left version, for the mono delay, which goes out through the left/mono command.
    /// </summary>
    public void sliderMonoDelayMove()
    {
        Debug.Log("sliderMonoDelayMove() called!");

        Persister.instance.memParamChanged = true;

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
        {
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.monoDelay -= 0.005f;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.monoDelay += 0.005f;
            }
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
        {
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.monoDelay += 0.005f;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.monoDelay -= 0.005f;
            }
        }


        if (outputChannel.monoDelay < 0)
        {
            outputChannel.monoDelay = 0;
        }
        else if (outputChannel.monoDelay > 1)
        {
            outputChannel.monoDelay = 1;
        }


        // counter the 2 blocks code above in updateDelaySliders()
        if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
        {
            monoDelaySlider.value = 1.0f - outputChannel.monoDelay;
        }
        else if (delayUnit == DelayUnit.milliseconds)
        {
            monoDelaySlider.value = outputChannel.monoDelay;
        }

        sendOutputDelayLeftMonoToDSPs(outputChannel.chNumber, outputChannel.monoDelay);
    }

    /// <summary>
    /// The arrow-key step grows with the frequency: 5 Hz below 100, 25 Hz below 1000, 250 Hz below
    /// 10000 and 500 Hz above that. For example, 95 goes up to 100 and the next step reaches 125;
    /// going down from 100 uses the 25 Hz step and gives 75.
    /// </summary>
    public void sliderXOverLowMove()
    {

        Persister.instance.memParamChanged = true;

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
        {
            if (outputChannel.xoverLowFreq < 100f)
            {
                outputChannel.xoverLowFreq += 5f;
            }
            else if (outputChannel.xoverLowFreq >= 100f && outputChannel.xoverLowFreq < 1000f)
            {
                outputChannel.xoverLowFreq += 25f;
            }
            else if (outputChannel.xoverLowFreq >= 1000f && outputChannel.xoverLowFreq < 10000f)
            {
                outputChannel.xoverLowFreq += 250f;
            }
            else if (outputChannel.xoverLowFreq >= 10000f)
            {
                outputChannel.xoverLowFreq += 500f;
            }

            // Only the global limits are applied here; unlike the text path, the low frequency is
            // not capped at the high one.
            if (outputChannel.xoverLowFreq > StaticVars.cXOverMaxFreq)
            {
                outputChannel.xoverLowFreq = StaticVars.cXOverMaxFreq;
            }
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
        {
            if (outputChannel.xoverLowFreq < 100f)
            {
                outputChannel.xoverLowFreq -= 5f;
            }
            else if (outputChannel.xoverLowFreq >= 100f && outputChannel.xoverLowFreq < 1000f)
            {
                outputChannel.xoverLowFreq -= 25f;
            }
            else if (outputChannel.xoverLowFreq >= 1000f && outputChannel.xoverLowFreq < 10000f)
            {
                outputChannel.xoverLowFreq -= 250f;
            }
            else if (outputChannel.xoverLowFreq >= 10000f)
            {
                outputChannel.xoverLowFreq -= 500f;
            }

            if (outputChannel.xoverLowFreq < StaticVars.cXOverMinFreq)
            {
                outputChannel.xoverLowFreq = StaticVars.cXOverMinFreq;
            }
        }

        // The slider is moved to match the stepped frequency, using the same three-segment mapping
        // as the text commit.
        float freq = outputChannel.xoverLowFreq;

        if (freq < 100f)
        {
            crossoverSlider.minSlider.value = freq.ScaleInRange(20f, 100f, 0f, 0.3f);
        }
        else if (freq >= 100f && freq < 1000f)
        {
            crossoverSlider.minSlider.value = freq.ScaleInRange(100f, 1000f, 0.3f, 0.6f);
        }
        else
        {
            crossoverSlider.minSlider.value = freq.ScaleInRange(1000f, 20000f, 0.6f, 1f);
        }

        sendXOverLowFreqToDSPs(true); // wait for response, as it is called while moving with arrows, to avoid flooding the DSP commands buffer
        
    }

    /// <summary>
    /// The same band-based stepping, limits and slider placement as sliderXOverLowMove, applied to
    /// the high frequency.
    /// </summary>
    public void sliderXOverHighMove()
    {
        Persister.instance.memParamChanged = true;

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
        {
            if (outputChannel.xoverHighFreq < 100f)
            {
                outputChannel.xoverHighFreq += 5f;
            }
            else if (outputChannel.xoverHighFreq >= 100f && outputChannel.xoverHighFreq < 1000f)
            {
                outputChannel.xoverHighFreq += 25f;
            }
            else if (outputChannel.xoverHighFreq >= 1000f && outputChannel.xoverHighFreq < 10000f)
            {
                outputChannel.xoverHighFreq += 250f;
            }
            else if (outputChannel.xoverHighFreq >= 10000f)
            {
                outputChannel.xoverHighFreq += 500f;
            }

            if (outputChannel.xoverHighFreq > StaticVars.cXOverMaxFreq)
            {
                outputChannel.xoverHighFreq = StaticVars.cXOverMaxFreq;
            }
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
        {
            if (outputChannel.xoverHighFreq < 100f)
            {
                outputChannel.xoverHighFreq -= 5f;
            }
            else if (outputChannel.xoverHighFreq >= 100f && outputChannel.xoverHighFreq < 1000f)
            {
                outputChannel.xoverHighFreq -= 25f;
            }
            else if (outputChannel.xoverHighFreq >= 1000f && outputChannel.xoverHighFreq < 10000f)
            {
                outputChannel.xoverHighFreq -= 250f;
            }
            else if (outputChannel.xoverHighFreq >= 10000f)
            {
                outputChannel.xoverHighFreq -= 500f;
            }

            if (outputChannel.xoverHighFreq < StaticVars.cXOverMinFreq)
            {
                outputChannel.xoverHighFreq = StaticVars.cXOverMinFreq;
            }
        }


        float freq = outputChannel.xoverHighFreq;

        if (freq < 100f)
        {
            crossoverSlider.maxSlider.value = freq.ScaleInRange(20f, 100f, 0f, 0.3f);
        }
        else if (freq >= 100f && freq < 1000f)
        {
            crossoverSlider.maxSlider.value = freq.ScaleInRange(100f, 1000f, 0.3f, 0.6f);
        }
        else
        {
            crossoverSlider.maxSlider.value = freq.ScaleInRange(1000f, 20000f, 0.6f, 1f);
        }

        sendXOverHighFreqToDSPs(true); // wait for response, as it is called while moving with arrows, to avoid flooding the DSP commands buffer
    }

    /// <summary>
    /// When the pointer is released, the final dragged frequency is sent once. It is sent
    /// unconditionally, not gated on the previous command's response.
    /// </summary>
    public void sliderXOverHighPointerUp()
    {
        sendXOverHighFreqToDSPs(false); // do not wait for response, as it is called only at PointerUp, to avoid flooding the DSP commands buffer and response when moving the slider

    }

    public void sliderXOverLowPointerUp()
    {
        sendXOverLowFreqToDSPs(false); // do not wait for response, as it is called only at PointerUp, to avoid flooding the DSP commands buffer and response when moving the slider
    }

    /// <summary>
    /// Drag events send the delay on every change. The frequency sliders send only at pointer-up.
    /// </summary>
    public void sliderDelayLeftDrag()
    {
        updateLeftDelaySlider();
    }

    public void sliderDelayRightDrag()
    {
        updateRightDelaySlider();
    }

    public void sliderDelayMonoDrag()
    {
        updateMonoDelaySlider();
    }

    /// <summary>
    /// This converts the slider position back into the stored fraction, the reverse of
    /// updateDelaySliders. It is skipped while updateInProgress is true, so programmatic slider
    /// moves neither mark the memory as changed nor send.
    /// </summary>
    private void updateLeftDelaySlider() {
        if (!updateInProgress)
        {
            Persister.instance.memParamChanged = true;

            // counter the 2 blocks code above in updateDelaySliders()
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.leftDelay = 1.0f - leftDelaySlider.value;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.leftDelay = leftDelaySlider.value;
            }

            sendOutputDelayLeftMonoToDSPs(outputChannel.chNumber, outputChannel.leftDelay);
        }
    }

    /// <summary>
    /// Slider-to-model conversion for the right delay, with the same orientation rule and
    /// updateInProgress guard as the left one.
    /// </summary>
    private void updateRightDelaySlider()
    {
        if (!updateInProgress)
        {
            Persister.instance.memParamChanged = true;

            // counter the 2 blocks code above in updateDelaySliders()
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.rightDelay = 1.0f - rightDelaySlider.value;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.rightDelay = rightDelaySlider.value;
            }

            sendOutputDelayRightToDSPs(outputChannel.chNumber, outputChannel.rightDelay);
        }
    }

    /// <summary>
    /// Slider-to-model conversion for the mono delay, sent through the left/mono command.
    /// </summary>
    private void updateMonoDelaySlider()
    {
        if (!updateInProgress)
        {
            Persister.instance.memParamChanged = true;

            // counter the 2 blocks code above in updateDelaySliders()
            if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
            {
                outputChannel.monoDelay = 1.0f - monoDelaySlider.value;
            }
            else if (delayUnit == DelayUnit.milliseconds)
            {
                outputChannel.monoDelay = monoDelaySlider.value;
            }

            sendOutputDelayLeftMonoToDSPs(outputChannel.chNumber, outputChannel.monoDelay);
        }
    }

    /// <summary>
    /// Model-to-slider: in milliseconds the slider equals the stored fraction, and in distance
    /// units it is inverted. For example, a stored 0.2 puts the slider at 0.8 in inches.
    /// </summary>
    private void updateDelaySliders() {
        if (delayUnit == DelayUnit.milliseconds)
        {
            monoDelaySlider.value = outputChannel.monoDelay;
            leftDelaySlider.value = outputChannel.leftDelay;
            rightDelaySlider.value = outputChannel.rightDelay;
        }
        else if (delayUnit == DelayUnit.inches || delayUnit == DelayUnit.centimeters)
        {
            monoDelaySlider.value = 1.0f - outputChannel.monoDelay;
            leftDelaySlider.value = 1.0f - outputChannel.leftDelay;
            rightDelaySlider.value = 1.0f - outputChannel.rightDelay;
        }
    }

    /// <summary>
    /// This formats a slider position as a frequency with one decimal place, switching to KHz in
    /// the top segment. For example, 0 gives "20.0Hz" and 1.0 gives "20.0KHz"; both strings are
    /// compared against literally in UpdateChannelAndUI.
    /// </summary>
    private String GetSliderHertz(float value)
    {

        float val = 0;
        String uni = "";

        if (value <= 0.3)
        {
            val = value.ScaleInRange(0.0f, 0.3f, 20.0f, 100.0f);
            uni = "Hz";
        }
        else if (value > 0.3 && value <= 0.6)
        {
            val = value.ScaleInRange(0.3f, 0.6f, 100f, 1000f);
            uni = "Hz";
        }
        else
        {
            val = value.ScaleInRange(0.6f, 1.0f, 1000f, 20000f);
            val = val / 1000;
            uni = "KHz";
        }

        return val.ToString("0.0") + uni;
    }

    private float NormalizeDistDelay(float distDelay)
    {
        return distDelay / StaticVars.cMaxDelayInches;
    }

    private float NormalizeTimeDelay(float timeDelay)
    {
        return timeDelay / StaticVars.cMaxDelay_mS;
    }

    /// <summary>
    /// Scales the fraction by cMaxDelay_mS, floors it at 0 and formats it with one decimal place.
    /// For example, a fraction of 0.5 shows half of the maximum in mS.
    /// </summary>
    private String GetTimeDelay(float value)
    {
        float val = value * StaticVars.cMaxDelay_mS;
        if (val < 0.0f)
        {
            val = 0.0f;
        }
        return val.ToString("0.0") + "mS";
    }

    /// <summary>
    /// Distance is the inverse of the stored fraction: a stored 1 shows 0.0 and a stored 0 shows
    /// the full maximum for the unit.
    /// </summary>
    private String GetDistanceDelay(float value)
    {

        float val = 0;
        String uni = "";

        if (delayUnit == DelayUnit.inches)
        {
            val = ((1.0f - value) * StaticVars.cMaxDelayInches);
            uni = "in";
        }
        else if (delayUnit == DelayUnit.centimeters)
        {
            val = ((1.0f - value) * StaticVars.cMaxDelayCentimeters);
            uni = "cm";
        }

        if (val < 0.0f)
        {
            val = 0.0f;
        }

        return val.ToString("0.0") + uni;
    }

    /// <summary>
    /// The fraction is scaled to a 16-bit count, truncating: 0.5 gives 32767. Buffer.BlockCopy
    /// copies the two bytes in the machine's byte order, which puts the low byte first on
    /// little-endian systems. The packet is the command byte, a 1, the channel number and the two
    /// bytes.
    /// </summary>
    public static void sendOutputDelayLeftMonoToDSPs(byte chNumber, float delay)
    {
        if (!updateInProgress)
        {
            ushort[ ] monoDelay = { (ushort)(65535d * delay) };// 65535 max
            byte[ ] buffer = new byte[2];
            Buffer.BlockCopy(monoDelay, 0, buffer, 0, 2);
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_DELAY_LEFT, Convert.ToByte(true), chNumber, buffer[0], buffer[1] });
        }
        else
        {
            Debug.Log("ERROR!!! sendOutputDelayLeftMonoToDSPs() missed!");
        }
    }

    public static void sendOutputDelayRightToDSPs(byte chNumber, float delay)
    {
        if (!updateInProgress)
        {
            ushort[ ] rightDelay = { (ushort)(65535d * delay) };// 65535 max
            byte[ ] buffer = new byte[2];
            Buffer.BlockCopy(rightDelay, 0, buffer, 0, 2);
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_DELAY_RIGHT, Convert.ToByte(true), chNumber, buffer[0], buffer[1] });
        }
        else
        {
            Debug.Log("ERROR!!! sendOutputDelayRightToDSPs() missed!");
        }
    }

    /// <summary>
    /// A four-byte packet carrying both slopes at once, so the hardware always gets the pair.
    /// </summary>
    public static void sendXOverSlopeToDSPs(byte chNumber, byte xoverLowSlope,  byte xoverHighSlope)
    {
        if (!updateInProgress)
        {
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_XOVER_SLOPE, chNumber, xoverLowSlope, xoverHighSlope });

            Debug.Log("sendXOverSlopeToDSPs() = " + xoverLowSlope.ToString() + " - " + xoverHighSlope.ToString());
        }
        else
        {
            Debug.Log("ERROR!!! sendXOverSlopeToDSPs() missed!");
        }
    }

    /// <summary>
    /// Convert.ToInt32 rounds to the nearest integer, with ties going to the even number: 124.5 Hz
    /// is sent as 124.
    /// </summary>
    public void sendXOverLowFreqToDSPs(bool mustWaitForResponse)
    {
        int lowFreqInt = Convert.ToInt32(outputChannel.xoverLowFreq);
        sendXOverLowFreqToDSPs(outputChannel.chNumber, lowFreqInt, mustWaitForResponse);
    }
    /// <summary>
    /// When mustWaitForResponse is true, the command goes out only if the previous command was
    /// received successfully, and otherwise it is dropped and logged. This lets arrow-key repeats
    /// skip steps rather than pile up. The frequency is sent high byte first: 1000 Hz gives 0x03,
    /// 0xE8.
    /// </summary>
    public static void sendXOverLowFreqToDSPs(byte chNumber, int lowFreq, bool mustWaitForResponse)
    {
        if (!updateInProgress && ((mustWaitForResponse && CommManager.wasLastCmdReceivedSuccessfully) || (!mustWaitForResponse) ))
        {
            byte lowFreqL = (byte)(lowFreq & 0xff);
            byte lowFreqH = (byte)((lowFreq >> 8) & 0xff);
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_XOVER_FREQ_LOW, chNumber, lowFreqH, lowFreqL });

            Debug.Log("sendXOverLowFreqToDSPs() = " + lowFreq.ToString());
        }
        else
        {
            Debug.Log("ERROR!!! sendXOverLowFreqToDSPs() missed!");
        }
    }

    public void sendXOverHighFreqToDSPs(bool mustWaitForResponse)
    {
        int highFreqInt = Convert.ToInt32(outputChannel.xoverHighFreq);
        sendXOverHighFreqToDSPs(outputChannel.chNumber, highFreqInt, mustWaitForResponse);
    }
    /// <summary>
    /// Same gate and high-byte-first layout as the low-frequency sender, using the high-frequency
    /// command.
    /// </summary>
    public static void sendXOverHighFreqToDSPs(byte chNumber, int highFreq, bool mustWaitForResponse)
    {
        if (!updateInProgress && ((mustWaitForResponse && CommManager.wasLastCmdReceivedSuccessfully) || (!mustWaitForResponse)))
        {
            byte highFreqL = (byte) ( highFreq      & 0xff);
            byte highFreqH = (byte) ((highFreq>>8)  & 0xff);
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_XOVER_FREQ_HIGH, chNumber, highFreqH, highFreqL });
            
            Debug.Log("sendXOverHighFreqToDSPs() = " + highFreq.ToString());
        }
        else
        {
            Debug.Log("ERROR!!! sendXOverHighFreqToDSPs() missed!");
        }
    }

    /// <summary>
    /// Unlike the other senders, this one has no updateInProgress check, so callers guard it
    /// themselves. The polarity flag travels as 0 or 1.
    /// </summary>
    public static void sendOutput180degToDSP(byte chNumber, byte LRChannel, bool _180deg)
    {
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_180_DEG, chNumber, LRChannel, Convert.ToByte(_180deg) });
    }
}
