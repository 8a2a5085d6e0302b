/*
 * Holds five on/off flags, one for each channel-pair link, and all of them start false when a
 * ChLinking is constructed.
 */
using UnityEngine;

public class ChLinking {

    public bool link12_34;
    public bool link56_78;
    public bool link9_10;
    public bool link34_56;
    public bool link7_8;

    public ChLinking() {
        link12_34 = false;
        link56_78 = false;
        link9_10 = false;
        link34_56 = false;
        link7_8 = false;
    }
}
