/*
 * Builds and drives the top bar of the app: a product picker, a site/RTA file menu, a tools menu,
 * a help menu and a hardware-status indicator. InitPanel fills the menus, creates the shared
 * message boxes and PIN/input forms, and starts with a fresh file. Update polls flags that this
 * and other classes set (hardware online or offline, pending dropdown index, file-mismatch
 * warning, tools-menu rebuild) and turns them into UI changes on the main thread. Menu handlers
 * route through confirmation dialogs whose button delegates are swapped in at run time. The chosen
 * operation is remembered in private flags until a Yes or No callback, or a file-browser
 * coroutine, carries it out.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SimpleFileBrowser;

public class HeaderPanel : MonoBehaviour
{
    /// <summary>
    /// Starts as an empty delegate, so ChangeProduct can invoke it even when nothing has
    /// subscribed.
    /// </summary>
    public static Action<Device> onDeviceSelected = delegate { };

    /// <summary>
    /// Language code read from player prefs in Awake, with "EN" when no preference is stored.
    /// </summary>
    private static string currentLang;

    public InputBoxModifier inputBoxPrefab;
    /// <summary>
    /// One pinForm instance serves every PIN flow (new file, hardware reset, change PIN), so each
    /// flow must set its own OK/Cancel delegates and prompt before calling Show. inputForm is used
    /// for the Bluetooth name prompt.
    /// </summary>
    private InputBoxModifier pinForm, inputForm;

	//GUI components
	public Dropdown ProductDropdown;
	/// <summary>
	/// These dropdowns act as menus. Their handlers decide what to do by comparing the caption text
	/// with the localized option strings, so the options and the handlers must use the same TextID
	/// entries.
	/// </summary>
	public Dropdown SiteFileDropdown;
	public Dropdown ToolsDropdown;
	public Dropdown HelpDropdown;

	//Messageboxes
	public MessageBox messageBoxPrefab;
	/// <summary>
	/// Message boxes with fixed button wiring, set once in InitPanel: the reset confirmation, the
	/// save-changes prompt, the autoconnect prompt and the hardware-lost notice.
	/// </summary>
	private MessageBox resetHWSettingsMessage, paramsChangedMessage, autoconnetAudioStreamMessage, hardwareWentOffline;
	/// <summary>
	/// These are static so other classes can show messages through the panel. Their delegates are
	/// reassigned before most Show calls, because a stale delegate from an earlier dialog would
	/// otherwise fire.
	/// </summary>
	public static MessageBox pleaseWaitMessage, messageBox;
    /// <summary>
    /// Assigned in the Inspector. This class reads from it or writes to it nowhere.
    /// </summary>
    public BluetoothDeviceList BTDeviceList;

    /// <summary>
    /// Activated by the About entry of the help menu.
    /// </summary>
    public AboutMenuModifier aboutMenu;
    
	//Flags
	private bool _mustResetHardwareSettings, _mustResetPIN, _newFileOptionWasSelected, _openOptionWasSelected, _shouldOpenSiteFileOpenDialog, _shouldCreateNewFile, _saveOptionWasSelected, _saveAsOptionWasSelected;
    /// <summary>
    /// Remember which RTA file action is waiting on the paramsChangedMessage answer. They work the
    /// same way as the site-file flags on the line above.
    /// </summary>
    private bool _openRTAOptionWasSelected, _saveRTAOptionWasSelected, _saveAsRTAOptionWasSelected;
    /// <summary>
    /// Remember which autoconnect choice is waiting on the autoconnect message. Both are cleared by
    /// either answer.
    /// </summary>
    private bool _enableAudioStreamerAutoconnectWasSelected, _disableAudioStreamerAutoconnectWasSelected;
    /// <summary>
    /// File name and full path of the driver installer found beside the app. The name doubles as
    /// the version marker stored in player prefs after a successful install.
    /// </summary>
    private string FTDIDriverInstaller = "", FTDIDriverInstallerPath = "";
    /// <summary>
    /// Arms the "hardware lost" message. It is cleared once the message shows and set again when
    /// the user acknowledges it, so the notice appears once per loss.
    /// </summary>
    public static bool mustShowHardwareOfflineMessage = false;
    /// <summary>
    /// Paths returned by the firmware dialog. They are kept so that the Yes callback, which runs
    /// later, can read the first entry.
    /// </summary>
    private string[] binaryPaths, dfuPaths;
    public Image bluetoothStatusImage;
    /// <summary>
    /// Pending product index for the dropdown. -1 means nothing is pending. ChangeProduct sets it,
    /// and Update applies it and resets it to -1.
    /// </summary>
    public static int newProductDropdownIndex = -1;
    public Text HWConnectionStatusLabel;    
    /// <summary>
    /// Static requests that other code can raise. Update handles them on the next frame and clears
    /// them.
    /// </summary>
    public static bool mustShowFileNotLoadedWarning = false, mustUpdateToolsMenu = false;
    /// <summary>
    /// wasFTDIInstallerStarted makes the installer check in Update run once per session.
    /// mustLookForHardware is cleared once the installer flow ends, whatever the outcome.
    /// </summary>
    public static bool wasFTDIInstallerStarted = false, mustLookForHardware = true;
    /// <summary>
    /// Counts entries in the new-PIN flow. The first entry is stored, and the second is compared
    /// with it.
    /// </summary>
    private byte _timesPINEntered;
    private string _firstNewPIN = "";
    /// <summary>
    /// Last value picked in the product dropdown. It is applied only if the user confirms the
    /// change-product prompt.
    /// </summary>
    private int potentialNewProduct;
    /// <summary>
    /// Set when the dropdown is rebuilt or set from code while hardware is online. It suppresses
    /// the confirmation prompt for the value change that follows.
    /// </summary>
    private bool mustIgnoreNextProductChange;

    void Start()
    {     
        // Without the JSON data the device list and texts are missing, so the loader scene is
        // opened and InitPanel is skipped.
        if (JSONReader.instance == null)
        {
            SceneManager.LoadScene("AppLoader");
            return;
        }
        
        InitPanel();
	}

    void Awake()
    {
        // Reads the stored language code, or falls back to English when no preference exists.
        if (PlayerPrefs.HasKey("actual_lang"))
        {
            currentLang = PlayerPrefs.GetString("actual_lang");
        }
        else
        {
            currentLang = "EN";
        }
    }

    // Update is called once per frame
    void Update()
    {
        
        // Runs once per session. It waits until InitPanel has created messageBox, because the
        // installer prompt needs it.
        if (messageBox != null && wasFTDIInstallerStarted == false)
        {
            wasFTDIInstallerStarted = true;

            var FTDIVersionOnDevice = PlayerPrefs.GetString("FTDIDriverInstalledVersion");
            // Removes the data-folder segment from Application.dataPath to get the folder that
            // holds the executable, where the installer is expected.
            var parentDir = Application.dataPath.Replace("/DM Smart DSP_Data", "");
            string[] allfiles = Directory.GetFiles(parentDir);
            Debug.Log("Application.dataPath = " + parentDir);
            
            foreach (var file in allfiles)
            {
                // Any file whose name contains "_Setup.exe" counts as the installer. If several
                // match, the last one listed wins.
                if (file.Contains("_Setup.exe"))
                {
                    Debug.Log("Found installer! " + file);
                    FTDIDriverInstallerPath = file;
                    // Splits on both separator kinds so the name can be taken whatever separator
                    // the path uses.
                    var pathParts = file.Split('\\', '/');
                    FTDIDriverInstaller = pathParts[pathParts.Length - 1];
                }
            }

            Debug.Log("FTDIDriverInstaller = " + FTDIDriverInstaller);
            Debug.Log("FTDIDriverVersion = " + FTDIVersionOnDevice);

            // Prompts only when an installer is present and its file name differs from the one
            // recorded after the last successful install, or nothing is recorded yet.
            if (FTDIDriverInstaller != "" && (FTDIVersionOnDevice == null || FTDIVersionOnDevice == "" || !FTDIDriverInstaller.Equals(FTDIVersionOnDevice)))
            {
                Debug.Log("FTDI driver started = " + HeaderPanel.wasFTDIInstallerStarted.ToString());
                // Both buttons start the installer, so the dialog works as a notice rather than a
                // choice.
                messageBox.setLeftBtnDelegate(OKButtonFTDIInstaller);
                messageBox.setRightBtnDelegate(OKButtonFTDIInstaller);
                messageBox.Show(JsonController.GetText(TextID.device_drivers_must_be_updated, "The FTDI device drivers will be updated. Click OK to continue..."), "", JsonController.GetText(TextID.ok, "OK"));
            }
        }
        
        if (Persister.instance != null && Persister.instance.hardwareIsAlive)
        {
			//Shortcut to rename the Bluetooth device once the master PIN was entered
            if (Persister.instance.masterPINWasEntered)
            {
                // GetKey stays true while keys are held, so all three keys must be down at the
                // same moment.
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.C))
                {
                    inputForm.setOKBtnDelegate(changeNameBluetoothDevice);
                    inputForm.setCancelBtnDelegate(null);
                    inputForm.setPromptText(JsonController.GetText(TextID.bluetooth_serial_number, "Please enter the Bluetooth module serial number:\n(7 chars max)"));
                    inputForm.Show();
                }
            }
        }
		
		//Change button status image if hw is connected or not and change topbar proportions
        if (Persister.instance != null)
        {
            // HWConnectionStatusLabel.enabled also records which layout is showing. Each branch
            // acts only when that state disagrees with hardwareIsAlive, so the sprite load and
            // repositioning run once per transition instead of every frame.
            if (Persister.instance.hardwareIsAlive)
            {
                if (HWConnectionStatusLabel.enabled)
                {                                     
                    Texture2D texture = Resources.Load("ledAccuBassActive") as Texture2D;
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                    bluetoothStatusImage.sprite = sprite;
                    HWConnectionStatusLabel.enabled = false;
                    // Online layout: the product dropdown moves up to the site-file dropdown's row
                    // and its arrow is hidden, so it reads as a fixed label for the connected
                    // device.
                    ProductDropdown.GetComponent<RectTransform>().transform.position = new Vector3(ProductDropdown.GetComponent<RectTransform>().transform.position.x, SiteFileDropdown.GetComponent<RectTransform>().transform.position.y);

                    RectTransform[] rectTransformArr = ProductDropdown.GetComponentsInChildren<RectTransform>();

                    foreach (RectTransform x in rectTransformArr)
                    {
                        if (x.name == "Arrow")
                        {
                            x.gameObject.SetActive(false);
                        }
                    }
                    
                    // The tools menu depends on hardware state, for example the Bluetooth-firmware
                    // entry, so it is rebuilt once the device comes online if Persister asked for
                    // it.
                    if (Persister.instance.mustUpdateToolsMenu)
                    {
                        updateToolsMenu();
                        Persister.instance.mustUpdateToolsMenu = false;
                    }
                }                
            }            
            else
            {
                if (HWConnectionStatusLabel.enabled == false)
                {                    
                    Texture2D texture = Resources.Load("ledAccuBassInactive") as Texture2D;
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                    bluetoothStatusImage.sprite = sprite;
                    HWConnectionStatusLabel.enabled = true;
                    // Offline layout: the dropdown is placed one dropdown-height above the panel.
                    // Its arrow comes back and the status label lines up under it horizontally.
                    ProductDropdown.GetComponent<RectTransform>().transform.position = new Vector3(ProductDropdown.GetComponent<RectTransform>().transform.position.x, transform.position.y + ProductDropdown.GetComponent<RectTransform>().sizeDelta.y);
                    RectTransform[] rectTransformArr = ProductDropdown.GetComponentsInChildren<RectTransform>();

                    foreach (RectTransform x in rectTransformArr)
                    {
                        if (x.name == "Arrow")
                        {
                            x.gameObject.SetActive(true);
                            HWConnectionStatusLabel.GetComponent<RectTransform>().transform.position = new Vector3(ProductDropdown.GetComponent<RectTransform>().transform.position.x, HWConnectionStatusLabel.GetComponent<RectTransform>().transform.position.y);

                        }
                    }
                    // Restores the full product list, because updateProductDropdownIndex cuts it
                    // to a single entry while hardware is online.
                    loadProductNamesInDropdown();
                }                
            }
        }

        if (USB_FTDI.instance != null)
        {
			//We're receiving no data from hardware... show message!
            if (CommManager.didHardwareGoOffline() && mustShowHardwareOfflineMessage)
            {
                hardwareWentOffline.Show(JsonController.GetText(TextID.connection_hardware_lost, "Connection with hardware has been lost!\nPlease check your connections."), JsonController.GetText(TextID.ok, "OK"), "");
                mustShowHardwareOfflineMessage = false;
            }
        }

		//Update dropdown menu index
        if (newProductDropdownIndex != -1)
        {
            // Applies a selection queued by the static ChangeProduct, which cannot reach this
            // instance's dropdown itself.
            updateProductDropdownIndex(newProductDropdownIndex);
            newProductDropdownIndex = -1;
        }

        if (mustShowFileNotLoadedWarning)
        {
            messageBox.setLeftBtnDelegate(null);
            messageBox.setRightBtnDelegate(null);
            // Shows the site file's product and the connected hardware's product side by side. The
            // file name is then cleared and the menu rebuilt, so Save is not offered for a file
            // that was not loaded.
            messageBox.Show(JsonController.GetText(TextID.file_not_loaded_warning_1, "The product specified in the site file") + " (" + Persister.instance.siteFileProduct + ") " + JsonController.GetText(TextID.file_not_loaded_warning_2, "doesn't match the hardware currently connected") + " (" + Persister.instance.hardwareProduct + ").\n\n" + JsonController.GetText(TextID.file_not_loaded_warning_3, "File loading aborted!"), JsonController.GetText(TextID.ok, "OK"), "");
            Persister.instance.currentFileName = "";
            updateSiteFileMenu();
            mustShowFileNotLoadedWarning = false;
        }

        // The static request is handled here, while the Persister-driven rebuild is handled above
        // when hardware comes online.
        if (mustUpdateToolsMenu)
        {
            updateToolsMenu();
            mustUpdateToolsMenu = false;
        }
    }
		
	/** METHOD Start panel buttons and default product to start with  */
	private void InitPanel() {
		// getting dropdown menus
        SiteFileDropdown.ClearOptions();
        // Builds the site-file menu. Save and Save RTA appear only when a current file name
        // exists.
        updateSiteFileMenu();
        ToolsDropdown.ClearOptions();
        HelpDropdown.ClearOptions();

        loadProductNamesInDropdown();
        updateToolsMenu();
        // Hands Persister a callback so it can rebuild the tools menu when settings that affect it
        // change.
        Persister.instance.updateMenu = updateToolsMenu;
        
        List<string> helpMenuOptions = new List<string>();
        helpMenuOptions.Add(JsonController.GetText(TextID.help, "Help"));
        helpMenuOptions.Add(JsonController.GetText(TextID.videos, "Videos"));
        helpMenuOptions.Add(JsonController.GetText(TextID.privacy_policy, "Privacy policy"));
        helpMenuOptions.Add(JsonController.GetText(TextID.about, "About"));
        HelpDropdown.AddOptions(helpMenuOptions);

        // Only the product dropdown gets a listener in code. The other three handlers are public
        // and are presumably wired in the Inspector.
        ProductDropdown.onValueChanged.AddListener(delegate
        {
            OnValueChangedProductDropdown(ProductDropdown);
        });

        resetHWSettingsMessage = Instantiate(messageBoxPrefab);
        // The boxes are parented to the root canvas with worldPositionStays false, so they keep
        // their prefab layout and draw over the panel.
        resetHWSettingsMessage.gameObject.transform.SetParent(transform.root, false);
        // The reset confirmation wires only the right (Yes) button, which starts a full hardware
        // reset with a PIN reset through yesBtnResetHWSettingsMsg.
        resetHWSettingsMessage.setRightBtnDelegate(yesBtnResetHWSettingsMsg);

        paramsChangedMessage = Instantiate(messageBoxPrefab);
        paramsChangedMessage.gameObject.transform.SetParent(transform.root, false);
        // The Yes and No answers both read the pending-action flags set by the menu handlers, so
        // those flags must be set before this box is shown.
        paramsChangedMessage.setRightBtnDelegate(yesBtnParamsChangedMsg);
        paramsChangedMessage.setLeftBtnDelegate(noBtnParamsChangedMsg);

        autoconnetAudioStreamMessage = Instantiate(messageBoxPrefab);
        autoconnetAudioStreamMessage.gameObject.transform.SetParent(transform.root, false);
        autoconnetAudioStreamMessage.setRightBtnDelegate(yesBtnAutoconnChangedMsg);
        autoconnetAudioStreamMessage.setLeftBtnDelegate(noBtnAutoconnChangedMsg);

        hardwareWentOffline = Instantiate(messageBoxPrefab);
        hardwareWentOffline.gameObject.transform.SetParent(transform.root, false);
        hardwareWentOffline.setLeftBtnDelegate(OKBtnHardwareWentOfflineMessage);

        messageBox = Instantiate(messageBoxPrefab);
        messageBox.gameObject.transform.SetParent(transform.root, false);

        pleaseWaitMessage = Instantiate(messageBoxPrefab);
        pleaseWaitMessage.gameObject.transform.SetParent(transform.root, false);

        pinForm = Instantiate(inputBoxPrefab);
        pinForm.gameObject.transform.SetParent(transform.root, false);
        // Default wiring for the new-PIN step. Flows that first need the current PIN replace these
        // delegates before showing the form.
        pinForm.setOKBtnDelegate(changePINFormOKButton);
        pinForm.setCancelBtnDelegate(changePINFormCancelButton);
        pinForm.setPromptText(JsonController.GetText(TextID.enter_new_pin, "Please enter new PIN:"));

        inputForm = Instantiate(inputBoxPrefab);
        inputForm.gameObject.transform.SetParent(transform.root, false);

        // Clears the pending flags so createNewFile below only resets the session.
        // _mustResetHardwareSettings is still false here, so no reset command is sent at startup.
        _newFileOptionWasSelected = false;
        _saveAsOptionWasSelected = false;
        createNewFile();
    }

    /// <summary>
    /// Runs the installer and blocks the main thread until it exits. Exit code 1 is treated as
    /// success.
    /// </summary>
    private void OKButtonFTDIInstaller()
    {
        messageBox.Hide();
        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(FTDIDriverInstallerPath);

        System.Diagnostics.Process installationProcess = new System.Diagnostics.Process();
        installationProcess.StartInfo = startInfo;
        installationProcess.Start();
        installationProcess.WaitForExit();

        int result = installationProcess.ExitCode;
        installationProcess.Close();

        if (result == 1)
        {
            messageBox.setLeftBtnDelegate(null);
            messageBox.setRightBtnDelegate(null);
            messageBox.Show(JsonController.GetText(TextID.drivers_installed_successfully, "FTDI drivers were installed successfully!\nPlease, connect the hardware to USB and restart the app to finish the setup successfully."), "", JsonController.GetText(TextID.ok, "OK"));
            // Records the installer file name so the check in Update stays quiet until a
            // differently named installer appears.
            PlayerPrefs.SetString("FTDIDriverInstalledVersion", FTDIDriverInstaller);
        }
        else
        {
            messageBox.setLeftBtnDelegate(null);
            messageBox.setRightBtnDelegate(null);
            messageBox.Show(JsonController.GetText(TextID.drivers_not_installed, "ERROR!\nFTDI drivers could not be installed.\nError code: ") + result.ToString(), "", JsonController.GetText(TextID.ok, "OK"));
        }

        // Set on both outcomes once the installer flow has finished.
        HeaderPanel.mustLookForHardware = false;
    }

	/** METHOD Loads the products names in dropdown menu */
	private void loadProductNamesInDropdown() {
		// Lists every device from the JSON data in order, so a dropdown index equals an index into
		// JSONReader.instance.devices.
		ProductDropdown.ClearOptions();
        List<string> productsList = new List<string>();
		for (int i = 0; i < JSONReader.instance.devices.Count; i++) {
			productsList.Add(JSONReader.instance.devices[i].name);
		}
		ProductDropdown.AddOptions(productsList);
	}

    /// <summary>
    /// OK handler of the rename chord. Names longer than cMaxBluetoothNameLength are rejected;
    /// others are sent as ASCII bytes.
    /// </summary>
    private void changeNameBluetoothDevice()
    {
        string newNameStr = inputForm.getUserInput();
        inputForm.Hide();

        if (newNameStr.Length > StaticVars.cMaxBluetoothNameLength)
        {
            messageBox.Show(JsonController.GetText(TextID.change_bluetooth_name_error, "ERROR!\nBluetooth device's name can't have more than 7 characters.\nDevice's name not updated!"), JsonController.GetText(TextID.ok, "OK"), "");
        }
        else
        {
            messageBox.Show(JsonController.GetText(TextID.change_bluetooth_name_ok, "Bluetooth device's name successfully changed! Please, power cycle your hardware and restart the app in order to complete the process."), JsonController.GetText(TextID.ok, "OK"), "");

            // The success message is shown before the send. sendBluetoothDeviceNameToHardware pads
            // the name with zeros to the fixed length.
            sendBluetoothDeviceNameToHardware(System.Text.Encoding.ASCII.GetBytes(newNameStr));
        }
    }    
        
    /// <summary>
    /// PIN check for "New" while hardware is online. A match with the cached hardware PIN or the
    /// fixed master string leads to a confirmation whose Yes resets the hardware settings and
    /// starts a new file.
    /// </summary>
    private void validatePINFormOKButtonNewFile()
    {
        var enteredPin = pinForm.getUserInput();
        Debug.Log("PIN entered");
        pinForm.Hide();

        // When no PIN is cached, the form closes and no message or action follows.
        if (Persister.instance.hardwarePIN != null)
        {
            if (Persister.instance.hardwarePIN.Equals(enteredPin) || enteredPin == "MASTER_PIN_PLACEHOLDER")
            {
                // Only the right delegate is replaced. The left (No) keeps whatever delegate was
                // set last.
                messageBox.setRightBtnDelegate(resetHardwareSettingsAndCreateNewFile);
                messageBox.Show(JsonController.GetText(TextID.validate_pin_ok, "This will reset the current hardware settings.\n\nAre you sure you'd like to continue?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));                
            }
            else
            {
                messageBox.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }

    /// <summary>
    /// Cancel of the new-file PIN prompt. Both delegates are cleared so the OK-only message
    /// triggers no earlier action.
    /// </summary>
    private void validatePINFormCancelButtonNewFile()
    {
        pinForm.Hide();
        messageBox.setLeftBtnDelegate(null);
        messageBox.setRightBtnDelegate(null);
        messageBox.Show(JsonController.GetText(TextID.file_not_created, "File not created!"), JsonController.GetText(TextID.ok, "OK"), "");
    }

    /// <summary>
    /// PIN check for the Tools reset. On success it shows resetHWSettingsMessage, whose Yes resets
    /// the PIN as well.
    /// </summary>
    private void validatePINFormOKButtonResetHWSettings()
    {
        var enteredPin = pinForm.getUserInput();
        Debug.Log("PIN entered");
        pinForm.Hide();

        if (Persister.instance.hardwarePIN != null)
        {
            if (Persister.instance.hardwarePIN.Equals(enteredPin) || enteredPin == "MASTER_PIN_PLACEHOLDER")
            {
                Debug.Log("PIN is correct!");
                resetHWSettingsMessage.Show(JsonController.GetText(TextID.reset_hw_settings, "Are you sure you'd like to reset H/W to factory settings?\nThis will also reset the PIN to '1234'."), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                Debug.Log("PIN is wrong!");
                messageBox.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }

    private void validatePINFormCancelButtonResetHWSettings()
    {
        pinForm.Hide();
        messageBox.setLeftBtnDelegate(null);
        messageBox.setRightBtnDelegate(null);
        messageBox.Show(JsonController.GetText(TextID.hardware_settings_not_reset, "Hardware settings not reset!"), JsonController.GetText(TextID.ok, "OK"), "");
    }
    
    /// <summary>
    /// First step of Change PIN: checks the current PIN, then reuses the same form for the new PIN
    /// with changePINFormOKButton.
    /// </summary>
    private void enterPINFormOKButton()
    {
        var enteredPin = pinForm.getUserInput();
        Debug.Log("PIN entered");
        pinForm.Hide();
        
        if (Persister.instance.hardwarePIN != null)
        {
            if (Persister.instance.hardwarePIN.Equals(enteredPin) || enteredPin.Equals("MASTER_PIN_PLACEHOLDER"))
            {
                Debug.Log("PIN is correct!");
                pinForm.setPromptText(JsonController.GetText(TextID.enter_new_pin, "Please enter new PIN:"));
                pinForm.setOKBtnDelegate(changePINFormOKButton);
                pinForm.Show();
            }
            else
            {
                Debug.Log("PIN is wrong!");
                messageBox.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }

    /// <summary>
    /// Called once per new-PIN entry. The first call stores the value and shows the form again; the
    /// second compares it with the first and, on a match, updates the cached PIN and sends it.
    /// </summary>
    private void changePINFormOKButton()
    {
        var enteredPin = pinForm.getUserInput();
        Debug.Log("New PIN entered");
        pinForm.Hide();
        _timesPINEntered++;

        // _timesPINEntered is set to 0 when Change PIN starts, so the first entry counts 1 and
        // takes this branch, and the second counts 2 and goes on to the comparison.
        if (_timesPINEntered < 2)
        {
            _firstNewPIN = enteredPin;
            pinForm.setPromptText(JsonController.GetText(TextID.enter_new_pin_again, "Please enter new PIN again:"));
            pinForm.Show();
        }
        else
        {
            if (_firstNewPIN.Equals(enteredPin))
            {
                Debug.Log("PIN was changed!!!");
                Persister.instance.hardwarePIN = enteredPin;
                // The PIN travels as ASCII bytes, zero-padded by sendPINToHardware.
                sendPINToHardware(System.Text.Encoding.ASCII.GetBytes(enteredPin));
                messageBox.Show(JsonController.GetText(TextID.change_pin_ok, "PIN has been changed successfully!"), JsonController.GetText(TextID.ok, "OK"), "");
            }
            else
            {
                
                Debug.Log("PIN incorrect!");
                messageBox.Show(JsonController.GetText(TextID.pin_not_match, "PINs don't match! Please try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }        
    }

    /// <summary>
    /// Resets the counter and restores the default OK delegate, so a later Change PIN starts with a
    /// fresh count.
    /// </summary>
    private void changePINFormCancelButton()
    {
        pinForm.Hide();
        _timesPINEntered = 0;
        pinForm.setOKBtnDelegate(changePINFormOKButton);
    }

    /// <summary>
    /// Yes on "parameters have changed": stores the current preset in memory and in hardware, then
    /// carries out whichever menu action is pending.
    /// </summary>
    private void yesBtnParamsChangedMsg()
    {
        Persister.instance.memParamChanged = false;

        MemoriesModifier.storePreset(MemoriesModifier.currentPreset);
        MemoriesModifier.storePresetInHardware((byte)MemoriesModifier.currentPreset);

        if (_newFileOptionWasSelected)
        {
            // With no current file, saveToFile opens the save dialog and the coroutine later calls
            // createNewFile through _shouldCreateNewFile, after it saves or cancels. With a file
            // it saves at once and creates the new file here.
            _shouldCreateNewFile = String.IsNullOrEmpty(Persister.instance.currentFileName);
            saveToFile();
            if (!_shouldCreateNewFile)
                createNewFile();
        }
        else if (_openOptionWasSelected)
        {
            // The open dialog is deferred until the save finishes: saveToFile or the save
            // coroutine reads this flag and then opens it.
            _shouldOpenSiteFileOpenDialog = true;
            saveToFile();
        }
        else if (_openRTAOptionWasSelected)
        {
            showRTAFileOpenDialog();
        }
        else if (_saveOptionWasSelected)
        {
            saveToFile();
        }
        else if (_saveRTAOptionWasSelected)
        {
            saveRTAToFile();
        }
        else if (_saveAsOptionWasSelected)
        {
            showSiteFileSaveDialog();
        }
        else if (_saveAsRTAOptionWasSelected)
        {
            showRTAFileSaveDialog();
        }

        // Clears every pending flag. The coroutine flags _shouldCreateNewFile and
        // _shouldOpenSiteFileOpenDialog are separate and stay set for the coroutine still running.
        _newFileOptionWasSelected = false;
        _openOptionWasSelected = false;
        _saveOptionWasSelected = false;
        _saveAsOptionWasSelected = false;
        _openRTAOptionWasSelected = false;
        _saveRTAOptionWasSelected = false;
        _saveAsRTAOptionWasSelected = false;
    }
    
    /// <summary>
    /// No on "parameters have changed": carries out the pending site-file action without storing
    /// the preset. A pending RTA action has no branch here and is only cleared.
    /// </summary>
    private void noBtnParamsChangedMsg()
    {
        if (_newFileOptionWasSelected)
        {
            createNewFile();
        }
        else if (_openOptionWasSelected)
        {
            showSiteFileOpenDialog();
        }
        else if (_saveOptionWasSelected)
        {
            // Save still writes the file after No. It is skipped only for the stored preset.
            saveToFile();
        }
        else if (_saveAsOptionWasSelected)
        {
            showSiteFileSaveDialog();
        }

        _newFileOptionWasSelected = false;
        _openOptionWasSelected = false;
        _saveOptionWasSelected = false;
        _saveAsOptionWasSelected = false;
        _openRTAOptionWasSelected = false;
        _saveRTAOptionWasSelected = false;
        _saveAsRTAOptionWasSelected = false;
    }

    /// <summary>
    /// Yes on the autoconnect prompt: stores the chosen state, sends it to hardware and rebuilds
    /// the tools menu.
    /// </summary>
    private void yesBtnAutoconnChangedMsg()
    {
        if (_disableAudioStreamerAutoconnectWasSelected)
        {
            Persister.instance.streamAutoconnect = false;
            setAutoconnectcAudioStreamer(false);
            updateToolsMenu();
        }
        else if (_enableAudioStreamerAutoconnectWasSelected)
        {
            Persister.instance.streamAutoconnect = true;
            setAutoconnectcAudioStreamer(true);
            updateToolsMenu();
        }

        _disableAudioStreamerAutoconnectWasSelected = false;
        _enableAudioStreamerAutoconnectWasSelected = false;
    }

    private void noBtnAutoconnChangedMsg()
    {
        _disableAudioStreamerAutoconnectWasSelected = false;
        _enableAudioStreamerAutoconnectWasSelected = false;
    }

    /// <summary>
    /// Resets the hardware together with the PIN, which becomes "1234" in sendResetHWSettings. The
    /// call on MemoriesModifier comes before createNewFile, which then sends the reset.
    /// </summary>
    private void yesBtnResetHWSettingsMsg()
    {
        _mustResetHardwareSettings = true;
        _mustResetPIN = true;
        MemoriesModifier.avoid_memParamChanged_SetTrue(1.5f, true);
        createNewFile();
    }

    /// <summary>
    /// OK on "hardware lost": remembers whether unsaved memory changes existed so they can be
    /// recalled after reconnecting, re-arms the notice for the next loss and asks USB_FTDI to
    /// reconnect.
    /// </summary>
    private void OKBtnHardwareWentOfflineMessage()
    {
        if (Persister.instance.memParamChanged)
        {
            Persister.instance.recallAfterLostConnection = true;
        }
        else
        {
            Persister.instance.recallAfterLostConnection = false;
        }

        mustShowHardwareOfflineMessage = true;
        USB_FTDI.instance.reconnectHardware(true);
    }

    /// <summary>
    /// Rebuilds the File menu. The header entries and the separator match no handler branch, so
    /// picking them does nothing.
    /// </summary>
    private void updateSiteFileMenu()
    {
        SiteFileDropdown.ClearOptions();

        List<string> siteFileMenu = new List<string>();
        siteFileMenu.Add(JsonController.GetText(TextID.site_file_manager, "Site file manager"));
        siteFileMenu.Add(JsonController.GetText(TextID._new, "    New"));
        siteFileMenu.Add(JsonController.GetText(TextID.open, "    Open"));
        // Save appears only when there is a current file to overwrite. Otherwise only Save as is
        // offered.
        if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
        {
            siteFileMenu.Add(JsonController.GetText(TextID.save, "    Save"));
        }
        siteFileMenu.Add(JsonController.GetText(TextID.save_as, "    Save as..."));

        siteFileMenu.Add("--------");

        siteFileMenu.Add(JsonController.GetText(TextID.rta_file_manager, "RTA file manager"));
        siteFileMenu.Add(JsonController.GetText(TextID.open_rta, "    Open RTA file..."));

        if (!String.IsNullOrEmpty(Persister.instance.currentRTAFileName))
        {
            siteFileMenu.Add(JsonController.GetText(TextID.save_rta, "    Save RTA file"));
        }

        siteFileMenu.Add(JsonController.GetText(TextID.save_as_rta, "    Save as RTA file..."));

        SiteFileDropdown.AddOptions(siteFileMenu);
    }

    /// <summary>
    /// Any pick that differs from the current device asks for confirmation, unless code changed the
    /// value and set the suppress flag. The picked value is always stored for the Yes callback.
    /// </summary>
    public void OnValueChangedProductDropdown(Dropdown target)
    {
        if (target.value != Persister.instance.currentDeviceIndex) //new product
        {
            if (!mustIgnoreNextProductChange)
            {
                messageBox.setLeftBtnDelegate(changeProductMessageNo);
                messageBox.setRightBtnDelegate(changeProductMessageYes);
                messageBox.Show(JsonController.GetText(TextID.change_product, "Changing product will reset current settings.\nWould you like to continue?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                // Uses up the suppression, so only the one change that code caused goes
                // unprompted.
                mustIgnoreNextProductChange = false;
            }
        }

        potentialNewProduct = target.value;
    }

    /// <summary>
    /// Applies the picked product with default values and clears the current file name, because the
    /// loaded file belongs to the previous product.
    /// </summary>
    private void changeProductMessageYes()
    {
        ChangeProduct(potentialNewProduct, true);
        Persister.instance.currentFileName = "";
        updateSiteFileMenu();
    }

    /// <summary>
    /// No on the product prompt: puts the dropdown back on the current device. That value change
    /// matches currentDeviceIndex, so no new prompt appears.
    /// </summary>
    private void changeProductMessageNo()
    {
        updateProductDropdownIndex(Persister.instance.currentDeviceIndex);
    }

    /// <summary>
    /// While hardware is online the list is cut to the connected device, and the suppress flag is
    /// set because setting options and value from code can raise a change event.
    /// </summary>
    public void updateProductDropdownIndex(int index)
    {
        if (Persister.instance.hardwareIsAlive)
        {
            ProductDropdown.ClearOptions();

            List<string> dropdownItems = new List<string>();
            dropdownItems.Add(Persister.instance.currentDevice.name);

            ProductDropdown.AddOptions(dropdownItems);

            mustIgnoreNextProductChange = true;
        }
        else
        {
            mustIgnoreNextProductChange = false;
        }

        ProductDropdown.value = index;
    }

    /// <summary>
    /// Static so code without this instance can switch devices. With mustSetDefaultValues false it
    /// keeps Persister.currentDevice and only updates the index. The dropdown is synced by Update
    /// through newProductDropdownIndex.
    /// </summary>
    public static void ChangeProduct(int productIdx, bool mustSetDefaultValues)
    {
        if (mustSetDefaultValues)
        {
            // productIdx indexes the JSON device list, in the same order as the dropdown entries.
            Persister.instance.currentDevice = JSONReader.instance.devices[productIdx];
        }

        // Stored as a byte, so indices above 255 would wrap.
        Persister.instance.currentDeviceIndex = (byte)productIdx;
        newProductDropdownIndex = productIdx;
        // The same flag tells MemoriesModifier to refresh memory-name boxes and Persister to load
        // default values.
        MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = mustSetDefaultValues;
        Persister.instance.mustSetDefaultValues = mustSetDefaultValues;
        // Subscribers receive the device currently held by Persister, which is the newly chosen
        // one only when defaults were set.
        onDeviceSelected(Persister.instance.currentDevice);
    }
		
	/** METHOD Whenever Site File Dropdown option is changed */
	public void OnValueChangeSiteFileDropdown(Dropdown dropdown) {                
        // Clears all pending flags so that only the action chosen now can be carried out by the
        // save-changes callbacks.
        _newFileOptionWasSelected = false;
        _openOptionWasSelected = false;

        _saveOptionWasSelected = false;
        _saveAsOptionWasSelected = false;

        _openRTAOptionWasSelected = false;
        _saveRTAOptionWasSelected = false;
        _saveAsRTAOptionWasSelected = false;

        if (dropdown.captionText.text == JsonController.GetText(TextID._new, "    New"))
        {
            // With hardware online, New needs the PIN, and a confirmed New also resets the
            // hardware settings. Offline it only checks for unsaved changes.
            if (Persister.instance.hardwareIsAlive)
            {
                Debug.Log("New file >> Showing PIN form...");

                pinForm.setOKBtnDelegate(validatePINFormOKButtonNewFile);
                pinForm.setCancelBtnDelegate(validatePINFormCancelButtonNewFile);
                pinForm.setPromptText(JsonController.GetText(TextID.enter_pin, "Please enter PIN:"));
                pinForm.Show();
            }
            else
            {
                enquireParamsChanged();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.open, "    Open")) //Open button
        {
            // The prompt text names the site file as well when one is open, because Yes will
            // overwrite it before the open dialog appears.
            if (Persister.instance.memParamChanged)
            {
                _openOptionWasSelected = true;

                if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
                {
                    paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters_and_sitefile, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory and the selected Site File)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                }
                else
                {
                    paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                }
            } else
            {
                showSiteFileOpenDialog();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save, "    Save")) //Save button
        {
            if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
            {
                Debug.Log("currentFileName: " + Persister.instance.currentFileName);

                if (Persister.instance.memParamChanged)
                {
                    _saveOptionWasSelected = true;
                    paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters_and_sitefile, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory and the selected Site File)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));                    
                }
                else
                {
                    // Nothing changed, so the file is rewritten straight away. FileMode.Create
                    // truncates an existing file.
                    using (FileStream fs = new FileStream(Persister.instance.currentFileName, FileMode.Create))
                    {
                        Persister.instance.writeXMLFile(fs);
                    }
                }
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save_as, "    Save as...")) //Save as button
        {
            if (Persister.instance.memParamChanged)
            {
                _saveAsOptionWasSelected = true;
                // Yes stores the preset first. Both answers then open the save dialog through
                // showSiteFileSaveDialog.
                paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));                
            }
            else
            {
                showSiteFileSaveDialog();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.open_rta, "    Open RTA file...")) //Open Realtime Analyzer button
        {
            // A Yes here goes straight to the RTA open dialog without saving. The stored preset is
            // still written by yesBtnParamsChangedMsg.
            if (Persister.instance.memRTAStoredChange)
            {
                _openRTAOptionWasSelected = true;
                paramsChangedMessage.Show(JsonController.GetText(TextID.open_rta_parameters, "Saved RTA memories have changed!\n\nDo you wish to continue (doing so will overwrite stored memories)"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            } else
            {
                showRTAFileOpenDialog();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save_rta, "    Save RTA file")) //Save Realtime Analyzer button
        {            
            if (!String.IsNullOrEmpty(Persister.instance.currentRTAFileName))
            {
                Debug.Log("currentRTAFileName: " + Persister.instance.currentRTAFileName);

                if (Persister.instance.memRTAStoredChange)
                {
                    _saveRTAOptionWasSelected = true;
                    paramsChangedMessage.Show(JsonController.GetText(TextID.save_rta_parameters, "Saved RTA memories have changed!\n\nDo you wish to continue (doing so will overwrite current file)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                }
                else
                {
                    using (FileStream fs = new FileStream(Persister.instance.currentRTAFileName, FileMode.Create))
                    {
                        Persister.instance.writeRTAXMLFile(fs);
                    }
                }
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save_as_rta, "    Save as RTA file...")) //Save as Realtime Analyzer button
        {
            // Saving as RTA is allowed only when RTA memories have changed. The dialog opens at
            // once, and the flag set here is not read by the coroutine.
            if (Persister.instance.memRTAStoredChange)
            {
                _saveAsRTAOptionWasSelected = true;
                showRTAFileSaveDialog();
            } else
            {
                messageBox.Show(JsonController.GetText(TextID.no_mem_stored_parameters, "There is no memory stored!"), JsonController.GetText(TextID.ok, "Ok"), "");
            }
        }
    }

    private void showSiteFileSaveDialog()
    {
        // Limits the browser to the site-file extension. The filters are shared browser state, so
        // each dialog sets its own before opening.
        FileBrowser.SetFilters(true, new FileBrowser.Filter("WelneVan files", ".auc"));
        FileBrowser.SetDefaultFilter(".auc");

        StartCoroutine(showSiteFileSaveDialogCoroutine());
    }
    /// <summary>
    /// Waits for the save dialog. The suggested name is the product name with special characters
    /// removed, "--", then month, day and year joined without padding.
    /// </summary>
    IEnumerator showSiteFileSaveDialogCoroutine() {

        yield return FileBrowser.WaitForSaveDialog(FileBrowser.PickMode.Files, false, null, StaticVars.RemoveSpecialCharacters(Persister.instance.hardwareProduct) + "--" + DateTime.Today.Month.ToString() + DateTime.Today.Day.ToString() + DateTime.Today.Year.ToString(), JsonController.GetText(TextID.save_dialog_title, "Save WelneVan site file..."), "Save");

		if (FileBrowser.Success) {

            try {
                using (FileStream fs = new FileStream(FileBrowser.Result[0], FileMode.Create))
                {

                    Persister.instance.writeXMLFile(fs);

                    // The current file name is updated only after a successful write, so Save
                    // later targets this path.
                    Persister.instance.currentFileName = FileBrowser.Result[0];

                    // Set by the Open flow when changes had to be saved first. The open dialog
                    // follows the save.
                    if (_shouldOpenSiteFileOpenDialog)
                    {
                        _shouldOpenSiteFileOpenDialog = false;
                        showSiteFileOpenDialog();
                    }

                    updateSiteFileMenu();
                    Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
                }
            }
            catch (Exception e) {
                Debug.LogError("Exception saving file: " + e);
            }
		}		

        // Runs even when the dialog was cancelled or the write failed, so a New flow still resets
        // the session without a saved file.
        if (_shouldCreateNewFile)
        {
            _shouldCreateNewFile = false;
            createNewFile();
        }
    }

    private void showRTAFileSaveDialog()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("RTA files", ".rta"));
        FileBrowser.SetDefaultFilter(".rta");

        StartCoroutine(showRTAFileSaveDialogCoroutine());
    }
    /// <summary>
    /// RTA save: the path is recorded before the write, and the menu rebuild then offers "Save RTA
    /// file".
    /// </summary>
    IEnumerator showRTAFileSaveDialogCoroutine() {

        yield return FileBrowser.WaitForSaveDialog(FileBrowser.PickMode.Files, false, null, null, JsonController.GetText(TextID.save_rta_dialog_title, "Save RTA file..."), "Save");

        if (FileBrowser.Success) {
            
            try
            {
                using (FileStream fs = new FileStream(FileBrowser.Result[0], FileMode.Create))
                {
                    Persister.instance.currentRTAFileName = FileBrowser.Result[0];
                    Persister.instance.writeRTAXMLFile(fs);
                    updateSiteFileMenu();
                }
            }
            catch (Exception e) {
                Debug.LogError("Exception saving file: " + e);
            }
		}
    }

    private void showSiteFileOpenDialog()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("WelneVan files", ".auc"));
        FileBrowser.SetDefaultFilter(".auc");
        
        StartCoroutine(showSiteFileOpenDialogCoroutine());
    }
    /// <summary>
    /// Loads a site file into Persister. A failure leaves the current file name unchanged and shows
    /// the abort message.
    /// </summary>
    IEnumerator showSiteFileOpenDialogCoroutine() {

        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, JsonController.GetText(TextID.load_dialog_title, "Load WelneVan site file..."), "Select");

		if (FileBrowser.Success) {
        
            try {
                Debug.Log("Path to site file: " + FileBrowser.Result[0]);

                using (FileStream fs = new FileStream(FileBrowser.Result[0], FileMode.Open))
                {

                    Persister.instance.readXMLFile(fs);

                    Persister.instance.currentFileName = FileBrowser.Result[0];

                    updateSiteFileMenu();

                    // A freshly loaded file counts as unchanged, so later New/Open actions will
                    // not ask to save.
                    Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception loading site file: " + e);
                messageBox.setLeftBtnDelegate(null);
                messageBox.setRightBtnDelegate(null);
                messageBox.Show(JsonController.GetText(TextID.file_not_loaded_warning_3, "File loading aborted!"), JsonController.GetText(TextID.ok, "OK"), "");
            }
		}
    }

    private void showRTAFileOpenDialog()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("RTA files", ".rta"));
        FileBrowser.SetDefaultFilter(".rta");

        StartCoroutine(showRTAFileOpenDialogCoroutine());
    }
    /// <summary>
    /// Loads an RTA file. The dialog reuses the site-file load title.
    /// </summary>
    IEnumerator showRTAFileOpenDialogCoroutine() {
        
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, JsonController.GetText(TextID.load_dialog_title, "Load WelneVan site file..."), "Select");

		if (FileBrowser.Success) {
            
            try {
                Debug.Log("Path to RTA file: " + FileBrowser.Result[0]);
                
                using (FileStream fs = new FileStream(FileBrowser.Result[0], FileMode.Open))
                {
                    // Set before reading so RTABaseController clears its memory recall for the new
                    // data.
                    RTABaseController.clearMemoryRecall = true;
                    Persister.instance.readRTAXMLFile(fs);
                    Persister.instance.currentRTAFileName = FileBrowser.Result[0];
                    updateSiteFileMenu();
                }
            }
            catch (Exception e) {
                Debug.LogError("Exception loading RTA file: " + e);
            }
		}
    }

    /// <summary>
    /// Overwrites the current site file when there is one, then opens the deferred open dialog if
    /// requested. With no current file it falls back to the save dialog, whose coroutine handles
    /// both deferred flags.
    /// </summary>
    private void saveToFile()
    {
        if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
        {
            using (FileStream fs = new FileStream(Persister.instance.currentFileName, FileMode.Create))
            {
                Persister.instance.writeXMLFile(fs);

                if (_shouldOpenSiteFileOpenDialog)
                {
                    _shouldOpenSiteFileOpenDialog = false;
                    showSiteFileOpenDialog();
                }
            }
        }
        else
        {
            showSiteFileSaveDialog();
        }
    }

    /// <summary>
    /// Rewrites the current RTA file, or asks for a path when none is set.
    /// </summary>
    private void saveRTAToFile()
    {
        if (!String.IsNullOrEmpty(Persister.instance.currentRTAFileName))
        {
            using (FileStream fs = new FileStream(Persister.instance.currentRTAFileName, FileMode.Create))
            {
                Persister.instance.writeRTAXMLFile(fs);
            }
        }
        else
        {
            showRTAFileSaveDialog();
        }
    }

    /// <summary>
    /// Starts a fresh session: no current file, default memory names numbered from 1 (for example
    /// "Memory 1" to "Memory 4" for four slots), and changed flags cleared through
    /// resetDeviceSettings.
    /// </summary>
    private void createNewFile()
    {
        _newFileOptionWasSelected = false;
        Persister.instance.currentFileName = null;
        updateSiteFileMenu();

        if (Persister.instance.memoriesNames != null)
        {
            for (int i = 0; i < Persister.instance.memoriesNames.Length; i++)
            {
                Persister.instance.memoriesNames[i] = JsonController.GetText(TextID.memory_lowercase, "Memory") + " " + (i + 1).ToString();
            }

            MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
        }
        
        // Sends the factory-reset command when a reset is pending and hardware is online.
        // Otherwise the request stays pending for a later call.
        resetDeviceSettings();
    }
		
	/** METHOD Whenever hardware settings should be loaded with factory settings */
	private void resetHardwareSettingsAndCreateNewFile() {
        _mustResetHardwareSettings = true;
        _mustResetPIN = false;
        enquireParamsChanged();
    }

    /// <summary>
    /// Either change flag makes New ask about saving first. Without changes the new file is created
    /// immediately.
    /// </summary>
    private void enquireParamsChanged()
    {
        if (Persister.instance.memParamChanged || Persister.instance.globalParamChanged)
        {
            _newFileOptionWasSelected = true;
            paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
        }
        else
        {
            createNewFile();
        }
    }    
    
    /** METHOD Whenever Tools Dropdown option is changed */
    public void OnValueChangedToolsDropdown(Dropdown dropdown) {

        if (dropdown.captionText.text == JsonController.GetText(TextID.reset_hw_settings_menu, "Reset hardware settings...")) //Reset hardware settings button
        {
            // The PIN is required only when the form is free and hardware is online. Otherwise the
            // confirmation shows directly, and its Yes still resets the PIN.
            if ((pinForm.isOnScreen() == false) && (Persister.instance.hardwareIsAlive == true))
            {
                Debug.Log("Reset hardware settings >> Showing PIN form...");

                pinForm.setOKBtnDelegate(validatePINFormOKButtonResetHWSettings);
                pinForm.setCancelBtnDelegate(validatePINFormCancelButtonResetHWSettings);
                pinForm.setPromptText(JsonController.GetText(TextID.enter_pin, "Please enter PIN:"));
                pinForm.Show();
            }
            else
            {
                resetHWSettingsMessage.Show(JsonController.GetText(TextID.reset_hw_settings, "Are you sure you'd like to reset H/W to factory settings?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.change_pin_menu, "Change PIN...")) //Change PIN button
        {
			if ((pinForm.isOnScreen() == false) && (Persister.instance.hardwareIsAlive == true))
            {
                Debug.Log("Showing change PIN form...");

                // Asks the hardware for its PIN before prompting, since enterPINFormOKButton
                // compares the entry with Persister.hardwarePIN.
                CommManager.getPINFromHW();
                _timesPINEntered = 0;
                // Only the OK delegate is changed. Cancel keeps changePINFormCancelButton from
                // InitPanel or whatever an earlier flow left.
                pinForm.setOKBtnDelegate(enterPINFormOKButton);
                pinForm.setPromptText(JsonController.GetText(TextID.enter_current_pin, "Please enter current PIN:"));
                pinForm.Show();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.change_output_delay_menu, "Change output delay unit (in > cm > mS)")) //change Output Delay Unit
        {
            // Cycles the delay unit inches → centimeters → milliseconds → inches, then flags the
            // sliders to redraw in the new unit.
            if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches)
                CrossoverOutDelayModifier.delayUnit = CrossoverOutDelayModifier.DelayUnit.centimeters;
            else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
                CrossoverOutDelayModifier.delayUnit = CrossoverOutDelayModifier.DelayUnit.milliseconds;
            else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
                CrossoverOutDelayModifier.delayUnit = CrossoverOutDelayModifier.DelayUnit.inches;

            CrossoverOutDelayModifier.mustUpdateDelaySliders = true;
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.english, "    English")) //language english button
        {      
            ChangeLanguage.instance.ChangeSelectedLanguage("EN");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.chinese, "    Chinese")) //language chinese button
		{
            ChangeLanguage.instance.ChangeSelectedLanguage("CH");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.spanish, "    Spanish")) //language spanish button
        {
            ChangeLanguage.instance.ChangeSelectedLanguage("ES");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.enable_apf_settings, "Enable All Pass Filter Settings")) //enable AP filter setting
        {
            // Stores the all-pass setting, sends it to hardware and rebuilds the menu so the
            // opposite entry is offered.
            Persister.instance.isAPFSettingsEnable = true;
            CommManager.setAPFSettingsStatus(true);
            updateToolsMenu();
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.disable_apf_settings, "Disable All Pass Filter Settings")) //disable AP filter setting
        {
            Persister.instance.isAPFSettingsEnable = false;
            CommManager.setAPFSettingsStatus(false);
            updateToolsMenu();
        }              
        else if (dropdown.captionText.text == JsonController.GetText(TextID.update_device_firmware, "Update device's firmware...")) //update firmware button
        {
            // A firmware update needs hardware online and always starts by saving the settings to
            // a file, through autosaveSettingCoroutine.
            if (Persister.instance.hardwareIsAlive)
            {
                messageBox.setLeftBtnDelegate(autosaveSettingOKMessageBox);
                messageBox.setRightBtnDelegate(null);
                messageBox.Show(JsonController.GetText(TextID.autosave_file_settings, "For safety, before proceeding with the firmware update, the device parameters will be saved in an external file."), JsonController.GetText(TextID.ok, "OK"), "");
            }
            else
            {
                messageBox.setLeftBtnDelegate(null);
                messageBox.setRightBtnDelegate(null);
                messageBox.Show(JsonController.GetText(TextID.hardware_not_detected, "No hardware has been detected!"), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.update_BC127_firmware, "Update AC-BT24 firmware...")) //update BC127 firmware button
        {
            // The Bluetooth-module update needs that module to be reported as connected.
            if (Persister.instance.isBC127Connected)
            {
                showBC127BinaryOpenDialog();
            }
            else
            {
                messageBox.setLeftBtnDelegate(null);
                messageBox.setRightBtnDelegate(null);
                messageBox.Show(JsonController.GetText(TextID.hardware_not_detected, "No hardware has been detected!"), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }

    /// <summary>
    /// Next step after the firmware warning: set the site-file filter and run the autosave dialog.
    /// </summary>
    private void autosaveSettingOKMessageBox()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("WelneVan files", ".auc"));
        FileBrowser.SetDefaultFilter(".auc");

        StartCoroutine(autosaveSettingCoroutine());
    }
    /// <summary>
    /// Saves the settings to the chosen file, records its path and a 0 under the recall key in
    /// player prefs, then opens the firmware picker. A cancel or a failed write stops the update
    /// with an explanation.
    /// </summary>
    IEnumerator autosaveSettingCoroutine()
    {
        yield return FileBrowser.WaitForSaveDialog(FileBrowser.PickMode.Files, false, null, StaticVars.RemoveSpecialCharacters(Persister.instance.hardwareProduct) + "--" + DateTime.Today.Month.ToString() + DateTime.Today.Day.ToString() + DateTime.Today.Year.ToString(), JsonController.GetText(TextID.save_dialog_title, "Save WelneVan site file..."), "Save");

        if (FileBrowser.Success)
        {
            try
            {
                using (FileStream fs = new FileStream(FileBrowser.Result[0], FileMode.Create))
                {
                    
                    Persister.instance.writeXMLFile(fs);

                    Persister.instance.currentFileName = FileBrowser.Result[0];
                    PlayerPrefs.SetInt("recallSiteFileSavedBeforeFWupdate", 0);
                    PlayerPrefs.SetString("SiteFileSavedBeforeFWupdate", Persister.instance.currentFileName);
                    PlayerPrefs.Save();
                    
                    Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
                }

                // Inside the try, so the firmware picker opens only after the settings file was
                // written without error.
                showFWBinaryOpenDialog();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception saving file: " + e);
                messageBox.setLeftBtnDelegate(null);
                messageBox.setRightBtnDelegate(null);
                messageBox.Show(JsonController.GetText(TextID.autosave_file_settings_error, "The firmware update process can't continue without first saving settings."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
        else
        {
            messageBox.setLeftBtnDelegate(null);
            messageBox.setRightBtnDelegate(null);
            messageBox.Show(JsonController.GetText(TextID.autosave_file_settings_error, "The firmware update process can't continue without first saving settings."), JsonController.GetText(TextID.ok, "OK"), "");
        }
    }

    private void showFWBinaryOpenDialog()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("Firmware binary", ".bin"));
        FileBrowser.SetDefaultFilter(".bin");

        StartCoroutine(showFWBinaryOpenDialogCoroutine());
    }
    /// <summary>
    /// Takes the device identifier as the part of the file name before the first underscore and
    /// asks the user to confirm it. For example "X100_v2.bin" shows "X100".
    /// </summary>
    IEnumerator showFWBinaryOpenDialogCoroutine() {

        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, JsonController.GetText(TextID.open_firmware_binary, "Open firmware binary..."), "Select");
        
        if (FileBrowser.Success) {
            
            binaryPaths = FileBrowser.Result;
            var splitName = binaryPaths[0].Split(new string[] { "\\", "/" }, StringSplitOptions.None);
            var devicePID = splitName[splitName.Length - 1].Split(new string[] { "_" }, StringSplitOptions.None)[0];

            messageBox.setLeftBtnDelegate(null);
            messageBox.setRightBtnDelegate(updateFirmwareYesMessageBox);
            messageBox.Show(JsonController.GetText(TextID.firmware_autoupdate_confirmation, "Selecting the wrong hardware can lead to unexpected and dangerous results such as the unit getting bricked.") + "\n\n" + JsonController.GetText(TextID.model_selected, "Please confirm the hardware model that's been selected is correct: ") + devicePID, JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
        }
    }

    /// <summary>
    /// Opens the binary read-only to check that it can be read, then hands the path to
    /// FWBinaryManager and sets its first update state. The update itself runs from there.
    /// </summary>
    private void updateFirmwareYesMessageBox()
    {
        try
        {
            Debug.Log("showFWBinaryOpenDialog() >> path: " + binaryPaths[0]);

            using (FileStream fs = new FileStream(binaryPaths[0], FileMode.Open, FileAccess.Read))
            {
                FWBinaryManager.firmwarePath = binaryPaths[0];
                FWBinaryManager.state = FWBinaryManager.UpdateState.sendUpdateCmd;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception loading file: " + e);
        }
    }

    private void showBC127BinaryOpenDialog()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("Firmware files", ".dfu"));
        FileBrowser.SetDefaultFilter(".dfu");
        StartCoroutine(showBC127BinaryOpenDialogCoroutine());
    }
    /// <summary>
    /// Compares three versions: the number in the chosen file name, the one the app expects and the
    /// one installed. The update is offered only when the file matches the expected version and
    /// differs from the installed one.
    /// </summary>
    IEnumerator showBC127BinaryOpenDialogCoroutine()
    {
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, JsonController.GetText(TextID.open_firmware_binary, "Open DFU file..."), "Select");

        if (FileBrowser.Success)
        {
            //check BC127 firmware version
            var pathParts = FileBrowser.Result[0].Split(new string[] { "\\" }, StringSplitOptions.None);
            // The path is split on backslashes only, and the file name's last underscore-separated
            // part holds the version.
            var fileNameWording = pathParts[pathParts.Length - 1].Split(new string[] { "_" }, StringSplitOptions.None);
            var fileNameNumber = fileNameWording[fileNameWording.Length - 1];
            int firmwareVersionNumberFromFile;
            // Drops the first character and the trailing extension, then the dots. "v7.3.dfu"
            // gives "73". A part under 4 characters, or one that does not parse, leaves 0.
            Int32.TryParse(fileNameNumber.Length < 4 ? "" : fileNameNumber.Substring(1, fileNameNumber.Length-4).Replace(".",""), out firmwareVersionNumberFromFile);

            // A version string such as "v7.3" becomes 73 by dropping the first character and the
            // dots. Int32.Parse throws if the result is not numeric.
            var BC127installedRev = Persister.instance.BC127FWVersion.Substring(1, Persister.instance.BC127FWVersion.Length-1).Replace(".","");
            var BC127firmwareRev = Int32.Parse(BC127installedRev);

            // The expected version is normalized the same way, so the three numbers are
            // comparable.
            var expectedRev = Persister.instance.BC127firmwareVersionFromFile.Substring(1, Persister.instance.BC127firmwareVersionFromFile.Length - 1).Replace(".", "");
            var firmwareRev = Int32.Parse(expectedRev);

            if (firmwareRev == firmwareVersionNumberFromFile)
            {
                if (firmwareVersionNumberFromFile != BC127firmwareRev)
                {
                    // The chosen path is kept in Persister for updateBC127YesMessageBox to read
                    // after the Yes answer.
                    Persister.instance.BC127FWFilePath = FileBrowser.Result[0];
                    messageBox.setLeftBtnDelegate(null);
                    messageBox.setRightBtnDelegate(updateBC127YesMessageBox);
                    messageBox.Show(JsonController.GetText(TextID.BC127_update_confirmation, "Do you want to update the bluetooth device (AC-BT24) firmware?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                }
                else                    
                {
                    messageBox.Show(JsonController.GetText(TextID.BC127_same_version_detected, "The firmware version of the selected file is the same as the one already installed."), JsonController.GetText(TextID.ok, "OK"), "");
                    messageBox.setLeftBtnDelegate(null);
                }
            }
            else
            {
                messageBox.Show(JsonController.GetText(TextID.BC127_different_version_detected, "AC-BT24 update can't continue.\nThe firmware version of the selected file doesn't match the one expected by the app."), JsonController.GetText(TextID.ok, "OK"), "");
                messageBox.setLeftBtnDelegate(null);
            }
        }
    }

    /// <summary>
    /// Yes on the Bluetooth-firmware prompt: checks that the file can be opened, then gives
    /// BC127UpdaterManager the path and its starting state.
    /// </summary>
    private void updateBC127YesMessageBox()
    {
        try
        {
            Debug.Log("showDFUFileOpenDialog() >> path: " + Persister.instance.BC127FWFilePath);

            using (FileStream fs = new FileStream(Persister.instance.BC127FWFilePath, FileMode.Open, FileAccess.Read))
            {
                BC127UpdaterManager.dfuPath = Persister.instance.BC127FWFilePath;
                BC127UpdaterManager.state = BC127UpdaterManager.UpdateState.pingDevice;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception loading dfu file: " + e);
        }
    }

    /// <summary>
    /// Rebuilds the tools menu. The all-pass entry shows the opposite of the current setting, and
    /// the Bluetooth-firmware entry is listed only while isADSMaestroHWOnline is false.
    /// </summary>
    public void updateToolsMenu()
    {
        List<string> toolsMenu = new List<string>();
        // The dropdown is cleared first so repeated rebuilds do not stack duplicate options.
        ToolsDropdown.ClearOptions();

        toolsMenu.Add(JsonController.GetText(TextID.reset_hw_settings_menu, "Reset hardware settings..."));
        toolsMenu.Add(JsonController.GetText(TextID.change_pin_menu, "Change PIN..."));

        toolsMenu.Add(JsonController.GetText(TextID.language, "Language..."));
        toolsMenu.Add(JsonController.GetText(TextID.english, "    English"));
        toolsMenu.Add(JsonController.GetText(TextID.chinese, "    Chinese"));
        toolsMenu.Add(JsonController.GetText(TextID.spanish, "    Spanish"));

        toolsMenu.Add(JsonController.GetText(TextID.change_output_delay_menu, "Change output delay unit (in > cm > mS)"));

        if (!(Persister.instance.isAPFSettingsEnable))
            toolsMenu.Add(JsonController.GetText(TextID.enable_apf_settings, "Enable All Pass Filter Settings"));
        else
            toolsMenu.Add(JsonController.GetText(TextID.disable_apf_settings, "Disable All Pass Filter Settings"));

        toolsMenu.Add(JsonController.GetText(TextID.update_device_firmware, "Update device's firmware..."));
        if (!(Persister.instance.isADSMaestroHWOnline))
            toolsMenu.Add(JsonController.GetText(TextID.update_BC127_firmware, "Update AC-BT24 firmware..."));

        ToolsDropdown.AddOptions(toolsMenu);
    }

    /** METHOD Whenever Help & About Dropdown option is changed */
    public void OnValueChangeHelpDropdown(Dropdown dropdown)
    {        
        // Each entry except About opens an external web page in the default browser. About shows
        // the in-app panel.
        if (dropdown.captionText.text == JsonController.GetText(TextID.help, "Help")) //help button
        {
            Application.OpenURL("http://www.brightsound.example/downloads/car/current/dm-series/dm-series-manual.pdf");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.videos, "Videos")) //videos button
        {
            Application.OpenURL("https://www.youtube.com/user/BrightsoundCar/");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.privacy_policy, "Privacy policy")) //privacy_policy button
        {
            Application.OpenURL("https://www.brightsound.example/terms-and-privacy/");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.about, "About")) //about button
        {
            aboutMenu.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Removes every listener from the four dropdowns, including the ProductDropdown listener added
    /// in InitPanel.
    /// </summary>
    private void Destroy()
    {
        ProductDropdown.onValueChanged.RemoveAllListeners();
        SiteFileDropdown.onValueChanged.RemoveAllListeners();
        ToolsDropdown.onValueChanged.RemoveAllListeners();
        HelpDropdown.onValueChanged.RemoveAllListeners();
    }

    /**
	 * METHOD Clears the changed-parameter flags and, if a hardware reset was requested and the hardware is online,
	 * shows a wait message and sends the factory reset command to the hardware.
	 */
    private void resetDeviceSettings() {

        // Clears both change flags first, so the new session never triggers a save prompt.
        Persister.instance.memParamChanged = Persister.instance.globalParamChanged = false;

        if ((_mustResetHardwareSettings == true) && (Persister.instance.hardwareIsAlive == true))
        {
            // The wait message has no buttons. The call on MemoriesModifier uses different
            // arguments than yesBtnResetHWSettingsMsg.
            pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
            MemoriesModifier.avoid_memParamChanged_SetTrue(1, false);

            sendResetHWSettings(_mustResetPIN);
            // Cleared only after sending, so the reset request stays pending while hardware is
            // offline.
            _mustResetHardwareSettings = false;
        }
    }

    /// <summary>
    /// Sends a two-byte reset command. The second byte is 1 when the PIN should be reset too (the
    /// cached PIN becomes "1234") and 0 otherwise.
    /// </summary>
    private void sendResetHWSettings(bool mustResetPIN)
    {
        if (mustResetPIN)
        {
            Persister.instance.hardwarePIN = "1234";
        }

        CommManager.sendDataToHardware(new byte[2] { StaticVars.CMD_APP_RESET_HW_SETTINGS, (byte)Convert.ToInt32(mustResetPIN) });
    }

    private void setAutoconnectcAudioStreamer(bool value)
    {
        // Two-byte command: the autoconnect command code, then 1 for on or 0 for off.
        CommManager.sendDataToHardware(new byte[2] { StaticVars.CMD_APP_SET_AUTOCONNECT, Convert.ToByte(value) });
    }

    private void sendPINToHardware(byte[] PIN)
    {
        // Fixed 25-byte frame: the command code, then the PIN bytes zero-padded up to
        // cMaxPINLength. Any longer PIN is cut to that length.
        byte[] tempByteArr = new byte[25];
        tempByteArr[0] = StaticVars.CMD_APP_SET_PIN;

        for (int i = 0; i < StaticVars.cMaxPINLength; i++)
        {
            if (i < PIN.Length)
                tempByteArr[i + 1] = PIN[i];
            else
                tempByteArr[i + 1] = 0;
        }

        CommManager.sendDataToHardware(tempByteArr, true);
    }

    private void sendBluetoothDeviceNameToHardware(byte[] bluetoothDeviceName)
    {
        // Fixed 8-byte frame: the command code, then the name bytes zero-padded up to
        // cMaxBluetoothNameLength. For example "CAR" becomes the code followed by
        // 'C','A','R',0,0,0,0 when that limit is 7.
        byte[] tempByteArr = new byte[8];
        tempByteArr[0] = StaticVars.CMD_APP_SET_BT_MODULE_NAME;

        for (int i = 0; i < StaticVars.cMaxBluetoothNameLength; i++)
        {
            if (i < bluetoothDeviceName.Length)
                tempByteArr[i + 1] = bluetoothDeviceName[i];
            else
                tempByteArr[i + 1] = 0;
        }

        CommManager.sendDataToHardware(tempByteArr, true);
    }
}
