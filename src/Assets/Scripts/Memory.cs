/*
 * Holds one preset memory: a full set of input and output channel settings plus channel linking
 * flags. init has to run before the lists are used. It builds cMaxNumInputs input channels and
 * cMaxNumOutputs output channels, fills each output's band lists to size, resets them to defaults,
 * and copies each output's input summing from Persister.instance.currentDevice.
 */
using System.Collections.Generic;
using UnityEngine;

public class Memory {

    public List<InputChannel> inputChannelMemories = new List<InputChannel>();
    public List<OutputChannel> outputChannelMemories = new List<OutputChannel>();

    public ChLinking chLinking;

    /// <summary>
    /// Four memory presets, the same count as StaticVars.cMaxNumPresets and as the members of eMem.
    /// </summary>
    public static int cMaxMemoryPresets = 4;

    private enum eMem
    {
        mem1, mem2, mem3, mem4
    }

    //---------------------------------------------------------------------------------

    public void init()
    {
        // Keeps an existing ChLinking, so linking flags set before init survive it.
        if (chLinking == null) chLinking = new ChLinking();

        // The lists are appended to and never cleared, so a second call would add another five
        // inputs and six outputs after the first set.
        for (int i = 0; i < StaticVars.cMaxNumInputs; i++)
        {
            InputChannel channelInputs = new InputChannel();
            channelInputs.resetValues();
            inputChannelMemories.Add(channelInputs);
        }
        for (int i = 0; i < StaticVars.cMaxNumOutputs; i++)
        {
            OutputChannel channelOutputs = new OutputChannel();
            // The band lists must be filled here before resetValues runs below. resetValues only
            // overwrites existing entries and would throw on empty lists.
            for (int x = 0; x < StaticVars.cMaxNumEQBands; x++)
            {
                channelOutputs.EQValuesLeft.Add(0f);
                channelOutputs.EQValuesRight.Add(0f);
            }
            for (int x = 0; x < StaticVars.cMaxNumAPFBands; x++)
            {
                if (x == 0)
                {
                    channelOutputs.APFFreqLeft.Add(1000f);
                    channelOutputs.APFFreqRight.Add(1000f);
                    channelOutputs.APFQLeft.Add(0.666f);
                    channelOutputs.APFQRight.Add(0.666f);
                }
                else {
                    channelOutputs.APFFreqLeft.Add(90f);
                    channelOutputs.APFFreqRight.Add(90f);
                    channelOutputs.APFQLeft.Add(1.41f);
                    channelOutputs.APFQRight.Add(1.41f);
                }
                channelOutputs.APFOrderOptionLeft.Add(0);
                channelOutputs.APFOrderOptionRight.Add(0);
            }

            for (int x = 0; x < StaticVars.cMaxNumPEQBands; x++)
            {
                channelOutputs.QValuesLeft.Add(2.87f);
                channelOutputs.QValuesRight.Add(2.87f);
                channelOutputs.PEQFrequencyLeft.Add((float)EQBaseController.ISOPEQBands[x]);
                channelOutputs.PEQFrequencyRight.Add((float)EQBaseController.ISOPEQBands[x]);
                channelOutputs.PEQValuesLeft.Add(0f);
                channelOutputs.PEQValuesRight.Add(0f);
            }

            // Sets inputSummingChannels to the empty default, which the next line then replaces.
            channelOutputs.resetValues();
            // Needs currentDevice to have at least six output channels, because output i takes the
            // summing string of device output i. Strings are immutable, so a later reassignment on
            // either side does not reach the other.
            channelOutputs.inputSummingChannels = Persister.instance.currentDevice.outputChannels[i].inputSummingChannels;
            outputChannelMemories.Add(channelOutputs);
        }
    }
}
