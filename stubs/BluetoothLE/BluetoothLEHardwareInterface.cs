// Replacement for the Bluetooth LE plugin's BluetoothLEHardwareInterface: reports that no Bluetooth LE adapter is present.
using System;
using UnityEngine;

public static class BluetoothLEHardwareInterface
{
    public static void Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction)
    {
        if (errorAction != null)
        {
            errorAction("Bluetooth LE adapter not present");
        }
    }

    public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length,
        bool withResponse, Action<string> action)
    {
        Debug.Log("BluetoothLE: no adapter, " + length + " bytes to " + name + " dropped");
    }
}
