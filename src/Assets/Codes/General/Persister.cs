/*
 * Keeps the app-wide state of one DSP configuration session as a persistent singleton and moves
 * that state between site files and the hardware. readXMLFile first resets every field through
 * setDeviceDefaultValues and then parses a site file into MemoriesModifier.memories. When hardware
 * is connected, it then starts an upload that Update advances one command per frame through
 * sendNextSiteFileParameterToHW, waiting for each reply with a timeout and resending on expiry.
 * writeXMLFile produces the layout the reader expects, and a pair of RTA methods does the same for
 * stored analyser curves. A quit hook asks for confirmation while preset parameters have unsaved
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using SimpleFileBrowser;
using FTD2XX_NET;
using System.Linq;

public class Persister : MonoBehaviour
{
	/// <summary>
	/// Language code read in Awake from PlayerPrefs, defaulting to "EN"; it is static, so every
	/// copy of the component shares it.
	/// </summary>
	private static string currentLang ;
	[HideInInspector] public string firmwareVersionFromFile = "";
	[HideInInspector] public string BC127firmwareVersionFromFile = "";

	/// <summary>
	/// Compared with the product attribute of a loaded site file; while hardwareIsAlive is true, a
	/// different value stops readXMLFile before anything is changed.
	/// </summary>
	[HideInInspector] public string hardwareProduct = "DM-810";
	[HideInInspector] public Device currentDevice;

	[HideInInspector] public string hardwarePIN ;
	[HideInInspector] public bool userEnteredCorrectPIN ;
	[HideInInspector] public string hardwareFirmwareVersion ;
	/// <summary>
	/// Upper bounds for the input and output steps of the upload passes; they start at the
	/// compile-time maxima and are checked in cases 3-5, 46 and 47 of
	/// sendNextSiteFileParameterToHW.
	/// </summary>
	[HideInInspector] public byte currentProductMaxNumInputs = StaticVars.cMaxNumInputs ;
	[HideInInspector] public byte currentProductMaxNumOutputs = StaticVars.cMaxNumOutputs ;
	/// <summary>
	/// Index into JSONReader.instance.devices; readXMLFile sets it from the file's product, and the
	/// upload and both site-file methods use it to choose the channel-link layout.
	/// </summary>
	[HideInInspector] public byte currentDeviceIndex ;
	[HideInInspector] public string siteFileProduct = "";
	/// <summary>
	/// One display name per preset, allocated in Start, so setDeviceDefaultValues and readXMLFile
	/// must not run before Start has filled it.
	/// </summary>
	[HideInInspector] public string[] memoriesNames;
	/// <summary>
	/// WantsToQuitDlg asks before quitting while this is true, and the last upload step clears it
	/// together with globalParamChanged.
	/// </summary>
	[HideInInspector] public bool memParamChanged ;
	[HideInInspector] public bool globalParamChanged ;
	/// <summary>
	/// Answer returned to Unity's quit request; it stays false until the user confirms or there
	/// were no pending changes.
	/// </summary>
	[HideInInspector] private static bool appCanQuit;
	[HideInInspector] public string currentFileName = "";
	[HideInInspector] public string currentRTAFileName = "";
	
	[HideInInspector] public bool recallAfterLostConnection;

	[HideInInspector] public bool masterPINWasEntered ;
	[HideInInspector] public byte presetFromHW ;
	[HideInInspector] public bool[] accubassLEDStatus ;
	[HideInInspector] public bool milcClicpStatus ;

	// Settings
	[HideInInspector] public bool streamAutoconnect = false;

	// RTA
	[HideInInspector] public int inputRTAScale = 2;
	[HideInInspector] public int outputRTAScale = 2;

	[HideInInspector] public Action updateMenu = null;
	[HideInInspector] public int currentRecalledMemory = -1;
	/// <summary>
	/// Analyser curves, one row per RTA memory and one value per band; the RTA file methods read
	/// and write only the first six rows.
	/// </summary>
	[HideInInspector] public double[,] RecallMemory = new double[StaticVars.cMaxNumRTAMemories, StaticVars.cMaxNumRTABands];
	private static Persister _instance;
	public static Persister instance
	{
		get { return _instance; }
	}

	[HideInInspector] public bool txInProgress = false;
	[HideInInspector] public bool hardwareIsAlive = false;
	[HideInInspector] public bool mustSetDefaultValues;
	[HideInInspector] public RTAObject inputRTA;
	[HideInInspector] public RTAObject outputRTA;
	[HideInInspector] public EQObject eq;
	[HideInInspector] public bool _isSelectedOutVerticalScrollBar;
	/// <summary>
	/// While true, Update calls sendNextSiteFileParameterToHW every frame; readXMLFile sets it and
	/// the final upload step clears it.
	/// </summary>
	[HideInInspector] public bool sendingLoadedFileToHW;
	[HideInInspector] public bool memStoredChange;
	[HideInInspector] public bool memRTAStoredChange;
	[HideInInspector] public int outputRTAResponseTime;

	// ADS MAESTRO
	[HideInInspector] public bool isADSMaestroHWOnline;
	[HideInInspector] public bool isADSMaestroInterfaceEnable;
	[HideInInspector] public bool isADSMaestroOfflineEditingOn;
	[HideInInspector] public bool mustUpdateToolsMenu;
	[HideInInspector] public bool ADSInputGainIsNotDefault;

	// APF
	[HideInInspector] public bool isAPFSettingsEnable;

	// BC127
	[HideInInspector] public bool isBC127Connected;
	[HideInInspector] public bool shouldCheckBC127FWVersion = true;
	[HideInInspector] public string BC127FWVersion = "";
	[HideInInspector] public string BC127FWFilePath = "";
	[HideInInspector] public bool shouldCheckBC127AutoRecovery = true;
	[HideInInspector] public int _prevBLEDevicesCount = 0 ;

	public string IdentityPoolId = "";

	// Region of the Cognito Identity Pool
	public string CognitoIdentityRegion = "";

	// Region of the S3 Bucket
	public string S3Region = "";

	public string FirmwareBucketName;					// Name of the S3 Bucket
	public string AppBucketName;					// Name of the S3 Bucket
	public bool DisableAWSFeatures;

	[HideInInspector] public string HWSerialNumber = "";
	[HideInInspector] public string latestFirmware ;
	[HideInInspector] public string latestApplication ;
	[HideInInspector] [SerializeField] public string firmwareDestinationFolder ;
	[HideInInspector] [SerializeField] public string appDestinationFolder ;

	
	/// <summary>
	/// Keeps the first Persister as the singleton and carries its GameObject across scene loads. A
	/// later copy removes only this component from its own GameObject. The language is read from
	/// PlayerPrefs in both cases.
	/// </summary>
	void Awake()
	{
        if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		else {
			Destroy(this);
		}
		if (PlayerPrefs.HasKey("actual_lang"))
			currentLang = PlayerPrefs.GetString("actual_lang");
		else
			currentLang = "EN";
	}

	void Start ()
	{
		// Returning false from a wantsToQuit handler cancels the quit, which is how WantsToQuitDlg
		// holds the app open while its dialog is shown.
		Application.wantsToQuit += WantsToQuitDlg;

		// Both arrays are sized to the compile-time maxima rather than to the selected device's
		// channel counts.
		accubassLEDStatus = new bool[StaticVars.cMaxNumOutputs];
		memoriesNames = new string [StaticVars.cMaxNumPresets];
		// With the localized word falling back to "Memory", preset 0 is named "Memory 1", preset 1
		// "Memory 2", and so on.
		for (int i=0 ; i < memoriesNames.Length ; i++)
			memoriesNames[i] = JsonController.GetText(TextID.memory_lowercase, "Memory") + " " + (i+1).ToString();
	}

	void Update ()
	{
		// At most one upload step runs per frame, so the hardware receives one command at a time
		// and each step can wait for its reply.
		if (sendingLoadedFileToHW)
			sendNextSiteFileParameterToHW();
	}

	/// <summary>
	/// Upload cursor: the preset whose values are being sent, advanced in case 47.
	/// </summary>
	private byte _memoryFileIdx;
	/// <summary>
	/// Input and output channel being sent; case 46 advances both together, so pass n covers input
	/// n and output n.
	/// </summary>
	private byte _inputChFileIdx;
	private byte _outputChFileIdx;
	/// <summary>
	/// Step within the current channel pass; -1 means a new pass begins with step 0 on the next
	/// step that runs.
	/// </summary>
	private int _loadedParamIdx = -1 ;
	/// <summary>
	/// Seconds left to wait for the reply to the last step. A positive value means waiting. A value
	/// of 0 means the current index runs on the next frame without advancing. -1 is the idle value
	/// set when the upload ends.
	/// </summary>
	[HideInInspector] public float timeoutSendingParamsToHW;
	/// <summary>
	/// Quit hook registered in Start. With pending preset edits, it opens a Yes/No box and returns
	/// the shared flag, which is still false, so this quit is cancelled and the buttons decide what
	/// follows. Without pending edits, it sets the flag, adds WantsToQuit as a further handler and
	/// lets the quit proceed.
	/// </summary>
	private bool WantsToQuitDlg()
	{
		if (memParamChanged)
		{
			HeaderPanel.messageBox.setRightBtnDelegate(YesCloseAppMsg);
			HeaderPanel.messageBox.setLeftBtnDelegate(NoCloseAppMsg);
			HeaderPanel.messageBox.Show(JsonController.GetText(TextID.before_close_app, "Parameters have changed! If you close the application the changes will be lost.\n\nDo you wish to continue?"),
										JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
		}
		else
		{
			appCanQuit = true;
			Application.wantsToQuit += WantsToQuit;
		}

		return appCanQuit;
	}

	/// <summary>
	/// The flag is set before Application.Quit, so the new quit request is answered with true by
	/// WantsToQuit and by WantsToQuitDlg, which returns the same flag.
	/// </summary>
	private void YesCloseAppMsg()
	{
		appCanQuit = true;
		Application.wantsToQuit += WantsToQuit;
		Application.Quit();
	}

	/// <summary>
	/// Keeps the app running; because the flag stays false, a later quit attempt passes through the
	/// dialog again while edits remain.
	/// </summary>
	private void NoCloseAppMsg()
	{
		appCanQuit = false;
		Application.wantsToQuit += WantsToQuit;
	}

	/// <summary>
	/// Reports the shared flag to Unity, which quits only when every registered handler returns
	/// true.
	/// </summary>
	private bool WantsToQuit()
	{
		return appCanQuit;
	}

	/// <summary>
	/// Runs one step of the site-file upload per call. Steps 0-45 send the values of input
	/// _inputChFileIdx and output _outputChFileIdx of preset _memoryFileIdx. Step 46 moves to the
	/// next channel pair, and step 47 either restarts at -1 or moves on to the next preset. After
	/// the last preset, steps 48-51 select preset 0, recall it, unmute audio and report online. A
	/// step that does not apply advances the index itself and zeroes the timeout, so the next frame
	/// runs the following step without waiting.
	/// </summary>
	private void sendNextSiteFileParameterToHW ()
	{
		// Still waiting for a reply, so the timer counts down by frame time. Dropping below zero
		// clamps it to 0, which makes the next frame run the same step again. An acknowledgement
		// ends the wait early through the else branch.
		if (timeoutSendingParamsToHW > 0 && !CommManager.wasLastCmdReceivedSuccessfully)
		{
			timeoutSendingParamsToHW -= Time.deltaTime;
			if (timeoutSendingParamsToHW < 0)
			{
				timeoutSendingParamsToHW = 0 ;
				return ;
			}
		}
		else
		{
			// The index advances only when a reply arrived in time (timeout still positive) or at
			// the start of a pass. With the timeout at 0, the current index runs as it stands.
			// After an expiry that is a resend. After a skip it is the step the skip already moved
			// to.
			if (timeoutSendingParamsToHW > 0 || _loadedParamIdx == -1)
				_loadedParamIdx++ ;
			else
				Debug.Log("sendNextSiteFileParameterToHW(): Resending cmd...");
			// Every executed step gets two seconds for its reply; skipping steps overwrite this
			// with 0 below.
			timeoutSendingParamsToHW = 2 ;

			switch (_loadedParamIdx)
			{
				// Each pass begins with the set-online command carrying false, once per channel
				// pair and preset.
				case 0:
					CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_ONLINE, Convert.ToByte(false) }, false);
					return;

				case 1:
					// Mutes audio and asks it to stay muted only once for the whole upload: on the
					// first pass of the first preset.
					if (_inputChFileIdx == 0 && _outputChFileIdx == 0 && _memoryFileIdx == 0)
					{
						sendMuteUnmuteAudioToDSP(true, true);
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;

				case 2:
					// Selects the target preset on the hardware at the first channel pass of each
					// preset, so the values that follow go into it; the inner check keeps the
					// index below the preset count.
					if (_inputChFileIdx == 0 && _outputChFileIdx == 0)
					{
						if (_memoryFileIdx < StaticVars.cMaxNumPresets)
						{
							MemoriesModifier.sendPresetNumberToHW(_memoryFileIdx, false);
						}
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;

				case 3:
					// Input steps run only while the input index is below the product's input
					// count; when a product has more outputs than inputs, later passes skip steps
					// 3-5.
					if (_inputChFileIdx < currentProductMaxNumInputs)
					{
						float inputGain = MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx].inputGain;
						InputGainModifier.sendInputGainToDSP(_inputChFileIdx, inputGain);
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;
				case 4:
					if (_inputChFileIdx < currentProductMaxNumInputs)
					{
						var inputMute = MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx].muteOn;
						InputGainModifier.sendInputMuteToDSP(_inputChFileIdx, inputMute);
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0 ;
					}
					return;

				case 5:
					// Input names are sent only with preset 0, because the site file holds one set
					// of names that readXMLFile copies into every preset.
					if ((_memoryFileIdx == 0) && _inputChFileIdx < currentProductMaxNumInputs)
					{
						ViewSelectorPanel.sendChNameToMCU(MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx].chName, false, _inputChFileIdx) ;
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;
				case 6:
					// Steps 6-43 run on every pass for the current output; the pass loop itself
					// ends in case 46 once both indices reach their counts.
					float outputLeftLevel = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].levelLeft;
					float outputRightLevel = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].levelRight;
					SummingModifier.sendOutputLevelToDSPs(_outputChFileIdx, outputLeftLevel, outputRightLevel);
					return;
				case 7:
					// Phase for side 0 is always sent; side 1 follows in case 8 only for channels
					// the device defines as stereo.
					var _180degLeft = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]._180degOnLeft;
					CrossoverOutDelayModifier.sendOutput180degToDSP(_outputChFileIdx, 0, _180degLeft);
					return;

				case 8:
					// For a mono channel this step sends nothing, and how it continues depends on
					// CommManager.wasLastCmdReceivedSuccessfully as the previous command left it.
					if (!JSONReader.instance.devices[instance.currentDeviceIndex].outputChannels[_outputChFileIdx].isChMono)
					{
						var _180degRight = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]._180degOnRight;
						CrossoverOutDelayModifier.sendOutput180degToDSP(_outputChFileIdx, 1, _180degRight);
					}
					return;

				case 9:
					var monoOnParam = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].monoOn;
					SummingModifier.sendOutputMonoToDSPs(_outputChFileIdx, monoOnParam);
					return;

				case 10:
					// The summing value is the comma-separated index list that readXMLFile builds
					// from the input_sum flags.
					var summingParam = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].inputSummingChannels ;
					SummingModifier.sendChannelSummingToDSPs(_outputChFileIdx, summingParam) ;
					return;

				case 11:
					var ACR3ParamOn = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].ACR3LevelOn;
					SummingModifier.sendACR3LevelToHardware(_outputChFileIdx, ACR3ParamOn) ;
					return;

				case 12:
					var muteOnParamLeft = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].muteOnLeft;
					var muteOnParamRight = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].muteOnRight;
					SummingModifier.sendOutputMuteToDSP(_outputChFileIdx, muteOnParamLeft, muteOnParamRight);
					return;

				case 13:
					float accubassThreshold = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].accubassThres;
					AccuBassModifier.sendAccubassThresholdToDSPs(_outputChFileIdx, accubassThreshold);
					return;

				case 14:
					float accubassLevel = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].accubassLevel;
					AccuBassModifier.sendAccubassLevelToDSPs(_outputChFileIdx, accubassLevel);
					return;

				case 15:
					var accubassBypassOn = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].accubassBypassOn;
					AccuBassModifier.sendAccubassBypassToDSPs(_outputChFileIdx, (accubassBypassOn == true));
					return;

				case 16:
					float delayMono;
					// A mono channel sends its mono delay through the left/mono call; a stereo
					// channel sends its left delay through the same call and its right delay in
					// case 17.
					if (JSONReader.instance.devices[instance.currentDeviceIndex].outputChannels[_outputChFileIdx].isChMono)
						delayMono = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].monoDelay;
					else
						delayMono = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].leftDelay;
					CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(_outputChFileIdx, delayMono);
					return;

				case 17:
					if (!JSONReader.instance.devices[instance.currentDeviceIndex].outputChannels[_outputChFileIdx].isChMono)
					{
						var delayRight = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].rightDelay;
						CrossoverOutDelayModifier.sendOutputDelayRightToDSPs(_outputChFileIdx, delayRight);
					}
					return;

				case 18:
					// The cast truncates, so a stored 80.7 goes out as 80.
					var lowFreq = (int) MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].xoverLowFreq;
					CrossoverOutDelayModifier.sendXOverLowFreqToDSPs(_outputChFileIdx, lowFreq, false);
					return;

				case 19:
					var highFreq = (int) MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].xoverHighFreq;
					CrossoverOutDelayModifier.sendXOverHighFreqToDSPs(_outputChFileIdx, highFreq, false);
					return;

				case 20:
					var lowSlope = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].xoverLowSlope;
					var highSlope = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].xoverHighSlope;
					CrossoverOutDelayModifier.sendXOverSlopeToDSPs(_outputChFileIdx, lowSlope, highSlope);
					return;

				// APF of output channels
				case 21:
					// Cases 21-32 send two all-pass bands per channel in the order frequency, Q
					// and order, band 0 then band 1. The left side uses the odd state constant and
					// the right side the even one.
					float frequencyO1Left = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFFreqLeft[0];
					OutputAllPassModifier.sendAPFFreqToDSP(_outputChFileIdx, StaticVars.cAPFChStateOdd, 0, frequencyO1Left, false);
					return;
				case 22:
					float frequencyO1Right = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFFreqRight[0];
					OutputAllPassModifier.sendAPFFreqToDSP(_outputChFileIdx, StaticVars.cAPFChStateEven, 0, frequencyO1Right, false);
					return;
				case 23:
					float qO1Left = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFQLeft[0];
					OutputAllPassModifier.sendAPF_QToDSP(_outputChFileIdx, StaticVars.cAPFChStateOdd, 0, qO1Left);
					return;
				case 24:
					float qO1Right =  MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFQRight[0];
					OutputAllPassModifier.sendAPF_QToDSP(_outputChFileIdx, StaticVars.cAPFChStateEven, 0, qO1Right);
					return;
				case 25:
					int orderO1Left =  MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFOrderOptionLeft[0];
					OutputAllPassModifier.sendAPFOrderToDSP(_outputChFileIdx, StaticVars.cAPFChStateOdd, 0, orderO1Left);
					return;
				case 26:
					int orderO1Right =  MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFOrderOptionRight[0];
					OutputAllPassModifier.sendAPFOrderToDSP(_outputChFileIdx, StaticVars.cAPFChStateEven, 0, orderO1Right);
					return;

				case 27:
					float frequencyO2Left = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFFreqLeft[1];
					OutputAllPassModifier.sendAPFFreqToDSP(_outputChFileIdx, StaticVars.cAPFChStateOdd, 1, frequencyO2Left, false);
					return;
				case 28:
					float frequencyO2Right = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFFreqRight[1];
					OutputAllPassModifier.sendAPFFreqToDSP(_outputChFileIdx, StaticVars.cAPFChStateEven, 1, frequencyO2Right, false);
					return;
				case 29:
					float qO2Left = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFQLeft[1];
					OutputAllPassModifier.sendAPF_QToDSP(_outputChFileIdx, StaticVars.cAPFChStateOdd, 1, qO2Left);
					return;
				case 30:
					float qO2Right =  MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFQRight[1];
					OutputAllPassModifier.sendAPF_QToDSP(_outputChFileIdx, StaticVars.cAPFChStateEven, 1, qO2Right);
					return;
				case 31:
					int orderO2Left =  MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFOrderOptionLeft[1];
					OutputAllPassModifier.sendAPFOrderToDSP(_outputChFileIdx, StaticVars.cAPFChStateOdd, 1, orderO2Left);
					return;
				case 32:
					int orderO2Right =  MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].APFOrderOptionRight[1];
					OutputAllPassModifier.sendAPFOrderToDSP(_outputChFileIdx, StaticVars.cAPFChStateEven, 1, orderO2Right);
					return;

				case 33:	// EQ Type
					// The EQ type is global, so it is sent once, for the first output of preset 0.
					if (_outputChFileIdx == 0 && _memoryFileIdx == 0)
					{
						EQBaseController.sendEQTypeToDSP((byte)EQObject.eqType, _outputChFileIdx);
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;
				case 34:	// EQ Mode All Levels
					// Steps 34-36 serve every EQ type other than 1 and steps 37-41 serve type 1; a
					// step whose type does not match sends nothing. These cases end with break,
					// which acts like return because nothing follows the switch.
					if (EQObject.eqType != 1)
					{
						List<float> outEQValuesLeft = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQValuesLeft;
						EQBaseController.sendEQAllBandsToDSP(_outputChFileIdx, outEQValuesLeft, StaticVars.cEQLinkStateOdd);
					}
					break;
				case 35:
					if (EQObject.eqType != 1)
					{
						List<float> outEQValuesRight = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQValuesRight;
						EQBaseController.sendEQAllBandsToDSP(_outputChFileIdx, outEQValuesRight, StaticVars.cEQLinkStateEven);
					}
					break;
				case 36:
					if (EQObject.eqType != 1)
					{
						byte eqLinkState = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQLinkState;
						List<float> outEQValues;
						// Odd and linked states send the left list and any other state sends the
						// right one; the state value itself is passed along so the hardware can
						// apply it.
						if (eqLinkState == StaticVars.cEQLinkStateOdd || eqLinkState == StaticVars.cEQLinkStateLinked)
							outEQValues = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQValuesLeft;
						else
							outEQValues = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQValuesRight;
						EQBaseController.sendEQAllBandsToDSP(_outputChFileIdx, outEQValues, eqLinkState);
					}
					break;
				case 37:	// PEQ Mode All Levels
					if (EQObject.eqType == 1)
					{
						List<float> outPEQValuesLeft = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].PEQValuesLeft;
						EQBaseController.sendPEQAllBandsToDSP(_outputChFileIdx, outPEQValuesLeft, StaticVars.cEQLinkStateOdd);
					}
					break;
				case 38:	// PEQ Mode All Levels
					if (EQObject.eqType == 1)
					{
						List<float> outPEQValuesRight = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].PEQValuesRight;
						EQBaseController.sendPEQAllBandsToDSP(_outputChFileIdx, outPEQValuesRight, StaticVars.cEQLinkStateEven);
					}
					break;
				case 39:
					if (EQObject.eqType == 1)
					{
						byte eqLinkState = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQLinkState;
						List<float> outPEQValues;
						if (eqLinkState == StaticVars.cEQLinkStateOdd || eqLinkState == StaticVars.cEQLinkStateLinked)
							outPEQValues = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].PEQValuesLeft;
						else
							outPEQValues = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].PEQValuesRight;
						EQBaseController.sendPEQAllBandsToDSP(_outputChFileIdx, outPEQValues, eqLinkState);
					}
					break;
				case 40:
					if (EQObject.eqType == 1)
					{
						byte eqLinkState = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQLinkState;
						List<float> outPEQFreqs;
						if (eqLinkState == StaticVars.cEQLinkStateOdd || eqLinkState == StaticVars.cEQLinkStateLinked)
							outPEQFreqs = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].PEQFrequencyLeft;
						else
							outPEQFreqs = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].PEQFrequencyRight;
						EQBaseController.sendPEQAllFreqsToDSP(_outputChFileIdx, outPEQFreqs, eqLinkState);
					}
					break;
				case 41:
					if (EQObject.eqType == 1)
					{
						byte eqLinkState = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQLinkState;
						List<float> outQValues;
						if (eqLinkState == StaticVars.cEQLinkStateOdd || eqLinkState == StaticVars.cEQLinkStateLinked)
							outQValues = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].QValuesLeft;
						else
							outQValues = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].QValuesRight;
						EQBaseController.sendPEQAllQFilterToDSP(_outputChFileIdx, outQValues, eqLinkState);
					}
					break;
				case 42:
					var bypassState = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].EQBypass;
					EQBaseController.sendEQBypassToDSP(_outputChFileIdx, bypassState);
					break;

				case 43:
					// Output names, like input names in case 5, are sent only with preset 0.
					if (_memoryFileIdx == 0)
						ViewSelectorPanel.sendChNameToMCU (MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].chName, true, _outputChFileIdx) ;
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;

				// Channel Linking Settings
				case 44:
					// Link flags belong to pairs of outputs, so each flag is sent twice per
					// preset, once for each output of its pair, and outputs outside every pair
					// skip. On the cDM608 device, outputs 1-2 carry link34_56 and outputs 3-4
					// carry link7_8. Other devices use outputs 0-1, 2-3 and 4-5.
					if (instance.currentDeviceIndex == StaticVars.cDM608)
					{
						if (_outputChFileIdx == 1 || _outputChFileIdx == 2)
						{
							var param = MemoriesModifier.memories[_memoryFileIdx].chLinking.link34_56 ;
							SummingModifier.sendChLinkToHardware(StaticVars.cLink34_56Index, param) ;
						}
						else if (_outputChFileIdx == 3 || _outputChFileIdx == 4)
						{
							var param = MemoriesModifier.memories[_memoryFileIdx].chLinking.link7_8 ;
							SummingModifier.sendChLinkToHardware(StaticVars.cLink7_8Index, param) ;
						}
						else
						{
							_loadedParamIdx++;
							timeoutSendingParamsToHW = 0;
						}
					}
					else
					{
						if (_outputChFileIdx == 0 || _outputChFileIdx == 1)
						{
							var param = MemoriesModifier.memories[_memoryFileIdx].chLinking.link12_34 ;
							SummingModifier.sendChLinkToHardware(StaticVars.cLink12_34Index, param) ;
						}
						else if (_outputChFileIdx == 2 || _outputChFileIdx == 3)
						{
							var param = MemoriesModifier.memories[_memoryFileIdx].chLinking.link56_78 ;
							SummingModifier.sendChLinkToHardware(StaticVars.cLink56_78Index, param) ;
						}
						else if (_outputChFileIdx == 4 || _outputChFileIdx == 5)
						{
							var param = MemoriesModifier.memories[_memoryFileIdx].chLinking.link9_10 ;
							SummingModifier.sendChLinkToHardware(StaticVars.cLink9_10Index, param) ;
						}
						else
						{
							_loadedParamIdx++;
							timeoutSendingParamsToHW = 0;
						}
					}
					return;
				case 45:
					// The preset name goes out once per preset, on its first channel pass.
					if (_inputChFileIdx == 0 && _outputChFileIdx == 0)
					{
						MemoriesModifier.sendPresetNameToMCU (instance.memoriesNames[_memoryFileIdx], _memoryFileIdx) ;
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;

				case 46:
					// Worked example: with 25 per preset, preset 1 after outputs reach index 3
					// gives 25*1 + 25*3/6.0 = 37.5, stored as 37.
					_inputChFileIdx++;
					_outputChFileIdx++;

					const double progressIncrement = 25.0;
					CommManager.siteFiteLoadedProgress = (int) (progressIncrement * _memoryFileIdx + progressIncrement * (_outputChFileIdx / 6.0));

					// The preset is stored on the hardware only after the last channel pair;
					// before that, the index moves to 47 with no wait.
					if (_inputChFileIdx >= currentProductMaxNumInputs && _outputChFileIdx >= currentProductMaxNumOutputs)
					{
						MemoriesModifier.sendStoreCurrentParamsIntoMemoryToHW (_memoryFileIdx) ;
					}
					else
					{
						_loadedParamIdx++;
						timeoutSendingParamsToHW = 0;
					}
					return;
				case 47:
					// Once a preset is stored, the cursor moves to the next preset with both
					// channel indices at 0. After the last preset, the hardware is asked to store
					// all presets, and the next reply advances to 48. Otherwise -1 restarts the
					// pass at step 0 for the next channel pair or preset.
					if (_inputChFileIdx >= currentProductMaxNumInputs && _outputChFileIdx >= currentProductMaxNumOutputs)
					{
						_memoryFileIdx++;
						_outputChFileIdx = _inputChFileIdx = 0;
						if (_memoryFileIdx >= StaticVars.cMaxNumPresets)
							MemoriesModifier.sendStoreAllPresetsToHW () ;
						else
							_loadedParamIdx = -1 ;
					}
					else
						_loadedParamIdx = -1 ;
					return;
				case 48:
					// Leaves the app and the hardware on preset 0 once every preset is written.
					MemoriesModifier.currentPreset = 0;
					MemoriesModifier.sendPresetNumberToHW(0, false);
					return;
				case 49:
					MemoriesModifier.sendRecallPresetToHW();
					return;

				case 50:
					sendMuteUnmuteAudioToDSP(false, false);
					return;

				case 51:
					// Final step: report online, re-enable the communication-timeout check that
					// readXMLFile disabled, hide progress and reset every cursor so a new upload
					// starts from scratch. The hardware now holds the loaded file, so both change
					// flags are cleared.
					CommManager.sendAppIsOnlineToHW();
					CommManager.setCheckCommTimeout (true) ;
					CommManager.siteFiteLoadedProgress = -1;

					timeoutSendingParamsToHW = -1;
					sendingLoadedFileToHW = false;
					_loadedParamIdx = -1;
					_memoryFileIdx = _inputChFileIdx = _outputChFileIdx = 0;
					instance.globalParamChanged = false;
					instance.memParamChanged = false;
					ViewSelectorPanel.mustUpdateSelectedDevice = true;
					return;
				case 52:
					CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_ONLINE, Convert.ToByte(true) }, false);
					return;
			}
		}
	}

	/// <summary>
	/// Reloads the current device definition by index, replacing currentDevice with what
	/// readSpecificDevice returns, then resets it and the presets. readXMLFile instead passes the
	/// cached JSONReader.instance.devices entry to the overload.
	/// </summary>
	public void setDeviceDefaultValues()
	{
		currentDevice = JSONReader.instance.readSpecificDevice(currentDeviceIndex);
		setDeviceDefaultValues(currentDevice);
	}

	/// <summary>
	/// Resets the device's own channel objects in place. When MemoriesModifier.memories holds
	/// exactly cMaxNumPresets entries, it also resets every preset and the channel links; with any
	/// other count those are left as they are. readXMLFile calls this before parsing, so values a
	/// file leaves out keep these defaults.
	/// </summary>
	public void setDeviceDefaultValues(Device device)
	{
		// Type 0 is also what readXMLFile keeps when a file has no usable eq_type.
		EQObject.eqType = 0;

		//---------------------------------------------
		if (isADSMaestroHWOnline)	ADSInputGainIsNotDefault = true;
		else 						ADSInputGainIsNotDefault = false;
		//---------------------------------------------

		foreach (InputChannel inChannel in device.inputChannels)
		{
			// Input gain starts from one of two defaults in the device definition, chosen by
			// whether isADSMaestroHWOnline is set.
			if (isADSMaestroHWOnline)
				inChannel.inputGain = device.default_ads_gain_input;
			else
				inChannel.inputGain = device.default_gain_input;
			inChannel.muteOn = false;

			inChannel.monoDelay = 0;
			inChannel.leftDelay = 0;
			inChannel.rightDelay = 0;

			inChannel.mono180degOn = inChannel.left180DegOn = inChannel.right180DegOn = false;
		}

		var idx = 0;
		foreach (OutputChannel outChannel in device.outputChannels)
		{
			outChannel.levelLeft = 0; outChannel.levelRight = 0;
			outChannel.muteOnLeft = outChannel.muteOnRight = false;
			outChannel.ACR3LevelOn = false;
			outChannel.monoOn = false;
			outChannel._180degOnLeft = outChannel._180degOnRight = false;
			// Delays are held as fractions of StaticVars.cMaxDelay_mS (readXMLFile divides by it
			// and writeXMLFile multiplies), so an output default of 1 is written to file as the
			// full cMaxDelay_mS.
			outChannel.monoDelay = 1;
			outChannel.leftDelay = 1;
			outChannel.rightDelay = 1;
			// Summing is a comma-separated list of input indices; the starting list comes from the
			// device definition.
			outChannel.inputSummingChannels = outChannel.defaultInputSummingChannels;
			outChannel.accubassBypassOn = false;
			outChannel.accubassThres = 0;
			outChannel.accubassLevel = 0;
			outChannel.xoverLowSlope = outChannel.xoverHighSlope = 24;

			// EQs
			outChannel.EQBypass = false;
			outChannel.EQLinkState = StaticVars.cEQLinkStateLinked;
			// The lists are cleared and refilled rather than indexed, so each ends with exactly
			// cMaxNumEQBands zeros whatever length it had before.
			outChannel.EQValuesLeft.Clear();
			outChannel.EQValuesRight.Clear();
			for (int i=0 ; i < StaticVars.cMaxNumEQBands ; i++)
			{
				outChannel.EQValuesLeft.Add(0);
				outChannel.EQValuesRight.Add (0);
			}

			// APF
			outChannel.APFFreqLeft.Clear();
			outChannel.APFFreqRight.Clear();
			outChannel.APFQLeft.Clear();
			outChannel.APFQRight.Clear();
			outChannel.APFOrderOptionLeft.Clear();
			outChannel.APFOrderOptionRight.Clear();
			// Band 0 gets frequency 1000 and Q 0.666; every further band gets 90 and 1.41. Every
			// band gets order option 0.
			for (int i=0 ; i < StaticVars.cMaxNumAPFBands ; i++)
			{
				if (i == 0)
				{
					outChannel.APFFreqLeft.Add(1000);
					outChannel.APFFreqRight.Add(1000) ;
					outChannel.APFQLeft.Add (0.666f);
					outChannel.APFQRight.Add (0.666f);
				}
				else
				{
					outChannel.APFFreqLeft.Add(90);
					outChannel.APFFreqRight.Add(90) ;
					outChannel.APFQLeft.Add (1.41f);
					outChannel.APFQRight.Add (1.41f);
				}

				outChannel.APFOrderOptionLeft.Add(0);
				outChannel.APFOrderOptionRight.Add(0);
			}

			// PEQs
			outChannel.QValuesLeft.Clear(); outChannel.QValuesRight.Clear () ;
			outChannel.PEQFrequencyLeft.Clear(); outChannel.PEQFrequencyRight.Clear() ;
			outChannel.PEQValuesLeft.Clear () ; outChannel.PEQValuesRight.Clear () ;
			// PEQ frequencies start on EQBaseController.ISOPEQBands, which must hold at least
			// cMaxNumPEQBands entries; Q starts at 2.87 and gain at 0.
			for (int i=0 ; i < StaticVars.cMaxNumPEQBands ; i++)
			{
				outChannel.QValuesLeft.Add(2.87f) ;
				outChannel.QValuesRight.Add (2.87f) ;
				outChannel.PEQFrequencyLeft.Add((float)EQBaseController.ISOPEQBands[i]) ;
				outChannel.PEQFrequencyRight.Add((float)EQBaseController.ISOPEQBands[i]) ;
				outChannel.PEQValuesLeft.Add(0) ;
				outChannel.PEQValuesRight.Add (0) ;
			}

			// ADS
			outChannel.ADSOutputRoutingLeft = 0;
			outChannel.ADSOutputRoutingRight = 0;

			++idx ;
		}

		// Memories
		if (MemoriesModifier.memories.Count == StaticVars.cMaxNumPresets)
		{
			// The live link state in currentChLinking is cleared along with the per-preset links
			// further down.
			MemoriesModifier.currentChLinking.link12_34 = MemoriesModifier.currentChLinking.link34_56 = MemoriesModifier.currentChLinking.link56_78 = MemoriesModifier.currentChLinking.link7_8 = MemoriesModifier.currentChLinking.link9_10 = false;
		
			for (var i = 0; i < StaticVars.cMaxNumPresets ; i++)
			{
				memoriesNames[i] = JsonController.GetText(TextID.memory_lowercase, "Memory") + " " + (i+1).ToString();
				int j = 0;
				// The device's channel lists set the counts, so each preset must hold at least as
				// many input and output memories as the device has channels; preset channels
				// beyond those counts keep their values.
				foreach (InputChannel inChannel in device.inputChannels)
				{
					// Preset input gain resets to 0, not to the device default used for the
					// device's own channels above.
					MemoriesModifier.memories[i].inputChannelMemories[j].inputGain = 0;
					MemoriesModifier.memories[i].inputChannelMemories[j].muteOn = false;
					MemoriesModifier.memories[i].inputChannelMemories[j].mono180degOn =
						MemoriesModifier.memories[i].inputChannelMemories[j].left180DegOn =
							MemoriesModifier.memories[i].inputChannelMemories[j].right180DegOn = false;

					MemoriesModifier.memories[i].inputChannelMemories[j].monoDelay = 0;
					MemoriesModifier.memories[i].inputChannelMemories[j].leftDelay = 0;
					MemoriesModifier.memories[i].inputChannelMemories[j].rightDelay = 0;
					j++;
				}

				int k = 0;
				foreach (OutputChannel outChannel in device.outputChannels)
				{
					MemoriesModifier.memories[i].outputChannelMemories[k].levelLeft = 0;
					MemoriesModifier.memories[i].outputChannelMemories[k].levelRight = 0;
					MemoriesModifier.memories[i].outputChannelMemories[k].monoDelay = 1;
					MemoriesModifier.memories[i].outputChannelMemories[k].leftDelay = 1;
					MemoriesModifier.memories[i].outputChannelMemories[k].rightDelay = 1;
					MemoriesModifier.memories[i].outputChannelMemories[k].accubassBypassOn = false;
					MemoriesModifier.memories[i].outputChannelMemories[k].accubassThres = 0;
					MemoriesModifier.memories[i].outputChannelMemories[k].accubassLevel = 0;

					// Others Output parameters
					MemoriesModifier.memories[i].outputChannelMemories[k].muteOnLeft = false;
					MemoriesModifier.memories[i].outputChannelMemories[k].muteOnRight = false;
					MemoriesModifier.memories[i].outputChannelMemories[k].ACR3LevelOn = false;
					MemoriesModifier.memories[i].outputChannelMemories[k].monoOn = false;
					MemoriesModifier.memories[i].outputChannelMemories[k]._180degOnLeft = MemoriesModifier.memories[i].outputChannelMemories[k]._180degOnRight = false;
					MemoriesModifier.memories[i].outputChannelMemories[k].xoverLowSlope = MemoriesModifier.memories[i].outputChannelMemories[k].xoverHighSlope = 24;
					// Crossover frequencies come from the device's output channels, which the
					// device loop above does not reset, so they are the definition's values.
					MemoriesModifier.memories[i].outputChannelMemories[k].xoverLowFreq = device.outputChannels[k].xoverLowFreq;
					MemoriesModifier.memories[i].outputChannelMemories[k].xoverHighFreq = device.outputChannels[k].xoverHighFreq;
					MemoriesModifier.memories[i].outputChannelMemories[k].inputSummingChannels = device.outputChannels[k].defaultInputSummingChannels;

					MemoriesModifier.memories[i].outputChannelMemories[k].EQBypass = false;
					MemoriesModifier.memories[i].outputChannelMemories[k].EQLinkState = StaticVars.cEQLinkStateLinked;
					MemoriesModifier.memories[i].outputChannelMemories[k].EQValuesLeft.Clear();
					MemoriesModifier.memories[i].outputChannelMemories[k].EQValuesRight.Clear();
					for (int x=0 ; x < StaticVars.cMaxNumEQBands ; x++)
					{
						MemoriesModifier.memories[i].outputChannelMemories[k].EQValuesLeft.Add(0);
						MemoriesModifier.memories[i].outputChannelMemories[k].EQValuesRight.Add(0);
					}

					// Unlike the EQ and PEQ lists, the all-pass lists are written by index, so
					// every preset must already hold cMaxNumAPFBands entries in each of them.
					MemoriesModifier.memories[i].outputChannelMemories[k].APFChState = StaticVars.cAPFChStateOdd;
					for (int x=0 ; x < StaticVars.cMaxNumAPFBands ; x++)
					{
						if (x == 0)
						{
							MemoriesModifier.memories[i].outputChannelMemories[k].APFFreqLeft[x] = 1000;
							MemoriesModifier.memories[i].outputChannelMemories[k].APFFreqRight[x] = 1000 ;
							MemoriesModifier.memories[i].outputChannelMemories[k].APFQLeft[x] = 0.666f;
							MemoriesModifier.memories[i].outputChannelMemories[k].APFQRight[x] = 0.666f;
						}
						else
						{
							MemoriesModifier.memories[i].outputChannelMemories[k].APFFreqLeft[x] = 90;
							MemoriesModifier.memories[i].outputChannelMemories[k].APFFreqRight[x] = 90;
							MemoriesModifier.memories[i].outputChannelMemories[k].APFQLeft[x] = 1.41f;
							MemoriesModifier.memories[i].outputChannelMemories[k].APFQRight[x] = 1.41f;
						}

						MemoriesModifier.memories[i].outputChannelMemories[k].APFOrderOptionLeft[x] = 0;
						MemoriesModifier.memories[i].outputChannelMemories[k].APFOrderOptionRight[x] = 0;
					}

					MemoriesModifier.memories[i].outputChannelMemories[k].PEQFrequencyLeft.Clear();
					MemoriesModifier.memories[i].outputChannelMemories[k].PEQFrequencyRight.Clear();
					MemoriesModifier.memories[i].outputChannelMemories[k].QValuesLeft.Clear();
					MemoriesModifier.memories[i].outputChannelMemories[k].QValuesRight.Clear();
					MemoriesModifier.memories[i].outputChannelMemories[k].PEQValuesLeft.Clear();
					MemoriesModifier.memories[i].outputChannelMemories[k].PEQValuesRight.Clear();

					for (int x=0 ; x < StaticVars.cMaxNumPEQBands ; x++)
					{
						MemoriesModifier.memories[i].outputChannelMemories[k].PEQFrequencyLeft.Add((float)EQBaseController.ISOPEQBands[x]);
						MemoriesModifier.memories[i].outputChannelMemories[k].PEQFrequencyRight.Add((float)EQBaseController.ISOPEQBands[x]);
						MemoriesModifier.memories[i].outputChannelMemories[k].QValuesLeft.Add(2.87f);
						MemoriesModifier.memories[i].outputChannelMemories[k].QValuesRight.Add(2.87f);
						MemoriesModifier.memories[i].outputChannelMemories[k].PEQValuesLeft.Add(0);
						MemoriesModifier.memories[i].outputChannelMemories[k].PEQValuesRight.Add(0);
					}

					// Others Output parameters
					MemoriesModifier.memories[i].outputChannelMemories[k].ADSOutputRoutingLeft = 0;
					MemoriesModifier.memories[i].outputChannelMemories[k].ADSOutputRoutingRight = 0;

					k++;
				}

				// Default Channel Linking
				MemoriesModifier.memories[i].chLinking.link12_34 = false;
				MemoriesModifier.memories[i].chLinking.link34_56 = false;
				MemoriesModifier.memories[i].chLinking.link56_78 = false;
				MemoriesModifier.memories[i].chLinking.link7_8 = false;
				MemoriesModifier.memories[i].chLinking.link9_10 = false;
			}
		}
	}

	// Files are written with a decimal point; those written where the separator is a comma are read too
	static double readDouble(string value)
	{
		// Example: "12,5" becomes "12.5" and parses to 12.5 whatever the machine's locale.
		return Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Loads analyser curves from a site file into RecallMemory for six memories. A file whose
	/// product attribute is not one of the two accepted values is parsed and then ignored:
	/// siteFileProduct is updated and RecallMemory stays unchanged.
	/// </summary>
	public void readRTAXMLFile(Stream fileToLoad)
	{
		XmlDocument siteXML = new XmlDocument();
		// With no resolver, XmlDocument does not fetch external entities or DTDs referenced by the
		// file.
		siteXML.XmlResolver = null;

		siteXML.Load(fileToLoad);

		XmlNodeList filestructure = siteXML.GetElementsByTagName("WelneVan_Site_File");
		// A missing root element or product attribute makes this line throw before any memory is
		// touched.
		siteFileProduct = filestructure[0].Attributes["product"].Value;

		if (siteFileProduct == "DM-RTA" || siteFileProduct == "DM Series")
		{
			// Every band element of the document in order, so each memory's block of
			// cMaxNumRTABandsFromDMRTA elements follows the previous block.
			XmlNodeList bands = siteXML.GetElementsByTagName("band");

			for (int mem = 0; mem < 6; mem++)
			{
				for (int b = 0; b < StaticVars.cMaxNumRTABands; b++)
				{
					// Every fourth band of a memory's block is read: for memory 1, band 2 that is
					// element 8 plus one block length. Values are narrowed to float on the way in.
					int count = (b * 4) + (mem * StaticVars.cMaxNumRTABandsFromDMRTA);
					instance.RecallMemory[mem, b] = (float)readDouble(bands[count].Attributes["value"].Value);
				}
			}
		}
	}

	/// <summary>
	/// Replaces the whole configuration with a site file. It resets the device and presets, fills
	/// the names, inputs and outputs of every preset from the file and recalls the current preset.
	/// With hardware connected, it then starts the upload that Update drives. The file must hold
	/// cMaxNumPresets presets with cMaxNumInputs inputs and cMaxNumOutputs outputs each, or the
	/// indexed lookups below throw.
	/// </summary>
	public void readXMLFile (Stream fileToLoad)
	{
		XmlDocument siteXML = new XmlDocument();
		siteXML.XmlResolver = null;
		siteXML.Load(fileToLoad);
		
		XmlNodeList filestructure = siteXML.GetElementsByTagName("WelneVan_Site_File");
		siteFileProduct = filestructure[0].Attributes["product"].Value;
				
		// Kind of product from site file are different than hw
		if (hardwareIsAlive && siteFileProduct != hardwareProduct)
		{
			HeaderPanel.mustShowFileNotLoadedWarning = true;
			return;
		}
		
		// Several spellings map to each device index, and any product not listed falls back to
		// cDM810. The index is also pushed to HeaderPanel.newProductDropdownIndex. The reset
		// happens before any value is read, so optional attributes a file lacks keep their
		// defaults.
		switch (siteFileProduct)
		{
		case "DM-608":
			currentDevice = JSONReader.instance.devices[StaticVars.cDM608];
			currentDeviceIndex = (byte)(HeaderPanel.newProductDropdownIndex = StaticVars.cDM608) ;
			setDeviceDefaultValues(currentDevice);			
			break;
		case "D4-800":
		case "D4.800":
		case "D-4.800":
			currentDevice = JSONReader.instance.devices[StaticVars.cD4_800];
			currentDeviceIndex = (byte)(HeaderPanel.newProductDropdownIndex = StaticVars.cD4_800) ;
			setDeviceDefaultValues(currentDevice);
			break;
		case "D6-1200":
		case "D-6.1200":
			currentDevice = JSONReader.instance.devices[StaticVars.cD6_1200];
			currentDeviceIndex = (byte)(HeaderPanel.newProductDropdownIndex = StaticVars.cD6_1200) ;
			setDeviceDefaultValues(currentDevice);
			break;
		case "D5-1300":
		case "D-5.1300":
			currentDevice = JSONReader.instance.devices[StaticVars.cD5_1300];
			currentDeviceIndex = (byte)(HeaderPanel.newProductDropdownIndex = StaticVars.cD5_1300) ;
			setDeviceDefaultValues(currentDevice);
			break;
		default:
			currentDevice = JSONReader.instance.devices[StaticVars.cDM810];
			currentDeviceIndex = (byte)(HeaderPanel.newProductDropdownIndex = StaticVars.cDM810) ;
			setDeviceDefaultValues(currentDevice);
			break;
		}

		// The file stores 30, 14 or 10 for types 0, 2 and 1, the same codes writeXMLFile writes.
		// Any other number, like a missing or empty attribute, leaves the type at 0. A non-numeric
		// value throws in Convert.ToInt32.
		if (filestructure[0].Attributes["eq_type"] != null && !string.IsNullOrEmpty(filestructure[0].Attributes["eq_type"].Value))
		{
			int eqTypeTemp = Convert.ToInt32(filestructure[0].Attributes["eq_type"].Value);
			if(eqTypeTemp == 30)		EQObject.eqType = 0;
			else if(eqTypeTemp == 14)	EQObject.eqType = 2;
			else if(eqTypeTemp == 10)	EQObject.eqType = 1;
		}
		else
		{
			EQObject.eqType = 0;
		}

		// Names
		for (int i=0 ; i < StaticVars.cMaxNumPresets ; i++)
		{
			// The file holds one set of channel names, which is copied into every preset; memory
			// names are read per preset from mem_name i.
			XmlNodeList chNameFromFile = siteXML.GetElementsByTagName("input_name");
			for (int j=0 ; j < StaticVars.cMaxNumInputs ; j++)
				MemoriesModifier.memories[i].inputChannelMemories[j].chName = chNameFromFile[j].Attributes["name"].Value;

			XmlNodeList outNameFromFile = siteXML.GetElementsByTagName("output_name");
			for (int j=0 ; j < StaticVars.cMaxNumOutputs ; j++)
				MemoriesModifier.memories[i].outputChannelMemories[j].chName = outNameFromFile[j].Attributes["name"].Value;

			XmlNodeList memNameFromFile = siteXML.GetElementsByTagName("mem_name");
			instance.memoriesNames[i] = memNameFromFile[i].Attributes["name"].Value;
		}

		// Inputs
		XmlNodeList inputsFromFile = siteXML.GetElementsByTagName("input");
		for (int i=0 ; i < StaticVars.cMaxNumPresets ; i++)
		{
			for (int j=0 ; j < StaticVars.cMaxNumInputs ; j++)
			{
				// Input elements are flat in document order, preset after preset. Input j of
				// preset i is element j + i*cMaxNumInputs, so input 1 of preset 2 is element 1 +
				// 2*cMaxNumInputs. The input_name elements are not included because the tag must
				// match exactly.
				int count = j + (i * StaticVars.cMaxNumInputs);
				XmlNode current = inputsFromFile[count];
				MemoriesModifier.memories[i].inputChannelMemories[j].inputGain = (float)readDouble(current.Attributes["gain"].Value);
				// Convert.ToBoolean accepts "True" and "False" in any letter case and throws on
				// other text.
				MemoriesModifier.memories[i].inputChannelMemories[j].muteOn = Convert.ToBoolean(current.Attributes["mute"].Value);
			}
		}

		// Outputs
		XmlNodeList outputsFromFile = siteXML.GetElementsByTagName("output");
		for (int mem=0 ; mem < StaticVars.cMaxNumPresets ; mem++)
		{
			for (int j=0 ; j < StaticVars.cMaxNumOutputs ; j++)
			{
				int count = j + (mem * StaticVars.cMaxNumOutputs);
				XmlNode current = outputsFromFile[count];

				// Each output's parameters sit in the first child of sum_level; the right level
				// and mute are optional and default to 0 and false when absent.
				MemoriesModifier.memories[mem].outputChannelMemories[j].levelLeft = (float) readDouble(current["sum_level"].ChildNodes[0].Attributes["level"].Value);
				MemoriesModifier.memories[mem].outputChannelMemories[j].muteOnLeft = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["mute"].Value);

				if (current["sum_level"].ChildNodes[0].Attributes["levelRight"] != null)
					MemoriesModifier.memories[mem].outputChannelMemories[j].levelRight = (float) readDouble(current["sum_level"].ChildNodes[0].Attributes["levelRight"].Value);
				else
					MemoriesModifier.memories[mem].outputChannelMemories[j].levelRight = 0 ;

				if (current["sum_level"].ChildNodes[0].Attributes["muteRight"] != null)
					MemoriesModifier.memories[mem].outputChannelMemories[j].muteOnRight = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["muteRight"].Value);
				else
					MemoriesModifier.memories[mem].outputChannelMemories[j].muteOnRight = false ;

				// 180deg
				if (current["sum_level"].ChildNodes[0].Attributes["_180degLeft"] != null)
					MemoriesModifier.memories[mem].outputChannelMemories[j]._180degOnLeft = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["_180degLeft"].Value);
				// Like the left flag, this is set only when the attribute exists, so a file
				// without it keeps the false from setDeviceDefaultValues.
				if (current["sum_level"].ChildNodes[0].Attributes["_180degRight"] != null)
					MemoriesModifier.memories[mem].outputChannelMemories[j]._180degOnRight = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["_180degRight"].Value);

				// Mono
				MemoriesModifier.memories[mem].outputChannelMemories[j].monoOn = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["input_mono"].Value);
				// Mono and ACR3 flags are required, unlike the optional right-side and phase
				// attributes above.
				MemoriesModifier.memories[mem].outputChannelMemories[j].ACR3LevelOn = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["acr3_volume"].Value);
				// Rebuilds the summing list from five flags that must equal exactly "True". The
				// mapping is not in order: sums 1 to 5 give indices 0, 1, 3, 2 and 4, mirrored in
				// writeXMLFile. Sums 1 and 3 alone give "0,3". Sum 2 alone gives ",1", with a
				// leading comma.
				MemoriesModifier.memories[mem].outputChannelMemories[j].inputSummingChannels = "" ;
				if (current["sum_level"].ChildNodes[0].Attributes["input_sum_1"].Value == "True")
					MemoriesModifier.memories[mem].outputChannelMemories[j].inputSummingChannels = "0" ;
				if (current["sum_level"].ChildNodes[0].Attributes["input_sum_2"].Value == "True")
					MemoriesModifier.memories[mem].outputChannelMemories[j].inputSummingChannels += ",1" ;
				if (current["sum_level"].ChildNodes[0].Attributes["input_sum_3"].Value == "True")
					MemoriesModifier.memories[mem].outputChannelMemories[j].inputSummingChannels += ",3" ;
				if (current["sum_level"].ChildNodes[0].Attributes["input_sum_4"].Value == "True")
					MemoriesModifier.memories[mem].outputChannelMemories[j].inputSummingChannels += ",2" ;
				if (current["sum_level"].ChildNodes[0].Attributes["input_sum_5"].Value == "True")
					MemoriesModifier.memories[mem].outputChannelMemories[j].inputSummingChannels += ",4" ;

				// Channel linking
				if (currentDeviceIndex == StaticVars.cDM608)
				{
					if (j == 1 || j == 2)
					{
						if (current["sum_level"].ChildNodes[0].Attributes["link"].Value != "")
							MemoriesModifier.memories[mem].chLinking.link34_56 = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["link"].Value);
						else
							MemoriesModifier.memories[mem].chLinking.link34_56 = false ;
					}
					else if (j == 3 || j == 4)
					{
						if (current["sum_level"].ChildNodes[0].Attributes["link"].Value != "")
							MemoriesModifier.memories[mem].chLinking.link7_8 = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["link"].Value);
						else
							MemoriesModifier.memories[mem].chLinking.link7_8 = false ;
					}
				}
				else
				{
					if (j == 0 || j == 1)
						MemoriesModifier.memories[mem].chLinking.link12_34 = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["link"].Value);
					else if (j == 2 || j == 3)
						MemoriesModifier.memories[mem].chLinking.link56_78 = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["link"].Value);
					else if (j == 4 || j == 5)
						MemoriesModifier.memories[mem].chLinking.link9_10 = Convert.ToBoolean(current["sum_level"].ChildNodes[0].Attributes["link"].Value);
				}
				// ----------

				// EQ
				if (current["EQ"] != null)
				{
					if (current["EQ"].Attributes["EQBypass"] != null)
						MemoriesModifier.memories[mem].outputChannelMemories[j].EQBypass = Convert.ToBoolean(current["EQ"].Attributes["EQBypass"].Value);
					else
						MemoriesModifier.memories[mem].outputChannelMemories[j].EQBypass = false;

					// The link state is parsed as an int and narrowed to a byte; without the
					// attribute it falls back to the linked state.
					if (current["EQ"].Attributes["eqLink"] != null)
						MemoriesModifier.memories[mem].outputChannelMemories[j].EQLinkState = (byte)Convert.ToInt32(current["EQ"].Attributes["eqLink"].Value);
					else
						MemoriesModifier.memories[mem].outputChannelMemories[j].EQLinkState = StaticVars.cEQLinkStateLinked;

					// Bands are read by position among the EQ element's children. A band without
					// valueRight copies its left value, so single-sided files load both sides
					// alike.
					for (var i=0 ; i < StaticVars.cMaxNumEQBands ; i++)
					{
						MemoriesModifier.memories[mem].outputChannelMemories[j].EQValuesLeft[i] = (float)readDouble(current["EQ"].ChildNodes[i].Attributes["value"].Value);
						if (current["EQ"].ChildNodes[i].Attributes["valueRight"] != null)
							MemoriesModifier.memories[mem].outputChannelMemories[j].EQValuesRight[i] = (float)readDouble(current["EQ"].ChildNodes[i].Attributes["valueRight"].Value);
						else
							MemoriesModifier.memories[mem].outputChannelMemories[j].EQValuesRight[i] = MemoriesModifier.memories[mem].outputChannelMemories[j].EQValuesLeft[i];
					}
				}
				
				if (current["allPass"] != null)
				{
					// Inside an allPass block, the channel state and all six band attributes are
					// required for every band.
					MemoriesModifier.memories[mem].outputChannelMemories[j].APFChState = (byte) Convert.ToInt32 (current["allPass"].Attributes ["APFChState"].Value) ;
					for (var i=0 ; i < StaticVars.cMaxNumAPFBands ; i++)
					{
						MemoriesModifier.memories[mem].outputChannelMemories[j].APFFreqLeft[i] = (float) readDouble(current["allPass"].ChildNodes[i].Attributes["APFFreqLeft"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].APFFreqRight[i] = (float)readDouble(current["allPass"].ChildNodes[i].Attributes["APFFreqRight"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].APFQLeft[i] = (float) readDouble(current["allPass"].ChildNodes[i].Attributes["APFQLeft"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].APFQRight[i] = (float) readDouble(current["allPass"].ChildNodes[i].Attributes["APFQRight"].Value);
						// Order options are parsed as doubles and truncated to int, so "1.0" gives
						// 1.
						MemoriesModifier.memories[mem].outputChannelMemories[j].APFOrderOptionLeft[i] = (int) readDouble(current["allPass"].ChildNodes[i].Attributes["APFOrderLeft"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].APFOrderOptionRight[i] = (int) readDouble(current["allPass"].ChildNodes[i].Attributes["APFOrderRight"].Value);
					}
				}

				if (current["PEQ"] != null)
				{
					for (var i=0 ; i < StaticVars.cMaxNumPEQBands ; i++)
					{
						// Within a PEQ block, only the right gain is optional and copies the left
						// one; the right Q and frequency must be present.
						MemoriesModifier.memories[mem].outputChannelMemories[j].QValuesLeft[i] = (float) readDouble(current["PEQ"].ChildNodes[i].Attributes["Qvalue"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].QValuesRight[i] = (float) readDouble(current["PEQ"].ChildNodes[i].Attributes["QvalueRight"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].PEQFrequencyLeft[i] = (float) readDouble(current["PEQ"].ChildNodes[i].Attributes["FreqValue"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].PEQFrequencyRight[i] = (float) readDouble(current["PEQ"].ChildNodes[i].Attributes["FreqValueRight"].Value);
						MemoriesModifier.memories[mem].outputChannelMemories[j].PEQValuesLeft[i] = (float) readDouble(current["PEQ"].ChildNodes[i].Attributes["value"].Value);
						if (current["PEQ"].ChildNodes[i].Attributes["valueRight"] != null)
							MemoriesModifier.memories[mem].outputChannelMemories[j].PEQValuesRight[i] = (float) readDouble(current["PEQ"].ChildNodes[i].Attributes["valueRight"].Value);
						else
							MemoriesModifier.memories[mem].outputChannelMemories[j].PEQValuesRight[i] = MemoriesModifier.memories[mem].outputChannelMemories[j].PEQValuesLeft[i];
					}
				}

				// x-over must hold the frequency element first and the slope element second, as
				// writeXMLFile orders them. Convert.ToByte rounds the slope to the nearest whole
				// number and throws outside 0-255.
				MemoriesModifier.memories[mem].outputChannelMemories[j].xoverLowFreq = (float)readDouble(current["x-over"].ChildNodes[0].Attributes["lo_freq"].Value) ;
				MemoriesModifier.memories[mem].outputChannelMemories[j].xoverHighFreq = (float) readDouble(current["x-over"].ChildNodes[0].Attributes["hi_freq"].Value) ;
				MemoriesModifier.memories[mem].outputChannelMemories[j].xoverLowSlope = Convert.ToByte(readDouble(current["x-over"].ChildNodes[1].Attributes["slope_lo"].Value)) ;
				MemoriesModifier.memories[mem].outputChannelMemories[j].xoverHighSlope = Convert.ToByte(readDouble(current["x-over"].ChildNodes[1].Attributes["slope_hi"].Value)) ;

				// Delays become fractions of StaticVars.cMaxDelay_mS, so a time_left of half that
				// maximum gives 0.5. When time_mono is absent, the mono delay copies the left one.
				if (current["delay"].ChildNodes[0].Attributes["time_mono"] != null)
				{
					MemoriesModifier.memories[mem].outputChannelMemories[j].monoDelay = (float) (readDouble(current["delay"].ChildNodes[0].Attributes["time_mono"].Value) / StaticVars.cMaxDelay_mS) ;
				}
				else
				{
					MemoriesModifier.memories[mem].outputChannelMemories[j].monoDelay = (float) (readDouble(current["delay"].ChildNodes[0].Attributes["time_left"].Value) / StaticVars.cMaxDelay_mS) ;
				}
				MemoriesModifier.memories[mem].outputChannelMemories[j].leftDelay = (float) (readDouble(current["delay"].ChildNodes[0].Attributes["time_left"].Value) / StaticVars.cMaxDelay_mS) ;
				MemoriesModifier.memories[mem].outputChannelMemories[j].rightDelay = (float) (readDouble(current["delay"].ChildNodes[0].Attributes["time_right"].Value) / StaticVars.cMaxDelay_mS) ;

				// Threshold and level are stored as fractions of 255: 127.5 becomes 0.5 and 255
				// becomes 1.
				MemoriesModifier.memories[mem].outputChannelMemories[j].accubassThres = (float) (readDouble(current["accubass"].ChildNodes[0].Attributes["thres"].Value) / 255.0) ;
				MemoriesModifier.memories[mem].outputChannelMemories[j].accubassLevel = (float) (readDouble(current["accubass"].ChildNodes[0].Attributes["level"].Value) / 255.0) ;
				if (current["accubass"].ChildNodes[0].Attributes["bypass"] != null)
				{
					MemoriesModifier.memories[mem].outputChannelMemories[j].accubassBypassOn = Convert.ToBoolean (current["accubass"].ChildNodes[0].Attributes["bypass"].Value) ;
				} 
				else
				{
					MemoriesModifier.memories[mem].outputChannelMemories[j].accubassBypassOn = false ;
				}
			}
		}

		// Pushes the loaded values of the current preset into the live state before any upload
		// starts.
		MemoriesModifier.recallPreset(MemoriesModifier.currentPreset);

		if (instance.hardwareIsAlive)
		{
			// The communication-timeout check stays off while the hardware resets and receives the
			// upload; the final upload step turns it back on.
			CommManager.setCheckCommTimeout (false) ;
			CommManager.sendResetHardwareCmd() ;

			// A first timeout of 1 s gives the reset command time to be acknowledged. With the
			// step index at its idle value of -1, the first step that runs is 0.
			instance.timeoutSendingParamsToHW = 1 ;
			instance.sendingLoadedFileToHW = true;
            CommManager.siteFiteLoadedProgress = -1;
		}
		else
		{
			// Without hardware nothing is sent; the view is only flagged to refresh from the
			// loaded presets.
			ViewSelectorPanel.mustUpdateSelectedDevice = true;
		}
	}

	/// <summary>
	/// Writes RecallMemory for six memories using the root element and product value that
	/// readRTAXMLFile accepts. Each memory gets cMaxNumRTABandsFromDMRTA band elements. Where
	/// StaticVars.ISOBands holds 0, the value is "0"; each nonzero band takes the next RecallMemory
	/// entry in order.
	/// </summary>
	public void writeRTAXMLFile(FileStream fs)
	{
		XmlDocument doc = new XmlDocument();

		XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
		doc.AppendChild(docNode);

		XmlNode siteFile = doc.CreateElement("WelneVan_Site_File");
		XmlAttribute product = doc.CreateAttribute("product");
		product.Value = "DM Series";
		siteFile.Attributes.Append(product);
		doc.AppendChild(siteFile);

		for (int mem = 0; mem < 6; mem++)
		{
			XmlNode memory = doc.CreateElement("memory");
			XmlAttribute presetName = doc.CreateAttribute("preset");
			presetName.Value = mem.ToString();
			memory.Attributes.Append(presetName);
			siteFile.AppendChild(memory);

			XmlNode bands = doc.CreateElement("bands");
			var count = 0;
			for (int b = 0; b < StaticVars.cMaxNumRTABandsFromDMRTA; b++)
			{
				XmlNode band = doc.CreateElement("band");

				XmlAttribute bandNumber = doc.CreateAttribute("number");
				bandNumber.Value = b.ToString();
				band.Attributes.Append(bandNumber);

				XmlAttribute freq = doc.CreateAttribute("freq");
				// Invariant culture keeps a decimal point in the file regardless of the machine's
				// locale.
				freq.Value = StaticVars.ISOBands[b].ToString(CultureInfo.InvariantCulture);
				band.Attributes.Append(freq);

				XmlAttribute value = doc.CreateAttribute("value");
				if (StaticVars.ISOBands[b] != 0)
				{
					value.Value = instance.RecallMemory[mem, count].ToString(CultureInfo.InvariantCulture);
					count++;
				}
				else
					value.Value = "0";
				band.Attributes.Append(value);

				bands.AppendChild(band);
			}
			memory.AppendChild(bands);
		}

		doc.Save(fs);

		// Closes the caller's stream, so the caller must not use it afterwards.
		fs.Close();
	}

    /// <summary>
    /// Serialises the device name, firmware version, EQ type, names and all presets into the layout
    /// readXMLFile parses. Numbers use the invariant culture, booleans their "True"/"False" text,
    /// and the stream is closed at the end.
    /// </summary>
    public void writeXMLFile(FileStream fs)
	{
		XmlDocument doc = new XmlDocument();
	
		XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
		doc.AppendChild(docNode);
	
        XmlNode siteFile = doc.CreateElement("WelneVan_Site_File");
		XmlAttribute product = doc.CreateAttribute("product");
		// readXMLFile maps this name back to a device index through its spellings and compares it
		// with hardwareProduct.
		product.Value = instance.currentDevice.name;
		siteFile.Attributes.Append(product);
		
		XmlAttribute firmwareVersion = doc.CreateAttribute("FW_Version");
		firmwareVersion.Value = instance.hardwareFirmwareVersion;
		siteFile.Attributes.Append(firmwareVersion);
		
		XmlAttribute eqType = doc.CreateAttribute("eq_type");
		// Inverse of the mapping in readXMLFile; a type other than 0, 1 or 2 leaves the attribute
		// empty, which the reader treats as type 0.
		if (EQObject.eqType == 0)		eqType.Value = 30.ToString();
		else if (EQObject.eqType == 2)	eqType.Value = 14.ToString();
		else if (EQObject.eqType == 1)	eqType.Value = 10.ToString();
		siteFile.Attributes.Append(eqType);
	
	    doc.AppendChild(siteFile);
	
		// Channel Names
		XmlNode names = doc.CreateElement("chs_names");
		for (int i=0 ; i < StaticVars.cMaxNumInputs ; i++)
		{
			var inputCh = doc.CreateElement("input_name");

			var numberAttrib = doc.CreateAttribute("number");
			numberAttrib.Value = i.ToString();
			inputCh.Attributes.Append(numberAttrib);
			
			var nameAttrib = doc.CreateAttribute("name");
			// Names come from preset 0 only; the reader copies them into every preset.
			nameAttrib.Value = MemoriesModifier.memories[0].inputChannelMemories[i].chName;			
			inputCh.Attributes.Append(nameAttrib);

			names.AppendChild(inputCh);			
		}
		for (int i=0 ; i < StaticVars.cMaxNumOutputs ; i++)
		{
			var outputCh = doc.CreateElement("output_name");

			var numberAttrib = doc.CreateAttribute("number");
			numberAttrib.Value = i.ToString();
			outputCh.Attributes.Append(numberAttrib);

			var nameAttrib = doc.CreateAttribute("name");
			nameAttrib.Value = MemoriesModifier.memories[0].outputChannelMemories[i].chName;			
			outputCh.Attributes.Append(nameAttrib);

			names.AppendChild(outputCh);			
		}

		// Memories Names
		for (int i=0 ; i < StaticVars.cMaxNumPresets ; i++)
		{
			var memory = doc.CreateElement("mem_name");

			var numberAttrib = doc.CreateAttribute("number");
			numberAttrib.Value = i.ToString();
			memory.Attributes.Append(numberAttrib);

			var nameAttrib = doc.CreateAttribute("name");
			nameAttrib.Value = instance.memoriesNames[i];
			memory.Attributes.Append(nameAttrib);

			names.AppendChild(memory);
		}

		siteFile.AppendChild(names);

		for (int mem=0 ; mem < StaticVars.cMaxNumPresets ; mem++)
		{
			XmlNode memory = doc.CreateElement("memory");
			XmlAttribute presetName = doc.CreateAttribute("preset");
			presetName.Value = mem.ToString();
			memory.Attributes.Append(presetName);
			
			siteFile.AppendChild(memory);
			
			XmlNode inputs = doc.CreateElement("inputs");
			for (int i=0 ; i < StaticVars.cMaxNumInputs ; i++)
			{
				XmlNode input = doc.CreateElement("input");
				XmlAttribute inputNumber = doc.CreateAttribute("number");
				inputNumber.Value = i.ToString();
				input.Attributes.Append(inputNumber);
				
				XmlAttribute gain = doc.CreateAttribute("gain");
				gain.Value = MemoriesModifier.memories[mem].inputChannelMemories[i].inputGain.ToString(CultureInfo.InvariantCulture);
				input.Attributes.Append(gain);
				
				XmlAttribute mute = doc.CreateAttribute("mute");
				mute.Value = MemoriesModifier.memories[mem].inputChannelMemories[i].muteOn.ToString();
				input.Attributes.Append(mute);
				
				inputs.AppendChild(input);
			}
			memory.AppendChild(inputs);
			
			XmlNode outputs = doc.CreateElement("outputs");
			for (int i=0 ; i < StaticVars.cMaxNumOutputs ; i++)
			{
				XmlNode output = doc.CreateElement("output");
				XmlAttribute outputNumber = doc.CreateAttribute("number");
				outputNumber.Value = i.ToString();
				output.Attributes.Append(outputNumber);
				
				outputs.AppendChild(output);
				
				XmlNode sumLevel = doc.CreateElement("sum_level");
				output.AppendChild(sumLevel);
				
				XmlNode parameters = doc.CreateElement("params");
				XmlAttribute level = doc.CreateAttribute("level");
				level.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].levelLeft.ToString(CultureInfo.InvariantCulture);
				parameters.Attributes.Append(level);

				XmlAttribute levelRight = doc.CreateAttribute("levelRight");
				levelRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].levelRight.ToString(CultureInfo.InvariantCulture);
				parameters.Attributes.Append(levelRight);

				XmlAttribute mute = doc.CreateAttribute("mute");
				mute.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].muteOnLeft.ToString();
				parameters.Attributes.Append(mute);

				XmlAttribute muteRight = doc.CreateAttribute("muteRight");
				muteRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].muteOnRight.ToString();
				parameters.Attributes.Append(muteRight);

				XmlAttribute _180degLeft = doc.CreateAttribute("_180degLeft");
				_180degLeft.Value = MemoriesModifier.memories[mem].outputChannelMemories[i]._180degOnLeft.ToString();
				parameters.Attributes.Append(_180degLeft);

				XmlAttribute _180degRight = doc.CreateAttribute("_180degRight");
				_180degRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i]._180degOnRight.ToString();
				parameters.Attributes.Append(_180degRight);
				
				XmlAttribute acr3Volume = doc.CreateAttribute("acr3_volume");
				acr3Volume.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].ACR3LevelOn.ToString();
				parameters.Attributes.Append(acr3Volume);

				XmlAttribute mono = doc.CreateAttribute("input_mono");
				mono.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].monoOn.ToString();
				parameters.Attributes.Append(mono);

				XmlAttribute inputSum1 = doc.CreateAttribute("input_sum_1");
				// Each flag tests whether the summing list contains that index's digit, the
				// inverse of the out-of-order mapping in readXMLFile: flag 3 checks "3" and flag 4
				// checks "2".
				inputSum1.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].inputSummingChannels.Contains("0") ? "True" : "False";
				parameters.Attributes.Append(inputSum1);
				XmlAttribute inputSum2 = doc.CreateAttribute("input_sum_2");
				inputSum2.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].inputSummingChannels.Contains("1") ? "True" : "False";
				parameters.Attributes.Append(inputSum2);
				XmlAttribute inputSum3 = doc.CreateAttribute("input_sum_3");
				inputSum3.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].inputSummingChannels.Contains("3") ? "True" : "False";
				parameters.Attributes.Append(inputSum3);
				XmlAttribute inputSum4 = doc.CreateAttribute("input_sum_4");
				inputSum4.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].inputSummingChannels.Contains("2") ? "True" : "False";
				parameters.Attributes.Append(inputSum4);
				XmlAttribute inputSum5 = doc.CreateAttribute("input_sum_5");
				inputSum5.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].inputSummingChannels.Contains("4") ? "True" : "False";
				parameters.Attributes.Append(inputSum5);
				
				// Only outputs inside a link pair get a value; the rest keep an empty attribute,
				// which the reader does not read.
				XmlAttribute summingLink = doc.CreateAttribute("link");
				if (currentDeviceIndex == StaticVars.cDM608)
				{
					if (i == 1 || i == 2)
						summingLink.Value = MemoriesModifier.memories[mem].chLinking.link34_56.ToString() ;
					else if (i == 3 || i == 4)
						summingLink.Value = MemoriesModifier.memories[mem].chLinking.link7_8.ToString() ;
				}
				else
				{
					if (i == 0 || i == 1)
						summingLink.Value = MemoriesModifier.memories[mem].chLinking.link12_34.ToString() ;
					else if (i == 2 || i == 3)
						summingLink.Value = MemoriesModifier.memories[mem].chLinking.link56_78.ToString() ;
					else if (i == 4 || i == 5)
						summingLink.Value = MemoriesModifier.memories[mem].chLinking.link9_10.ToString() ;
				}
				parameters.Attributes.Append(summingLink);

				sumLevel.AppendChild(parameters);
				
				// APF
				XmlNode allPass = doc.CreateElement("allPass");
				output.AppendChild(allPass);
				XmlAttribute APFChState = doc.CreateAttribute("APFChState");
				APFChState.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFChState.ToString();
				allPass.Attributes.Append(APFChState);
				
				for (int bi=0 ; bi < StaticVars.cMaxNumAPFBands ; bi++)
				{
					XmlNode APFBand = doc.CreateElement("band");
					XmlAttribute bandNumber = doc.CreateAttribute("number");
					bandNumber.Value = bi.ToString();
					APFBand.Attributes.Append(bandNumber);					
					
					XmlAttribute APFFreqLeft = doc.CreateAttribute("APFFreqLeft");
					APFFreqLeft.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFFreqLeft[bi].ToString(CultureInfo.InvariantCulture);
					APFBand.Attributes.Append(APFFreqLeft);
					
					XmlAttribute APFFreqRight = doc.CreateAttribute("APFFreqRight");
					APFFreqRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFFreqRight[bi].ToString(CultureInfo.InvariantCulture);
					APFBand.Attributes.Append(APFFreqRight);
					
					XmlAttribute APFQLeft = doc.CreateAttribute("APFQLeft");
					APFQLeft.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFQLeft[bi].ToString(CultureInfo.InvariantCulture);
					APFBand.Attributes.Append(APFQLeft);
					
					XmlAttribute APFQRight = doc.CreateAttribute("APFQRight");
					APFQRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFQRight[bi].ToString(CultureInfo.InvariantCulture);
					APFBand.Attributes.Append(APFQRight);

					XmlAttribute APFOrderLeft = doc.CreateAttribute("APFOrderLeft");
					APFOrderLeft.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFOrderOptionLeft[bi].ToString();
					APFBand.Attributes.Append(APFOrderLeft);

					XmlAttribute APFOrderRight = doc.CreateAttribute("APFOrderRight");
					APFOrderRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].APFOrderOptionRight[bi].ToString();
					APFBand.Attributes.Append(APFOrderRight);

					allPass.AppendChild(APFBand);
				}
			
				// EQ
				XmlNode eqNode = doc.CreateElement("EQ");
				output.AppendChild(eqNode);
				XmlAttribute eqBypass = doc.CreateAttribute("EQBypass");
				eqBypass.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].EQBypass.ToString();
				eqNode.Attributes.Append(eqBypass);
				XmlAttribute eqLink = doc.CreateAttribute("eqLink");
				eqLink.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].EQLinkState.ToString();
				eqNode.Attributes.Append(eqLink);
				
				for (int eqi=0 ; eqi < StaticVars.cMaxNumEQBands ; eqi++)
				{
					XmlNode eqBand = doc.CreateElement("band");
					XmlAttribute bandNumber = doc.CreateAttribute("number");
					bandNumber.Value = eqi.ToString();
					eqBand.Attributes.Append(bandNumber);

					XmlAttribute freq = doc.CreateAttribute("freq");
					// Every second entry of EQBaseController.ISOBands is written as the band
					// frequency; readXMLFile does not read it back.
					freq.Value = EQBaseController.ISOBands[2 * eqi].ToString(CultureInfo.InvariantCulture);
					eqBand.Attributes.Append(freq);

					XmlAttribute value = doc.CreateAttribute("value");
					value.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].EQValuesLeft[eqi].ToString(CultureInfo.InvariantCulture);
					eqBand.Attributes.Append(value);
					
					XmlAttribute valueRight = doc.CreateAttribute("valueRight");
					valueRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].EQValuesRight[eqi].ToString(CultureInfo.InvariantCulture);
					eqBand.Attributes.Append(valueRight);

					eqNode.AppendChild(eqBand);
				}
				
				XmlNode peqNode = doc.CreateElement("PEQ");
				output.AppendChild(peqNode);
				for (int peqi=0 ; peqi < StaticVars.cMaxNumPEQBands ; peqi++)
				{
					XmlNode peqBand = doc.CreateElement("band");
					XmlAttribute bandNumber = doc.CreateAttribute("number");
					bandNumber.Value = peqi.ToString();
					peqBand.Attributes.Append(bandNumber);

					XmlAttribute value = doc.CreateAttribute("value");
					value.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].PEQValuesLeft[peqi].ToString(CultureInfo.InvariantCulture);
					peqBand.Attributes.Append(value);

					XmlAttribute valueRight = doc.CreateAttribute("valueRight");
					valueRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].PEQValuesRight[peqi].ToString(CultureInfo.InvariantCulture);
					peqBand.Attributes.Append(valueRight);

					XmlAttribute QValueLeft = doc.CreateAttribute("Qvalue");
					QValueLeft.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].QValuesLeft[peqi].ToString(CultureInfo.InvariantCulture);
					peqBand.Attributes.Append(QValueLeft);

					XmlAttribute QValueRight = doc.CreateAttribute("QvalueRight");
					QValueRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].QValuesRight[peqi].ToString(CultureInfo.InvariantCulture);
					peqBand.Attributes.Append(QValueRight);

					XmlAttribute FreqValueLeft = doc.CreateAttribute("FreqValue");
					FreqValueLeft.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].PEQFrequencyLeft[peqi].ToString(CultureInfo.InvariantCulture);
					peqBand.Attributes.Append(FreqValueLeft);

					XmlAttribute FreqValueRight = doc.CreateAttribute("FreqValueRight");
					FreqValueRight.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].PEQFrequencyRight[peqi].ToString(CultureInfo.InvariantCulture);
					peqBand.Attributes.Append(FreqValueRight);

					peqNode.AppendChild(peqBand);
				}
				
				XmlNode xovers = doc.CreateElement("x-over");
				output.AppendChild(xovers);
				XmlNode xFreqNode = doc.CreateElement("freq");

				XmlAttribute loFreqAttrib = doc.CreateAttribute("lo_freq");
				loFreqAttrib.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].xoverLowFreq.ToString(CultureInfo.InvariantCulture);
				xFreqNode.Attributes.Append(loFreqAttrib);

				XmlAttribute hiFreqAttrib = doc.CreateAttribute("hi_freq");
				hiFreqAttrib.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].xoverHighFreq.ToString(CultureInfo.InvariantCulture);
				xFreqNode.Attributes.Append(hiFreqAttrib);
				xovers.AppendChild(xFreqNode);

				XmlNode xSlopes = doc.CreateElement("slope");

				XmlAttribute loSlopeAttrib = doc.CreateAttribute("slope_lo");
				loSlopeAttrib.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].xoverLowSlope.ToString();
				xSlopes.Attributes.Append(loSlopeAttrib);

				XmlAttribute hiSlopeAttrib = doc.CreateAttribute("slope_hi");
				hiSlopeAttrib.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].xoverHighSlope.ToString();
				xSlopes.Attributes.Append(hiSlopeAttrib);

				xovers.AppendChild(xSlopes);

				XmlNode delay = doc.CreateElement("delay");
				output.AppendChild(delay);
				XmlNode delayTime = doc.CreateElement("delay_time");

				XmlAttribute timeMono = doc.CreateAttribute("time_mono");
				// Delays are scaled back to milliseconds: a stored 0.5 is written as half of
				// StaticVars.cMaxDelay_mS.
				timeMono.Value = (MemoriesModifier.memories[mem].outputChannelMemories[i].monoDelay * StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
				delayTime.Attributes.Append(timeMono);

				XmlAttribute timeLeft = doc.CreateAttribute("time_left");
				timeLeft.Value = (MemoriesModifier.memories[mem].outputChannelMemories[i].leftDelay * StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
				delayTime.Attributes.Append(timeLeft);

				XmlAttribute timeRight = doc.CreateAttribute("time_right");
				timeRight.Value = (MemoriesModifier.memories[mem].outputChannelMemories[i].rightDelay * StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
				delayTime.Attributes.Append(timeRight);
				delay.AppendChild(delayTime);
				
				XmlNode accubass = doc.CreateElement("accubass");
				output.AppendChild(accubass);
				XmlNode accubassParams = doc.CreateElement("accubass_params");
				XmlAttribute accubassBypass = doc.CreateAttribute("bypass");
				accubassBypass.Value = MemoriesModifier.memories[mem].outputChannelMemories[i].accubassBypassOn.ToString();
				accubassParams.Attributes.Append(accubassBypass);

				XmlAttribute threshold = doc.CreateAttribute("thres");
				// Threshold and level are scaled back to 0-255, so a stored 0.5 is written as
				// 127.5.
				threshold.Value = (MemoriesModifier.memories[mem].outputChannelMemories[i].accubassThres * 255.0).ToString(CultureInfo.InvariantCulture);
				accubassParams.Attributes.Append(threshold);

				XmlAttribute accuLevel = doc.CreateAttribute("level");
				accuLevel.Value = (MemoriesModifier.memories[mem].outputChannelMemories[i].accubassLevel * 255.0).ToString(CultureInfo.InvariantCulture);
				accubassParams.Attributes.Append(accuLevel);
				accubass.AppendChild(accubassParams);
			}
			memory.AppendChild(outputs);
		}
	
		doc.Save(fs);
	
		fs.Close();
	}

	/// <summary>
	/// Replaces the input analyser object with a new one and initialises its data; anything held by
	/// the previous object is dropped.
	/// </summary>
	public void InitInputRTAValues()
	{
		inputRTA = new RTAObject();
		inputRTA.initRTAData();
	}

	/// <summary>
	/// Same as the input version, for the output analyser.
	/// </summary>
	public void InitOutputRTAValues()
	{
		outputRTA = new RTAObject();
		outputRTA.initRTAData();
	}

	/// <summary>
	/// Replaces the EQ object; EQObject.eqType is static and is not reset by this.
	/// </summary>
	public void InitEQValues()
	{
		eq = new EQObject();
	}

	/// <summary>
	/// Sends three bytes: the mute command, then 1 or 0 for mute and for keep-muted, as
	/// Convert.ToByte maps true to 1. The upload's case 1 mutes and keeps audio muted, and case 50
	/// unmutes it.
	/// </summary>
	private void sendMuteUnmuteAudioToDSP(bool mustMuteAudio, bool mustKeepAudioMuted)
	{
		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_MUTE_UNMUTE_AUDIO, Convert.ToByte(mustMuteAudio), Convert.ToByte(mustKeepAudioMuted) }, true) ;
	}
}
