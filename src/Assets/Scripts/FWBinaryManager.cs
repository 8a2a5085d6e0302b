using System.IO;
using UnityEngine;

// Device (DSP) firmware updater, the sibling of BC127UpdaterManager. The .bin file is sent raw over
// USB_FTDI in packets of FW_PACKET_SIZE bytes; the device acknowledges the update command and every
// packet with CMD_MCU_RECEIVED_DFU_SUCCESS (14) and refuses with CMD_MCU_RECEIVED_DFU_UNSUCCESS (15).
// USB_FTDI sets receivedAck/receivedNak from those replies while CommManager.firmwareUpgradeMode is on.
public class FWBinaryManager : MonoBehaviour {

	/// <summary>
	/// Set by HeaderPanel right before it sets state to sendUpdateCmd; read again on every
	/// sendUpdateCmd.
	/// </summary>
	[HideInInspector]
	public static string firmwarePath = "";
	/// <summary>
	/// Written by USB_FTDI and consumed by getAckState, so each reply advances the state machine at
	/// most one step.
	/// </summary>
	[HideInInspector]
	public static bool receivedAck = false;
	public static bool receivedNak = false;

	/// <summary>
	/// Static so HeaderPanel can start an update by setting sendUpdateCmd; idle does nothing each
	/// frame.
	/// </summary>
	public static UpdateState state = UpdateState.idle;
	public enum UpdateState {
		idle,
		sendUpdateCmd,
		waitingForAck,
		sendBinary,
		waitForPacketAck,
		finishedFWUpdate,
		reconnectToProcessor,
		gotErrors
	};

	// A plain 64-byte packet (the AC-BT24 update uses the size its module asks for; the DSP asks for none).
	private const int FW_PACKET_SIZE = 64;

	public MessageBox messageBoxPrefab;
	private MessageBox genericMessageBox;

	/// <summary>
	/// Null outside an update; FWFileSentBytes is the offset of the next packet and also counts
	/// acknowledged bytes.
	/// </summary>
	private byte[] fwBinary = null;
	private int FWFileSentBytes = 0;
	private float percentage = 0.0f;

	private void Start() {
		// One box is reused for progress, success and error, so every Show below clears or sets
		// both button delegates first.
		genericMessageBox = Instantiate(messageBoxPrefab);
		genericMessageBox.gameObject.transform.SetParent(this.transform.root, false);
	}

	private void Update() {
		switch (state) {
			case UpdateState.idle:
				break;

			// Flags are cleared and the FIFOs flushed before the command goes out, so a reply left
			// over from earlier traffic is not taken as the acknowledgement.
			case UpdateState.sendUpdateCmd:
				Debug.Log("Entered sendUpdateCmd...");
				if (openBinaryFile() && USB_FTDI.instance != null && USB_FTDI.instance.isConnected()) {
					Debug.Log("UpdateState.sendUpdateCmd: firmware file read, " + fwBinary.Length + " bytes.");
					// These stay off for the whole transfer and are restored only in
					// reconnectToProcessor.
					CommManager.setCheckCommTimeout(false);
					CommManager.firmwareUpgradeMode = true;
					CommManager.mustCheckCommTimeOut = false;
					// Keep CommManager's state machine from sending while the binary goes out.
					CommManager.currentState = CommManager.States.Idle;
					receivedAck = false;
					receivedNak = false;
					USB_FTDI.instance.flushFIFOs();
					USB_FTDI.instance.sendDataToHardware(new byte[]{StaticVars.CMD_APP_UPDATE_FIRMWARE});
					// Shows 0% here, because openBinaryFile reset FWFileSentBytes.
					showProgress();
					state = UpdateState.waitingForAck;
				} else {
					Debug.LogError("UpdateState.sendUpdateCmd: firmware file was not read or no hardware is connected.");
					state = UpdateState.gotErrors;
				}
				break;

			// Polled once per frame; nothing times out here, only a NAK or a lost connection ends
			// the wait.
			case UpdateState.waitingForAck:
				if (getAckState()) {
					state = UpdateState.sendBinary;
				} else if (getNakState() || !USB_FTDI.instance.isConnected()) {
					state = UpdateState.gotErrors;
				}
				break;

			// Only one packet is in flight at a time; the next one goes out only after this one is
			// acknowledged.
			case UpdateState.sendBinary:
				sendBinaryPacket();
				state = UpdateState.waitForPacketAck;
				break;

			case UpdateState.waitForPacketAck:
				if (getAckState()) {
					showProgress();
					// For a 200-byte file the packets are 64, 64, 64 and 8 bytes, and the fourth
					// ACK brings FWFileSentBytes to 200 and ends the loop.
					if (FWFileSentBytes < fwBinary.Length) {
						state = UpdateState.sendBinary;
					} else {
						Debug.Log("Firmware update process was finished! Bytes sent = " + FWFileSentBytes.ToString());
						fwBinary = null;
						// HeaderPanel sets this key to 0 when it saves the settings before the
						// update; 1 marks that the update finished.
						PlayerPrefs.SetInt("recallSiteFileSavedBeforeFWupdate", 1);
						PlayerPrefs.Save();
						genericMessageBox.setLeftBtnDelegate(new MessageBox.callbackFncs(MessageSuccessOKButtonCallbak));
						genericMessageBox.setRightBtnDelegate(null);
						genericMessageBox.Show(JsonController.GetText(TextID.firmware_updated_successfully, "Firmware was updated successfully!\n\nPlease, power cycle your hardware and restart the app in order to complete the process."), JsonController.GetText(TextID.ok, "OK"), "");
						state = UpdateState.finishedFWUpdate;
					}
				} else if (getNakState() || !USB_FTDI.instance.isConnected()) {
					state = UpdateState.gotErrors;
				}
				break;

			case UpdateState.finishedFWUpdate:
				// Waits for the OK of the success or error message.
				break;

			// Undoes what sendUpdateCmd turned off and sends CommManager back to waiting for the
			// hardware.
			case UpdateState.reconnectToProcessor:
				CommManager.setCheckCommTimeout(true);
				CommManager.firmwareUpgradeMode = false;
				CommManager.mustReconnectHardware = true;
				CommManager.currentState = CommManager.States.WaitingForHWAlive;
				state = UpdateState.idle;
				USB_FTDI.instance.startCoroutine();
				break;

			// Reached when the file is missing or empty, when there is no connection, or after a
			// NAK or a disconnect during the transfer.
			case UpdateState.gotErrors:
				Debug.Log("WARNING!!! Entered gotErrors...");
				fwBinary = null;
				genericMessageBox.setLeftBtnDelegate(new MessageBox.callbackFncs(MessageErrorOKButtonCallbak));
				genericMessageBox.setRightBtnDelegate(null);
				genericMessageBox.Show(JsonController.GetText(TextID.error_upgrading_firmware, "There was an error while upgrading the firmware!"), JsonController.GetText(TextID.ok, "OK"), "");
				state = UpdateState.finishedFWUpdate;
				break;
		}
	} //Update()

