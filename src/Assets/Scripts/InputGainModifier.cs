/*
 * Drives one input channel's gain slider, gain text field, mute button and MILC clip LED. Slider
 * and mute changes are written to the channel. Unless updateInProgress is set, they also mark
 * Persister memory as changed and are sent to the hardware as short command packets through
 * CommManager. GetDefaultValues loads the channel's gain into the slider under that flag, and
 * UpdateChannelAndUI keeps the text field, mute colour and LED in step with the current state.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputGainModifier : InputChannelModifier
{
    public Text ADSDisabled;
    public Slider inputGainSlider;
    public InputField gainText;
    public Button muteBtn;
    public Image milcLED;
    public Text ClipText;

    private bool gainTextWasFocused = false;

    protected override void SetHandlers()
    {
        muteBtn.onClick.AddListener(delegate
            {
                channel.muteOn = !channel.muteOn;
                if (!updateInProgress)
                {
                    Persister.instance.memParamChanged = true;
                    sendInputMuteToDSP(channel.muteOn);
                }
            });

        inputGainSlider.onValueChanged.AddListener(delegate(float a)
            {
                // Skipped on frames where an arrow key was just pressed; those presses are left to
                // sliderMove, which steps by 0.5 and clamps.
                if (!(Input.GetKeyDown(KeyCode.RightArrow)) && !(Input.GetKeyDown(KeyCode.LeftArrow)))
                {
                    channel.inputGain = inputGainSlider.value;
                    if (!updateInProgress)
                    {
                        Persister.instance.memParamChanged = true;
                        sendInputGainToDSP();
                    }
                }
            });
    }

    protected override void InitUIElements()
    {
        milcLED.gameObject.SetActive(channel.milcClipLED);
        ClipText.gameObject.SetActive(channel.milcClipLED);
        inputGainSlider.gameObject.SetActive(true);
        gainText.gameObject.SetActive(true);
        ADSDisabled.gameObject.SetActive(false);
    }

    protected override void UpdateChannelAndUI()
    {
        if (channel == null)
            return;
        try
        {
            // When the field has just lost focus, the typed number moves the slider and channel
            // and gets a "dB" suffix. A parse error, such as for "abc", is logged and leaves the
            // slider as it was.
            if (!gainText.isFocused && gainTextWasFocused)
            {
                inputGainSlider.value = float.Parse(gainText.text);
                channel.inputGain = inputGainSlider.value;
                gainText.text = gainText.text + "dB";
            }
            else if (!gainText.isFocused)
            { 
                // While not being edited, the field mirrors the slider with one decimal, e.g. -4
                // shows "-4.0dB".
                gainText.text = inputGainSlider.value.ToString("0.0") + "dB";
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        // Saved after the checks so the focus-lost transition is seen exactly once.
        gainTextWasFocused = gainText.isFocused;
        muteBtn.image.color = (channel.muteOn) ? StaticVars.UI_BLUE : Color.black;

        if (!Persister.instance.milcClicpStatus && Persister.instance.hardwareIsAlive)
        {
            Texture2D tex = Resources.Load("ledMILCActive") as Texture2D;
			milcLED.sprite = Sprite.Create (tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        }
        else                
        {
            Texture2D tex = Resources.Load("ledMILCInactive") as Texture2D;
            milcLED.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        }
    }

    protected override void GetDefaultValues()
    { 
        // The flag is cleared only if this call set it, so an enclosing update keeps its guard.
        bool alreadyInUpdate = false;
        if (updateInProgress)
            alreadyInUpdate = true;
        else updateInProgress = true;

        // Setting the slider raises onValueChanged; the flag stops that change from being marked
        // in Persister or resent.
        inputGainSlider.value = channel.inputGain;

        if (!alreadyInUpdate) updateInProgress = false;
    }

    public void sliderMove()
    {
        Persister.instance.memParamChanged = true;
        if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            // E.g. at 0.25 below cMaxInputGain, one step would pass the limit, so the gain is
            // clamped to cMaxInputGain.
            channel.inputGain += 0.5f;
            if (channel.inputGain > StaticVars.cMaxInputGain)
                channel.inputGain = StaticVars.cMaxInputGain;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            channel.inputGain -= 0.5f;
            if (channel.inputGain < StaticVars.cMinInputGain)
                channel.inputGain = StaticVars.cMinInputGain;
        }

        inputGainSlider.value = channel.inputGain;
        sendInputGainToDSP();
    }

    private void sendInputGainToDSP()
    {
        sendInputGainToDSP(channel.chNumber, channel.inputGain);
    }

    public static void sendInputGainToDSP(byte chNumber, float inputGain)
    {
        // Linear map of cMinInputGain..cMinInputGain+cInputGainRange onto 0..255 with truncation,
        // e.g. a gain halfway up gives 127.5, stored as 127.
        byte gainValue = (byte)(255.0 * ((inputGain - StaticVars.cMinInputGain) / StaticVars.cInputGainRange));   //0 = -20dB 255 = +12dB
        Debug.Log("Gain value=" + gainValue.ToString());
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_INPUT_GAIN, chNumber, gainValue });
    }

    private void sendInputMuteToDSP(bool mute)
    {
        sendInputMuteToDSP(channel.chNumber, channel.muteOn);
    }

    public static void getInputGainsFromHW()
    {
        CommManager.sendDataToHardware(new byte[] { StaticVars.GET_APP_INPUT_GAIN });
    }

    public static void sendInputMuteToDSP(byte chNumber, bool mute)
    {
        // Mute is sent as 1 for on and 0 for off.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_INPUT_MUTE, chNumber, (byte)System.Convert.ToInt32(mute) });
    }
}
