/*
 * Opens a popup copy of a caller's EQ and RTA views. ShowEQ points the popup's controllers at the
 * caller's data and disables the caller's controllers. HidePopup re-enables them, reloads them
 * from the popup's data and closes the popup. ShowEQ must run first, because HidePopup uses the
 * callers it stored.
 */
using UnityEngine;

public class PopupEQ_RTA : MonoBehaviour {

    public RTABaseController    RTA;
    public EQBaseController     EQ;

    private RTABaseController   originalRTA;
    private EQBaseController    originalEQ;

    public void ShowEQ(EQBaseController callerEQ, RTABaseController callerRTA)
    {
        originalEQ = callerEQ;
        originalRTA = callerRTA;

        RTA.Initialize(originalRTA.rta, true);
        EQ.Initialize(originalEQ.channel, originalEQ.eq, callerRTA);

        originalEQ.enabled = originalRTA.enabled = false;
    }

    public void HidePopup()
    {
        originalEQ.enabled = originalRTA.enabled = true;
        originalRTA.Initialize(RTA.rta, true);
        originalEQ.Initialize(EQ.channel, EQ.eq);
        gameObject.SetActive(false);
    }
}
