/*
 * Holds per-band RTA byte values. rtaData stays null until initRTAData allocates 30 zeroed bytes,
 * and each later call replaces the array with a fresh zeroed one.
 */
using UnityEngine;

public class RTAObject {

    public byte[] rtaData;

    public void initRTAData()
    {
        rtaData = new byte[StaticVars.cMaxNumRTABands];
    }
}
