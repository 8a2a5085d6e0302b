/*
 * Panel for an input channel's delay and 180-degree settings, with mono and stereo groups, a
 * slider and text field per delay, and a 180-degree button for each side.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputDelayModifier : InputChannelModifier
{
    /// <summary>
    /// Containers for the mono and stereo control groups.
    /// </summary>
    public GameObject mono;
    public GameObject stereo;
    public Slider monoDelaySlider;
    public Slider leftDelaySlider;
    public Slider rightDelaySlider;
    public InputField monoText;
    public InputField leftText;
    public InputField rightText;
    public Button mono180degBtn;
    public Button left180Btn;
    public Button right180Btn;

	private bool monoTextWasFocused = false;
    private bool leftTextWasFocused = false;
    private bool rightTextWasFocused = false;

     /// <summary>
     /// Registers click handlers on the three 180-degree buttons and value-change handlers on the
     /// three delay sliders.
     /// </summary>
     protected override void SetHandlers()
    {
        mono180degBtn.onClick.AddListener(delegate 
            {
            });

        left180Btn.onClick.AddListener(delegate 
            {
            });

        right180Btn.onClick.AddListener(delegate 
            { 
            });

        monoDelaySlider.onValueChanged.AddListener(delegate(float a) 
            { 
            });

        leftDelaySlider.onValueChanged.AddListener(delegate(float a) 
            {
            });

        rightDelaySlider.onValueChanged.AddListener(delegate(float a) 
            {
            });
    }

    protected override void InitUIElements()
    {
    }

    protected override void UpdateChannelAndUI()
    {
    }

    protected override void GetDefaultValues()
    {
    }
    
    public void sliderDelayLeftMove()
    {
    }

    public void sliderDelayRightMove()
    {
    }

    public void sliderDelayMonoMove()
    {
    }

    private void sendInput180degToDSP(bool _180degLeft, bool _180degRight)
    {
    }

    /// <summary>
    /// The static overloads take the channel number explicitly so they can be called without a
    /// panel instance; the private ones above them take only the values.
    /// </summary>
    public static void sendInput180degToDSP(byte chNumber, bool _180degLeft, bool _180degRight)
    {
    }

    private void sendDelayLeftToDSP(float delayLeft)
    {
    }

    public static void sendDelayLeftToDSP(byte chNumber, float delayLeft)
    {
    }

    private void sendDelayRightToDSP(float delayRight)
    {
    }

    public static void sendDelayRightToDSP(byte chNumber, float delayRight)
    {
    }
}
