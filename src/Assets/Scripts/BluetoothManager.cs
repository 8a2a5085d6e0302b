/*
 * Manages a Bluetooth LE link to hardware by framing outgoing byte commands and rebuilding checked
 * frames from incoming bytes. StartProcess resets the shared static receive state and initializes
 * the hardware interface, and its success callback requests the scan state. Outgoing data is
 * wrapped as a start byte, the escaped payload, an escaped checksum and an end byte, then written
 * to the configured characteristic. Incoming bytes pass through processRxData, which forwards
 * frames with a matching checksum to CommManager.processCmd. closeHWConnection zeroes the RTA
 * buffers held by Persister and marks the link disconnected, after which sendDataToHardware skips
 * its work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BluetoothManager : MonoBehaviour {
	// BTLE hardware information
	public string DeviceName;
	public string ServiceUUID;
	public string SubscribeCharacteristic;
	public string WriteCharacteristic;

	// Internal instance
	private static BluetoothManager _instance = null;

	// a public instance to be accessed from other classes.
	public static BluetoothManager instance {
		get { return _instance; }
	}

	// Ongoing communication indicator
	private static bool _isConnected = false;

	// Incoming data variables
	private static string _deviceAddress;
	private static List<byte> _rxBluetooth;
	private static bool _rxInProgress = false;
	private static bool _previousWasESC = false;
	private static bool _rxSuccessful = false;
	private static int _rxDataIndex = 0;
	private static int _rxDataLength = -1;

	private List<string> _devicesAddresses = new List<string>();
	private List<byte> dataToTransmitList = new List<byte>();
	private enum States {
		None,
		Scan,
		ScanRSSI,
		Connect,
		Subscribe,
		Unsubscribe,
		Disconnect
	}
	
	/// <summary>
	/// Frame markers: startByte is 0x12, endByte follows it as 0x13, and escByte is 0x7d. Any of
	/// these inside the payload or the checksum is sent preceded by escByte.
	/// </summary>
	private enum commScapeChars {
		startByte = 0x12,
		endByte,
		escByte = 0x7d
	}
	
	void Awake() {
	}
	
	/// <summary>
	/// Restores all static receive state and also creates _rxBluetooth, which processRxData needs,
	/// so StartProcess must run before any bytes arrive.
	/// </summary>
	private static void Reset() {
		_isConnected = false;
		_deviceAddress = null;
		_rxBluetooth = new List<byte>();
		_rxInProgress = false;
		_previousWasESC = false;
		_rxSuccessful = false;
		_rxDataIndex = 0;
		_rxDataLength = -1;
	}
	
	private static void SetState(States newState, float timeout) {
	}

	public void StartProcess() {
		Debug.Log ("Entering StartProcess()...");
		
		Reset();
		
		BluetoothLEHardwareInterface.Initialize(true, false, () => {
			Debug.Log ("Now setting States.Scan...");
			SetState(States.Scan, 0.1f);
		}, (error) => {
			Debug.Log ("Error during initialize: " + error);
		});

	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public bool isConnected() {
		return _isConnected;
	}
	
	string FullUUID( string uuid ) {
		return "0000" + uuid + "-0000-1000-8000-00805f9b34fb";
	}
	
	/// <summary>
	/// Expands 4-character short UUIDs onto the Bluetooth base UUID before a case-insensitive
	/// comparison, so "180d" equals "0000180D-0000-1000-8000-00805F9B34FB".
	/// </summary>
	bool IsEqual(string uuid1, string uuid2)
	{
		if (uuid1.Length == 4) {
			uuid1 = FullUUID (uuid1);
		}
		if (uuid2.Length == 4) {
			uuid2 = FullUUID (uuid2);
		}
		
		return (uuid1.ToUpper ().CompareTo(uuid2.ToUpper()) == 0);
	}

	/// <summary>
	/// Handles one byte at a time: bytes outside a frame are dropped until a start byte, an escape
	/// makes the next byte literal, and the end byte closes the frame. The state is static and
	/// persists across calls, so a frame may span several reads.
	/// </summary>
	void processRxData(byte[] bytesToRead) {
		foreach(var b in bytesToRead)
		{
			if (_rxInProgress && !_previousWasESC) {
				if (b == (byte)commScapeChars.escByte) {
					_previousWasESC = true;
				} else if (b == (byte)commScapeChars.endByte) {
					_rxInProgress = false;
					_rxSuccessful = true;
				} else {
					_rxBluetooth.Add (b);
					_rxDataIndex++;
					_rxDataLength++;
					_previousWasESC = false;
				}
			} else if (_rxInProgress && _previousWasESC) {
				_rxBluetooth.Add(b);
				_rxDataIndex++;
				_rxDataLength++;
				_previousWasESC = false;
			} else if (!_rxInProgress && b == (byte)commScapeChars.startByte) {
				_rxInProgress = true;
				_previousWasESC = false;
				_rxDataIndex = 0;
				_rxDataLength = 0;
				_rxBluetooth.Clear();
			}

			// The last stored byte is the checksum, and the bytes before it must average to it.
			// For example, stored {10, 20, 15} gives length 3, sum 30 and 30/2 = 15, which
			// matches, so processCmd receives length 3 including the checksum byte.
			if (_rxSuccessful) {
				int rxDataSum = 0;
				int rxDataCheckSum = 0;
				for (int i = 0; i < _rxDataLength - 1; i++) {
					rxDataSum += (int)_rxBluetooth [i];
				}

				// A frame holding only a checksum byte must carry 0, which is what
				// sendDataToHardware sends for empty data. An empty frame is rejected.
				if (_rxDataLength > 1) {
					rxDataCheckSum = rxDataSum / (_rxDataLength - 1);
				} else {
					rxDataCheckSum = 0;
				}

				if (_rxDataLength > 0 && rxDataCheckSum == (int)_rxBluetooth [_rxDataLength - 1]) {
					CommManager.processCmd (_rxDataLength, _rxBluetooth);
				} else {
					Debug.Log ("Bluetooth manager >> Wrong checksum.");
				}
				_rxSuccessful = false;
			}
		}
	}
	
	/// <summary>
	/// Works only while connected; otherwise it logs and drops the data.
	/// </summary>
	public void sendDataToHardware(byte[] data) {
		if (_isConnected) {
			Debug.Log ("BluetoothManager::sendDataToHardware() called!");
			
			dataToTransmitList.Clear ();
			
			// Send start byte.
			dataToTransmitList.Add ((byte)commScapeChars.startByte);

			int dataSum = 0;
			int dataCheckSum = 0;

			// Send the other bytes until
			// the checksum, but find/process
			// any of the start and end masks.
			int dataLength = 0;
			dataLength = data.Length;
			
			for (int i = 0; i < dataLength; i++) {
				if (data [i] == (byte)commScapeChars.startByte || data[i] == (byte)commScapeChars.endByte || data[i] == (byte)commScapeChars.escByte) {
					dataToTransmitList.Add((byte)(commScapeChars.escByte));
					dataToTransmitList.Add(data[i]);
					dataSum += (int)data[i];
				} else {
					dataToTransmitList.Add (data [i]);
					dataSum += (int)data[i];
				}
			}
			
			// The checksum is the integer average of the unescaped payload, so it always fits in a
			// byte. For example, {10, 20} gives 15 and the frame 0x12, 10, 20, 15, 0x13.
			if (data.Length != 0) {
				dataCheckSum = dataSum / dataLength;
			} else {
				dataCheckSum = 0;
			}
			
			// Send checksum.
			if (dataCheckSum == (byte)commScapeChars.startByte || dataCheckSum == (byte)commScapeChars.endByte || dataCheckSum == (byte)commScapeChars.escByte) {
				dataToTransmitList.Add ((byte)commScapeChars.escByte);
				dataToTransmitList.Add ((byte)dataCheckSum);
			} else {
				dataToTransmitList.Add ((byte)dataCheckSum);
			}
			
			// Send end byte.
			dataToTransmitList.Add ((byte)commScapeChars.endByte);
			
			int count = dataToTransmitList.Count;
			
			byte[] byteData = dataToTransmitList.ToArray ();
			
			
			// The success callback clears Persister's txInProgress flag.
			BluetoothLEHardwareInterface.WriteCharacteristic (_deviceAddress, ServiceUUID, WriteCharacteristic, byteData, count, true, (characteristicUUID) => {
				Debug.Log("BluetoothManager::sendDataToHardware(): sendDataToHardware(): Write Succeeded!");
				Persister.instance.txInProgress = false;
			});
		} else {
			Debug.Log("BluetoothManager::sendDataToHardware(): ERROR!!! sendDataToHardware() skipped!");
			return;
		}
	}
	
	/// <summary>
	/// Zeroes both RTA buffers and requests unsubscribe, then clears the address and the connection
	/// flag so that later sends are skipped.
	/// </summary>
	public void closeHWConnection() {
		Debug.Log ("BluetoothManager::closeHWConnection() called!");
		// Clear the relevant RTA buffer content.
		for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
			Persister.instance.inputRTA.rtaData [i] = 0;
		}
		// Clear the relevant RTA buffer content.
		for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
			Persister.instance.outputRTA.rtaData [i] = 0;
		}

		SetState(States.Unsubscribe, 0.1f);
		
		_deviceAddress = null;
		_isConnected = false;
	}
	
	public void connectToPeripheral(int index) {
	}	
}
