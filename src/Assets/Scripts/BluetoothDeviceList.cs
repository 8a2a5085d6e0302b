using UnityEngine;
using UnityEngine.UI;

public class BluetoothDeviceList : MonoBehaviour {
	public Dropdown DevicesList;
	public Button OkButton;
	public Button CancelButton;
	public Text DeviceCountText;
	public Text DeviceCountNro;
	public GameObject ContainerBox;
	public Toggle AutoconnectToggle; // Toogle box to activate/deactivate autoconnect
	public MessageBox messageBoxPrefab;

	/// <summary>
	/// Static so that the static hideMessageBox can reach it without a BluetoothDeviceList
	/// instance; one message box is shared by every instance.
	/// </summary>
	static MessageBox _pleaseWaitMessage;

	// this variable holds the device to connect to
	string _rememberedDevice;

	// private bool variable to store the status of autoconnect setting.
	private bool _autoconnect = true;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void show() {
		Debug.Log ("BDL - Show() called!");		
	}

	public static void hideMessageBox() {
		_pleaseWaitMessage.Hide ();
	}

}
