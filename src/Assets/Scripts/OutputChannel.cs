/*
 * Stores output channel state for the left and right sides: level, mute, phase, delay, crossover,
 * accubass threshold and level, and per-band lists for graphic EQ, parametric EQ and all-pass
 * filters. The lists start empty, so a caller must fill them to the StaticVars band counts before
 * calling resetValues, which only overwrites entries; Memory.init does this. Input summing is kept
 * as a comma-separated string of input indexes. IsInputChannelEnabled reads that string, and
 * modifyInputSummingChannels rewrites it and sets Persister.instance.memParamChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutputChannel : Channel {

    public int linkTo = -1;
    public float levelLeft, levelRight;
    public bool muteOnLeft, muteOnRight, ACR3LevelOn, monoOn, _180degOnLeft, _180degOnRight;
    public string defaultInputSummingChannels = "";
    public string inputSummingChannels = "";
    public bool accubassBypassOn;
    public float accubassThres, accubassLevel;
    /// <summary>
    /// Delays start at 1, not 0, and resetValues restores them to 1.
    /// </summary>
    public float monoDelay = 1, leftDelay = 1, rightDelay = 1;
    public float xoverLowFreq = StaticVars.cXOverMinFreq, xoverHighFreq = StaticVars.cXOverMaxFreq;

    public byte xoverLowSlope = 24, xoverHighSlope = 24;

    public List<float> EQValuesLeft = new List<float>();
    public List<float> EQValuesRight = new List<float>();
    public byte EQLinkState = StaticVars.cEQLinkStateLinked;
    public bool EQBypass;
    public byte ADSOutputRoutingLeft, ADSOutputRoutingRight;
    public List<float> APFFreqLeft = new List<float>();
    public List<float> APFFreqRight = new List<float>();
    public List<float> APFQLeft = new List<float>();
    public List<float> APFQRight = new List<float>();
    public List<int> APFOrderOptionLeft = new List<int>();
    public List<int> APFOrderOptionRight = new List<int>();
    public byte APFChState;
    public List<float> QValuesLeft = new List<float>();
    public List<float> QValuesRight = new List<float>();
    public List<float> PEQFrequencyLeft = new List<float>();
    public List<float> PEQFrequencyRight = new List<float>();
    public List<float> PEQValuesLeft = new List<float>();
    public List<float> PEQValuesRight = new List<float>();

    /// <summary>
    /// Returns true only when one comma-separated entry equals the decimal index exactly. For
    /// "1,3,4", index 3 gives true while 13 or 0 give false, and an entry with a space such as " 3"
    /// does not match. An empty string gives false, and a null string throws in Split.
    /// </summary>
    public static bool IsInputChannelEnabled(int channelIndex, string inputSumming) {
        string[] auxArr = inputSumming.Split(',');
        foreach (string ch in auxArr) {
            if (ch == channelIndex.ToString()) return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the list without channelIndex, then appends it at the end when added is true. Each
    /// kept entry gets a trailing comma and empty entries are dropped. From "1,3", adding 2 gives
    /// "1,3,2", and removing 3 from that gives "1,2,". The trailing comma does no harm because the
    /// next call and IsInputChannelEnabled skip empty entries. Adding an index that is already
    /// present moves it to the end instead of repeating it.
    /// </summary>
    public void modifyInputSummingChannels(int channelIndex, bool added)
    {
        string[] arr = inputSummingChannels.Split(',');
        string inputSummingAux = "";
        foreach (string ch in arr) {
            if (ch != channelIndex.ToString() && ch != "")
            {
                inputSummingAux += ch + ",";
            }
        }
        
        if (added){
            inputSummingAux += channelIndex.ToString();
        }

        inputSummingChannels = inputSummingAux;

        // Raises Persister.instance.memParamChanged on every call, whether or not the list
        // actually changed.
        Persister.instance.memParamChanged = true;
    }

    /// <summary>
    /// Requires the band lists to hold at least cMaxNumEQBands, cMaxNumAPFBands and cMaxNumPEQBands
    /// entries; otherwise the indexer throws ArgumentOutOfRangeException. It writes entries in
    /// place and never adds any.
    /// </summary>
    public override void resetValues()
    {
        levelLeft = 0f;
        levelRight = 0f;
        muteOnLeft = false;
        muteOnRight = false;
        ACR3LevelOn = false;
        monoOn = false;
        _180degOnLeft = false;
        _180degOnRight = false;
        // Summing goes back to defaultInputSummingChannels, which is empty on a new instance.
        inputSummingChannels = defaultInputSummingChannels;
        accubassThres = 0f;
        accubassLevel = 0f;
        accubassBypassOn = false;
        monoDelay = 1;
        leftDelay = 1;
        rightDelay = 1;
        xoverLowSlope = 24;
        xoverHighSlope = 24;
        // The low crossover becomes 25 Hz here, while a new instance starts at cXOverMinFreq,
        // which is 20.
        xoverLowFreq = 25;
        xoverHighFreq = StaticVars.cXOverMaxFreq;
        EQBypass = false;

        for (int x = 0; x < StaticVars.cMaxNumEQBands; x++)
        {
            EQValuesLeft[x] = 0f;
            EQValuesRight[x] = 0f;
        }

        ADSOutputRoutingLeft = 0;
        ADSOutputRoutingRight = 0;

        // The first all-pass band gets 1000 Hz with Q 0.666, and every later band gets 90 Hz with
        // Q 1.41. These are the same values Memory.init adds.
        for (int x = 0; x < StaticVars.cMaxNumAPFBands; x++)
        {
            if (x == 0)
            {
                APFFreqLeft[x] = 1000f;
                APFFreqRight[x] = 1000f;
                APFQLeft[x] = 0.666f;
                APFQRight[x] = 0.666f;
            }
            else
            {
                APFFreqLeft[x] = 90f;
                APFFreqRight[x] = 90f;
                APFQLeft[x] = 1.41f;
                APFQRight[x] = 1.41f;
            }
            APFOrderOptionLeft[x] = 0;
            APFOrderOptionRight[x] = 0;
        }

        for (int x = 0; x < StaticVars.cMaxNumPEQBands; x++)
        {
            QValuesLeft[x] = 2.87f;
            QValuesRight[x] = 2.87f;
            // PEQ frequencies come from EQBaseController.ISOPEQBands, which must have at least
            // cMaxNumPEQBands (10) entries.
            PEQFrequencyLeft[x] = (float)EQBaseController.ISOPEQBands[x];
            PEQFrequencyRight[x] = (float)EQBaseController.ISOPEQBands[x];
            PEQValuesLeft[x] = 0f;
            PEQValuesRight[x] = 0f;
        }

        chNumber = 0;
        chName = JsonController.GetText(TextID.channel_name, "Ch name");
        chTitle = JsonController.GetText(TextID.channel_name, "Ch name");
    }
}
