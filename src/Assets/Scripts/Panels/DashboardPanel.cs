/*
 * Forwards one input or output channel to the dashboard's editor components. Every frame it shows
 * or hides the all-pass editor per a Persister flag and steps the vertical scrollbar with the
 * arrow keys.
 */
using UnityEngine;

public class DashboardPanel : MonoBehaviour
{
    public InputGainModifier gain;
    public UnityEngine.UI.Scrollbar verticalScrollBar;
    public SummingModifier summing;
    public CrossoverOutDelayModifier crossover;
    public AccuBassModifier accuBass;
    public RTABaseController outRTA;
    public EQBaseController eqLeft;
    public OutputAllPassModifier allPass;

    public void InitializeInput(InputChannel inChannel)
    {
        gain.Initialize(inChannel);
    }

    public void InitializeOutput(OutputChannel outChannel)
    {
        summing.Initialize(outChannel);

        crossover.Initialize(outChannel);
        accuBass.Initialize(outChannel);
        // The RTA and EQ receive data held by Persister rather than by the channel.
        outRTA.Initialize(Persister.instance.outputRTA, true);
        eqLeft.Initialize(outChannel, Persister.instance.eq);
        allPass.Initialize(outChannel);
    }

    public void Update()
    {
        // Visibility is set again each frame, so a flag change shows on the next Update.
        if (Persister.instance.isAPFSettingsEnable)
        {
            allPass.gameObject.SetActive(true);
        }
        else
            allPass.gameObject.SetActive(false);

        // up / dwn arrows control
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Each Up press adds 0.05 clamped to 1, e.g. 0.98 becomes 1; Down subtracts 0.05
            // clamped to 0.
            verticalScrollBar.value =
                verticalScrollBar.value + 0.05f > 1f ? 1f : verticalScrollBar.value + 0.05f;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            verticalScrollBar.value =
                verticalScrollBar.value - 0.05f < 0f ? 0f : verticalScrollBar.value - 0.05f;
        }
    }
}
