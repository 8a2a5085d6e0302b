using UnityEngine;
using UnityEngine.UI;

// Two-thumb range slider: moving one thumb past the other pushes the other along, so min <= max always holds
public class DualSliderController : MonoBehaviour
{
    public Slider minSlider;
    public Slider maxSlider;

    private bool _initialized;

    public void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;

        minSlider.onValueChanged.AddListener(delegate (float value)
        {
            if (value > maxSlider.value)
            {
                maxSlider.value = value;
            }
        });

        maxSlider.onValueChanged.AddListener(delegate (float value)
        {
            if (value < minSlider.value)
            {
                minSlider.value = value;
            }
        });

        if (minSlider.value > maxSlider.value)
        {
            maxSlider.value = minSlider.value;
        }
    }
}
