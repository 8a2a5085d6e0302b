/*
 * Binds the AccuBass bypass button and the level and threshold sliders to the current
 * outputChannel. Each change goes to the hardware as three bytes: command code, channel number,
 * value. Listeners skip sending while updateInProgress is set, which GetDefaultValues uses when it
 * loads stored values into the sliders. UpdateChannelAndUI refreshes the bypass button colour and
 * the activity LED from Persister's per-channel status.
 */
using UnityEngine;
using UnityEngine.UI;
using System;  //Used by Convert
using System.IO;

public class AccuBassModifier : OutputChannelModifier {

	public Slider thresholdSlider;
	public Slider levelSlider;

	public Button bypassBtn;

	public Image accubassLED;

	protected override void SetHandlers() {

		bypassBtn.onClick.AddListener(() => {
			// The bypass flag toggles locally even during an update; memParamChanged and the
			// hardware send happen only when no update is in progress.
			outputChannel.accubassBypassOn = !outputChannel.accubassBypassOn;
			if (!updateInProgress) {
				Persister.instance.memParamChanged = true;
				sendAccubassBypassToDSPs(outputChannel.chNumber, outputChannel.accubassBypassOn);
			}
		});

		levelSlider.onValueChanged.AddListener((float v) => {
			outputChannel.accubassLevel = levelSlider.value;
			if (!updateInProgress) {
				Persister.instance.memParamChanged = true;
				sendAccubassLevelToDSPs(outputChannel.chNumber, outputChannel.accubassLevel);
			}
		});

		thresholdSlider.onValueChanged.AddListener((float v) => {
			outputChannel.accubassThres = thresholdSlider.value;
			if (!updateInProgress) {
				Persister.instance.memParamChanged = true;
				sendAccubassThresholdToDSPs(outputChannel.chNumber, outputChannel.accubassThres);
			}
		});
	} //SetHandlers()

	protected override void InitUIElements() {
		;
	} //InitUIElements()

	protected override void UpdateChannelAndUI() {
		if (outputChannel == null) {
			return;
		}

		bypassBtn.image.color = (outputChannel.accubassBypassOn ? StaticVars.UI_BLUE : Color.black);

		// Indexed by channel number, so accubassLEDStatus needs an entry for every channel used;
		// the texture is loaded and a new sprite built on every call.
		if (Persister.instance.accubassLEDStatus[(int)outputChannel.chNumber]) { //Active signal / detect
			Texture2D ledImgData = Resources.Load("ledAccuBassActive") as Texture2D;
			accubassLED.sprite = Sprite.Create(ledImgData, new Rect(0, 0, ledImgData.width, ledImgData.height), Vector2.zero);
		} else {
			Texture2D ledImgData = Resources.Load("ledAccuBassInactive") as Texture2D;
			accubassLED.sprite = Sprite.Create(ledImgData, new Rect(0, 0, ledImgData.width, ledImgData.height), Vector2.zero);
		}
	} //UpdateChannelAndUI()

	protected override void GetDefaultValues() {
		bool updateState = false;

		// Remembers whether a caller already held updateInProgress, so only a flag set here is
		// cleared and a nested call doesn't re-enable sending early.
		if (updateInProgress) {
			updateState = true;
		} else {
			updateInProgress = true;
		}

		thresholdSlider.value = outputChannel.accubassThres;
		levelSlider.value = outputChannel.accubassLevel;

		if (!updateState) {
			updateInProgress = false;
		}

	} //GetDefaultValues()

	public static void sendAccubassBypassToDSPs(byte chNumber, bool accubassBypassOn) {
		// Convert.ToByte turns the bool into 1 or 0.
		CommManager.sendDataToHardware(new byte[]
			{StaticVars.CMD_APP_ACCUBASS_BYPASS,
				chNumber,
				Convert.ToByte(accubassBypassOn)
			}
		                              );
	}

	/// <summary>
	/// The level is scaled by 255 and truncated by the byte cast, so 0.5 becomes 127.
	/// </summary>
	public static void sendAccubassLevelToDSPs(byte chNumber, float accubassLevel) {
		CommManager.sendDataToHardware(new byte[]
			{StaticVars.CMD_APP_ACCUBASS_LEVEL,
				chNumber,
				(byte)(255d * accubassLevel)});
	}

	public static void sendAccubassThresholdToDSPs(byte chNumber, float accubassThres) {
		CommManager.sendDataToHardware(new byte[]
			{StaticVars.CMD_APP_ACCUBASS_THRES,
				chNumber,
				(byte)(255d * accubassThres)});
	}

}
