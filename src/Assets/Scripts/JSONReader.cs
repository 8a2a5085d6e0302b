/*
 * Parses the device configuration JSON from Resources with LitJson into Device objects, each
 * holding its input and output channels, and keeps them in a list on a scene-persistent singleton.
 * Initialize must run before InitializeAllDevices, which hands each parsed device to Persister for
 * default values. It must also run before readSpecificDevice, whose bound is the loaded list.
 * Optional keys are checked with HasKey before parsing.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Extensions;

public class JSONReader : MonoBehaviour
{
    [HideInInspector]
    public List<Device> devices;

    private static JSONReader _instance;
    public static JSONReader instance
    {
        get
        {
            return _instance;
        }
    }
    private string configFileName = "config";

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // Only the duplicate component is destroyed, not its GameObject.
            GameObject.Destroy(this);
        }
    }

    public void Initialize()
    {
        // Clearing the existing list lets Initialize run again without duplicating devices.
        if (devices != null)
        {
            devices.Clear();
        }
        else
        {
            devices = new System.Collections.Generic.List<Device>();
        }

        ReadConfig();
    }

    public void InitializeAllDevices()
    {
        foreach (Device c_device in devices)
        {
            Persister.instance.setDeviceDefaultValues(c_device);
        }
    }

    private void ReadConfig()
    {
        // The config root must be an object with a "devices" array; devices are appended in array
        // order.
        JsonData c_configFileData = JsonMapper.ToObject(((TextAsset)Resources.Load(configFileName, typeof(TextAsset))).text);

        JsonData c_devicesData = c_configFileData["devices"];

        for (int i = 0; i < c_devicesData.Count; ++i)
        {
            devices.Add(ReadDevice(c_devicesData[i]));
        }
    }

    /// <summary>
    /// Re-parses the file and builds a new Device separate from the cached list entry; an index at
    /// or past the loaded count returns null.
    /// </summary>
    public Device readSpecificDevice(int index)
    {
        JsonData c_configFileData = JsonMapper.ToObject(((TextAsset)Resources.Load(configFileName, typeof(TextAsset))).text);

        JsonData c_devicesData = c_configFileData["devices"];
        if (index < devices.Count)
        {
            return ReadDevice(c_devicesData[index]);
        }
        else
        {
            return null;
        }
    }

    private Device ReadDevice(JsonData deviceData)
    {
        Device tmpDevice = new Device();

        tmpDevice.name = deviceData["name"].ToString();
        // For optional gains an unparsable value still assigns, because TryParse leaves f at 0,
        // e.g. "abc" gives 0.
        if (deviceData.HasKey("default_gain_input"))
        {
            float f;
            float.TryParse(deviceData["default_gain_input"].ToString(), out f);
            tmpDevice.default_gain_input = f;
        }

        if (deviceData.HasKey("default_ads_gain_input"))
        {
            float f;
            float.TryParse(deviceData["default_ads_gain_input"].ToString(), out f);
            tmpDevice.default_ads_gain_input = f;
        }

        JsonData inputChannels = deviceData["inputChannels"];
        // Channel numbers are the array positions, so the first listed channel gets chNumber 0.
        for (byte i = 0; i < inputChannels.Count; ++i)
        {
            tmpDevice.inputChannels.Add(ReadInputChannel(inputChannels[i], i));
        }

        JsonData outputChannels = deviceData["outputChannels"];
        for (byte i = 0; i < outputChannels.Count; ++i)
        {
            tmpDevice.outputChannels.Add(ReadOutputChannel(outputChannels[i], i));
        }

        return tmpDevice;
    }

    private InputChannel ReadInputChannel(JsonData channelData, byte chNumber)
    {
        InputChannel tmp_InputChannel = new InputChannel();
        // channel title
        tmp_InputChannel.chTitle = channelData["name"].ToString();

        // channel name 
        tmp_InputChannel.chName = channelData["label"].ToString();

        tmp_InputChannel.chNumber = chNumber;

        // mono
        if (channelData.HasKey("mono"))
        {
            // An absent key leaves the channel's initial value; a present but unparsable value
            // sets false.
            bool b;
            bool.TryParse(channelData["mono"].ToString(), out b);
            tmp_InputChannel.isChMono = b;
        }

        // milc_clip
        if (channelData.HasKey("milc_clip"))
        {
            bool b;
            bool.TryParse(channelData["milc_clip"].ToString(), out b);
            tmp_InputChannel.milcClipLED = b;
        }

        return tmp_InputChannel;
    }

    private OutputChannel ReadOutputChannel(JsonData channelData, byte chNumber)
    {
        OutputChannel tmp_OutChannel = new OutputChannel();
        // channel title
        tmp_OutChannel.chTitle = channelData["name"].ToString();

        // channel name 
        tmp_OutChannel.chName = channelData["label"].ToString();
        tmp_OutChannel.chNumber = chNumber;
        // mono
        if (channelData.HasKey("mono"))
        {
            bool b;
            bool.TryParse(channelData["mono"].ToString(), out b);
            tmp_OutChannel.isChMono = b;
        }

        // link_channel
        if (channelData.HasKey("link_channel_idx"))
        {
            // A missing key keeps linkTo as the new object has it; an unparsable index becomes 0.
            int b;
            int.TryParse(channelData["link_channel_idx"].ToString(), out b);
            tmp_OutChannel.linkTo = b;
        }

        // default input channels for summing
        if (channelData.HasKey("default_input_channels"))
        {
            // The same string seeds both the default and the current summing selection, so the
            // current one starts equal to the default.
            tmp_OutChannel.defaultInputSummingChannels = channelData["default_input_channels"].ToString();
            tmp_OutChannel.inputSummingChannels = tmp_OutChannel.defaultInputSummingChannels;
        }

        // xoverLowFreq
        if (channelData.HasKey("XOver_freq_HP"))
        {
            // The high-pass crossover frequency is stored as the low edge and the low-pass one as
            // the high edge; unparsable values become 0.
            float b;
            float.TryParse(channelData["XOver_freq_HP"].ToString(), out b);
            tmp_OutChannel.xoverLowFreq = b;
        }
        // xoverHighFreq
        if (channelData.HasKey("XOver_freq_LP"))
        {
            float b;
            float.TryParse(channelData["XOver_freq_LP"].ToString(), out b);
            tmp_OutChannel.xoverHighFreq = b;
        }

        return tmp_OutChannel;
    }

}