	// Once the update command went out, the link is set up again as after a success.
	private void MessageErrorOKButtonCallbak() {
		genericMessageBox.setLeftBtnDelegate(null);
		// firmwareUpgradeMode is true only if sendUpdateCmd got as far as sending the command.
		state = CommManager.firmwareUpgradeMode ? UpdateState.reconnectToProcessor : UpdateState.idle;
	}

	private void MessageSuccessOKButtonCallbak() {
		genericMessageBox.setLeftBtnDelegate(null);
		state = UpdateState.reconnectToProcessor;
	}

	private void showProgress() {
		// Example: 128 of 200 bytes sent gives 64%. fwBinary must be non-null here, and
		// openBinaryFile guarantees it is not empty.
		percentage = ((float)FWFileSentBytes / (float)fwBinary.Length) * 100f;
		genericMessageBox.setLeftBtnDelegate(null);
		genericMessageBox.setRightBtnDelegate(null);
		genericMessageBox.Show(JsonController.GetText(TextID.wait_firmware_upgraded, "Please wait while firmware is upgraded...\n\n") + percentage.ToString("0") + "%", "", "");
	}

	/// <summary>
	/// Returns false, leaving fwBinary null, for an empty file or any read exception such as a
	/// missing path.
	/// </summary>
	private bool openBinaryFile() {
		fwBinary = null;
		FWFileSentBytes = 0;
		try {
			Debug.Log("openBinaryFile() >> firmwarePath: " + firmwarePath);
			byte[] bytes = File.ReadAllBytes(firmwarePath);
			if (bytes.Length > 0) {
				fwBinary = bytes;
				return true;
			}
			Debug.LogError("openBinaryFile(): the firmware file is empty.");
		} catch (System.Exception e) {
			Debug.LogError("Exception @ openBinaryFile(): " + e.Message);
		}
		return false;
	}

	private void sendBinaryPacket() {
		// The last packet holds whatever is left and may be shorter than FW_PACKET_SIZE.
		int packetSize = System.Math.Min(FW_PACKET_SIZE, fwBinary.Length - FWFileSentBytes);
		byte[] bytesBuffer = new byte[packetSize];
		System.Array.Copy(fwBinary, FWFileSentBytes, bytesBuffer, 0, packetSize);
		USB_FTDI.instance.sendUSBData(bytesBuffer, bytesBuffer.Length);
		FWFileSentBytes += packetSize;
	}

	/// <summary>
	/// Reading the flag clears it, so a single ACK cannot satisfy two waits.
	/// </summary>
	private bool getAckState() {
		if (receivedAck) {
			receivedAck = false;
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Also clears the flag it reports.
	/// </summary>
	private bool getNakState() {
		if (receivedNak) {
			Debug.Log("getNakState() WARNING!!! receivedNak = true!");
			receivedNak = false;
			return true;
		} else {
			return false;
		}
	}
}
