/*
 * Sets up the input-channel view from the chosen channel and the stored input RTA, and lets the
 * arrow keys move the vertical scrollbar.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputPanel : MonoBehaviour
{
    public InputGainModifier    gain;
    public Scrollbar            verticalScrollBar;
    public RTABaseController    rta;

    public void Initialize(InputChannel channel)
    {
        gain.Initialize(channel);
        rta.Initialize(Persister.instance.inputRTA, false);
    }
    
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Each key press moves the scrollbar by 0.05 and clamps it to 0..1, so Up at 0.98
            // gives 1, not 1.03.
            verticalScrollBar.value = verticalScrollBar.value + 0.05f > 1 ? 1 : verticalScrollBar.value + 0.05f;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            verticalScrollBar.value = verticalScrollBar.value - 0.05f < 0 ? 0 : verticalScrollBar.value - 0.05f;
        }
    }
}
