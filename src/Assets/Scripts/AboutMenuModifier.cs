/*
 * Fills the About window's text fields once in Start: the build date from BuildDate and the
 * firmware versions from Persister. An empty version shows N/A, and the AC-BT24 line also shows
 * N/A while it isn't connected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AboutMenuModifier : MonoBehaviour {
	public Text textBuildDate;
	public Text textFirmwareVersion;
	public Text textBT24FirmwareVersion;

	public void Start() {
		textBuildDate.text = "App build date: " + BuildDate.ToString();
		if (Persister.instance.hardwareFirmwareVersion != "") {
			textFirmwareVersion.text = "Firmware version: " + Persister.instance.hardwareFirmwareVersion;
		} else {
			textFirmwareVersion.text = "Firmware version: N/A";
		}

		if (Persister.instance.BC127FWVersion != "" && Persister.instance.isBC127Connected) {
			textBT24FirmwareVersion.text = "AC-BT24 firmware version: " + Persister.instance.BC127FWVersion;
		} else {
			textBT24FirmwareVersion.text = "AC-BT24 firmware version: N/A";
		}
	}

	public void closeWindow() {
		this.gameObject.SetActive(false);
	}
}
