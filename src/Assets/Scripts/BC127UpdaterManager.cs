/*
 * Uploads a firmware image to the AC-BT24 module through a state machine that Update advances once
 * per frame. Nothing in this class leaves idle, so the public static state must be set to
 * pingDevice with dfuPath and dfuPacketsSize filled in. Replies arrive through the public static
 * flags. Each round waits for a packet request, sends one chunk of the open file over USB_FTDI,
 * then waits for its acknowledgement, showing progress in a message box. Success or failure ends
 * in a message whose OK button moves the state to reconnectToProcessor or idle.
 */
using System.IO.Ports;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using FTD2XX_NET;

public class BC127UpdaterManager : MonoBehaviour {

	/// <summary>
	/// Path of the firmware image; openDFUFile does nothing while it is null or empty, which sends
	/// pingDevice to gotErrors unless a file is already open.
	/// </summary>
	[HideInInspector]
	public static string dfuPath = "";
	/// <summary>
	/// Reply flags are public static so they can be raised without a reference to this component.
	/// </summary>
	[HideInInspector]
	public static bool receivedAck = false;
	public static bool receivedNak = false;
	public static bool receivedDFUModeAck = false;
	public static bool receivedDFUPacketRequest = false;
	public static bool receivedDFUPacketAck = false;
	/// <summary>
	/// Number of bytes read and sent per full chunk by sendDFUFile.
	/// </summary>
	public static int dfuPacketsSize = 0;

	public static UpdateState state = UpdateState.idle;
	public enum UpdateState {
		idle,
		waitingTimeout,
		pingDevice,
		sendBinary,
		waitingForAck,
		finishedFWUpdate,
		reconnectToProcessor,
		gotErrors,
		putBC127onDFUmode,
		waitingForDFUModeAck,
		waitForDFUPacketRequest,
		waitForDFUPacketAck
	};

	public MessageBox messageBoxPrefab;
	private MessageBox genericMessageBox;

	/// <summary>
	/// Transfer counters are reset by openDFUFile; putBC127onDFU fills the size and remaining count
	/// from the file length, and the checksum is only logged.
	/// </summary>
	private int DFUFileReadPtr = 0;
	private int DFUFileRemainingBytes = 0;
	private int DFUFileSize = 0;
	private int DFUFileSentBytes = 0;
	private int DFUCheckSum = 0;
	private float percentage = 0.0f;
	private System.IO.BinaryReader dfuBinary = null;

	private float genericTimeout = 0.0f;
	private float showMessageBoxTimeout = 0.0f;

	private void Start() {
		// The box is created once and parented to the root so every state reuses the same
		// instance.
		genericMessageBox = Instantiate(messageBoxPrefab);
		genericMessageBox.gameObject.transform.SetParent(this.transform.root, false);
	}

