/*
 * Gathers app-wide constants and shared tables: UI colours, device model ids, limits, delay unit
 * conversions, parameter ranges, command codes for both directions of the device link, output
 * routing codes, model name tables and one string helper. Most delay and range constants are
 * derived from a few base values at compile time, so changing a base value moves every value built
 * on it. ScanCode, Device and ISOBands are static, mutable collections shared by every caller.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// StaticVars class is used to save all data that will be used across the app.
/// </summary>

public static class StaticVars
{
    /// <summary>
    /// Colour components are in the 0 to 1 range. For example, 0.4 corresponds to 102 of 255, and
    /// UI_BLUE is roughly (85, 89, 170).
    /// </summary>
    public static UnityEngine.Color UI_GRAY = new UnityEngine.Color(0.4f, 0.4f, 0.4f, 1f),
        UI_DARK = new UnityEngine.Color(0.133f, 0.133f, 0.133f, 1f),
        UI_BLUE = new UnityEngine.Color(0.333f, 0.349f, 0.667f, 1f);

    /// <summary>
    /// Identifiers of the supported device models
    /// </summary>
    public const byte cDM810 = 0;
    /// <summary>
    /// Model ids run from 0 to 4. The Device list further down orders the names differently, so a
    /// list index cannot stand in for these ids.
    /// </summary>
    public const byte cDM608 = 1;
    public const byte cD6_1200 = 2;
    public const byte cD4_800 = 3;
    public const byte cD5_1300 = 4;
    public const byte cMaxPINLength = 24;
    public const string masterPIN = "MASTER_PIN_PLACEHOLDER";
    public const byte cMaxBluetoothNameLength = 7;
    /// <summary>
    /// These length and retry limits are plain counts, and nothing in this class enforces them, so
    /// callers must check them.
    /// </summary>
    public const byte cMaxCommRetries = 5;
    /// <summary>
    /// Five inputs and six outputs set how many channel entries Memory.init creates.
    /// </summary>
    public const byte cMaxNumInputs = 5;
    public const byte cMaxNumOutputs = 6;
    public const byte cMaxNumPresets = 4;
    public const byte cChNameMaxLength = 24;
    public const byte cLink12_34Index = 0;
    public const byte cLink56_78Index = 1;
    public const byte cLink9_10Index = 2;
    /// <summary>
    /// The 34_56 and 7_8 link indexes reuse the values 0 and 1 from the three above, so an index
    /// only has meaning together with the group it belongs to.
    /// </summary>
    public const byte cLink34_56Index = 0;
    public const byte cLink7_8Index = 1;
    /// <summary>
    /// State 1, linked, is the default for OutputChannel.EQLinkState. States 0 and 2 are the odd
    /// and even states.
    /// </summary>
    public const byte cEQLinkStateOdd = 0;
    public const byte cEQLinkStateLinked = 1;
    public const byte cEQLinkStateEven = 2;
    /// <summary>
    /// APF channel state has two values, and OutputChannel.APFChState starts at 0, the odd state.
    /// </summary>
    public const byte cAPFChStateOdd = 0;
    public const byte cAPFChStateEven = 1;

    //DELAY_FEET_PACKAGE [feet]
    private const float cMetersPerFeet = 0.3048f;
    private const float cInchesPerFeet = 12f;
    private const float cMetersPerInches = 0.0254f;

    //DELAY_SPEED_OF_SOUND [feet/sec]
    private const float cSpeedOfSound_feet_sec = 1127f;     //[feet/sec];
    private const float cSpeedOfSound_meter_sec = 343.5096f; //[meters/sec]
    /// <summary>
    /// Per-millisecond speeds: 1127 ft/s gives 1.127 ft/ms and 13.524 in/ms, and 343.5096 m/s gives
    /// 0.3435096 m/ms and 34.35096 cm/ms. The two base speeds agree because 1127 × 0.3048 =
    /// 343.5096.
    /// </summary>
    private const float cSpeedOfSound_feet_mS = cSpeedOfSound_feet_sec / 1000f;
    private const float cSpeedOfSound_inches_mS = cSpeedOfSound_feet_mS * cInchesPerFeet;
    private const float cSpeedOfSound_meter_mS = cSpeedOfSound_meter_sec / 1000f;
    private const float cSpeedOfSound_centimeter_mS = cSpeedOfSound_meter_mS * 100f;

    /// <summary>
    /// Inverse factors give milliseconds per unit of distance: 1000 / 1127 ≈ 0.8873 ms per foot,
    /// about 0.07394 ms per inch, 1000 / 343.5096 ≈ 2.9111 ms per metre, and about 0.029111 ms per
    /// centimetre.
    /// </summary>
    private const float cSpeedOfSound_mS_feet = 1000f / cSpeedOfSound_feet_sec;
    private const float cSpeedOfSound_mS_inches = cSpeedOfSound_mS_feet / cInchesPerFeet;
    private const float cSpeedOfSound_mS_meter = 1000f / cSpeedOfSound_meter_sec;
    private const float cSpeedOfSound_mS_centimeter = cSpeedOfSound_mS_meter / 100f;

    //INPUTGAIN_PACKAGE [dB]
    public const float cMinInputGain = -20;
    public const float cMaxInputGain = 12;
    /// <summary>
    /// Input gain span in dB: -(-20) + 12 = 32.
    /// </summary>
    public const float cInputGainRange = -cMinInputGain + cMaxInputGain;


    //DELAY_DOUBLE
    public const float cMaxDelayFeet = 24.000f;
    /// <summary>
    /// cMaxDelay_mS_D4800 is a separate 15 ms literal. The other delay limits derive from 24 feet:
    /// 288 inches, 7.3152 m, 731.52 cm, and 24 × 0.8873 ≈ 21.3 ms.
    /// </summary>
    public const float cMaxDelay_mS_D4800 = 15f;
    public const float cMaxDelayInches = cMaxDelayFeet * cInchesPerFeet;
    public const float cMaxDelayMeters = cMaxDelayFeet * cMetersPerFeet;
    public const float cMaxDelayCentimeters = cMaxDelayMeters * 100f;
    public const float cMaxDelay_mS = cMaxDelayFeet * cSpeedOfSound_mS_feet;

    //OUTPUT_PACKAGE [dB]
    public const float cMinOutputLevel = -48;
    public const float cMaxOutputLevel = 0;
    /// <summary>
    /// Output level span: 48 dB, from -48 to 0.
    /// </summary>
    public const float cOutputLevelRange = -cMinOutputLevel + cMaxOutputLevel;

    //RTA_INPUT || RTA_OUTPUT
    public const int cMaxNumRTABands = 30;
    /// <summary>
    /// ISOBands below has 120 entries, equal to cMaxNumRTABandsFromDMRTA. It holds 30 frequencies
    /// from 25 Hz to 20 kHz, matching cMaxNumRTABands, and each is followed by three zeros. So a
    /// frequency sits at every index divisible by 4: index 4 is 31.5 and index 116 is 20000.
    /// </summary>
    public const int cMaxNumRTABandsFromDMRTA = 120;
    public const int cMaxNumRTAMemories = 8;

    //RTA_PACKAGE
    public static Double[] ISOBands = new Double[]
    {
        25.0, 0, 0, 0, 31.5, 0, 0, 0, 40, 0,0,0, 50, 0 ,0 , 0, 63, 0, 0, 0, 80, 0,0,0, 100, 0 ,0 , 0, 125, 0, 0, 0, 160, 0 ,0 ,0, 200, 0 ,0 ,0, 250, 0 ,0 ,0,
        315, 0 ,0 ,0, 400, 0 ,0 ,0, 500, 0, 0 ,0, 630, 0 ,0 ,0, 800, 0 ,0 ,0, 1000, 0 ,0 ,0, 1250, 0 ,0 ,0, 1600, 0 ,0 ,0, 2000, 0 ,0 ,0,2500, 0 ,0 , 0,
        3150, 0 ,0 ,0, 4000, 0 ,0 ,0, 5000, 0, 0 ,0, 6300, 0 , 0, 0,8000, 0 , 0 , 0, 10000, 0 ,0 ,0,12500, 0 , 0, 0, 16000, 0 ,0 ,0, 20000, 0, 0, 0 ,
    };
    //EQ
    public const int cMaxNumEQBands = 30;
    /// <summary>
    /// The EQ frequency span is 20000 - 25 = 19975 Hz. Gain runs from -12 to +12 dB, and
    /// cEQGainRange is written as the literal 24 rather than derived from them.
    /// </summary>
    public const float cEQMaxFreq = 20000f;
    public const float cEQMinFreq = 25f;
    public const float cEQFreqRange = cEQMaxFreq - cEQMinFreq;
    public const float cEQGainRange = 24f;      //[-12 A 12] // [db]
    public const float cMinEQGain = -12f;
    public const float cMaxEQGain = 12f;    
    /// <summary>
    /// Ten parametric bands, the count used for the PEQ lists and the count EQObject returns for
    /// eqType 1.
    /// </summary>
    public const int cMaxNumPEQBands = 10;

    //PEQ Q
    public const float cMinQValue = 0.25f;
    public const float cMaxQValue = 30f;
    /// <summary>
    /// Q span: 30 - 0.25 = 29.75.
    /// </summary>
    public const float cQValueRange = cMaxQValue - cMinQValue;

    public const int cMaxNumAPFBands = 2;

    //XOVER
    public const float cXOverMinFreq = 20f;                 //[Hz]
    /// <summary>
    /// A new OutputChannel starts its crossover at these limits.
    /// </summary>
    public const float cXOverMaxFreq = 20000f;              //[Hz]

    //-------------------------------------------------------------------------------

    public const byte CMD_APP_RESET_CONNECTION = 0;
    /// <summary>
    /// App command codes run from 0 to 64 without gaps, including the two BC127 codes and the four
    /// that follow.
    /// </summary>
    public const byte CMD_APP_INPUT_GAIN = 1;
    public const byte CMD_APP_DELAY_LEFT = 2;
    public const byte CMD_APP_180_DEG = 3;
    public const byte CMD_APP_INPUT_SUMMING = 4;
    public const byte CMD_APP_OUTPUT_LEVEL = 5;
    public const byte CMD_APP_ACR3_LEVEL = 6;
    public const byte CMD_APP_OUTPUT_MONO = 7;
    public const byte CMD_APP_XOVER_SLOPE = 8;
    public const byte CMD_APP_XOVER_FREQ_LOW = 9;
    public const byte CMD_APP_ACCUBASS_THRES = 10;
    public const byte CMD_APP_ACCUBASS_LEVEL = 11;
    public const byte CMD_APP_EQ_GAIN_ALL_BANDS = 12;
    public const byte CMD_APP_CHANGE_PRESET = 13;
    public const byte CMD_APP_STORES_ALL_PRESETS_INTO_EEPROM = 14;
    public const byte CMD_APP_RESET_HW_SETTINGS = 15;
    public const byte CMD_APP_SET_PIN = 16;
    public const byte CMD_APP_GET_PIN = 17;
    public const byte CMD_APP_STORE_CURRENT_PARAMS_INTO_CURRENT_PRESET = 18;
    public const byte CMD_APP_RECALL_PRESET_FROM_EEPROM = 19;
    public const byte CMD_APP_SET_EQ_FLAT = 20;
    public const byte CMD_APP_EQ_BYPASS = 21;
    public const byte CMD_APP_EQ_TYPE = 22;
    public const byte CMD_APP_ACCUBASS_BYPASS = 23;
    public const byte CMD_APP_XOVER_FREQ_HIGH = 24;
    public const byte CMD_APP_DELAY_RIGHT = 25;
    public const byte CMD_APP_APP_IS_ONLINE = 26;
    public const byte CMD_APP_SET_RTA_INPUT = 27;
    public const byte CMD_APP_SET_RTA_OUTPUT = 28;
    public const byte CMD_APP_SET_CH_NAME = 29;
    public const byte CMD_APP_SET_MEMORY_NAME = 30;
    public const byte CMD_APP_UPDATE_FIRMWARE = 31;
    public const byte CMD_APP_SET_INPUT_RTA_RMS_TC = 32;
    public const byte CMD_APP_SET_OUTPUT_RTA_RMS_TC = 33;
    public const byte CMD_APP_SET_INPUT_RTA_SCALE = 34;
    public const byte CMD_APP_SET_OUTPUT_RTA_SCALE = 35;
    public const byte CMD_APP_INPUT_MUTE = 36;
    public const byte CMD_APP_MUTE_UNMUTE_AUDIO = 37;
    public const byte CMD_APP_OUTPUT_MUTE = 38;
    public const byte CMD_APP_MOBILE_APP_IS_ONLINE = 39;
    public const byte CMD_APP_MAC_APP_IS_ONLINE = 40;
    public const byte CMD_APP_EQ_GAIN_ONE_BAND = 41;
    public const byte CMD_APP_DEBUG_PARAM_1 = 42;
    public const byte CMD_APP_SET_CH_LINKING = 43;
    public const byte CMD_APP_SET_ADS_OUTPUT_ROUTING = 44;
    public const byte CMD_APP_SET_BT_MODULE_NAME = 45;
    public const byte CMD_APP_SET_SERIAL_NUMBER = 46;
    public const byte CMD_APP_SET_ONLINE = 47;
    public const byte CMD_APP_SET_AUTOCONNECT = 48;
    public const byte CMD_APP_SET_ADS_DEFAULT_GAIN = 49;
    public const byte CMD_APP_PEQ_FREQ_BAND = 50;
    public const byte CMD_APP_PEQ_Q_BAND = 51;
    public const byte CMD_APP_APF_FREQ = 52;
    public const byte CMD_APP_APF_Q = 53;
    public const byte CMD_APP_APF_ORDER = 54;
    public const byte CMD_APP_PEQ_GAIN_ONE_BAND = 55;
    public const byte CMD_APP_PEQ_GAIN_ALL_BANDS = 56;
    public const byte CMD_APP_PEQ_FREQ_ALL_BANDS = 57;
    public const byte CMD_APP_PEQ_Q_ALL_BANDS = 58;

    public const byte CMD_APP_BC127_UPDATE_FIRMWARE = 59;
    public const byte CMD_APP_BC127_RECEIVE_STATUS_OK = 60;

    public const byte CMD_APP_SET_ADS_INTERFACE_STATUS = 61;
    public const byte CMD_APP_BC127_END_FIRMWARE_RECOVERY = 62; 
    public const byte CMD_APP_SET_APF_CHANNEL = 63;
    public const byte CMD_APP_SET_APF_SETTINGS_STATUS = 64;

    /// <summary>
    /// Query and response codes sit at 128 and above, skipping values such as 129, 131 and 155, so
    /// they never collide with a CMD_APP code.
    /// </summary>
    public const byte RESP_APP_HW_IS_ALIVE = 128;
    public const byte GET_APP_INPUT_GAIN = 130;
    public const byte GET_APP_DELAY_OUTPUT_LEFT = 133;
    public const byte GET_APP_DELAY_OUTPUT_RIGHT = 134;
    public const byte GET_APP_180DEG_OUTPUT_LEFT = 137;
    public const byte GET_APP_OUTPUT_MONO = 139;
    public const byte GET_APP_OUTPUT_INPUT_SUM_1 = 140;
    public const byte GET_APP_OUTPUT_INPUT_SUM_2 = 141;
    public const byte GET_APP_OUTPUT_INPUT_SUM_3 = 142;
    public const byte GET_APP_OUTPUT_INPUT_SUM_4 = 143;
    public const byte GET_APP_OUTPUT_INPUT_SUM_5 = 144;
    public const byte GET_APP_OUTPUT_ACR3 = 145;
    public const byte GET_APP_OUTPUT_LEVEL = 146;
    public const byte GET_APP_OUTPUT_XOVER_LOW_FREQ = 147;
    public const byte GET_APP_OUTPUT_XOVER_HIGH_FREQ = 148;
    public const byte GET_APP_OUTPUT_XOVER_LOW_SLOPE = 149;
    public const byte GET_APP_OUTPUT_XOVER_HIGH_SLOPE = 150;
    public const byte GET_APP_OUTPUT_ACCUBASS_LEVEL = 151;
    public const byte GET_APP_OUTPUT_ACCUBASS_THRES = 152;
    public const byte GET_APP_OUTPUT_EQ_LEFT_BAND_LEVEL = 153;
    public const byte GET_APP_FIRMWARE_BUILD_DATE= 154;
    public const byte GET_APP_CH_NAME = 156;
    public const byte GET_APP_PRESET_NAME = 157;
    public const byte GET_APP_FIRMWARE_VERSION  = 158;
    public const byte GET_APP_EQ_TYPE = 159;
    public const byte GET_APP_PRESETS_DATA = 160;
    public const byte RESP_APP_MUST_UPDATE_FIRMWARE = 161;
    public const byte GET_APP_CH_LINKING_BYPASSES = 162;

    //---------------------------------------------------------------------

    public const byte CMD_MCU_RECEIVED_SUCCESS = 0;
    /// <summary>
    /// Codes from the MCU side are numbered again from 0 to 18 and overlap the CMD_APP values, so a
    /// code only has meaning together with the set it belongs to.
    /// </summary>
    public const byte CMD_MCU_SEND_PIN = 1;
    public const byte CMD_MCU_SEND_FW_BUILD_DATE = 2;
    public const byte CMD_MCU_SEND_ONE_BYTE = 3;
    public const byte CMD_MCU_SEND_TWO_BYTES = 4;
    public const byte CMD_MCU_DATA = 5;
    public const byte CMD_MCU_SEND_CH_NAME = 6;
    public const byte CMD_MCU_SEND_PRESET_NAME = 7;
    public const byte CMD_MCU_SEND_FW_VERSION = 8;
    public const byte CMD_MCU_PRESETS_DATA = 9;
    public const byte CMD_MCU_RECEIVED_UNKNOWN_CMD = 10;
    public const byte CMD_MCU_LINKING_AND_BYPASSES = 11;
    public const byte CMD_MCU_INPUT_GAINS = 12;
    public const byte CMD_MCU_RESET_HW_SETTINGS_SUCCESS = 13;
    public const byte CMD_MCU_RECEIVED_DFU_SUCCESS = 14;
    public const byte CMD_MCU_RECEIVED_DFU_UNSUCCESS = 15;

    public const byte CMD_MCU_BC127_CONNECTED = 16;
    public const byte CMD_MCU_BC127_DFU_MODE_OK = 17;
    public const byte CMD_MCU_BC127_GET_DFU_PACKET = 18;

    //ADS_OUTPUT_ROUTING
    public const byte ADS_OUTPUT_ROUTING_CHANNEL_NOT_USED = 0;

    /// <summary>
    /// The routing codes are fixed values with no arithmetic relation defined here. OutputChannel's
    /// ADS routing fields reset to 0, which equals ADS_OUTPUT_ROUTING_CHANNEL_NOT_USED.
    /// </summary>
    public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_FULL_RANGE = 40;
    public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_FULL_RANGE = 48;
    public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_TWEETER = 43;
    public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_TWEETER = 51;
    public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_MID = 41;
    public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID = 49;
    public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_MID_HI = 42;
    public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID_HI = 50;
    public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_WOOFER = 44;
    public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_WOOFER = 52;
    public const byte ADS_OUTPUT_ROUTING_REAR_LEFT_FULL_RANGE = 72;
    public const byte ADS_OUTPUT_ROUTING_REAR_RIGHT_FULL_RANGE = 80;
    public const byte ADS_OUTPUT_ROUTING_REAR_LEFT_TWEETER = 75;
    public const byte ADS_OUTPUT_ROUTING_REAR_RIGHT_TWEETER = 83;
    public const byte ADS_OUTPUT_ROUTING_REAR_LEFT_WOOFER = 76;
    public const byte ADS_OUTPUT_ROUTING_REAR_RIGHT_WOOFER = 84;
    public const byte ADS_OUTPUT_ROUTING_CENTER_FULL_RANGE = 96;
    public const byte ADS_OUTPUT_ROUTING_CENTER_TWEETER = 99;
    public const byte ADS_OUTPUT_ROUTING_CENTER_WOOFER = 100;
    public const byte ADS_OUTPUT_ROUTING_SUBWOOFER = 128;
    public const byte ADS_OUTPUT_ROUTING_LEFT_SUBWOOFER = 136;
    public const byte ADS_OUTPUT_ROUTING_RIGHT_SUBWOOFER = 144;
    public const byte ADS_OUTPUT_ROUTING_INVALID_UNKNOWN = 255;

    /// <summary>
    /// Maps each of the five model names to a letter from A to E. Keys are compared exactly and
    /// case-sensitively, so lookups need the hyphenated and dotted spelling.
    /// </summary>
    public static Dictionary<string, char> ScanCode = new Dictionary<string, char>() {
        {"DM-810", 'A' },
        {"DM-608", 'B' },
        {"D-4.800", 'C' },
        {"D-6.1200", 'D' },
        {"D-5.1300", 'E' }
        };
    /// <summary>
    /// Lists the same five names in ScanCode's order, which is not the order of the model ids
    /// above. Index 2 is D-4.800, while cD4_800 is 3 and cD6_1200 is 2.
    /// </summary>
    public static List<string> Device = new List<string>() {
        "DM-810", "DM-608", "D-4.800", "D-6.1200", "D-5.1300"
    };

    /// <summary>
    /// Extension method that keeps only ASCII digits, ASCII letters, '-' and '_', and drops
    /// everything else, including spaces and accented letters. For example, "DM-810 (v2)" becomes
    /// "DM-810v2", and an empty string stays empty. A null string throws when the foreach reads it.
    /// </summary>
    public static string RemoveSpecialCharacters(this string str)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in str)
        {
            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '-' || c == '_')
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    //----------------------------------------------------------------------

}
