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
            if (!gainText.isFocused && gainTextWasFocused)
            {
                float value = float.Parse(gainText.text);
                inputGainSlider.value = value;
                channel.inputGain = inputGainSlider.value;
                gainText.text = gainText.text + "dB";
            }
            else if (!gainText.isFocused)
            { 
                gainText.text = inputGainSlider.value.ToString("0.0") + "dB";
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        gainTextWasFocused = gainText.isFocused;
        muteBtn.image.color = (channel.muteOn) ? StaticVars.UI_BLUE : Color.black;

        if (!Persister.instance.milcClicpStatus && Persister.instance.hardwareIsAlive)
        {
            Texture2D tex = Resources.Load("ledMILCActive") as Texture2D;
			Sprite s = Sprite.Create (tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
			milcLED.sprite = s;
        }
        else                
        {
            Texture2D tex = Resources.Load("ledMILCInactive") as Texture2D;
            Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            milcLED.sprite = s;
        }
    }

    protected override void GetDefaultValues()
    { 
        bool alreadyInUpdate = false;
        if (updateInProgress)
            alreadyInUpdate = true;
        else updateInProgress = true;

        inputGainSlider.value = channel.inputGain;

        if (!alreadyInUpdate) updateInProgress = false;
    }

    public void sliderMove()
    {
        Persister.instance.memParamChanged = true;
        if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            channel.inputGain += 0.5f;
            if (channel.inputGain > 12.0f)
                channel.inputGain = 12.0f;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            channel.inputGain -= 0.5f;
            if (channel.inputGain < -20.0f)
                channel.inputGain = -20.0f;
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
        byte command = 0x01;
        byte gainValue = (byte)(255.0 * ((inputGain - (-20.0f)) / (12.0f - (-20.0f))));   //0 = -20dB 255 = +12dB
        Debug.Log("Gain value=" + gainValue.ToString());
        CommManager.sendDataToHardware(new byte[] { command, chNumber, gainValue });
    }

    private void sendInputMuteToDSP(bool mute)
    {
        sendInputMuteToDSP(channel.chNumber, channel.muteOn);
    }

    public static void getInputGainsFromHW()
    {
        CommManager.sendDataToHardware(new byte[] { 0x82 });
    }

    public static void sendInputMuteToDSP(byte chNumber, bool mute)
    {
        CommManager.sendDataToHardware(new byte[] { 0x24, chNumber, (byte)System.Convert.ToInt32(mute) });
    }
}
