/*
 * Input channel with gain, delay, mute and phase settings, which resetValues returns to zero or
 * off.
 */
using UnityEngine;

public class InputChannel : Channel {

    public bool milcClipLED, muteOn, mono180degOn, left180DegOn, right180DegOn;
    public float inputGain, monoDelay, leftDelay, rightDelay;

    /// <summary>
    /// Leaves milcClipLED and isChMono as they are. Only the gain, the three delays, mute, the
    /// three phase flags, the number and the names are reset.
    /// </summary>
    public override void resetValues()
    {
        inputGain = 0;
        muteOn = false;
        monoDelay = 0;
        leftDelay = 0;
        rightDelay = 0;
        mono180degOn = false;
        left180DegOn = false;
        right180DegOn = false;

        chNumber = 0;
        chName = JsonController.GetText(TextID.channel_name, "Ch name");
        chTitle = JsonController.GetText(TextID.channel_name, "Ch name");
    }
}
