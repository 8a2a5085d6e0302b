/*
 * Groups a device name with its input and output channel lists and two default input gain values.
 */
using System.Collections.Generic;
using UnityEngine;

public class Device {
    
    public string name = "";

    public List<InputChannel> inputChannels = new List<InputChannel>();
    public List<OutputChannel> outputChannels = new List<OutputChannel>();

    public float default_gain_input;
    public float default_ads_gain_input;
}
