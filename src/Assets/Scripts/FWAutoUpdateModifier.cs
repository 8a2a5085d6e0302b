/*
 * Lets the user pick a firmware image from the .bin files in the application's data folder and
 * confirm it before an automatic update starts. Start creates a shared confirmation box and fills
 * the dropdown. The OK button opens the box. Its No and Yes handlers both hide this panel and
 * clear CommManager._runFirmwareAutoUpdate, but only Yes hands the chosen path to FWBinaryManager
 * and moves it to its send-update-command state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class FWAutoUpdateModifier : MonoBehaviour 
{
    public Text PromptText;
    public Dropdown FirmareList;
    public Button OkBtn;
    int firmwareProductSelected;
    /// <summary>
    /// Full paths are stored in the same order their names are added to the dropdown, so the
    /// dropdown value is used as an index into this array.
    /// </summary>
    string[] firmwareFullPath;
    public MessageBox messageBoxPrefab;
    static MessageBox genericMessageBox;
	List<string> firmwareNameList = new List<string>();
    int i;

    public void Start()
    {
        genericMessageBox = Instantiate(messageBoxPrefab);
        genericMessageBox.gameObject.transform.SetParent(transform.root, false);
        OkBtn.onClick.AddListener(delegate { OkButtonCallback(); });
        FillFirmwareList ();
    }

	public void FillFirmwareList()
    {
        FirmareList.ClearOptions ();
		string[] filesInPath = Directory.GetFiles(Application.dataPath, "*.bin");
		firmwareFullPath = new string[filesInPath.Length];
		i = 0;
        foreach (string eachPath in filesInPath)
	    {
	        string[] pathArray = eachPath.Split(new string[] { "\\", "/" }, System.StringSplitOptions.None);
			// The shown name is the file name before its first underscore, e.g. "AMP_1.bin" gives
			// "AMP"; a name with no underscore is kept whole, extension included.
			string fileName = pathArray[pathArray.Length - 1].Split(new string[]{"_"}, System.StringSplitOptions.None)[0];
            firmwareNameList.Add(fileName);
	        firmwareFullPath[i] = eachPath;
			i++;
	    }
        FirmareList.AddOptions(firmwareNameList);
	}

    public void OkButtonCallback()
    {
        // With no firmware listed, this acts as No without asking.
        if (FirmareList.options.Count == 0)
        {
            updateFirmwareNoMessageBox();
            return;
        }
        genericMessageBox.setLeftBtnDelegate(updateFirmwareNoMessageBox);
        genericMessageBox.setRightBtnDelegate(updateFirmwareYesMessageBox);
        genericMessageBox.Show(JsonController.GetText(TextID.firmware_autoupdate_confirmation, "Selecting the wrong hardware can lead to unexpected and dangerous results such as the unit getting bricked.")+ "\n"
            + "\n" + JsonController.GetText(TextID.model_selected, "Please confirm the hardware model that's been selected is correct: ") + FirmareList.options[FirmareList.value].text,
            JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
    }

    void updateFirmwareYesMessageBox()
    {
        firmwareProductSelected = FirmareList.value;
        gameObject.SetActive(false);
		FWBinaryManager.firmwarePath = firmwareFullPath[firmwareProductSelected];
        FWBinaryManager.state = FWBinaryManager.UpdateState.sendUpdateCmd;
        CommManager._runFirmwareAutoUpdate = false;
	}

    void updateFirmwareNoMessageBox()
    {
        gameObject.SetActive(false);
        CommManager._runFirmwareAutoUpdate = false;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
