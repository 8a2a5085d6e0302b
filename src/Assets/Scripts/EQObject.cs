/*
 * Tracks EQ drawing and slider state and reports how many bands the current EQ type uses.
 */
using UnityEngine;

public class EQObject {
    public bool drawEQEnabled;
    public bool autoEQOn;

    public int lastSliderUsedIdx = -1, lastPEQSliderUsedIdx = -1, lastQFilterSliderUsedIdx = -1;
    public enum EQType { _30Bands, _10Bands, _14Bands };
    public static int eqType;

    /// <summary>
    /// eqType is static, so every EQObject shares it. A value of 1 gives 10 bands, 2 gives 14, and
    /// any other value, 0 included, gives 30. This matches the order of the EQType members.
    /// </summary>
    public int GetCurrentBands(){
        switch (eqType) {
            case 1:
                return StaticVars.cMaxNumPEQBands;

            case 2:
                return 14;

            default:
                return StaticVars.cMaxNumEQBands;
        }
    }
}