	private void Update() {
		switch (state) {
			case UpdateState.idle:
				// While idle the box is hidden once showMessageBoxTimeout has counted down; at 0
				// it is hidden on every idle frame.
				if (showMessageBoxTimeout > 0.0f) {
					showMessageBoxTimeout -= Time.deltaTime;
				} else {
					genericMessageBox.Hide();
				}
				break;

			case UpdateState.pingDevice:
				Debug.Log("Entered pingDevice...");
				// Communication timeout checks stay off for the whole transfer and are switched
				// back on in reconnectToProcessor.
				CommManager.setCheckCommTimeout(false);
				// Proceeds if the file was just opened or is still open from an earlier attempt,
				// since openDFUFile returns false in the second case.
				if (openDFUFile() || dfuBinary != null) {
					Debug.Log("UpdateState.pingDevice: DFU file opened successfully!");
					CommManager.BC127UpgradeMode = true;
					CommManager.mustCheckCommTimeOut = false;
					receivedAck = false;
					receivedNak = false;
					// Stale ACK/NAK flags and buffered USB data are cleared so earlier replies
					// aren't taken for replies to the DFU command.
					USB_FTDI.instance.flushFIFOs();
					genericTimeout = 0.5f;
					state = UpdateState.putBC127onDFUmode;
				} else {
					Debug.LogError("UpdateState.pingDevice: DFU file was not properly opened.");
					state = UpdateState.gotErrors;
				}
				break;

			case UpdateState.putBC127onDFUmode:
				Debug.Log("Entered putBC127onDFUmode...");

				// putBC127onDFU acts only on the first pass with a fresh file, so the state moves
				// on at once and the reply is polled in the next state.
				putBC127onDFU();
				state = UpdateState.waitingForDFUModeAck;
				break;

			case UpdateState.waitingForDFUModeAck:
				Debug.Log("Entered waitingForDFUModeAck...");
				// A NAK in any waiting state ends in gotErrors.
				if (receivedDFUModeAck) {
					receivedDFUModeAck = false;
					state = UpdateState.waitForDFUPacketRequest;
				} else if (getNakState()) {
					state = UpdateState.gotErrors;
				}
				break;

			case UpdateState.waitForDFUPacketRequest:
				Debug.Log("Entered waitForDFUPacketRequest...");
				// No timeout here: the state holds until receivedDFUPacketRequest is raised.
				if (receivedDFUPacketRequest) {
					receivedDFUPacketRequest = false;
					state = UpdateState.sendBinary;
				}
				break;

			case UpdateState.sendBinary:
				Debug.Log("Entered sendBinary...");
				
				sendDFUFile();
				state = UpdateState.waitForDFUPacketAck;
				break;

			case UpdateState.waitForDFUPacketAck:
				Debug.Log("Entered waitForDFUPacketAck...");
				if (getDFUAckState()) {
					// Example: a 1000-byte file with 250 bytes left gives (1000 - 250) / 1000 *
					// 100 = 75%.
					percentage = ((float)(DFUFileSize - DFUFileRemainingBytes)/(float)DFUFileSize)*(float)100;
					genericMessageBox.Show(JsonController.GetText(TextID.wait_BC127_upgraded, "Please wait while AC-BT24 firmware is upgraded...\n\n") + percentage.ToString("0") + "%" + "\n\n" + "Bytes sent " + DFUFileSentBytes.ToString() + " to " + DFUFileSize.ToString(), "", "");
					if (DFUFileRemainingBytes > 0) {
						state = UpdateState.waitForDFUPacketRequest; //Receive next packet's request							
					} else {
						state = UpdateState.finishedFWUpdate; //AC-BT24 bin file was completely sent...
					}				                                        //... and is being processed
				} else if (getNakState()) {
					state = UpdateState.gotErrors;
				}
				break;

			case UpdateState.finishedFWUpdate:
				// The file is closed on the first frame here; the state then keeps polling for one
				// more DFU ACK or a NAK before showing the result.
				if (dfuBinary != null) {
					dfuBinary.Close();
					dfuBinary = null;
				}

				if (getDFUAckState()) {
					genericMessageBox.Show(JsonController.GetText(TextID.BC127_updated_successfully, "AC-BT24 firmware was updated successfully!\n\nPlease, power cycle your hardware and restart the app in order to complete the process."), JsonController.GetText(TextID.ok, "OK"), "");
					genericMessageBox.setLeftBtnDelegate(new MessageBox.callbackFncs(MessageSuccessOKButtonCallbak));
				} else if (getNakState()) {
					genericMessageBox.Show(JsonController.GetText(TextID.error_upgrading_BC127, "There was an error while upgrading the AC-BT24 firmware!"), JsonController.GetText(TextID.ok, "OK"), "");
					genericMessageBox.setLeftBtnDelegate(new MessageBox.callbackFncs(MessageErrorOKButtonCallbak));
					state = UpdateState.gotErrors;
				}
				break;

			case UpdateState.reconnectToProcessor:
				// Restores normal communication, puts CommManager into WaitingForHWAlive and
				// restarts the USB_FTDI coroutine.
				CommManager.setCheckCommTimeout(true);
				CommManager.BC127UpgradeMode = false;
				CommManager.mustReconnectHardware = true;
				CommManager.currentState = CommManager.States.WaitingForHWAlive;
				state = UpdateState.idle;
				USB_FTDI.instance.startCoroutine();
				break;

			case UpdateState.gotErrors:
				Debug.Log("WARNING!!! Entered gotErrors...");
				// This state runs every frame until OK is pressed, so the box and delegate are set
				// again each frame and closing the file is guarded.
				if (dfuBinary != null) {
					dfuBinary.Close();
					dfuBinary = null;
				}
				genericMessageBox.Show(JsonController.GetText(TextID.error_upgrading_BC127, "There was an error while upgrading the AC-BT24 firmware!"), JsonController.GetText(TextID.ok, "OK"), "");
				genericMessageBox.setLeftBtnDelegate(new MessageBox.callbackFncs(MessageErrorOKButtonCallbak));
				break;
		}
	} //Update()

	/// <summary>
	/// OK after an error returns to idle, where the message box is then hidden.
	/// </summary>
	private void MessageErrorOKButtonCallbak() {
		genericMessageBox.setLeftBtnDelegate(null);
		state = UpdateState.idle;
	}

	private void MessageSuccessOKButtonCallbak() {
		genericMessageBox.setLeftBtnDelegate(null);
		state = UpdateState.reconnectToProcessor;
	}

	/// <summary>
	/// Returns -1 when no file is open; putBC127onDFU only calls it after checking dfuBinary.
	/// </summary>
	private int getDFUImageSize() {
		if (dfuBinary != null) {
			return (int)dfuBinary.BaseStream.Length;
		}
		return -1;
	}

