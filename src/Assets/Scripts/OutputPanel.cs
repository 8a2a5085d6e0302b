/*
 * Fills the output-channel view: it hands the chosen channel to its summing, crossover, AccuBass
 * and all-pass controls, the stored output RTA to the RTA view and the stored EQ to the EQ view.
 * Every frame it shows or hides the all-pass control from a Persister flag and resizes the
 * AccuBass block to match. The arrow keys move the scrollbar only after OnSelectVerticalScrollBar
 * has set a shared Persister flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutputPanel : MonoBehaviour
{
    public Scrollbar            verticalScrollBar;
    public SummingModifier      summing;
    public CrossoverOutDelayModifier crossover;
    public AccuBassModifier     accuBass;
    public RTABaseController    rta;
    public EQBaseController     eq;
    public OutputAllPassModifier allPass;

    public void Initialize(OutputChannel channel)
    {
        summing.Initialize(channel);
        crossover.Initialize(channel);
        accuBass.Initialize(channel);
        allPass.Initialize(channel);

        rta.Initialize(Persister.instance.outputRTA, true);
        eq.Initialize(channel, Persister.instance.eq);       
    }

    public void Update()
    {
        if (Persister.instance != null && Persister.instance.isAPFSettingsEnable)
        {
            allPass.gameObject.SetActive(true);
            // With all-pass shown, the AccuBass right anchor moves to the middle so the two blocks
            // share the row; otherwise AccuBass stretches to full width.
            accuBass.gameObject.transform.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1);
            accuBass.gameObject.transform.GetComponent<RectTransform>().offsetMax = new Vector3(15, -185, 0);
        }
        else
        {
            allPass.gameObject.SetActive(false);
            accuBass.gameObject.transform.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
            accuBass.gameObject.transform.GetComponent<RectTransform>().offsetMax = new Vector2(-8, -185);
        }

        if (Persister.instance !=null && Persister.instance._isSelectedOutVerticalScrollBar)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                verticalScrollBar.value = verticalScrollBar.value + 0.05f > 1 ? 1 : verticalScrollBar.value + 0.05f;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                verticalScrollBar.value = verticalScrollBar.value - 0.05f < 0 ? 0 : verticalScrollBar.value - 0.05f;
            }
        }

    }

    public void OnSelectVerticalScrollBar()
    {
        if (Persister.instance != null)
        {
            // Nothing in this class clears the flag, so arrow-key scrolling stays on after the
            // first selection.
            Persister.instance._isSelectedOutVerticalScrollBar = true;
        }
    }
}
