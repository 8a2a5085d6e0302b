/*
 * Drives the USB link between the app and the audio processor. A per-frame state machine in Update
 * takes the hardware through detection, PIN entry and a chain of data downloads, while processCmd
 * decodes each received frame, fills Persister and MemoriesModifier with the settings it carries
 * and advances currentState. Outgoing commands go through the sendDataToHardware overloads. These
 * share static flags (Persister.txInProgress, waitingForReplyFromHW,
 * wasLastCmdReceivedSuccessfully, dataToResend) with the resend, queue and timeout logic that runs
 * in the CheckCommTimeout state. The download order is app data, presets, link and bypass states,
 * EQ type, channel names, preset names, serial number and an online notice; each step is started
 * either by processCmd on the previous reply or by Update. Alongside this, firmware files shipped
 * with the app are compared with the versions the hardware reports to offer updates, and an S3
 * bucket is listed at start to offer a newer app build.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FTD2XX_NET;
using SimpleFileBrowser;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.CognitoIdentity;
using UnityEngine.UI;

/// <summary>
/// Most state is static, so the static processCmd and sendDataToHardware methods can read and
/// change it without an instance; the instance owns the dialog objects and the per-frame Update
/// loop.
/// </summary>
public class CommManager : MonoBehaviour {
		/// <summary>
		/// Prefab cloned in Start for the PIN prompt, whose OK and Cancel buttons are wired to
		/// PINFormOKButton and PINFormCancelButton.
		/// </summary>
		public InputBoxModifier inputBoxPrefab;
		private InputBoxModifier enterPinForm;
		/// <summary>
		/// Cloned four times in Start: the wrong-PIN box, the not-connected box, the please-wait
		/// box and the generic dialog. The generic dialog's button delegates are rewired before
		/// each Show.
		/// </summary>
		public MessageBox messageBoxPrefab;
		private MessageBox wrongPinMessage, HWNotConnectedMessage;
		/// <summary>
		/// Static so the static firmware, app-update and reply handlers can show dialogs; both are
		/// null until Start has run, so those handlers depend on Start having run first.
		/// </summary>
		private static MessageBox genericMessageBox, pleaseWaitMessage;
		/// <summary>
		/// Prefab for the firmware auto-update box opened by CallAutoUpdateProcess.
		/// </summary>
		public FWAutoUpdateModifier FWAutoUpdatePrefab;
		private FWAutoUpdateModifier FWAutoUpdate;

		/// <summary>
		/// Set by acknowledged replies in processCmd and cleared by every raw send; the resend
		/// logic in Update keeps resending dataToResend while this stays false.
		/// </summary>
		[HideInInspector]
		public static bool wasLastCmdReceivedSuccessfully = false;

		/// <summary>
		/// The same array that was last passed to the one-argument sendDataToHardware; this is what
		/// the resend logic sends again.
		/// </summary>
		[HideInInspector]
		public static byte[] dataToResend;
		
		/// <summary>
		/// Last raw left level byte per output taken from the ADS config frame, so an unchanged
		/// byte skips the dB conversion; it is updated only when the converted level moved by more
		/// than 0.19.
		/// </summary>
		[HideInInspector]
		private static byte[] prevOutputLevelsLeft = new byte[StaticVars.cMaxNumOutputs];
		
		/// <summary>
		/// Right-side counterpart of prevOutputLevelsLeft, with the same update rule.
		/// </summary>
		private static byte[] prevOutputLevelsRight = new byte[StaticVars.cMaxNumOutputs];

		/// <summary>
		/// Seconds since the reset byte was last sent while in WaitingForHWAlive; past 0.5 the byte
		/// is sent again and this restarts from 0.
		/// </summary>
		private float _waitingForHWAliveTimeout = 0f;

		/// <summary>
		/// True until the first frame that sees the ADS hardware online, so the detection notice
		/// and default-gain setup run once for this component.
		/// </summary>
		private bool _ADSHardwareWasOffline = true;


		///////////////////////////////////////////////////////
		/// Global variables used when loading data from HW ///
		///////////////////////////////////////////////////////
		
		private static byte _presetIdx = 0;
		
		/// <summary>
		/// Next input channel whose name is requested; each CMD_MCU_SEND_CH_NAME reply advances it,
		/// and it returns to 0 after the last output name.
		/// </summary>
		private static byte _inChNameIdx = 0;
		
		/// <summary>
		/// Next output channel name index, used only once _inChNameIdx has reached the product's
		/// input count.
		/// </summary>
		private static byte _outChNameIdx = 0;
		
		/// <summary>
		/// Next preset name index; after the last preset it wraps to 0 and the state moves on to
		/// sending the serial number.
		/// </summary>
		private static byte _memoryNameIdx = 0;

		////////////////////////////////////

		
		[HideInInspector]
		public static byte rxOneByte = 0;
		
		/// <summary>
		/// Payload of the last CMD_MCU_SEND_TWO_BYTES reply; closeHWConnection zeroes both bytes.
		/// </summary>
		[HideInInspector]
		public static byte[] rxTwoBytes = new byte[2];

		/// <summary>
		/// Raised by closeHWConnection and cleared by didHardwareGoOffline, which reports each
		/// raise once.
		/// </summary>
		[HideInInspector]
		public static bool hardwareWentOffline = false;

		/// <summary>
		/// Seconds since the last accepted ADS config frame. Those frames and setCheckCommTimeout
		/// reset it, and checkConnectionTimeOut closes the link once it passes 5 while the hardware
		/// is alive.
		/// </summary>
		[HideInInspector]
		public static float commMainTimeout = 0f;

		/// <summary>
		/// Seconds the current unacknowledged command has waited; past 1 second it is resent, at
		/// most StaticVars.cMaxCommRetries times.
		/// </summary>
		[HideInInspector]
		public static float sendingCmdTimeout = 0f;

		/// <summary>
		/// Seconds the please-wait box has been shown for a pending reply; at 5 the wait is
		/// abandoned and waitingForReplyFromHW is cleared.
		/// </summary>
		public static float waitingForHardwareReplyTimeout = 0f;

		//Variable used to display the % transfered for Site files.. <0 is not visible, 0-100 will be displayed
		public static int siteFiteLoadedProgress = -1;
		
		/// <summary>
		/// Set when a command that expects a reply is sent. It is cleared by replies, by the retry
		/// limit and by the 5-second display limit, and it gates both the please-wait box and the
		/// resend logic.
		/// </summary>
		public static bool waitingForReplyFromHW = false;
		
		/// <summary>
		/// Arms checkConnectionTimeOut; switched on when the sequence reaches CheckCommTimeout and
		/// off after a timeout closes the link.
		/// </summary>
		public static bool mustCheckCommTimeOut = false;

		public static bool mustReconnectHardware = true; // Make this always true for any reconect attempt
		
		public static bool firmwareUpgradeMode = false;
		
		/// <summary>
		/// When true, the timed send path allows a command every 0.2 seconds instead of every 0.8.
		/// </summary>
		public static bool BC127UpgradeMode = false;
		
		/// <summary>
		/// Seconds since the timed send overload last let a frame out. Update adds each frame's
		/// deltaTime, and the overload compares this total with its 0.8, 0.2 or 0.025 second gaps.
		/// </summary>
		private static float _lastTimeCmdWasSent = 0f;
		
        /// <summary>
        /// Resend count for the current command; reset once the command is acknowledged or
        /// abandoned.
        /// </summary>
        private static byte _commRetries = 0;

		/// <summary>
		/// True at start and again after each PIN prompt, so the first CheckCommTimeout frame
		/// recalls the current preset to the hardware and refreshes the name boxes.
		/// </summary>
		private static bool _hardwareJustConnected = true;

		/// <summary>
		/// Set by a CMD_MCU_SEND_ONE_BYTE reply and cleared by every raw send, so WaitingForEQType
		/// reads rxOneByte only after a fresh byte has arrived.
		/// </summary>
		private static bool _oneByteIsInTheMailBox = false;

		
		///////////////////////
		// Queued Cmds stuff //
		///////////////////////

		const byte _cMaxNumQueuedCmds = 50;

		/// <summary>
		/// Number of filled slots in _queuedCmds. The slot just below it holds the newest command,
		/// which is the one the drain step sends next, so the queue is last in, first out.
		/// </summary>
		private static byte _queuedCommandsIdx = 0;

		/// <summary>
		/// Holds up to 50 reply-expecting commands that came too soon after the previous send or
		/// while a transmit was in progress; a command arriving when all slots are full is dropped
		/// with a log line.
		/// </summary>
		private static byte[][] _queuedCmds = new byte[_cMaxNumQueuedCmds][];
		
		///////////////////////////////////

		public static bool ADSModeWasDisabled = true;

		// Variable used to store what is the current state for the hardware/software comm process!
		[HideInInspector]
		public static States currentState = States.Idle;

		/// <summary>
		/// Set when a one-byte reply equals RESP_APP_MUST_UPDATE_FIRMWARE; Update then opens the
		/// auto-update box once, while the state is WaitingForHWAlive.
		/// </summary>
		[HideInInspector]
		public static bool _runFirmwareAutoUpdate = false;

		/// <summary>
		/// Stops the auto-update box from being reopened every frame once CallAutoUpdateProcess has
		/// shown it.
		/// </summary>
		public static bool _showingFirmwareAutoUpdateBox = false;

		/// <summary>
		/// Makes the local firmware comparison run only on the first CheckCommTimeout frame.
		/// </summary>
		public static bool _FWversionWasCheck = false;

		/// <summary>
		/// Used while BaseChannelModifier.updateInProgress is set: timeout counts down in
		/// CheckCommTimeout, and showMessage decides whether the please-wait box appears in the
		/// meantime.
		/// </summary>
		[HideInInspector]
		public static class updateInProgress {
			public static float timeout = 0f;
			public static bool showMessage = true;
		}

		/// <summary>
		/// Steps of the connection sequence handled by Update. Several waiting states do nothing
		/// per frame; processCmd or a dialog button moves them on when the matching reply or click
		/// arrives.
		/// </summary>
		public enum States {
			Idle,
			WaitingForHWAlive,
			WaitingForPINValidation,
			WaitingForPresetsData,
			WaitingForAWSService,
			WaitingForChLinkAndBypasses,
			WaitingForEQType,
			StartChNameRetrieval,
			WaitingForChannelNaming,
			WaitingForMemoryNaming,
			SendSerialNumberToHardware,
			SendAppIsOnline,
			CheckCommTimeout
		}

		// First byte of the EQ commands
		public enum CommCmd {
			/// <summary>
			/// First byte of the EQ command frames, taken from the StaticVars command constants.
			/// </summary>
			EQ_SET_ALL_FILTERS_VALUES = StaticVars.CMD_APP_EQ_GAIN_ALL_BANDS,
			EQ_SET_FLAT_RESPONSE = StaticVars.CMD_APP_SET_EQ_FLAT,
			EQ_SET_BYPASS_VALUE = StaticVars.CMD_APP_EQ_BYPASS,
			EQ_SET_EQ_MODEL_VALUE = StaticVars.CMD_APP_EQ_TYPE,
			EQ_SET_FILTER_VALUE = StaticVars.CMD_APP_EQ_GAIN_ONE_BAND,
			EQ_SET_PEQ_FILTER_FREQ_VALUE = StaticVars.CMD_APP_PEQ_FREQ_BAND,
			EQ_SET_PEQ_FILTER_QFILTER_VALUE = StaticVars.CMD_APP_PEQ_Q_BAND,
			EQ_SET_PEQ_FILTER_GAIN_VALUE = StaticVars.CMD_APP_PEQ_GAIN_ONE_BAND,
			EQ_SET_ALL_PEQ_GAINS = StaticVars.CMD_APP_PEQ_GAIN_ALL_BANDS,
			EQ_SET_ALL_PEQ_FREQS = StaticVars.CMD_APP_PEQ_FREQ_ALL_BANDS,
			EQ_SET_ALL_PEQ_QFILTERS = StaticVars.CMD_APP_PEQ_Q_ALL_BANDS
		}

		/////////////////
		// Command IDs //
		/////////////////

		private const byte CMD_MCU_RECEIVED_SUCCESS = 0;
		/// <summary>
		/// IDs found in byte 0 of frames from the hardware; processCmd switches on them.
		/// </summary>
		private const byte CMD_MCU_SEND_PIN = 1;
		private const byte CMD_MCU_SEND_ONE_BYTE = 3;
		private const byte CMD_MCU_SEND_TWO_BYTES = 4;
		private const byte CMD_MCU_SEND_ADS_MAESTRO_CONFIG = 5;
		private const byte CMD_MCU_SEND_CH_NAME = 6;
		private const byte CMD_MCU_SEND_PRESET_NAME = 7;
		private const byte CMD_MCU_SEND_APP_DATA = 8;
		private const byte CMD_MCU_SEND_PRESETS_DATA = 9;
		private const byte CMD_MCU_RECEIVED_UNKNOWN_CMD = 10;
		private const byte CMD_MCU_SEND_LINKING_BYPASSES_CONFIG = 11;
		private const byte CMD_MCU_INPUT_GAINS = 12;
		private const byte CMD_MCU_RESET_HW_SETTINGS_SUCCESS = 13;
		private const byte CMD_MCU_BC127_CONNECTED = 16;
		/// <summary>
		/// Single byte the hardware sends in reply to the reset byte; Update compares rxOneByte
		/// with it in WaitingForHWAlive.
		/// </summary>
		private const byte CMD_MCU_HW_ALIVE_RESP = 128;

		/// <summary>
		/// IDs the app puts in byte 0 of outgoing frames.
		/// </summary>
		private const byte CMD_APP_REQUEST_PIN = 17;
		private const byte CMD_APP_IS_ALIVE = 40;
		private const byte CMD_APP_SEND_SERIAL_NUMBER = 46;
		private const byte CMD_APP_SET_CH_GAIN_DEFAULT = 49;
		private const byte CMD_APP_BC127_FWVERSION_READ = 60;
		private const byte CMD_APP_SET_ADS_FLAG = 61;
		private const byte CMD_APP_BC127_UPDATE = 62;
		private const byte CMD_APP_SET_APF_FLAG = 64;
		private const byte CMD_APP_REQUEST_CH_NAME = 156;
		private const byte CMD_APP_REQUEST_PRESET_NAME = 157;
		private const byte CMD_APP_GET_APP_DATA = 158;
		private const byte CMD_APP_GET_EQ_TYPE = 159;
		private const byte CMD_APP_REQUEST_PRESETS_DATA = 160;
		private const byte CMD_APP_GET_CH_LINK_AND_BYPASSES = 162;

		/// <summary>
		/// Output level span in dB: received level bytes map 255 to 0 dB and 0 to -48 dB.
		/// </summary>
		private const float MAX_LEVELS = 48f;
		
		
		/////////////////
		// AWS Service //
		/////////////////
		
		private static IAmazonS3 AWSs3Client;

		private static AWSCredentials AWScredential;
		
		/// <summary>
		/// The region names are read from Persister on each access, but only the first use counts,
		/// because AWSCredential and AWSClient cache what they build.
		/// </summary>
		private static RegionEndpoint AWSs3Region{
			get{return RegionEndpoint.GetBySystemName(Persister.instance.S3Region);}
		}
		
		private static RegionEndpoint AWSCognitoIdentityRegion{
			get{return RegionEndpoint.GetBySystemName(Persister.instance.CognitoIdentityRegion);}
		}

		/// <summary>
		/// Created on first use from the identity pool ID and region held in Persister, then reused
		/// for the rest of the session.
		/// </summary>
		private static AWSCredentials AWSCredential{
			get{
				if (AWScredential == null){
					AWScredential = new CognitoAWSCredentials(Persister.instance.IdentityPoolId, AWSCognitoIdentityRegion);
				}
				return AWScredential;
			}
		}
		
		/// <summary>
		/// Lazily built S3 client shared by the listing and download calls; it keeps the credential
		/// and region from the moment of its first use.
		/// </summary>
		private static IAmazonS3 AWSClient{
			get{
				if(AWSs3Client == null){
					AWSs3Client = new AmazonS3Client(AWSCredential, AWSs3Region);
				}
				return AWSs3Client;
			}
		}
		
/////////////////////////////////////////
/////////////////////////////////////////
/////////////////////////////////////////
/////////////////////////////////////////

	/////////////////////////////////////////
	// Singleton pattern to avoid multiple instances at the same time //	
	/////////////////////////////////////////

		private static CommManager _instance = null;
		
		/// <summary>
		/// Holds the first CommManager that ran Awake; null until then.
		/// </summary>
		public static CommManager instance { get { return _instance; } }
		
		/// <summary>
		/// The first instance survives scene loads. A later one removes only its own CommManager
		/// component, leaving its GameObject in place.
		/// </summary>
		void Awake () {
			if (_instance == null) {
				_instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else 
			{
                Destroy(this);
				return;
			}
		}

	/////////////////////////////////////////
	/////////////////////////////////////////	

		void Start () {
			//AWS needed initialization
			UnityInitializer.AttachToGameObject(this.gameObject);
			
			// Switches the AWS SDK to UnityWebRequest after attaching it to this GameObject,
			// before GetAWSAppList makes the first S3 call at the end of Start.
			AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;
			//END - AWS needed initialization

            enterPinForm = Instantiate(inputBoxPrefab);
            // Dialogs are parented under the scene root with worldPositionStays set to false, so
            // they keep the layout of their prefab.
            enterPinForm.gameObject.transform.SetParent(transform.root,false);
			enterPinForm.setOKBtnDelegate(PINFormOKButton);
			enterPinForm.setCancelBtnDelegate(PINFormCancelButton);
			enterPinForm.setPromptText(JsonController.GetText(TextID.hardware_detected, "H/W detected! Please enter PIN (1234 is default):"));
			
			wrongPinMessage = Instantiate(messageBoxPrefab);
			wrongPinMessage.gameObject.transform.SetParent(transform.root,false);
			wrongPinMessage.setLeftBtnDelegate(OKBtnWrongPINMessage);

			HWNotConnectedMessage = Instantiate(messageBoxPrefab);
			HWNotConnectedMessage.gameObject.transform.SetParent(transform.root,false);
			// The not-connected box reuses the wrong-PIN handler, so its OK also closes the link
			// and asks for a reconnect.
			HWNotConnectedMessage.setLeftBtnDelegate(OKBtnWrongPINMessage);

			// The please-wait box gets no button delegates; Update and the load steps show and
			// hide it.
			pleaseWaitMessage = Instantiate(messageBoxPrefab);
			pleaseWaitMessage.gameObject.transform.SetParent(transform.root,false);

			genericMessageBox = Instantiate(messageBoxPrefab);
			genericMessageBox.gameObject.transform.SetParent(transform.root,false);

			FWAutoUpdate = Instantiate(FWAutoUpdatePrefab);
			FWAutoUpdate.gameObject.transform.SetParent(transform.root,false);


			// Resets the preset and name download indexes so a new load sequence starts at index
			// 0.
			_presetIdx = _memoryNameIdx = _outChNameIdx = _inChNameIdx = 0;

			// Both version readers write into Persister, so they are skipped when there is no
			// Persister yet.
			if (Persister.instance != null) {
				GetHWVersionFromFile();
			}

			if (Persister.instance != null) {
				GetBC127HWVersionFromFile();
			}

			// Listing the S3 bucket also moves currentState to WaitingForHWAlive. With AWS
			// features disabled or no Persister, the state stays Idle here.
			if ((Persister.instance != null) && (!Persister.instance.DisableAWSFeatures)) {
				GetAWSAppList();
            }
		}
	
		/// <summary>
		/// Runs one step of the connection state machine per frame, and in the steady state also
		/// drives the resend timer, the link timeout, the command queue and the please-wait box.
		/// </summary>
		void Update () {

			// This running total is what the timed send overload checks before letting a frame
			// out.
			_lastTimeCmdWasSent += Time.deltaTime;

			if (Persister.instance != null) { // It seems that all the ui interaction must be done on the main UI thread
				// Fires once, on the first frame in which the processor reports the ADS hardware
				// online through its config frame.
				if (Persister.instance.isADSMaestroHWOnline && _ADSHardwareWasOffline) { 
					_ADSHardwareWasOffline = false; 

					// Both delegates are cleared so the OK of this notice does not run an action
					// left over from an earlier dialog.
					genericMessageBox.setLeftBtnDelegate(null); 
					genericMessageBox.setRightBtnDelegate(null); 
                    genericMessageBox.Show(JsonController.GetText(TextID.ads_hardware_detected, "ADS Maestro hardware has been detected!"), JsonController.GetText(TextID.ok, "OK"), "");

					// If the hardware has not flagged its ADS input gain as set, every input
					// channel and every preset memory's input gain get the device's default ADS
					// gain. The flag is then raised so this is done only once.
					if (!Persister.instance.ADSInputGainIsNotDefault) {
						Device currentDevice = Persister.instance.currentDevice;
						byte counter = 0;
						foreach (InputChannel tempCh in currentDevice.inputChannels) {
							tempCh.inputGain = currentDevice.default_ads_gain_input;
							counter++;
						}

						for (int memCounter = 0; memCounter < StaticVars.cMaxNumPresets; memCounter++) {
							for (int chCounter = 0; chCounter < StaticVars.cMaxNumInputs; chCounter++) {
								MemoriesModifier.memories [memCounter].inputChannelMemories [chCounter].inputGain = currentDevice.default_ads_gain_input;
							}
						}

						ViewSelectorPanel.mustUpdateSelectedDevice = true;
						Persister.instance.ADSInputGainIsNotDefault = true;
					}

					Persister.instance.mustUpdateToolsMenu = true;
				} else if ((Persister.instance.isADSMaestroOfflineEditingOn) && (ADSModeWasDisabled)) { 
					ADSModeWasDisabled = false;
					genericMessageBox.setLeftBtnDelegate(null); 
					genericMessageBox.setRightBtnDelegate(null);
					genericMessageBox.Show(JsonController.GetText(TextID.enter_ads_mode_2, "You have entered ADS Maestro mode!"), JsonController.GetText(TextID.ok, "OK"), "");
				}
			}

			// Nothing in the state machine runs until the USB layer instance exists.
			if (USB_FTDI.instance != null){
				switch (currentState){
					case States.Idle:
						// Idle keeps the reset timer at zero and hides any please-wait box; the
						// sequence does not move on until currentState is changed elsewhere.
						_waitingForHWAliveTimeout = 0f;
						pleaseWaitMessage.Hide();
					break;
						
					case States.WaitingForHWAlive:
	                    // The reset reply has arrived once rxOneByte holds the alive byte.
	                    if (rxOneByte == CMD_MCU_HW_ALIVE_RESP) {
	                        Persister.instance.hardwareIsAlive = true;
							// Without an accepted PIN, the form is shown once and the PIN is
							// requested; the CMD_MCU_SEND_PIN reply stores it for validatePIN.
							// rxOneByte is cleared so the alive byte is not handled again.
							if (!Persister.instance.userEnteredCorrectPIN){
								Debug.Log("Persister.instance.userEnteredCorrectPIN == false");
								if (!enterPinForm.isOnScreen()) {
									enterPinForm.Show();
									getPINFromHW();
									currentState = States.WaitingForPINValidation;
	                                rxOneByte = 0;
									_hardwareJustConnected = true;
								}
							}else{
								// With a PIN already accepted, the app data request starts the
								// download chain directly; the state stays here until the
								// CMD_MCU_SEND_APP_DATA reply changes it.
								Debug.Log("Persister.instance.userEnteredCorrectPIN == true");
								getFirmwareVersionFromMCU();
								pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_load_data, "Please wait while data is loaded into the app..."), "", "");
							}
	                    } else { // Check and see if a timeout to re-send reset occurred
                            // No alive reply yet, so a single zero byte is sent again every 0.5
                            // seconds. txInProgress is cleared first because the one-argument send
                            // refuses to send while it is set.
                            _waitingForHWAliveTimeout += Time.deltaTime;
                            if (_waitingForHWAliveTimeout > 0.5f) {
                                Debug.Log("Response not received! Re-sending RESET command...");
                                Persister.instance.txInProgress = false;
                                sendDataToHardware(new byte[1]);
                                _waitingForHWAliveTimeout = 0f;
                            }
                        }
					break;
						
					// These three states only log. The first two are left by processCmd when the
					// app data and presets replies arrive; WaitingForAWSService is left through
					// the buttons of the download result dialogs.
					case States.WaitingForPINValidation:
						Debug.Log("States.WaitingForPINValidation");
					break;
						
					case States.WaitingForPresetsData:
						Debug.Log("States.WaitingForPresetsData");
					break;
						
					case States.WaitingForAWSService:
						Debug.Log("States.WaitingForAWSService");
					break;
						
					// The EQ type comes back as a one-byte frame. The mailbox flag makes sure the
					// byte is the reply to CMD_APP_GET_EQ_TYPE rather than an older value; then
					// channel naming begins.
					case States.WaitingForEQType:
						if (_oneByteIsInTheMailBox){
							EQObject.eqType = rxOneByte;
							_oneByteIsInTheMailBox = false;
							currentState = States.StartChNameRetrieval;
						}
					break;
					
					// Requests the first input name; each CMD_MCU_SEND_CH_NAME reply then requests
					// the next one.
					case States.StartChNameRetrieval:
						getChName(_inChNameIdx, false);
						currentState = States.WaitingForChannelNaming;
					break;
						
					// After the last preset name, the serial number and the online notice are each
					// sent on one frame. Then the steady CheckCommTimeout state begins, with the
					// 5-second link timeout armed.
					case States.SendSerialNumberToHardware:
						sendSerialNumberToHW();
						currentState = States.SendAppIsOnline;
					break;
						
					case States.SendAppIsOnline:
						sendAppIsOnlineToHW();
						setCheckCommTimeout(true);
						currentState = States.CheckCommTimeout;
						//We will not trigger change event while data is loaded to UI
						MemoriesModifier.avoid_memParamChanged_SetTrue(6.0f, true);
					break;
						
					case States.CheckCommTimeout:
						// Local firmware is compared only once. If that shows a prompt, the state
						// goes Idle, pausing everything below until a dialog button sets
						// CheckCommTimeout again.
						if (!_FWversionWasCheck){
							if(checkFirmwareVersion()){
								currentState = States.Idle;
							}
							_FWversionWasCheck = true;
						}
						// First frame after a connect: a possibly stuck transmit flag is cleared
						// and the recalled preset is sent, so hardware and app hold the same
						// settings.
						if (_hardwareJustConnected){
							Persister.instance.txInProgress = false; //Fail safe functionality in case cmd was lost
							MemoriesModifier.sendRecallPresetToHW(); //Send the last digipot settings to the Hardware without message
							MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
							HeaderPanel.mustShowHardwareOfflineMessage = true;
							_hardwareJustConnected = false;
						}else if ((updateInProgress.timeout < 0f) && (!BaseChannelModifier.updateInProgress)) {
							if (!Persister.instance.txInProgress) { // so I have to re-send the site file..
								string siteFilePath = PlayerPrefs.GetString("SiteFileSavedBeforeFWupdate");
								// The recall flag and path are cleared and saved before the load,
								// so a file that fails to load is not retried on every frame.
								if ((PlayerPrefs.GetInt("recallSiteFileSavedBeforeFWupdate") == 1) && (siteFilePath != "")) {
									PlayerPrefs.SetInt("recallSiteFileSavedBeforeFWupdate", 0) ;
									PlayerPrefs.SetString("SiteFileSavedBeforeFWupdate", "");
									PlayerPrefs.Save();
									try {
										Debug.Log("Path to site file: " + siteFilePath);
										using (FileStream fs = new FileStream(siteFilePath, FileMode.Open)) {
											Persister.instance.readXMLFile(fs);
											// A freshly loaded file counts as unchanged, so both
											// change flags are reset.
											Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
										}
									}
									catch (System.Exception ex) {
										Debug.LogError("Exception loading site file: " + ex);
									}
								}
							}
						}

						// The countdown runs only while a channel update is flagged. Once it
						// expires, or if the flag is already off, the flag is forced off, so an
						// update flag lasts at most timeout seconds.
						if ((updateInProgress.timeout > 0f) && (BaseChannelModifier.updateInProgress)) {
							updateInProgress.timeout -= Time.deltaTime;
						} else {
							BaseChannelModifier.updateInProgress = false;
						}

						checkConnectionTimeOut();

						//Show a Please wait Message!
						if (siteFiteLoadedProgress > 0){
							// Please-wait priority: site file progress above 0%, then a pending
							// reply for up to 5 seconds, then a running channel update with
							// showMessage set. Otherwise the box is hidden and the pending-reply
							// wait is dropped.
							pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app_while_loading_sitefile, "Please wait and don't close the app while Site File is loaded...") + "\n\n" + siteFiteLoadedProgress + "% " + JsonController.GetText(TextID.loaded, "loaded"), "", "");
						}else if ((waitingForReplyFromHW) && (waitingForHardwareReplyTimeout < 5f)){
							waitingForHardwareReplyTimeout += Time.deltaTime;
							pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
						}else if ((BaseChannelModifier.updateInProgress) && (updateInProgress.showMessage)){
							pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
						}else{
							// Clearing waitingForReplyFromHW here also turns off the resend branch
							// below, so after 5 seconds an unanswered command is no longer
							// retried.
							waitingForReplyFromHW = false;
							waitingForHardwareReplyTimeout = 0f;
							pleaseWaitMessage.Hide();
						}
						

						// Resend logic for dataToResend. Each retry restarts sendingCmdTimeout at
						// 0, so with N allowed retries the command goes out N+1 times about a
						// second apart; at the limit it is abandoned and the reply wait is
						// dropped.
						if (Persister.instance.txInProgress && !wasLastCmdReceivedSuccessfully && waitingForReplyFromHW && !BaseChannelModifier.updateInProgress) {
								if (sendingCmdTimeout > 1f && _commRetries < StaticVars.cMaxCommRetries) {
									Debug.Log ("COMM TIMEOUT! Resending cmd...");
									// txInProgress is cleared so the one-argument send accepts the
									// resend.
									Persister.instance.txInProgress = false;
									sendDataToHardware (dataToResend);
									sendingCmdTimeout = 0f;
									_commRetries++;
								} else if (_commRetries == StaticVars.cMaxCommRetries) {
									Debug.Log ("ERROR!!! >> Cmd was not received!");
									Persister.instance.txInProgress = false;
									_commRetries = 0;
									sendingCmdTimeout = 0f;

									//Added to avoid frozen program.. lost cmds implies infinite wait!
									waitingForReplyFromHW = false;
								} else {
									sendingCmdTimeout += Time.deltaTime;
								}
						} else {
							// With nothing pending, the transmit flag and retry counters are reset
							// and the newest queued command is offered once per frame. The timed
							// send removes it from the queue only when it actually goes out.
							Persister.instance.txInProgress = false;
							sendingCmdTimeout = 0f;
							_commRetries = 0;

							if (_queuedCommandsIdx > 0){
								sendDataToHardware(_queuedCmds[_queuedCommandsIdx-1], true, true);	
							}
						}
					break;
				}
			
				// The auto-update box opens only while the state is WaitingForHWAlive, and only
				// once thanks to _showingFirmwareAutoUpdateBox.
				if ((_runFirmwareAutoUpdate) && (!_showingFirmwareAutoUpdateBox) && (currentState == States.WaitingForHWAlive)) {
					CallAutoUpdateProcess();
				}
			}
		}
	
		/// <summary>
		/// The form is hidden after validation, so a wrong PIN shows its message as the form
		/// closes.
		/// </summary>
		private void PINFormOKButton(){
			string userEnteredPIN = enterPinForm.getUserInput();
			validatePIN(userEnteredPIN);
			enterPinForm.Hide();
		}

		/// <summary>
		/// Accepts either the PIN read from the hardware or StaticVars.masterPIN. If no PIN has
		/// been received yet, nothing happens and the form simply closes. A match requests the app
		/// data, which starts the download chain.
		/// </summary>
		private void validatePIN(string _userEnteredPIN){
			if (Persister.instance.hardwarePIN != null) { //Control the case when HW does not exist
				Debug.Log ("Persister.instance.hardwarePIN = " + Persister.instance.hardwarePIN);
				if ((Persister.instance.hardwarePIN.Equals(_userEnteredPIN)) || (_userEnteredPIN == StaticVars.masterPIN)) {
					Debug.Log("Pin OK!");
					Persister.instance.userEnteredCorrectPIN = true;
					if (_userEnteredPIN == StaticVars.masterPIN) {
						Debug.Log("Master pin was entered!");
						Persister.instance.masterPINWasEntered = true;
					}
					getFirmwareVersionFromMCU();
					pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_load_data,"Please wait while data is loaded into the app..."),"","");
				}else{
					// A mismatch shows the wrong-PIN box; its OK closes the connection and asks
					// for a reconnect, so the next attempt starts again from detection.
					Debug.Log ("Pin Wrong!");
					wrongPinMessage.Show(JsonController.GetText(TextID.validate_pin_wrong,"Wrong PIN!\nPlease try again."),JsonController.GetText(TextID.ok,"OK"),"");
				}
			}
		}

		/// <summary>
		/// Restarting the counter means the 5-second timeout is measured from the moment checking
		/// is switched on.
		/// </summary>
		public static void setCheckCommTimeout(Boolean checkComm){
			commMainTimeout = 0;
			mustCheckCommTimeOut = checkComm;
		}

		/// <summary>
		/// Closes the link when more than 5 seconds have passed without an accepted ADS config
		/// frame resetting commMainTimeout while the hardware is marked alive. It then disarms
		/// itself until setCheckCommTimeout is called again.
		/// </summary>
		private void checkConnectionTimeOut() {
			if(mustCheckCommTimeOut){
				if (commMainTimeout > 5 && Persister.instance.hardwareIsAlive){
					Debug.Log ("Hardware link is now down >> Connection timed out.");
					closeHWConnection();
	                mustCheckCommTimeOut = false;
                }
                commMainTimeout += Time.deltaTime;
            }
		}

		/// <summary>
		/// Shared OK handler of the wrong-PIN and not-connected boxes.
		/// </summary>
		private void OKBtnWrongPINMessage(){
			closeHWConnection();
			mustReconnectHardware = true; // Recheck the HW connection!
			Persister.instance.hardwareIsAlive = false;
		}
		
		/// <summary>
		/// Cancelling marks the hardware not alive but leaves the USB link and currentState as they
		/// are.
		/// </summary>
		private void PINFormCancelButton(){
			Persister.instance.hardwareIsAlive = false;
			HWNotConnectedMessage.Show(JsonController.GetText(TextID.hardware_not_connected, "Hardware has not been connected."), JsonController.GetText(TextID.ok, "OK"), "");
		}

		/// <summary>
		/// Single-byte request; the hardware answers with CMD_MCU_SEND_PIN.
		/// </summary>
		public static void getPINFromHW(){
			byte [] _cmdBuff = new byte[1];
			_cmdBuff[0] = CMD_APP_REQUEST_PIN;
			sendDataToHardware(_cmdBuff);
		}

		/// <summary>
		/// Frame is [CMD_APP_SEND_SERIAL_NUMBER, length, ASCII bytes]; for the serial "AB12" that
		/// is 46, 4 and the four character codes. The length byte is a plain cast, so it can hold
		/// lengths only up to 255.
		/// </summary>
		private void sendSerialNumberToHW (){
			int numBytes = Persister.instance.HWSerialNumber.Length;
			byte[] cmdBuff = new byte[numBytes + 2];
			cmdBuff[0] = CMD_APP_SEND_SERIAL_NUMBER;
			cmdBuff[1] = (byte)numBytes;
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Persister.instance.HWSerialNumber);
			for (int i = 0; i < numBytes; i++) {
				cmdBuff[i + 2] = bytes[i];
			}
			sendDataToHardware(cmdBuff, true);
		}

		/// <summary>
		/// Goes through the timed path, so it waits for an acknowledgement and may be queued.
		/// </summary>
		public static void sendAppIsOnlineToHW (){
			byte [] cmdBuff = new byte[1];
			cmdBuff[0] = CMD_APP_IS_ALIVE;
			sendDataToHardware(cmdBuff, true);
		}
		
		/// <summary>
		/// Frame is [CMD_APP_REQUEST_PRESETS_DATA, index]; the index byte comes from the static
		/// _presetIdx, which processCmd advances between requests.
		/// </summary>
		private static void getPresetsDataFromHW(byte presetIdx){
			byte [] cmdBuff = new byte[2];
			cmdBuff[0] = CMD_APP_REQUEST_PRESETS_DATA;
			cmdBuff[1] = _presetIdx;
            sendDataToHardware(cmdBuff);
		}

		/// <summary>
		/// Decodes one frame from the hardware: byte 0 is the command ID and the rest is its
		/// payload. Most replies clear txInProgress and waitingForReplyFromHW and set
		/// wasLastCmdReceivedSuccessfully, which releases the resend and queue logic in Update. A
		/// frame of length 0 or with an ID not listed here is ignored.
		/// </summary>
		public static void processCmd (int _rxDataLength, List<byte> _rxData) {
			if (_rxDataLength > 0) {
				byte rxCmdID = _rxData [0];
				switch (rxCmdID) {
					// Plain acknowledgement with no payload.
					case CMD_MCU_RECEIVED_SUCCESS:
						Debug.Log ("CMD_MCU_RECEIVED_SUCCESS");
						wasLastCmdReceivedSuccessfully = true;
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;
						break;

                    // The hardware has reset its settings. The app loads device defaults, sets
                    // both RTA scales to 2 and stores the result into every preset memory, so all
                    // presets match the hardware.
                    case CMD_MCU_RESET_HW_SETTINGS_SUCCESS:
                        Debug.Log ("CMD_MCU_RESET_HW_SETTINGS_SUCCESS");
                        Persister.instance.setDeviceDefaultValues();
                        Persister.instance.inputRTAScale = 2;
                        Persister.instance.outputRTAScale = 2;
                        for (int memIdx = 0; memIdx < StaticVars.cMaxNumPresets; memIdx++) {
                            MemoriesModifier.storePreset(memIdx);
                        }
                        ViewSelectorPanel.mustUpdateSelectedDevice = true;
                        HeaderPanel.pleaseWaitMessage.Hide();
                        wasLastCmdReceivedSuccessfully = true;
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;
                        break;

					// Logged only; nothing is taken from this frame.
					case CMD_MCU_INPUT_GAINS:
						Debug.Log ("CMD_MCU_INPUT_GAINS");
						break;
						
					// The bytes after the ID hold the PIN as ASCII, padded with zero bytes that
					// are stripped after decoding; for example '1','2','3','4' followed by zeros
					// gives "1234".
					case CMD_MCU_SEND_PIN:
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;
						Debug.Log ("CMD_MCU_SEND_PIN");
						byte[] pinBuffer = new byte[StaticVars.cMaxPINLength]; // PIN is 24 chars size!
						for (int i = 0; i < StaticVars.cMaxPINLength; i++) {
							if (i < _rxData.Count){
								pinBuffer [i] = _rxData [i + 1];
							}
						}
						Persister.instance.hardwarePIN = System.Text.Encoding.ASCII.GetString (pinBuffer, 0, StaticVars.cMaxPINLength);
						Persister.instance.hardwarePIN = Persister.instance.hardwarePIN.Replace("\0", string.Empty); //Fix NSIS return because of interpreting \30 char as terminating string.
						Debug.Log ("Rx PIN: " + Persister.instance.hardwarePIN);
						wasLastCmdReceivedSuccessfully = true;
						break;

					 case CMD_MCU_SEND_ONE_BYTE: // For single byte response from DSP (assuming that all CMDs that falls here have its responses in the same format =])
                        rxOneByte = _rxData [1];
                        Debug.Log ("Received one byte: " + rxOneByte);
						wasLastCmdReceivedSuccessfully = true;
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;
						// Tells WaitingForEQType that rxOneByte now holds a fresh reply.
						_oneByteIsInTheMailBox = true;
						// This reply value requests a firmware update; Update opens the
						// auto-update box once the state is WaitingForHWAlive.
						if((rxOneByte == StaticVars.RESP_APP_MUST_UPDATE_FIRMWARE) && (!_runFirmwareAutoUpdate)) {
							Debug.Log ("Run firmware auto-update, after previous wrong update");
							_runFirmwareAutoUpdate = true;
						}
                        break;
						
					 case CMD_MCU_SEND_TWO_BYTES: // For two bytes response from DSP (assuming that all CMDs that falls here have its responses in the same format =])
                        rxTwoBytes [0] = _rxData [1];
                        rxTwoBytes [1] = _rxData [2];
                        Debug.Log ("Received two bytes: " + rxTwoBytes [0] + ", " + rxTwoBytes [1]);
						wasLastCmdReceivedSuccessfully = true;
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;
                        break;

					case CMD_MCU_SEND_ADS_MAESTRO_CONFIG: {//For ADS Maestro config (All RTA Input and Output + Preset + ADS HW Online + Output Levels)
							// Frames are ignored unless the USB link is open and the hardware is
							// alive. Each accepted frame resets commMainTimeout, which keeps
							// checkConnectionTimeOut from closing the link. A frame too short for
							// the reads below ends in the catch block, with the remaining fields
							// unread.
							if (USB_FTDI.instance.isConnected() && Persister.instance.hardwareIsAlive) {
							commMainTimeout = 0f;
								try {
									// Layout: cMaxNumRTABands input RTA bytes, the same number of
									// output RTA bytes, then the status fields read below in
									// order.
									for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
										Persister.instance.inputRTA.rtaData[i] = _rxData[i + 1];
									}

									for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
										Persister.instance.outputRTA.rtaData[i] = _rxData[i + 1 + StaticVars.cMaxNumRTABands];
									}

									byte currentDataIdx = 1 + StaticVars.cMaxNumRTABands + StaticVars.cMaxNumRTABands; //DataIdx starts at position #61

									Persister.instance.isADSMaestroHWOnline = Convert.ToBoolean(_rxData[currentDataIdx++]);
									byte currentPresetIdx = _rxData[currentDataIdx++];
									// A preset change made on the hardware is mirrored by
									// recalling that preset in the app.
									if (currentPresetIdx != Persister.instance.presetFromHW) {
										Persister.instance.presetFromHW = currentPresetIdx;
										MemoriesModifier.recallPreset(currentPresetIdx);
										ViewSelectorPanel.mustUpdateSelectedDevice = true;
                                    }
									// One accubass LED byte per output of the current product,
									// then one clip byte.
									for (int i = 0; i < Persister.instance.currentProductMaxNumOutputs; i++) {
										Persister.instance.accubassLEDStatus[i] = Convert.ToBoolean(_rxData[currentDataIdx++]);
									}
									Persister.instance.milcClicpStatus = Convert.ToBoolean(_rxData[currentDataIdx++]);

									// Then a left and a right level byte for each output.
									for(int i = 0; i < Persister.instance.currentProductMaxNumOutputs; i++){
											//LEFT/TOP channels
											byte levelsLeft = _rxData[currentDataIdx++];

											if (prevOutputLevelsLeft[i] != levelsLeft){
												// Byte to dB: 48 * (b - 255) / 255, so 255 gives 0
												// dB, 0 gives -48 dB and 191 gives about -12 dB.
												// Changes of 0.19 dB or less are ignored.
												float calcLevels = MAX_LEVELS * ((levelsLeft - 255f)/255f);
												
												if (System.Math.Abs (Persister.instance.currentDevice.outputChannels[i].levelLeft - calcLevels) > 0.19) {
													Debug.Log ("Ch: " + i + ", received level: " + levelsLeft);
													Persister.instance.currentDevice.outputChannels[i].levelLeft = calcLevels;

													// In the linked state the left byte also sets the
													// right level.
													if (Persister.instance.currentDevice.outputChannels[i].EQLinkState == StaticVars.cEQLinkStateLinked) {
														if (System.Math.Abs (Persister.instance.currentDevice.outputChannels[i].levelRight - calcLevels) > 0.19) {
															Persister.instance.currentDevice.outputChannels[i].levelRight = calcLevels;
														}
													}

													prevOutputLevelsLeft[i] = levelsLeft;
													SummingModifier.updateLevelFromACR3 = true;
												}
											}

											//RIGHT/BOTTOM channels
											byte levelsRight = _rxData[currentDataIdx++];

											if (prevOutputLevelsRight[i] != levelsRight){
												float calcLevels = MAX_LEVELS * ((levelsRight - 255f)/255f);

												if (System.Math.Abs (Persister.instance.currentDevice.outputChannels[i].levelRight - calcLevels) > 0.19) {
													Debug.Log ("Ch: " + i + ", received level: " + levelsRight);

													// The right byte is applied only in the even and odd
													// link states; in the linked state the right level
													// comes from the left byte above.
													if ((Persister.instance.currentDevice.outputChannels[i].EQLinkState == StaticVars.cEQLinkStateEven) || (Persister.instance.currentDevice.outputChannels[i].EQLinkState == StaticVars.cEQLinkStateOdd)) {
														Persister.instance.currentDevice.outputChannels[i].levelRight = calcLevels;
													}
													
													prevOutputLevelsRight[i] = levelsRight;
												}
											}
										}

									// The acknowledgement byte is read only while no
									// acknowledgement has been recorded; a non-zero value counts
									// as the reply to the pending command.
									if (!wasLastCmdReceivedSuccessfully){
										wasLastCmdReceivedSuccessfully = Convert.ToBoolean(_rxData[currentDataIdx++]);
									}

									if (wasLastCmdReceivedSuccessfully){
										waitingForReplyFromHW = false;
									}

									// Stream autoconnect flag; the tools menu is rebuilt only when
									// the value differs from the stored one.
									bool newStreamAutoconnectValue = false;
                                    newStreamAutoconnectValue = Convert.ToBoolean(_rxData[currentDataIdx++]);
									bool streamAutoconnecgtChanged = false;
									if (Persister.instance.streamAutoconnect != newStreamAutoconnectValue){
										streamAutoconnecgtChanged = true;
									}else{
										streamAutoconnecgtChanged = false;
                                    }
									Persister.instance.streamAutoconnect = newStreamAutoconnectValue;
									if (streamAutoconnecgtChanged){
										Persister.instance.updateMenu(); //Update the menu Tools when the StreamAutoconnect changed, without restart the app!
                                    }

									// One byte is skipped before the module-connected flag, which
									// counts as set only when it equals 1.
									currentDataIdx++;
									bool isBC127Connected = _rxData[currentDataIdx] == 1 ? true : false;
									// When that flag turns on while an auto-recovery check is
									// armed, any pending transmit is treated as done and the
									// module firmware is checked in recovery mode; a shown prompt
									// sets the state to Idle. The check is disarmed either way.
									if ((!Persister.instance.isBC127Connected) && (isBC127Connected) && (Persister.instance.shouldCheckBC127AutoRecovery)){
										Debug.Log ("Starting BC127 Firmware Update Recovery...");
										wasLastCmdReceivedSuccessfully = true;
										Persister.instance.txInProgress = false;
										waitingForReplyFromHW = false;
										if(checkBC127FirmwareVersion(isBC127Connected)){
											currentState = States.Idle;
										}
										Persister.instance.shouldCheckBC127AutoRecovery = false;
									}
								}
								catch (System.Exception exc){
									Debug.Log("Exception caught @ processCmd(): " + exc.Message);
								}
							}
                        }
						break;

					// Each name reply stores the name in the device and in every preset memory,
					// then requests the next name: all inputs, then all outputs, then the first
					// preset name. With 5 inputs and 6 outputs that is 11 replies before the state
					// becomes WaitingForMemoryNaming.
					case CMD_MCU_SEND_CH_NAME:
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;

						// Name bytes run from index 1 up to, but not including, the last byte of
						// the frame.
						int chNameLength = _rxData.Count - 2;
						byte[] chNameBuffer = new byte[chNameLength];
						for (int i = 0; i < chNameLength; i++) { //First byte contains the CMD ID
							chNameBuffer [i] = _rxData [i + 1];
						}
						string rxChName = System.Text.Encoding.ASCII.GetString (chNameBuffer, 0, chNameLength);

						if (_inChNameIdx < Persister.instance.currentProductMaxNumInputs) {
							Persister.instance.currentDevice.inputChannels[_inChNameIdx].chName = rxChName;
							for (int memIdx = 0; memIdx < StaticVars.cMaxNumPresets; memIdx++) {
								MemoriesModifier.memories[memIdx].inputChannelMemories[_inChNameIdx].chName = rxChName;
							}
							_inChNameIdx++;
							if (_inChNameIdx < Persister.instance.currentProductMaxNumInputs) {
								getChName(_inChNameIdx, false);
							} else {
								getChName(_outChNameIdx, true);
							}
						} else if (_outChNameIdx < Persister.instance.currentProductMaxNumOutputs) {
							Persister.instance.currentDevice.outputChannels[_outChNameIdx].chName = rxChName;
							for (int memIdx = 0; memIdx < StaticVars.cMaxNumPresets; memIdx++) {
								MemoriesModifier.memories[memIdx].outputChannelMemories[_outChNameIdx].chName = rxChName;
							}
							_outChNameIdx++;
							if (_outChNameIdx < Persister.instance.currentProductMaxNumOutputs) {
								getChName(_outChNameIdx, true);
							} else {
								getPresetName(_memoryNameIdx);
								// Both channel indexes go back to 0 so a later reload starts from
								// the first channel again.
								_outChNameIdx = _inChNameIdx = 0;
								currentState = States.WaitingForMemoryNaming;
							}
						}
						wasLastCmdReceivedSuccessfully = true;
						break;

					// Same framing as channel names. After the last of cMaxNumPresets names,
					// preset 0 is recalled in the app and the state moves to sending the serial
					// number.
					case CMD_MCU_SEND_PRESET_NAME:
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;

						int presetNameLength = _rxData.Count - 2;
						byte[] presetNameBuffer = new byte[presetNameLength];
						for (int i = 0; i < presetNameLength; i++) { //First byte contains the CMD ID
							presetNameBuffer [i] = _rxData [i + 1];
						}

						if (_memoryNameIdx < StaticVars.cMaxNumPresets) {
							string presetName = System.Text.Encoding.ASCII.GetString (presetNameBuffer, 0, presetNameLength);
							Persister.instance.memoriesNames[_memoryNameIdx] = presetName;
							_memoryNameIdx++;
							if (_memoryNameIdx < StaticVars.cMaxNumPresets) {
								getPresetName(_memoryNameIdx);
							} else {
								_memoryNameIdx = 0;
								MemoriesModifier.recallPreset(0);
								ViewSelectorPanel.mustUpdateSelectedDevice = true;
								currentState = States.SendSerialNumberToHardware;
							}
						}
						wasLastCmdReceivedSuccessfully = true;
						break;

					// Reply to CMD_APP_GET_APP_DATA: ASCII text with one extra final character
					// that is dropped, holding either the version alone or product/version.
					case CMD_MCU_SEND_APP_DATA:
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;

						int appDataLength = _rxData.Count - 2;
						byte[] appDataBuffer = new byte[appDataLength];
						for (int i = 0; i < appDataLength; i++) { //First byte contains the CMD ID
							appDataBuffer [i] = _rxData [i + 1];
						}
						string appData = System.Text.Encoding.ASCII.GetString (appDataBuffer, 0, appDataLength);
						// Example: "X/v1.4.00" plus the final character splits into product "X"
						// and version "v1.4.00".
						string[] appDataParts = appData.Remove(appData.Length - 1).Split(new string[] { "/" }, StringSplitOptions.None);

						//Either "version" or "product/version"
						if (appDataParts.Length == 1) {
							Persister.instance.hardwareFirmwareVersion = appDataParts[0];
						} else if (appDataParts.Length > 1) {
							Persister.instance.hardwareProduct = appDataParts[0];
							Persister.instance.hardwareFirmwareVersion = appDataParts[1];
						}

						// Known product strings set the input and output counts and the device
						// index that all later decoding relies on, and several spellings are
						// mapped to one name. An unrecognised product leaves the previous values
						// in place.
						if (Persister.instance.hardwareProduct == "DM-810") {
							Persister.instance.currentProductMaxNumInputs = 5;
							Persister.instance.currentProductMaxNumOutputs = 6;
							Persister.instance.currentDeviceIndex = 0;
						} else if (Persister.instance.hardwareProduct == "DM-608") {
							Persister.instance.currentProductMaxNumInputs = 4;
							Persister.instance.currentProductMaxNumOutputs = 5;
							Persister.instance.currentDeviceIndex = 1;
						} else if (Persister.instance.hardwareProduct == "D4.800" || Persister.instance.hardwareProduct == "D4-800" || Persister.instance.hardwareProduct == "D-4.800") {
							Persister.instance.hardwareProduct = "D-4.800";
							Persister.instance.currentProductMaxNumInputs = 3;
							Persister.instance.currentProductMaxNumOutputs = 3;
							Persister.instance.currentDeviceIndex = 3;
						} else if (Persister.instance.hardwareProduct == "D6-1200" || Persister.instance.hardwareProduct == "D-6.1200") {
							Persister.instance.hardwareProduct = "D-6.1200";
							Persister.instance.currentProductMaxNumInputs = 4;
							Persister.instance.currentProductMaxNumOutputs = 4;
							Persister.instance.currentDeviceIndex = 2;
						} else if (Persister.instance.hardwareProduct == "D5-1300" || Persister.instance.hardwareProduct == "D-5.1300") {
							Persister.instance.hardwareProduct = "D-5.1300";
							Persister.instance.currentProductMaxNumInputs = 4;
							Persister.instance.currentProductMaxNumOutputs = 4;
							Persister.instance.currentDeviceIndex = 4;
						}

						// With unsaved memory changes in the app, ChangeProduct is called with
						// false and the preset download is skipped, going straight to
						// SendAppIsOnline. Otherwise it is called with true and the first preset
						// is requested.
						if (Persister.instance.memParamChanged) {
							Persister.instance.recallAfterLostConnection = true;
						} else {
							Persister.instance.recallAfterLostConnection = false;
						}

						if (Persister.instance.recallAfterLostConnection) {
							HeaderPanel.ChangeProduct(Persister.instance.currentDeviceIndex, false);
							Persister.instance.recallAfterLostConnection = false;
							currentState = States.SendAppIsOnline;
						} else {
							HeaderPanel.ChangeProduct(Persister.instance.currentDeviceIndex, true);
							getPresetsDataFromHW(_presetIdx);
							Debug.Log ("Waiting for presets data - Desktop");
							currentState = States.WaitingForPresetsData;
						}
						wasLastCmdReceivedSuccessfully = true;
						break;
						
					case CMD_MCU_SEND_PRESETS_DATA:
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;

						Debug.Log ("CMD_MCU_PRESETS_DATA");

						int rxDataIdx = 1; //Byte #0 is CmdID
						
						int baseFirmwareVersion = 1400; //ADS gain indivual gain compatibility started on 1.4.00 version! Older FW version dont have it!
						// Versions such as "v1.4.00" become integers by dropping the first
						// character and the dots, giving 1400 for comparison with
						// baseFirmwareVersion.
						int thisFWVersion = int.Parse(Persister.instance.firmwareVersionFromFile.Substring(1, Persister.instance.firmwareVersionFromFile.Length - 1).Replace(".", ""));
						int hardwareFWVersion = int.Parse(Persister.instance.hardwareFirmwareVersion.Substring(1, Persister.instance.hardwareFirmwareVersion.Length - 1).Replace(".", ""));

						// Hardware older than 1400 sends every preset in one frame. Otherwise, if
						// the app's own firmware file is at least 1400, one preset per frame is
						// decoded into memory _presetIdx. If neither test passes, the payload is
						// not decoded.
						if (hardwareFWVersion  < baseFirmwareVersion) { //On this case, all 4 presets come in one message!
							for (int memIdx = 0; memIdx < StaticVars.cMaxNumPresets; memIdx++) {
								//Input Data
								for (int chIdx = 0; chIdx < Persister.instance.currentProductMaxNumInputs; chIdx++) {
									// Input gain byte to dB: 0.12549 * b - 20, so 0 gives -20, 159
									// gives about 0 and 255 gives +12.
									MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].inputGain = (float)((0.12549019607843137 * _rxData [rxDataIdx++]) - 20);
									MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].muteOn = Convert.ToBoolean (_rxData [rxDataIdx++]);

									byte currentDeviceIndex = Persister.instance.currentDeviceIndex;
									// Each input has four delay bytes: two little-endian 16-bit
									// values scaled to 0-1, so bytes 0x00 0x80 give 32768 / 65535,
									// about 0.5. Mono channels read only the first value and skip
									// the other two bytes.
									if (JSONReader.instance.devices [currentDeviceIndex].inputChannels [chIdx].isChMono) {
										UInt16 tmpVal;
										tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
										MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].monoDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
										rxDataIdx += 2;
										rxDataIdx += 2;
									} else { //L/T Delay
										UInt16 tmpVal;
										tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
										MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].leftDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
										rxDataIdx += 2;
										//R/B Delay
										tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
										MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].rightDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
										rxDataIdx += 2; // From BYTE#3 -> #5
									}

									// Two phase bytes follow; mono channels use the first and skip
									// the second.
									if (!JSONReader.instance.devices [currentDeviceIndex].inputChannels [chIdx].isChMono) {
										MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].left180DegOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
										MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].right180DegOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
									} else {
										MemoriesModifier.memories [memIdx].inputChannelMemories [chIdx].mono180degOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
										rxDataIdx++;
									}
								}

								//Output Data
								for (int chIdx = 0; chIdx < Persister.instance.currentProductMaxNumOutputs; chIdx++) {
									//Levels
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].levelLeft = (float)(MAX_LEVELS * (_rxData [rxDataIdx++] / 255f - 1d));
									// Level bytes use the same 48 dB scale as the live levels: 255
									// gives 0 dB and 0 gives -48 dB.
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].levelRight = (float)(MAX_LEVELS * (_rxData [rxDataIdx++] / 255f - 1d));
									//Mutes
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].muteOnLeft = Convert.ToBoolean (_rxData [rxDataIdx++]);
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].muteOnRight = Convert.ToBoolean (_rxData [rxDataIdx++]);

									//Delay
									byte currentDeviceIdx = Persister.instance.currentDeviceIndex;
									if (JSONReader.instance.devices [currentDeviceIdx].outputChannels [chIdx].isChMono) {
										UInt16 tmpVal;
										tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].monoDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
										rxDataIdx += 2;
										rxDataIdx += 2;
									} else {
										//L/T Delay
										UInt16 tmpVal;
										tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].leftDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
										rxDataIdx += 2;
										//R/B Delay
										tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].rightDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
										rxDataIdx += 2; //Move from byte #3 to #5
									}

									//180 deg states are skipped on this firmware
									rxDataIdx += 2;

									//Summing
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].inputSummingChannels = "";
									// Five summing flags, one per input 0 to 4, build a
									// comma-separated list of the inputs mixed into this output;
									// flags set for inputs 0 and 2 give "0,2".
									if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].inputSummingChannels = "0";
									}

									if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].inputSummingChannels += ",1";
									}

									if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].inputSummingChannels += ",2";
									}

									if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].inputSummingChannels += ",3";
									}

									if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].inputSummingChannels += ",4";
									}

									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].ACR3LevelOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].monoOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].xoverLowSlope = _rxData [rxDataIdx++]; //From BYTE#3 to #4
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].xoverHighSlope = _rxData [rxDataIdx++]; //From BYTE#4 to #5

									//XOver low/high pass
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].xoverLowFreq = _rxData [rxDataIdx + 1] << 8 | _rxData [rxDataIdx];
									// Each crossover frequency takes four bytes, of which only the
									// first two are read, as a little-endian value.
									rxDataIdx += 4;

									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].xoverHighFreq = _rxData [rxDataIdx + 1] << 8 | _rxData [rxDataIdx];
									rxDataIdx += 4;

									// Accubass threshold and level bytes are scaled to 0-1 by
									// dividing by 255.
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].accubassThres = (_rxData [rxDataIdx++]) / 255f; //From BYTE#5 to #6
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].accubassLevel = (_rxData [rxDataIdx++]) / 255f; //From BYTE#6 to #7
									for (int eqIdx = 0; eqIdx < StaticVars.cMaxNumEQBands; eqIdx++) {
										// EQ gain byte to dB, rounded to 0.1: 0.0941 * b - 12, so
										// 0 gives -12.0, 128 gives 0.0 and 255 gives +12.0.
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].EQValuesLeft [eqIdx] = (float)Math.Round((0.09411765f * _rxData [rxDataIdx++] - 12), 1, MidpointRounding.AwayFromZero);
									}
									
									for (int eqIdx = 0; eqIdx < StaticVars.cMaxNumEQBands; eqIdx++) {
										MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].EQValuesRight [eqIdx] = (float)Math.Round((0.09411765f * _rxData [rxDataIdx++] - 12), 1, MidpointRounding.AwayFromZero);
									}
									
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].EQLinkState = _rxData [rxDataIdx++]; // From BYTE#7 to #8
									// Routing codes from the hardware become selector indexes
									// through getADSOutputRoutingIndex.
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].ADSOutputRoutingLeft = getADSOutputRoutingIndex (_rxData [rxDataIdx++]); // From BYTE#8 to #9
									MemoriesModifier.memories [memIdx].outputChannelMemories [chIdx].ADSOutputRoutingRight = getADSOutputRoutingIndex (_rxData [rxDataIdx++]); // From BYTE#9 to #10
                                }
                            }

							// The old format may end with two global flags, each read only if
							// bytes remain.
							if (_rxDataLength > rxDataIdx) { //Get ADSDefaultGain
								Persister.instance.ADSInputGainIsNotDefault = Convert.ToBoolean(_rxData[rxDataIdx++]);
                                Debug.Log ("ADS Default Gain Input = " + Persister.instance.ADSInputGainIsNotDefault);
							}

							if (_rxDataLength > rxDataIdx) { //Get ADSInterface enabled!
								bool adsInterfaceEnable = Convert.ToBoolean(_rxData[rxDataIdx++]);
								if (Persister.instance.isADSMaestroInterfaceEnable != adsInterfaceEnable) {
									Persister.instance.isADSMaestroInterfaceEnable = adsInterfaceEnable;
									HeaderPanel.mustUpdateToolsMenu = true;
								}
								Debug.Log ("Enable ADS Maestro interface = " + Persister.instance.isADSMaestroInterfaceEnable);
							}
                        } else if (thisFWVersion >= baseFirmwareVersion) { //Newer firmware sends one preset per message
							// The new format carries one preset per frame, written into the memory
							// chosen by _presetIdx.
							int presetMemIdx = _presetIdx;

							//Input Data
							for (int chIdx = 0; chIdx < Persister.instance.currentProductMaxNumInputs; chIdx++) {
								MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].inputGain = (float)((0.12549019607843137 * _rxData [rxDataIdx++]) - 20);
								MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].muteOn = Convert.ToBoolean (_rxData [rxDataIdx++]);

								byte currentDeviceIndex = Persister.instance.currentDeviceIndex;
								if (JSONReader.instance.devices [currentDeviceIndex].inputChannels [chIdx].isChMono) {
									UInt16 tmpVal;
									tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
									MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].monoDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
									rxDataIdx += 2;
									rxDataIdx += 2;
								} else { //L/T Delay
									UInt16 tmpVal;
									tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
									MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].leftDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
									rxDataIdx += 2;
									//R/B Delay
									tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
									MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].rightDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
									rxDataIdx += 2;
								}

								if (!JSONReader.instance.devices [currentDeviceIndex].inputChannels [chIdx].isChMono) {
									MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].left180DegOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
									MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].right180DegOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
								} else {
									MemoriesModifier.memories [presetMemIdx].inputChannelMemories [chIdx].mono180degOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
									rxDataIdx++;
								}
							}

							//Output Data
							for (int chIdx = 0; chIdx < Persister.instance.currentProductMaxNumOutputs; chIdx++) {
								//Levels
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].levelLeft = (float)(MAX_LEVELS * (_rxData [rxDataIdx++] / 255f - 1d));
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].levelRight = (float)(MAX_LEVELS * (_rxData [rxDataIdx++] / 255f - 1d));
								//Mutes
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].muteOnLeft = Convert.ToBoolean (_rxData [rxDataIdx++]);
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].muteOnRight = Convert.ToBoolean (_rxData [rxDataIdx++]);

								//Delay
								byte currentDeviceIdx = Persister.instance.currentDeviceIndex;
								if (JSONReader.instance.devices [currentDeviceIdx].outputChannels [chIdx].isChMono) {
									UInt16 tmpVal;
									tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].monoDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
									rxDataIdx += 2;
									rxDataIdx += 2;
								} else {
									//L/T Delay
									UInt16 tmpVal;
									tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].leftDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
									rxDataIdx += 2;
									//R/B Delay
									tmpVal = (UInt16)((_rxData [rxDataIdx]) | (_rxData [rxDataIdx + 1] << 8)); //char are unsigned!
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].rightDelay = (float)tmpVal / 65535f; //Values from 0-1, 16 bits
									rxDataIdx += 2;
								}

								//180 deg
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx]._180degOnLeft = Convert.ToBoolean (_rxData [rxDataIdx++]);
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx]._180degOnRight = Convert.ToBoolean (_rxData [rxDataIdx++]);

								//Summing
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].inputSummingChannels = "";
								if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].inputSummingChannels = "0";
								}

								if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].inputSummingChannels += ",1";
								}

								if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].inputSummingChannels += ",2";
								}

								if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].inputSummingChannels += ",3";
								}

								if (Convert.ToBoolean (_rxData [rxDataIdx++])) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].inputSummingChannels += ",4";
								}

								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].ACR3LevelOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].monoOn = Convert.ToBoolean (_rxData [rxDataIdx++]);
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].xoverLowSlope = _rxData [rxDataIdx++];
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].xoverHighSlope = _rxData [rxDataIdx++];

								//XOver low/high pass
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].xoverLowFreq = _rxData [rxDataIdx + 1] << 8 | _rxData [rxDataIdx];
								rxDataIdx += 4;

								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].xoverHighFreq = _rxData [rxDataIdx + 1] << 8 | _rxData [rxDataIdx];
								rxDataIdx += 4;

								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].accubassThres = (_rxData [rxDataIdx++]) / 255f;
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].accubassLevel = (_rxData [rxDataIdx++]) / 255f;
								for (int eqIdx = 0; eqIdx < StaticVars.cMaxNumEQBands; eqIdx++) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].EQValuesLeft [eqIdx] = (float)Math.Round((0.09411765f * _rxData [rxDataIdx++] - 12), 1, MidpointRounding.AwayFromZero);
								}
								
								for (int eqIdx = 0; eqIdx < StaticVars.cMaxNumEQBands; eqIdx++) {
									MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].EQValuesRight [eqIdx] = (float)Math.Round((0.09411765f * _rxData [rxDataIdx++] - 12), 1, MidpointRounding.AwayFromZero);
								}
								
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].EQLinkState = _rxData [rxDataIdx++];
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].ADSOutputRoutingLeft = getADSOutputRoutingIndex (_rxData [rxDataIdx++]);
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].ADSOutputRoutingRight = getADSOutputRoutingIndex (_rxData [rxDataIdx++]);

								//Stereo AP Filter
								MemoriesModifier.memories [presetMemIdx].outputChannelMemories [chIdx].APFChState = _rxData [rxDataIdx++];
								// Each all-pass band takes ten bytes: left and right frequency,
								// left and right Q, then left and right order. Q values map
								// 0-65535 onto 0.25-30.25.
								for (int pointIdx = 0; pointIdx < StaticVars.cMaxNumAPFBands; pointIdx++) {
									UInt16 tempPointValue;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].APFFreqLeft[pointIdx] = (float)tempPointValue;
									rxDataIdx += 2;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].APFFreqRight[pointIdx] = (float)tempPointValue;
									rxDataIdx += 2;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].APFQLeft[pointIdx] = tempPointValue / 65535f * 30f + 0.25f;
									rxDataIdx += 2;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].APFQRight[pointIdx] = tempPointValue / 65535f * 30f + 0.25f;
									rxDataIdx += 2;
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].APFOrderOptionLeft[pointIdx] = (int)_rxData[rxDataIdx++];
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].APFOrderOptionRight[pointIdx] = (int)_rxData[rxDataIdx++];
								}

								// PEQ data comes in blocks per side: Q values and frequencies as
								// 16-bit little-endian values, then one gain byte per band on the
								// same ±12 dB scale as the graphic EQ.
								for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) { //PEQ Q Left
									UInt16 tempPointValue;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].QValuesLeft[i] = tempPointValue / 65535f * 30f + 0.25f;
									rxDataIdx += 2;
								}
								for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) { //PEQ Q Right
									UInt16 tempPointValue;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].QValuesRight[i] = tempPointValue / 65535f * 30f + 0.25f;
									rxDataIdx += 2;
								}
								for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) { //Freq Left
									UInt16 tempPointValue;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].PEQFrequencyLeft[i] = (float)tempPointValue;
									rxDataIdx += 2;
								}
								for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) { //Freq Right
									UInt16 tempPointValue;
									tempPointValue = (UInt16)((_rxData[rxDataIdx]) | (_rxData[rxDataIdx + 1] << 8));
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].PEQFrequencyRight[i] = (float)tempPointValue;
									rxDataIdx += 2;
								}
								for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) { //PEQ Left Gain
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].PEQValuesLeft[i] = (float)Math.Round((0.09411765f * _rxData[rxDataIdx++] - 12), 1, MidpointRounding.AwayFromZero);
								}
								for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) { //PEQ Right Gain
									MemoriesModifier.memories[presetMemIdx].outputChannelMemories[chIdx].PEQValuesRight[i] = (float)Math.Round((0.09411765f * _rxData[rxDataIdx++] - 12), 1, MidpointRounding.AwayFromZero);
								}
							}

							// Three global flags follow only in the frame for the last preset,
							// index 3.
							if (_presetIdx == 3) { //Global flags come with the last preset
								Persister.instance.ADSInputGainIsNotDefault = Convert.ToBoolean(_rxData[rxDataIdx++]);
								Debug.Log ("ADS Default Gain Input = " + Persister.instance.ADSInputGainIsNotDefault);

								bool ADSSettingsEnable = Convert.ToBoolean(_rxData[rxDataIdx++]);
								if (Persister.instance.isADSMaestroInterfaceEnable != ADSSettingsEnable) {
									Persister.instance.isADSMaestroInterfaceEnable = ADSSettingsEnable;
									HeaderPanel.mustUpdateToolsMenu = true;
								}
								Debug.Log ("Enable ADS Maestro interface = " + Persister.instance.isADSMaestroInterfaceEnable);

								bool APFSettingsEnable = Convert.ToBoolean(_rxData[rxDataIdx++]);
								if (Persister.instance.isAPFSettingsEnable != APFSettingsEnable) {
									Persister.instance.isAPFSettingsEnable = APFSettingsEnable;
									HeaderPanel.mustUpdateToolsMenu = true;
								}
								Debug.Log ("Enable AllPass Advanced Settings = " + Persister.instance.isAPFSettingsEnable);
							}
						}
						
						// Both formats end here: below index 3 the next preset is requested; at 3
						// the index resets and the link and bypass states are requested.
						if (_presetIdx < 3) {
							_presetIdx++;
							getPresetsDataFromHW(_presetIdx);
						}else{
							currentState = States.WaitingForChLinkAndBypasses;
							_presetIdx = 0;
							getChLinkingAndBypassesFromHW();
						}
						wasLastCmdReceivedSuccessfully = true;
                        break;
						
					// Clears the pending state so the resend logic stops, but does not mark the
					// command as received.
					case CMD_MCU_RECEIVED_UNKNOWN_CMD:
						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;
						Debug.Log ("CMD_MCU_RECEIVED_UNKNOWN_CMD");
						break;
						
					// For each preset: one accubass bypass byte per output, one EQ bypass byte per
					// output, then two or three link bytes, depending on the product string.
					case CMD_MCU_SEND_LINKING_BYPASSES_CONFIG:
						Debug.Log ("CMD_MCU_LINKING_AND_BYPASSES");
						int rxIdx = 1; //Start reading at byte #1!

						Persister.instance.txInProgress = false;
						waitingForReplyFromHW = false;

						for (int memIdx = 0; memIdx < StaticVars.cMaxNumPresets; memIdx++) {
							for (int chIdx = 0; chIdx < Persister.instance.currentProductMaxNumOutputs; chIdx++) {
								//Accubass Bypass states
								MemoriesModifier.memories[memIdx].outputChannelMemories[chIdx].accubassBypassOn = Convert.ToBoolean(_rxData[rxIdx++]);
							}

							for (int chIdx = 0; chIdx < Persister.instance.currentProductMaxNumOutputs; chIdx++) {
								//EQ Bypass states
								MemoriesModifier.memories[memIdx].outputChannelMemories[chIdx].EQBypass = Convert.ToBoolean(_rxData[rxIdx++]);
							}

							if (Persister.instance.hardwareProduct == "DM-608") {
								//Link states
								MemoriesModifier.memories[memIdx].chLinking.link34_56 = Convert.ToBoolean(_rxData[rxIdx++]);
								MemoriesModifier.memories[memIdx].chLinking.link7_8 = Convert.ToBoolean(_rxData[rxIdx++]);
                            } else if (Persister.instance.hardwareProduct == "D-6.1200" || Persister.instance.hardwareProduct == "D-5.1300")
                            {
                                //Link states
                                MemoriesModifier.memories[memIdx].chLinking.link12_34 = Convert.ToBoolean(_rxData[rxIdx++]);
                                MemoriesModifier.memories[memIdx].chLinking.link56_78 = Convert.ToBoolean(_rxData[rxIdx++]);
                            } else {
								//Link states
								MemoriesModifier.memories[ memIdx].chLinking.link12_34 = Convert.ToBoolean(_rxData[rxIdx++]);
								MemoriesModifier.memories[memIdx].chLinking.link56_78 = Convert.ToBoolean(_rxData[rxIdx++]);
								MemoriesModifier.memories[memIdx].chLinking.link9_10 = Convert.ToBoolean(_rxData[rxIdx++]);
                            }
						}
						// The next step asks for the EQ type, which comes back as a one-byte
						// reply.
						getEQTypeFromDSPs();
						currentState = States.WaitingForEQType;

						wasLastCmdReceivedSuccessfully = true;
						break;

						// The frame carries the module firmware version as ASCII between the
						// command ID and the last byte.
						case CMD_MCU_BC127_CONNECTED:
							Debug.Log ("CMD_MCU_BC127_CONNECTED");

							int stringLength = _rxData.Count - 2;
							byte[] versionBuffer = new byte[stringLength];
							for (int i = 0; i < stringLength; i++) { //BC127 Version lenght. First byte contains the CMD ID
								versionBuffer [i] = _rxData [i + 1];
							}

							Persister.instance.BC127FWVersion = System.Text.Encoding.ASCII.GetString (versionBuffer, 0, stringLength);
							Debug.Log ("BC127 FW version=" + Persister.instance.BC127FWVersion);
							Persister.instance.isBC127Connected = true;

							wasLastCmdReceivedSuccessfully = true;
							Persister.instance.txInProgress = false;
							waitingForReplyFromHW = false;
							// A version read request follows. Then, if a version check is pending,
							// the local files are compared, and a shown prompt sets the state to
							// Idle.
							sendDataToHardware(new byte[]{CMD_APP_BC127_FWVERSION_READ});
							if ((Persister.instance.shouldCheckBC127FWVersion) && checkBC127FirmwareVersion(false)){
								currentState = States.Idle;
							}
							Persister.instance.shouldCheckBC127FWVersion = false;
							break;
				}
			}
		}

		/// <summary>
		/// Marks the box as shown before opening it, so Update does not call this again.
		/// </summary>
		public void CallAutoUpdateProcess(){
			_showingFirmwareAutoUpdateBox = true;
			FWAutoUpdate.Show();
		}
		
		///////////////////////////////////////////////////////
		///////////////////////////////////////////////////////
		///////////////////////////////////////////////////////
		/////////  -- HARWARE SPECIFIC METHODS --  /////////////
		///////////////////////////////////////////////////////
		///////////////////////////////////////////////////////
		///////////////////////////////////////////////////////

		//From a certain firmware version (1.4.0), the Output Routing selector has more values (e.g. Stereo mode)
		//This function was created to keep backwards compatibility (to be used in CMD_MCU_SEND_PRESET_DATA processing)
		private static byte getADSOutputRoutingIndex(byte outputRoutingCode){
			// Maps routing codes from the hardware to selector indexes 0 to 22; any code not
			// listed falls back to 0, the off mode.
			switch(outputRoutingCode){
				case 0: return 0; //Output Off mode, work both for V1.3 and V.1.4 and up
				case 40: return 1; //Mono-HPF-L Mode
				case 48: return 2; //Mono-HPF-R Mode
				case 43: return 3; //Tri-Amp-L-LowMid Mode
				case 51: return 4; //Tri-Amp-R-LowMid Mode
				case 41: return 5; //Tri-Amp-L-MidHigh Mode
				case 49: return 6; //Tri-Amp-R-MidHigh Mode
				case 42: return 7; //Tri-Amp-L-LowHigh Mode
				case 50: return 8; //Tri-Amp-R-LowHigh Mode
				case 44: return 9; //Tri-Amp-L-S Mode
				case 52: return 10; //Tri-Amp-BLR-S Mode

				case  72: return 11; //Stereo-StereoHPF-L Mode
				case 80: return 12; //Stereo-StereoHPF-R Mode
				case 75: return 13; //Stereo-TriAmp-L-StereoMid Mode
				case 83: return 14; //Stereo-TriAmp-R-StereoMid Mode
				case 76: return 15; //Stereo-TriAmp-L-MonoHF Mode
				case 84: return 16; //Stereo-TriAmp-R-MonoHF Mode

				case 96: return 17; //Input Routing on Lo, Out-Ch1, Hi = Output Off
				case 99: return 18; //Input Routing on Out-Ch1 and Hi, mono mode = Output Off
				case 100: return 19; //Input Routing on Lo and Mid Outputs, Out Ch3 output is set off
				case 128: return 20; //Input Routing on Out Ch1 output, Mid-L = Output Off, Mid-R = Output Off, Hi = Allpass
				case 136: return 21; //Input Routing on Out Ch1 output, Mid-L is off, Mid-R = Allpass, Hi-Out = Allpass
				case 144: return 22; //Input Routing on Out Ch1, Mid-L = Allpass, Mid-R = off, Hi-Out = Allpass
				default: return 0; //Default Value OutputOff Mode;
			}
		}
		
		//Read ASCII files from Resources folder
		static private void GetHWVersionFromFile () {
			// Reads the Resources text asset named version, split on spaces only. The value is the
			// first word after "#define VERSION" that contains a lower-case v, taken from between
			// its first pair of double quotes, so the words #define, VERSION and "v1.4.00" give
			// v1.4.00.
			TextAsset textFile = (TextAsset)Resources.Load ("version", typeof(TextAsset));
			if (textFile != null) {
				Debug.Log("HW Version file was found!");
				string[] words = textFile.text.Split(new char[] {' '});
				for(int i = 0; i < words.Length; i++) {
					if (words[i].Contains("#define")) {
						if (words[i + 1] == "VERSION") {
							for (int j = i + 2; j < words.Length; j++) {
								string word = words[j];
								if (word.Contains("v")) {
									string[] pch = word.Split(new char[] {'"'});
									Persister.instance.firmwareVersionFromFile = pch[1];
									Debug.Log ("HW Version detected into version.h file = " + Persister.instance.firmwareVersionFromFile);
                                    return;
								}
							}
                            // A VERSION define with no such word after it ends the search without
                            // setting the version.
                            return;
						}
					}
				}
			}else{
				Debug.Log("HW Version file NOT found!");
			}
		}

		static private void GetBC127HWVersionFromFile () {
			// Same parsing as GetHWVersionFromFile, but for the BC127_VERSION define and a word
			// containing an upper-case V.
			TextAsset textFile = (TextAsset)Resources.Load ("version", typeof(TextAsset));
			if (textFile != null) {
				Debug.Log("BC127 HW Version file was found!");
				string[] words = textFile.text.Split(new char[] {' '});
				for(int i = 0; i < words.Length; i++) {
					if (words[i].Contains("#define")) {
						if (words[i + 1] == "BC127_VERSION") {
							for (int j = i + 2; j < words.Length; j++) {
								string word = words[j];
								if (word.Contains("V")) {
									string[] pch = word.Split(new char[] {'"'});
									Persister.instance.BC127firmwareVersionFromFile = pch[1];
									Debug.Log ("BC127 HW Version detected into version.h file = " + Persister.instance.BC127firmwareVersionFromFile);
									return;
								}
							}
							return;
						}
					}
				}
			}else{
				Debug.Log("BC127 HW Version file NOT found!");
			}
		}

		/// <summary>
		/// Compares the firmware binaries in Application.dataPath with the version the hardware
		/// reported and shows a dialog when they differ. Returns true when a dialog was shown,
		/// which makes the caller set the state to Idle; an exception is logged and yields false.
		/// </summary>
		static private bool checkFirmwareVersion(){
			try{
				bool foundNewFirmware = false;
				
				string appDir = Application.dataPath;
				Debug.Log("checkFirmwareVersion() >> appDir: " + appDir);
				
				string[] files = Directory.GetFiles(appDir, "*.bin");
				
				bool productWasFound = false;
				
				//Normalize the product naming
				if ((Persister.instance.hardwareProduct == "DM810")) {
					// Product strings without a dash are normalised, and an empty product gets a
					// default product name.
					Persister.instance.hardwareProduct = "DM-810";
				} else if ((Persister.instance.hardwareProduct == "DM608")) {
					Persister.instance.hardwareProduct = "DM-608";
				} else if ((Persister.instance.hardwareProduct == "")) {
					Persister.instance.hardwareProduct = "DM-810"; //By default assign DM-810
				}

				// Expected file name of the running firmware, in the same product_TIVA_version.bin
				// form as the shipped binaries.
				string fullHW_FirmwareVersion = "";
				if (Persister.instance.hardwareProduct == "DM-810") {
					fullHW_FirmwareVersion = "DM-810_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
				} else if (Persister.instance.hardwareProduct == "DM-608") {
					fullHW_FirmwareVersion = "DM-608_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
				}else if (Persister.instance.hardwareProduct == "D-4.800") {
					fullHW_FirmwareVersion = "D-4.800_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
				}else if (Persister.instance.hardwareProduct == "D-6.1200") {
					fullHW_FirmwareVersion = "D-6.1200_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
				} else if (Persister.instance.hardwareProduct == "D-5.1300") {
					fullHW_FirmwareVersion = "D-5.1300_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
				}
				Debug.Log("checkFirmwareVersion() >> fullHW_FirmwareVersion: " + fullHW_FirmwareVersion);
				
				foreach(string fileNameWithDir in files)
				{
					// The file name is the part after the last slash or backslash; its product is
					// the text before the first underscore.
					string[] partsDir = fileNameWithDir.Split(new string[] { @"\", "/" }, StringSplitOptions.None);
					string fileName = partsDir[partsDir.Length - 1];
					
					string localFirmwareProduct = fileName.Split(new string[] { "_" }, StringSplitOptions.None)[0];
					Debug.Log("checkFirmwareVersion() >> localFirmwareProduct: " + localFirmwareProduct);
					
					if (localFirmwareProduct == Persister.instance.hardwareProduct) {
						productWasFound = true;
						
						string[] localFirmwareVersion = fileName.Split(new string[] { "_" }, StringSplitOptions.None);
						string[] HWFirmwareVersion = fullHW_FirmwareVersion.Split(new string[] { "_" }, StringSplitOptions.None);
						
						// The version comes from the last underscore field, minus its leading
						// character and the trailing "bin": "v1.4.01.bin" becomes "1.4.01." and
						// then 1401.
						int _localFirmwareVersion = int.Parse(localFirmwareVersion[localFirmwareVersion.Length - 1].Substring(1, localFirmwareVersion[localFirmwareVersion.Length - 1].Length-4).Replace(".", ""));
						
						int _HWFirmwareVersion = int.Parse(HWFirmwareVersion[localFirmwareVersion.Length - 1].Substring(1, HWFirmwareVersion[HWFirmwareVersion.Length - 1].Length-4).Replace(".", ""));

						// Only the first binary whose product matches is considered. A newer file
						// offers the update and records its path for FWBinaryManager; an older one
						// warns that the processor runs a version the app does not expect; an
						// equal one returns false with no dialog.
						if(_localFirmwareVersion > _HWFirmwareVersion) {
                            Debug.Log("checkFirmwareVersion() >> Found binary: " + fileName);
							
							genericMessageBox.setLeftBtnDelegate (updateFirmwareNoMessageBox);
                            genericMessageBox.setRightBtnDelegate (updateFirmwareYesMessageBox);
                            genericMessageBox.Show (JsonController.GetText(TextID.new_firmware_version_ready, "There's a new firmware version ready to be loaded into your processor.\n\nWould you like to continue?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
							FWBinaryManager.firmwarePath = fileNameWithDir;
							foundNewFirmware = true;
						}else if(_localFirmwareVersion < _HWFirmwareVersion) { //Dev FW Version > that the presented on the installer! 
							genericMessageBox.setLeftBtnDelegate (updateFirmwareOkMessageBox);
                            genericMessageBox.setRightBtnDelegate (null);
							genericMessageBox.Show (JsonController.GetText(TextID.error_validating_firmware_needed, "The version of the firmware installed in your DSP processor is not the one the app expects.\nPlease update it as soon as possible!"), JsonController.GetText(TextID.ok, "OK"), "");
							foundNewFirmware = true;
						}

						return foundNewFirmware;
					}
				}
				
				if (productWasFound == false) {
					Debug.Log("checkFirmwareVersion() >> Firmware binary not found!");
				}
				
				return foundNewFirmware;
			} catch (System.Exception ex) {
				Debug.Log ("Exception @ checkFirmwareVersion(): " + ex.Message);
			}

			return false;
		}
	

		/// <summary>
		/// Yes on the firmware prompt: the user first acknowledges that settings will be saved to a
		/// file, and that OK opens the save dialog.
		/// </summary>
		private static void updateFirmwareYesMessageBox(){
			genericMessageBox.setLeftBtnDelegate(autosaveSettingOKMessageBox);
            genericMessageBox.setRightBtnDelegate(null);
			genericMessageBox.Show(JsonController.GetText(TextID.autosave_file_settings, "For safety, before proceeding with the firmware update, the device parameters will be saved in an external file."), JsonController.GetText(TextID.ok, "OK"),"");
		}

		/// <summary>
		/// Looks for .dfu files in Application.dataPath whose version equals the one in the version
		/// text asset but differs from the version the module reported. A match also needs a known
		/// module version unless recover is true. Each match stores its path and shows a Yes/No
		/// dialog, with recovery wording when the module is not connected.
		/// </summary>
		static private bool checkBC127FirmwareVersion ( bool recover){
			try{
				bool foundNewFirmware = false;
				Persister.instance.shouldCheckBC127FWVersion = false;

				string appDir = Application.dataPath;
				Debug.Log("checkBC127FirmwareVersion() >> appDir: " + appDir);
				
				string[] files = Directory.GetFiles(appDir, "*.dfu");
				
				
				foreach(string fileNameWithDir in files)
				{
					string[] partsDir = fileNameWithDir.Split(new string[] { @"\", "/" }, StringSplitOptions.None);
					string fileName = partsDir[partsDir.Length - 1];

					string[] localFirmwareVersion = fileName.Split(new string[] { "_" }, StringSplitOptions.None);
							
					// ".dfu" is four characters long, so the same trim as for .bin files yields
					// the number.
					int localIntFirmwareVersion = int.Parse(localFirmwareVersion[localFirmwareVersion.Length - 1].Substring(1, localFirmwareVersion[localFirmwareVersion.Length - 1].Length-4).Replace(".", ""));
					// Both version strings drop their first character and dots; an empty reported
					// version stays 0.
					int prefVersion = int.Parse (Persister.instance.BC127firmwareVersionFromFile.Substring (1, Persister.instance.BC127firmwareVersionFromFile.Length-1).Replace (".", ""));
						
					int _BC127FirmwareVersion = 0;
					if (Persister.instance.BC127FWVersion != "")
						_BC127FirmwareVersion = int.Parse(Persister.instance.BC127FWVersion.Substring(1, Persister.instance.BC127FWVersion.Length-1).Replace(".", ""));
					if((prefVersion == localIntFirmwareVersion) && ((_BC127FirmwareVersion != 0) || recover) && (localIntFirmwareVersion != _BC127FirmwareVersion)) {
							Debug.Log("checkBC127FirmwareVersion() >> Found BC127 new binary: " + fileName);
							Persister.instance.BC127FWFilePath = fileNameWithDir;
						if (!Persister.instance.isBC127Connected){
							genericMessageBox.setLeftBtnDelegate (updateBC127FirmwareNoMessageBox);
							genericMessageBox.setRightBtnDelegate (updateBC127FirmwareYesMessageBox);
							genericMessageBox.Show (JsonController.GetText(TextID.recover_BC127firmware_version_ready, "A problem was detected with the AC-BT24 firmware version. You should update it as soon as possible.\n\nWould you like to go ahead and do it now?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
						}else{
							genericMessageBox.setLeftBtnDelegate (updateBC127FirmwareNoMessageBox);
							genericMessageBox.setRightBtnDelegate (updateBC127FirmwareYesMessageBox);
							genericMessageBox.Show (JsonController.GetText(TextID.new_BC127firmware_version_ready, "There's a new AC-BT24 firmware version ready to be loaded.\n\nWould you like to continue?") + "\n(FW file version= " + string.Join(" ", localFirmwareVersion[1].Substring(0, localFirmwareVersion[1].Length - 4)) + ")", JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
						}

						foundNewFirmware = true;
					}
				}

				return foundNewFirmware;
			} catch (System.Exception ex) {
				Debug.Log ("Exception @ checkBC127FirmwareVersion(): " + ex.Message);
			}

			return false;
		}

		/// <summary>
		/// Yes starts the module update by giving BC127UpdaterManager the file path and setting it
		/// to its ping step.
		/// </summary>
		private static void updateBC127FirmwareYesMessageBox(){
			BC127UpdaterManager.dfuPath = Persister.instance.BC127FWFilePath;
			BC127UpdaterManager.state = BC127UpdaterManager.UpdateState.pingDevice;
		}

		/// <summary>
		/// Opens a save dialog filtered to .auc files. The default name is the sanitised product
		/// name, two dashes and today's month, day and year joined without separators.
		/// </summary>
		static void autosaveSettingOKMessageBox(){
			FileBrowser.SetFilters( true, new FileBrowser.Filter("WelneVan files", ".auc"));
			FileBrowser.SetDefaultFilter( ".auc" );

			FileBrowser.OnSuccess onSuccess = 
				delegate( string[] paths ) {
				Debug.Log( "Selected: " + paths[ 0 ] ); //Only one file we can do assume [0] is valid :)
				saveACFile();
			};
			
			FileBrowser.OnCancel onCancel =
				delegate(){Debug.Log("Canceled");cancelSaveACFile();};
			
			FileBrowser.ShowSaveDialog( onSuccess, onCancel, FileBrowser.PickMode.Files, false, null, StaticVars.RemoveSpecialCharacters(Persister.instance.hardwareProduct) + "--" + DateTime.Today.Month.ToString() + DateTime.Today.Day.ToString() + DateTime.Today.Year.ToString(), JsonController.GetText(TextID.save_dialog_title, "Save WelneVan site file..."), "Save" );
		}

		/// <summary>
		/// Writes the site file to the chosen path, stores that path in PlayerPrefs with the recall
		/// flag cleared and marks the settings as saved. Only after a successful save is
		/// FWBinaryManager told to send the update command; on failure the error dialog appears and
		/// the update does not start.
		/// </summary>
		static void saveACFile(){
			//On this case the required filename with extension will be here!
			try {
				using (FileStream fs = new FileStream(FileBrowser.Result[0], FileMode.Create)) {
					Persister.instance.writeXMLFile(fs);

					//Remember where these settings were saved
					Persister.instance.currentFileName = FileBrowser.Result[0];
					PlayerPrefs.SetInt("recallSiteFileSavedBeforeFWupdate", 0) ;
					PlayerPrefs.SetString("SiteFileSavedBeforeFWupdate", Persister.instance.currentFileName);
					PlayerPrefs.Save();
					Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
				}
				FWBinaryManager.state = FWBinaryManager.UpdateState.sendUpdateCmd;
			}
			catch (System.Exception ex) {
				Debug.LogError("Exception saving file: " + ex);
				genericMessageBox.setLeftBtnDelegate (null);
				genericMessageBox.setRightBtnDelegate (null);
				genericMessageBox.Show (JsonController.GetText(TextID.autosave_file_settings_error, "The firmware update process can't continue without first saving settings."), JsonController.GetText(TextID.ok, "OK"), "");
			}
		}

		/// <summary>
		/// Cancelling the save dialog also blocks the firmware update and shows the same error.
		/// </summary>
		static void cancelSaveACFile(){
			genericMessageBox.setLeftBtnDelegate (null);
			genericMessageBox.setRightBtnDelegate (null);
			genericMessageBox.Show (JsonController.GetText(TextID.autosave_file_settings_error, "The firmware update process can't continue without first saving settings."), JsonController.GetText(TextID.ok, "OK"), "");
		}

		/// <summary>
		/// No on the firmware prompt leads to a reminder whose OK resumes CheckCommTimeout.
		/// </summary>
		private static void updateFirmwareNoMessageBox(){
			genericMessageBox.setLeftBtnDelegate (updateFirmwareOkMessageBox);
            genericMessageBox.setRightBtnDelegate (null);
			genericMessageBox.Show (JsonController.GetText(TextID.please_update_firmware, "Please update the device firmware as soon as possible!"), JsonController.GetText(TextID.ok, "OK"),"");
		}

		/// <summary>
		/// If the module is not connected, declining still sends CMD_APP_BC127_UPDATE to the
		/// hardware before the reminder is shown.
		/// </summary>
		private static void updateBC127FirmwareNoMessageBox(){
			if (!Persister.instance.isBC127Connected){										
				sendDataToHardware(new byte[]{CMD_APP_BC127_UPDATE});
			}
			genericMessageBox.setLeftBtnDelegate (updateFirmwareOkMessageBox);
            genericMessageBox.setRightBtnDelegate (null);
			genericMessageBox.Show (JsonController.GetText(TextID.please_update_BC127firmware, "Please update the AC-BT24 firmware as soon as possible!"), JsonController.GetText(TextID.ok, "OK"),"");
		}
		/// <summary>
		/// OK handler that resumes the steady state after a firmware dialog had set the state to
		/// Idle.
		/// </summary>
		private static void updateFirmwareOkMessageBox(){
			currentState = States.CheckCommTimeout;
		}

		private static void errorValidatingFirmwareOkMessageBox(){
			pleaseWaitMessage.Show (JsonController.GetText(TextID.please_wait_load_data, "Please wait while data is loaded into the app..."),"","");
			getPresetsDataFromHW(_presetIdx);
			currentState = States.WaitingForPresetsData;
		}

		//App Auto Updater variables and methods, based on AWS S3
		static private void GetAWSAppList(){
			// Lists the app bucket asynchronously. The state becomes WaitingForHWAlive at once, so
			// hardware detection runs while the request is in flight. The callback hands every
			// object key to checkAppVersion, or only logs if the request failed.
			Debug.Log("Fetching all the objects from " + Persister.instance.AppBucketName);
			ListObjectsRequest listObjectsRequest = new ListObjectsRequest() {
				BucketName = Persister.instance.AppBucketName
			};

			currentState = States.WaitingForHWAlive;
			AWSClient.ListObjectsAsync(listObjectsRequest, (AmazonServiceResult <ListObjectsRequest, ListObjectsResponse > responseObject) => {
				pleaseWaitMessage.Hide();
				if (responseObject.Exception == null) {
					Debug.Log("" + responseObject.Response.S3Objects.Count + " files availables into AWS - Bucket: " + Persister.instance.AppBucketName);
					string[] appFiles = new string[responseObject.Response.S3Objects.Count];
					int fileCounter = 0;
					responseObject.Response.S3Objects.ForEach((file) => {
						// Each slot starts as null, and appending a key to null yields the key
						// itself.
						appFiles[fileCounter] +=  file.Key;
						Debug.Log(string.Format("{0}\n", appFiles[fileCounter]));
						fileCounter++;
					});
					checkAppVersion(appFiles);
				}
				else {
					Debug.Log("Got AWS Exception");
				}
			});

		}

		/// <summary>
		/// Downloads the object named by latestApplication, writes it into appDestinationFolder
		/// (creating that folder as hidden if needed) and offers to run it. An empty response or an
		/// exception shows a dialog whose OK returns the state to WaitingForHWAlive.
		/// </summary>
		static void GetAWSAppObject(){
			try{
				//Get the object
				Debug.Log(string.Format("Fetching AWS app file {0} from bucket {1}", Persister.instance.latestApplication, Persister.instance.AppBucketName));
				pleaseWaitMessage.Show (JsonController.GetText(TextID.please_wait_download_app, "Please wait while the new app downloads..."),"","");
				currentState = States.WaitingForAWSService;
				AWSClient.GetObjectAsync(Persister.instance.AppBucketName, Persister.instance.latestApplication, (AmazonServiceResult <GetObjectRequest, GetObjectResponse > responseObj) => {
					pleaseWaitMessage.Hide();
					GetObjectResponse objAWSResult = responseObj.Response;
					string savedAppFullPath = string.Empty;
					if (objAWSResult != null && objAWSResult.ResponseStream != null) {
						using (BinaryReader reader = new BinaryReader (objAWSResult.ResponseStream)) {
							// The whole response is read into memory in one call, sized by the
							// stream length.
							byte[] awsObjBinContent = reader.ReadBytes ((int)objAWSResult.ResponseStream.Length);

							if (!Directory.Exists(Persister.instance.appDestinationFolder)) {
								DirectoryInfo di = new DirectoryInfo(Persister.instance.appDestinationFolder);

								di.Create();
								di.Attributes = FileAttributes.Hidden;
							}

							//Save the file with the right folder path on user dir
							savedAppFullPath = Path.Combine (Persister.instance.appDestinationFolder, Persister.instance.latestApplication);
							Debug.Log ("FullPath=" + savedAppFullPath);

							//Write file to disk
							File.WriteAllBytes (savedAppFullPath, awsObjBinContent);
						}

						genericMessageBox.setLeftBtnDelegate(installAppOkMessageBox);
                        genericMessageBox.setRightBtnDelegate (null);
						genericMessageBox.Show(JsonController.GetText(TextID.aws_download_app_successfully, "The new app was downloaded successfully!\n\nThis window will be closed now.\n\nPlease click OK in order to continue with the installation."), JsonController.GetText(TextID.ok, "OK"),"");	
					}else{
						Debug.Log("AWS GetObject error");
						genericMessageBox.setLeftBtnDelegate(updateAppErrorMessageBox);
                        genericMessageBox.setRightBtnDelegate (null);
						genericMessageBox.Show(JsonController.GetText(TextID.aws_download_file_problem, "The software will still operate normally, but file download cannot be completed without an active internet connection."), JsonController.GetText(TextID.ok, "OK"), "");
					}

				});
			}catch (System.Exception ex) {
				Debug.Log("Exception @ GetAWSAppObject(): " + ex.Message);
				genericMessageBox.setLeftBtnDelegate(updateAppErrorMessageBox);
				genericMessageBox.setRightBtnDelegate (null);
				genericMessageBox.Show(JsonController.GetText(TextID.aws_download_file_problem, "Can't download file from server. Please, check your internet connection."), JsonController.GetText(TextID.ok, "OK"), "");
			}
		}

		static private void checkAppVersion(string[] appFiles){
			try {
				// The target folder is a fixed subfolder of the user's Documents folder.
				Persister.instance.appDestinationFolder = Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),"WelneVan"); //Include One more folder to don't mix
				
				Debug.Log ("checkAppVersion() >> appDir: " + Persister.instance.appDestinationFolder);

				bool foundNewApp = false;

					//Date system for the apps!
					string bkt_day = "", bkt_month = "", bkt_year = "";
					string AWSApplicationVersionHour = "", AWSApplicationVersionMin = "";
					foreach(string file in appFiles)
					{
						// Only keys that contain the fixed app prefix are considered. After the
						// prefix comes a date as three dash-separated numbers, an underscore, then
						// hour-minute before the extension; these are built into a DateTime and
						// compared with this build's date to the minute.
						string[] partsAWSAppName = file.Split(new string[] { "dm-smart-dsp_win_" }, StringSplitOptions.None);
						if (partsAWSAppName.Length > 1) {
							Debug.Log("checkAppVersion() >> AWSApplicationFile: " + file);
							//GLOBALS
							Persister.instance.latestApplication = file; //To get on seconds step, after the user allow the upgrade!

							bkt_day = partsAWSAppName[1].Split(new string[] { "_" }, StringSplitOptions.None)[0].Split(new string[] { "-" }, StringSplitOptions.None)[0];
							bkt_month = partsAWSAppName[1].Split(new string[] { "_" }, StringSplitOptions.None)[0].Split(new string[] { "-" }, StringSplitOptions.None)[1];
							bkt_year = partsAWSAppName[1].Split(new string[] { "_" }, StringSplitOptions.None)[0].Split(new string[] { "-" }, StringSplitOptions.None)[2];
							AWSApplicationVersionHour = partsAWSAppName[1].Split(new string[] { "_" }, StringSplitOptions.None)[1].Split(new string[] { "-" }, StringSplitOptions.None)[0];
							AWSApplicationVersionMin = partsAWSAppName[1].Split(new string[] { "_" }, StringSplitOptions.None)[1].Split(new string[] { "-" }, StringSplitOptions.None)[1].Split(new string[] { "." }, StringSplitOptions.None)[0];

							DateTime awsApplicationDate = new DateTime(Int32.Parse(bkt_year), Int32.Parse(bkt_day), Int32.Parse(bkt_month), Int32.Parse(AWSApplicationVersionHour), Int32.Parse(AWSApplicationVersionMin), 0);
							DateTime thisAppDate = new DateTime(BuildDate.Date().Year, BuildDate.Date().Month, BuildDate.Date().Day, BuildDate.Date().Hour, BuildDate.Date().Minute, 0);
							// Each newer key shows the Yes/No prompt, and latestApplication ends
							// up as the last matching key, which is what Yes downloads. An older
							// or equal key sets the state to WaitingForHWAlive.
							if (DateTime.Compare(awsApplicationDate, thisAppDate) > 0){
								foundNewApp = true;
								Debug.Log("checkAppVersion() >> Found New App!");
								genericMessageBox.setLeftBtnDelegate (updateAppNoMessageBox);
								genericMessageBox.setRightBtnDelegate (updateAppYesMessageBox);
								genericMessageBox.Show (JsonController.GetText(TextID.new_app_version_ready, "There's a new version of the app ready to be downloaded and installed.\n\nWould you like to continue?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
							} else {
								currentState = States.WaitingForHWAlive;
							}
						}
					}

					// With no newer build, detection goes on as usual; a key that fails to parse
					// ends in the catch block with the same result.
					if (!foundNewApp) {
						Debug.Log("checkAppVersion() >> App file not found!");
						HeaderPanel.wasFTDIInstallerStarted = false;
						currentState = States.WaitingForHWAlive;
					}
            } catch (System.Exception ex) {
				Debug.Log ("Exception @ checkAppVersion(): " + ex.Message);
				HeaderPanel.wasFTDIInstallerStarted = false;
               currentState = States.WaitingForHWAlive;
            }
		}

		private static void updateAppYesMessageBox(){
			GetAWSAppObject();
		}
	
		private static void updateAppNoMessageBox(){
			genericMessageBox.setLeftBtnDelegate (updateAppErrorMessageBox);
            genericMessageBox.setRightBtnDelegate (null);
			genericMessageBox.Show (JsonController.GetText(TextID.please_update_app, "Please update the application as soon as possible!"), JsonController.GetText(TextID.ok, "OK"),"");
		}
		
		private static void updateAppErrorMessageBox(){
			HeaderPanel.wasFTDIInstallerStarted = false;
			currentState = States.WaitingForHWAlive;
		}
		
		/// <summary>
		/// Starts the downloaded file and then ends this process at once.
		/// </summary>
		private static void installAppOkMessageBox(){
			System.Diagnostics.Process.Start(Path.Combine(Persister.instance.appDestinationFolder, Persister.instance.latestApplication));
			System.Diagnostics.Process.GetCurrentProcess().Kill ();
		}

		private static void AWSConnectionErrorMessageBox(){
			HeaderPanel.wasFTDIInstallerStarted = false;
			currentState = States.WaitingForHWAlive;
		}
		
////////////////////////////////////

		public static void sendDataToHardware (byte[] data, bool mustWaitForReply) {
			// Shortcut for a new command that is not being sent from the queue.
			sendDataToHardware (data, mustWaitForReply, false);
		}

		/// <summary>
		/// Timed send path. Nothing is sent while the hardware is not alive. A command that expects
		/// a reply, outside a file transfer, goes out only when more than hwCmdWaitTime has passed
		/// since the last send and no transmit is in progress; otherwise a new command is queued,
		/// while a queued one stays in its slot for the next attempt. Commands that need no reply
		/// go out after a 25 ms gap and are dropped otherwise.
		/// </summary>
		public static void sendDataToHardware (byte[] data, bool mustWaitForReply, bool sendingQueuedCmd) {
			float hwCmdWaitTime = 0.8f;
			if (BC127UpgradeMode){
				hwCmdWaitTime = 0.2f;
			}
			if (Persister.instance.hardwareIsAlive) {
				// Both flags are set even when the command is queued, so the please-wait box and
				// the resend check start at once.
				if (mustWaitForReply && !Persister.instance.sendingLoadedFileToHW) {
					wasLastCmdReceivedSuccessfully = false;
					waitingForReplyFromHW = true;

					if ((_lastTimeCmdWasSent > hwCmdWaitTime) && (!Persister.instance.txInProgress)) { // Wait X sec to previous cmd was received!
						if (sendingQueuedCmd) {
                            Debug.Log("Sending QUEUED command >> Cmd idx: " + data[0]);
							// The queue is drained from the top, so the slot freed here is the one
							// just sent.
							if (_queuedCommandsIdx > 0) {
								_queuedCommandsIdx--;
							}

						} else {
                            Debug.Log("Sending new command (long wait) >> Cmd idx: " + data[0]);
						}

						sendDataToHardware(data);
						_lastTimeCmdWasSent = 0f;
					} else if (!sendingQueuedCmd){
                        Debug.Log("Queueing command! >> Cmd idx: " + data[0]);
                        if (_queuedCommandsIdx < _cMaxNumQueuedCmds) {
							_queuedCmds[_queuedCommandsIdx++] = data;
						} else {
							Debug.Log("Max number of queued cmds reached >> Cmd not queued and discarded.");
						}
					}
				} else {
					if(_lastTimeCmdWasSent > 0.025f){
                        Debug.Log("Sending command (short wait) >> Cmd idx: " + data[0]);
						sendDataToHardware(data);
						_lastTimeCmdWasSent = 0f;
					}else{
						Debug.Log("LOST command: " + DateTime.Now);
					}
				}
			}
		}

		///<summary>
		///Try think in this as a no delaying method to send commands to the Digital Signal Processor! Call this only if the feature is really necessary!!!
		///</summary>
		public static void sendDataToHardware (byte[] data) {
			// Immediate send with no timing or queueing: the frame is written only when no
			// transmit is in progress; otherwise it is dropped, with a log line while the hardware
			// is alive. A sent frame becomes dataToResend and clears the acknowledgement and
			// one-byte mailbox flags.
			if (!Persister.instance.txInProgress){
				dataToResend = data;
				wasLastCmdReceivedSuccessfully = false;
				_oneByteIsInTheMailBox = false;
				Persister.instance.txInProgress = true;
				USB_FTDI.instance.sendDataToHardware(data);
			} else {
				if(Persister.instance.hardwareIsAlive){
					Debug.Log("ERROR!!! >> Trying to send a command when a Tx is already in progress! >> Cmd ID: " + data[0]);
				}
			}
		}

		/// <summary>
		/// Marks the hardware offline, clears the received byte mailboxes, clears the USB read loop
		/// flag, closes the port and returns the state machine to Idle. hardwareWentOffline records
		/// the event for didHardwareGoOffline.
		/// </summary>
		public void closeHWConnection () {
			Persister.instance.hardwareIsAlive = false;
            rxOneByte = 0;
            rxTwoBytes[0] = rxTwoBytes[1] = 0;
            USB_FTDI.instance._readSerialDataCoroutingIsRunning = false;
            USB_FTDI.instance.closeHWConnection();
			hardwareWentOffline = true;
			currentState = States.Idle;
		}

		/// <summary>
		/// Read-and-clear: returns true once for each closeHWConnection call.
		/// </summary>
		public static bool didHardwareGoOffline () {
			bool hwOfflineStatus = hardwareWentOffline;
            hardwareWentOffline = false;
			return hwOfflineStatus;
		}
		
		////////////////////////////////////////////////////////////////
		//////////  CREATED CMDS SEND TO MSP430 FOR UPDATING ///////////
		////////////////////////////////////////////////////////////////

		private static void getChName (byte ch, bool isOutput) {
			// Frame is [CMD_APP_REQUEST_CH_NAME, 1 for an output or 0 for an input, channel
			// index]; for output 2 that is 156, 1, 2.
			byte [] cmdBuff = new byte[3];
			cmdBuff[0] = CMD_APP_REQUEST_CH_NAME;
			cmdBuff[1] = (byte)Convert.ToInt32(isOutput);
			cmdBuff[2] = ch;
			sendDataToHardware (cmdBuff);
		}

		private static void getPresetName (byte preset) {
			// Frame is [CMD_APP_REQUEST_PRESET_NAME, preset index], sent on the immediate path.
			byte [] cmdBuff = new byte[2];
			cmdBuff[0] = CMD_APP_REQUEST_PRESET_NAME;
			cmdBuff[1] = preset;
			sendDataToHardware (cmdBuff);
		}

		/// <summary>
		/// Sends StaticVars.CMD_APP_RESET_CONNECTION on the immediate path.
		/// </summary>
		public static void sendResetHardwareCmd (){
			byte [] cmdBuff = new byte[1];
			cmdBuff[0] = StaticVars.CMD_APP_RESET_CONNECTION;
			sendDataToHardware (cmdBuff);
        }

		/// <summary>
		/// Requests the app data text through the timed path, so it may wait in the queue; the
		/// CMD_MCU_SEND_APP_DATA case handles the reply.
		/// </summary>
		private void getFirmwareVersionFromMCU(){
			byte [] cmdBuff = new byte[1];
			cmdBuff[0] = CMD_APP_GET_APP_DATA;
			sendDataToHardware (cmdBuff, true);
		}

		/// <summary>
		/// The reply is the CMD_MCU_SEND_LINKING_BYPASSES_CONFIG frame.
		/// </summary>
		private static void getChLinkingAndBypassesFromHW () {
			byte [] cmdBuff = new byte[1];
			cmdBuff[0] = CMD_APP_GET_CH_LINK_AND_BYPASSES;
			sendDataToHardware (cmdBuff);
		}
		
		/// <summary>
		/// The answer arrives as a one-byte reply, read in WaitingForEQType.
		/// </summary>
		private static void getEQTypeFromDSPs () {
			byte [] cmdBuff = new byte[1];
			cmdBuff[0] = CMD_APP_GET_EQ_TYPE;
			sendDataToHardware (cmdBuff);
		}

		/// <summary>
		/// Frame is [CMD_APP_SET_APF_FLAG, 1 or 0], sent immediately and dropped if a transmit is
		/// still in progress.
		/// </summary>
		public static void setAPFSettingsStatus (bool value) {
			byte [] tempBuff = new byte[2];
			tempBuff[0] = CMD_APP_SET_APF_FLAG;
			tempBuff[1] = Convert.ToByte(value);
			sendDataToHardware (tempBuff);
		}

		private void setADSDefaultInputGain (bool value) {
			byte [] tempBuff = new byte[2];
			tempBuff[0] = CMD_APP_SET_CH_GAIN_DEFAULT;
			tempBuff[1] = Convert.ToByte(value);
			sendDataToHardware(tempBuff);
		}

		/// <summary>
		/// Frame is [CMD_APP_SET_ADS_FLAG, 1 or 0], sent immediately and dropped if a transmit is
		/// still in progress.
		/// </summary>
		public static void setADSInterfaceStatus (bool value) {
			byte[] cmdBuff = new byte[2];
			cmdBuff[0] = CMD_APP_SET_ADS_FLAG;
			cmdBuff[1] = Convert.ToByte(value);
			sendDataToHardware(cmdBuff);
        }
}