	/// <summary>
	/// Opens only when no file is open and dfuPath is set; it also sets state to idle, which the
	/// calling pingDevice case overwrites straight away. Any exception, such as a missing file, is
	/// logged and gives false.
	/// </summary>
	private bool openDFUFile() {
		try {
			if (dfuBinary == null && !string.IsNullOrEmpty(dfuPath)) {
				state = UpdateState.idle;
				Debug.Log("openDFUFile() >> dfuPath: " + dfuPath);
				dfuBinary = new System.IO.BinaryReader(System.IO.File.OpenRead(dfuPath));
				Debug.Log("openDFUFile() >> dfuBinary = " + dfuBinary);
				DFUFileReadPtr = 0;
				DFUFileRemainingBytes = 0;
				DFUFileSize = 0;
				DFUFileSentBytes = 0;
				DFUCheckSum = 0;

				return true;
			}
		} catch(System.Exception e) {
			Debug.LogError("Exception @ openDFUFile(): " + e.Message);
		}
		return false;
	}
		

	/// <summary>
	/// Sends one chunk per call: a full dfuPacketsSize chunk while at least that many bytes remain,
	/// otherwise the rest of the file. Example with dfuPacketsSize 256 and a 600-byte file: 256,
	/// 256, then 88 bytes.
	/// </summary>
	public void sendDFUFile() {
		int packetBytesRead = 0;
		int lastPacketSent = 0;
		// The full-chunk buffer is sent at the end only when lastPacketSent stays 0.
		byte[] bytesBuffer = new byte[dfuPacketsSize];
		if (dfuBinary != null) {
			if (DFUFileRemainingBytes >= dfuPacketsSize) {
				for (int i = 0; i < dfuPacketsSize; i++) {
					try {
						byte k = dfuBinary.ReadByte();
						DFUCheckSum += (int)k;
						bytesBuffer[i] = k;
						DFUFileReadPtr += 1;
						DFUFileRemainingBytes -= 1;
						packetBytesRead += 1;
					} catch (System.IO.EndOfStreamException e) {
						Debug.LogError("End of file exception: " + e.GetType().Name);
						DFUFileRemainingBytes = 0;
						break;
					}
				}

			} else { //Send the remaining DFU file bytes
				byte[] bufferToSend = new byte[DFUFileRemainingBytes];
				for (int k = 0; k < DFUFileRemainingBytes; k++) {
					try {
						byte l = dfuBinary.ReadByte();
						DFUCheckSum += (int)l;
						bufferToSend[k] = l;
						DFUFileReadPtr += 1;
						packetBytesRead += 1;
					} catch (System.IO.EndOfStreamException e) {
						Debug.LogError("End of file exception: " + e.GetType().Name);
						DFUFileRemainingBytes = 0;
						break;
					}
				}
				// Forced to 0 after the tail so the caller treats the file as fully sent.
				DFUFileRemainingBytes = 0;
				USB_FTDI.instance.sendUSBData(bufferToSend, bufferToSend.Length);
				lastPacketSent = 1;
			}
		}

		DFUFileSentBytes += packetBytesRead;
		if (DFUFileRemainingBytes == 0) {
			Debug.Log("AC-BT24 update process was finished!");
			Debug.Log("AC-BT24 checksum = " + DFUCheckSum.ToString());
			Debug.Log("AC-BT24 bytes sent = " + DFUFileSentBytes.ToString());
		}

		// Only the full-chunk path sends here; the tail path has already sent its exact-size
		// buffer.
		if (lastPacketSent == 0) {
			USB_FTDI.instance.sendUSBData(bytesBuffer, bytesBuffer.Length);
		}
	} //sendDFUFile()

	public void putBC127onDFU() {
		// The guards make this run once per opened file: afterwards DFUFileSize is non-zero, so
		// repeated calls send nothing. The FIFOs are flushed before the ';' byte is sent.
		if (dfuBinary != null && DFUFileReadPtr == 0 && DFUFileSize == 0) {
			USB_FTDI.instance.flushFIFOs();
			//Send BC127_DFU_COMMAND = ';'
			CommManager.sendDataToHardware(new byte[]{(byte)';'}, false);
			
			DFUFileRemainingBytes = getDFUImageSize();
			DFUFileSize = DFUFileRemainingBytes;
		}
	} //putBC127onDFU

	/// <summary>
	/// Each get...State helper reads and clears its flag, so one reply satisfies only one check.
	/// </summary>
	private bool getDFUAckState() {
		if (receivedDFUPacketAck) {
			receivedDFUPacketAck = false;
			return true;
		} else {
			return false;
		}
	}

	private bool getAckState() {
		if (receivedAck) {
			receivedAck = false;
			return true;
		} else {
			return false;
		}
	}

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
