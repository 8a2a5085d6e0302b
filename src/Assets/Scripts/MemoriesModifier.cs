/*
 * Runs four preset ("memory") buttons, their editable name fields and two confirmation dialogs,
 * and copies device parameters to and from a static list of Memory snapshots. How long a button is
 * held decides the action. Holding it past 2 seconds asks to overwrite that memory with the
 * current settings. A shorter press selects and recalls the memory, asking first to discard
 * changes when Persister.instance.memParamChanged is set. Each frame Update also follows preset
 * numbers reported by the hardware (unless a countdown started by a local selection is still
 * running) and refreshes the name labels on request. Static helpers build the command byte arrays
 * passed to CommManager.sendDataToHardware and arm CommManager.updateInProgress and
 * BaseChannelModifier.updateInProgress for a given time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class MemoriesModifier : MonoBehaviour
{
    /// <summary>
    /// updateMemorySelection tints the selected memory's button UI_GRAY and the other three
    /// UI_DARK.
    /// </summary>
    public Button memory1Btn;
    public Button memory2Btn;
    public Button memory3Btn;
    public Button memory4Btn;

    /// <summary>
    /// Each name field stays blank while its Text label shows the stored name; a double click hides
    /// the label and activates the field in its place.
    /// </summary>
    public InputField inputField_mem1;
    public InputField inputField_mem2;
    public InputField inputField_mem3;
    public InputField inputField_mem4;

    /// <summary>
    /// These labels show Persister.instance.memoriesNames and are hidden while their input field is
    /// being edited.
    /// </summary>
    public Text textMem1;
    public Text textMem2;
    public Text textMem3;
    public Text textMem4;

    /// <summary>
    /// Start instantiates this prefab twice: one box for the overwrite prompt and one for the
    /// discard-changes prompt.
    /// </summary>
    public MessageBox messageBoxPrefab;
    private MessageBox overwriteMemMessageBox;
    private MessageBox paramChangedMessageBox;

    /// <summary>
    /// Holds the 0–3 index of the memory button currently held, or -1 when none. OnPointerDown sets
    /// it and Update reads it every frame.
    /// </summary>
    private int cursorIsOnMemBtn = -1;
    /// <summary>
    /// Keeps the target memory while the discard prompt is open, because OnPointerUp resets
    /// cursorIsOnMemBtn to -1 at that point. yesBtnParamChangedCallback reads it back.
    /// </summary>
    private int cursorWasOnMemBtn = -1;
    [HideInInspector]
    public static int currentPreset = 0;
    /// <summary>
    /// When raised, the next Update copies Persister.instance.memoriesNames into the labels and
    /// then clears it.
    /// </summary>
    public static bool mustUpdateMemoriesNamesTextBoxes = false;
    [HideInInspector]
    public float doubleClickThreshold = 0.2f;
    /// <summary>
    /// Starts at -1, so the first click is always more than the threshold away from it and never
    /// counts as a double click.
    /// </summary>
    private float lastClickTime = -1;
    /// <summary>
    /// Holds the link flags in effect now. storePreset copies them into a memory, and recallPreset
    /// overwrites them from one.
    /// </summary>
    public static ChLinking currentChLinking;

    [HideInInspector]
    public static List<Memory> memories = new List<Memory>();

    [HideInInspector]
    public static float ignorePresetFromHWTimeOut = -1;

    /// <summary>
    /// OnPointerDown stamps startTime. Update recomputes elapsedTime every frame as the time since
    /// that press, and OnPointerUp reuses it as the hold duration.
    /// </summary>
    private float startTime;
    private float elapsedTime;

    // Use this for initialization
    void Start()
    {
        // This is a fresh link state; recallPreset later replaces its flags from a stored memory.
        currentChLinking = new ChLinking();

        // Memory 1 starts highlighted, which matches currentPreset's initial value of 0.
        memory1Btn.image.color = StaticVars.UI_GRAY;
        memory2Btn.image.color = StaticVars.UI_DARK;
        memory3Btn.image.color = StaticVars.UI_DARK;
        memory4Btn.image.color = StaticVars.UI_DARK;

        // Two separate boxes let each prompt keep its own button delegates.
        overwriteMemMessageBox = (MessageBox)Instantiate(messageBoxPrefab);
        paramChangedMessageBox = (MessageBox)Instantiate(messageBoxPrefab);

        // Parenting with worldPositionStays false keeps each box's local layout under the root
        // transform.
        overwriteMemMessageBox.gameObject.transform.SetParent(transform.root, false);
        paramChangedMessageBox.gameObject.transform.SetParent(transform.root, false);

        // On the overwrite box, the left button declines and the right button overwrites.
        overwriteMemMessageBox.setLeftBtnDelegate(noBtnOverwriteMemCallback);
        overwriteMemMessageBox.setRightBtnDelegate(yesBtnOverwriteMemCallback);

        // The discard box swaps the roles: left is yes (discard and recall), right is no. This
        // matches the order of button texts OnPointerUp passes to Show.
        paramChangedMessageBox.setRightBtnDelegate(noBtnParamChangedCallback);
        paramChangedMessageBox.setLeftBtnDelegate(yesBtnParamChangedCallback);

        //**EDIT OF PRESET NAMES
        inputField_mem1.onEndEdit.AddListener(delegate { OnEndEditMemoryInputField(inputField_mem1, 0); });
        // Each listener passes its own field and its zero-based memory index, so one handler
        // serves all four fields.
        inputField_mem2.onEndEdit.AddListener(delegate { OnEndEditMemoryInputField(inputField_mem2, 1); });
        inputField_mem3.onEndEdit.AddListener(delegate { OnEndEditMemoryInputField(inputField_mem3, 2); });
        inputField_mem4.onEndEdit.AddListener(delegate { OnEndEditMemoryInputField(inputField_mem4, 3); });
    }

    void Update()
    {
        // The Count == 0 check makes this fill run only once, and only after Persister.instance
        // exists.
        if (Persister.instance != null)
        {
            if (memories.Count == 0)
            {
                for (int i = 0; i < Memory.cMaxMemoryPresets; i++)
                {
                    Memory memory = new Memory();
                    memory.init();
                    memories.Add(memory);
                }
            }
        }

        elapsedTime = Time.time - startTime;
        // This is the long-press case. While the button stays held past 2 seconds, this branch
        // runs every frame and calls Show each time.
        if (elapsedTime > 2f && cursorIsOnMemBtn >= 0 &&
            Input.GetMouseButton(0))
        {
            overwriteMemMessageBox.Show(JsonController.GetText(TextID.override_memory, "Are you sure you wish to overwrite memory location ") + (cursorIsOnMemBtn + 1) + "?", JsonController.GetText(TextID.not_override, "No, do not overwrite"), JsonController.GetText(TextID.yes_override, "Yes, overwrite settings"));
        }
        else if (!Input.GetMouseButton(0) && cursorIsOnMemBtn >= 0)
        {
            OnPointerUp(cursorIsOnMemBtn);
        }

        /////////// Received new preset (H/W)
        if (Persister.instance != null)
        {
            // Hardware preset reports are followed only while the hardware is alive and no loaded
            // file is being sent.
            if (Persister.instance.hardwareIsAlive && !Persister.instance.sendingLoadedFileToHW)
            {
                // A different presetFromHW is adopted only when the countdown is negative. While
                // the countdown runs, the else-if branch decrements it instead.
                if (Persister.instance.presetFromHW != currentPreset && ignorePresetFromHWTimeOut < 0)
                {
                    Debug.Log("Updating preset received from ACR-3!");
                    // Arms the update-in-progress state for at least 2 seconds with its message
                    // before the recall changes parameters.
                    avoid_memParamChanged_SetTrue(2, true);
                    Debug.Log("New preset received from H/W: " + Persister.instance.presetFromHW + ", current preset was: " + currentPreset);
                    currentPreset = Persister.instance.presetFromHW;
                    // A value at or above cMaxNumPresets is still stored in currentPreset, but it
                    // is neither recalled nor highlighted.
                    if (currentPreset < StaticVars.cMaxNumPresets)
                    {
                        recallPreset(currentPreset);
                        ViewSelectorPanel.mustUpdateSelectedDevice = true;
                        updateMemorySelection(currentPreset);
                    }
                }
                else if (ignorePresetFromHWTimeOut >= 0)
                {
                    ignorePresetFromHWTimeOut -= Time.deltaTime;
                }
            }
        }

        // if custom labels have been updated
        if (mustUpdateMemoriesNamesTextBoxes)
        {
            // A field whose text differs from the stored name is cleared and its label shown
            // again; after that, all four labels take the stored names. This needs
            // Persister.instance and at least four entries in memoriesNames.
            if (inputField_mem1.text != Persister.instance.memoriesNames[0])
            {
                inputField_mem1.text = "";
                textMem1.gameObject.SetActive(true);
            }
            if (inputField_mem2.text != Persister.instance.memoriesNames[1])
            {
                inputField_mem2.text = "";
                textMem2.gameObject.SetActive(true);
            }
            if (inputField_mem3.text != Persister.instance.memoriesNames[2])
            {
                inputField_mem3.text = "";
                textMem3.gameObject.SetActive(true);
            }
            if (inputField_mem4.text != Persister.instance.memoriesNames[3])
            {
                inputField_mem4.text = "";
                textMem4.gameObject.SetActive(true);
            }

            textMem1.text = Persister.instance.memoriesNames[0];
            textMem2.text = Persister.instance.memoriesNames[1];
            textMem3.text = Persister.instance.memoriesNames[2];
            textMem4.text = Persister.instance.memoriesNames[3];
            mustUpdateMemoriesNamesTextBoxes = false;
        }
    }

    /// <summary>
    /// The timeout is only ever lengthened, never shortened. With 2.5 pending, a call with 1 keeps
    /// 2.5, while a call with 3 raises it to 3. showMessage is overwritten on every call, and
    /// nothing happens while the hardware is not alive.
    /// </summary>
    public static void avoid_memParamChanged_SetTrue(float forHowLong, bool showMessage = false)
    {
        if (Persister.instance.hardwareIsAlive)
        {
            if (CommManager.updateInProgress.timeout < forHowLong)
            {
                CommManager.updateInProgress.timeout = forHowLong;
            }
            CommManager.updateInProgress.showMessage = showMessage;

            BaseChannelModifier.updateInProgress = true;
        }
    }

    //*** Memory/Preset selection

    public void clickOnTextBox(int memoryIndex)
    {
        // Shares lastClickTime with OnPointerClick, so a click on the label and a click on the
        // button can pair into one double click.
        enableMemoryInputField(memoryIndex);
    }

    private void OnEndEditMemoryInputField(InputField memNameField, int memoryIndex)
    {
        // Empty text only brings the label back and leaves the stored name unchanged.
        if (memNameField.text == "")
        {
            if (memoryIndex == 0)
            {
                textMem1.gameObject.SetActive(true);
            }
            else if (memoryIndex == 1)
            {
                textMem2.gameObject.SetActive(true);
            }
            else if (memoryIndex == 2)
            {
                textMem3.gameObject.SetActive(true);
            }
            else if (memoryIndex == 3)
            {
                textMem4.gameObject.SetActive(true);
            }
        }
        else
        {
            // Non-empty text is stored in Persister, shown on the label, flagged through
            // globalParamChanged and sent to the hardware under this memory's index.
            Persister.instance.memoriesNames[memoryIndex] = memNameField.text;

            if (memoryIndex == 0)
            {
                textMem1.text = memNameField.text;
            }
            else if (memoryIndex == 1)
            {
                textMem2.text = memNameField.text;
            }
            else if (memoryIndex == 2)
            {
                textMem3.text = memNameField.text;
            }
            else if (memoryIndex == 3)
            {
                textMem4.text = memNameField.text;
            }

            Persister.instance.globalParamChanged = true;
            sendPresetNameToMCU(memNameField.text, (byte)memoryIndex);
        }
    }

    public void OnPointerClick(int memNumber)
    {
        enableMemoryInputField(memNumber);
    }

    public void OnPointerUp(int memNumber)
    {
        // This is the short-press case (under 2 seconds) with unsaved changes. It opens the
        // discard prompt and moves the index into cursorWasOnMemBtn. Clearing cursorIsOnMemBtn
        // stops Update from calling this method again on later frames.
        if (elapsedTime < 2 && Persister.instance.memParamChanged)
        {
            paramChangedMessageBox.Show(
                    JsonController.GetText(TextID.discard_changes, "Current changes will be discarded.\n\nWould you like to continue?"),
                    JsonController.GetText(TextID.yes_discard, "Yes, discard my settings"),
                    JsonController.GetText(TextID.not_discard, "No, do not continue"));
            cursorIsOnMemBtn = -1;
            cursorWasOnMemBtn = memNumber;
        }
        else if (elapsedTime < 2)
        {
            // Pressing the already selected memory only clears the tracking indexes and recalls
            // nothing.
            if (currentPreset != cursorIsOnMemBtn)
            {
                Debug.Log("Setting ignorePresetFromHWTimeOut...");
                // During this countdown Update will not adopt presetFromHW, so a report that still
                // carries the old number cannot undo the new selection.
                ignorePresetFromHWTimeOut = 6; //number of seconds to ignore what comes in for preset from handler.
                // updateMemorySelection sets currentPreset, and recallPreset reads it on the next
                // line, so these two calls must stay in this order.
                updateMemorySelection(cursorIsOnMemBtn);
                recallPreset(currentPreset);
                ViewSelectorPanel.mustUpdateSelectedDevice = true;
                if (Persister.instance.hardwareIsAlive)
                {
                    avoid_memParamChanged_SetTrue(3, true);
                    // The third command byte is the negated interface-enable flag, which tells the
                    // hardware whether to recall the preset itself.
                    sendPresetNumberToHW((byte)currentPreset, !Persister.instance.isADSMaestroInterfaceEnable);
                    Debug.Log("Sending preset nbr: " + currentPreset);
                }
                cursorIsOnMemBtn = cursorWasOnMemBtn = -1;
                Persister.instance.memParamChanged = false;
            }
            else
            {
                cursorIsOnMemBtn = cursorWasOnMemBtn = -1;
            }
        }
    }

    /// <summary>
    /// Stamps the press time and records the held button; Update then measures the hold from these
    /// two values.
    /// </summary>
    public virtual void OnPointerDown(int memNumber)
    {
        startTime = Time.time;
        cursorIsOnMemBtn = memNumber;
    }

    private void enableMemoryInputField(int memoryIndex)
    {
        // Example: clicks at 10.00 and 10.15 give a gap of 0.15, which is under 0.2, so the label
        // hides and the field activates. lastClickTime is updated on every call, so a third click
        // at 10.30 would also count as a double click.
        if (Time.time - lastClickTime < doubleClickThreshold)
        {
            if (memoryIndex == 0)
            {
                textMem1.gameObject.SetActive(false);
                inputField_mem1.ActivateInputField();
            }
            else if (memoryIndex == 1)
            {
                textMem2.gameObject.SetActive(false);
                inputField_mem2.ActivateInputField();
            }
            else if (memoryIndex == 2)
            {
                textMem3.gameObject.SetActive(false);
                inputField_mem3.ActivateInputField();
            }
            else if (memoryIndex == 3)
            {
                textMem4.gameObject.SetActive(false);
                inputField_mem4.ActivateInputField();
            }
        }
        lastClickTime = Time.time;
    }

    private void updateMemorySelection(int memoryIdx)
    {
        // An index outside 0–3 changes no colours but still becomes currentPreset.
        if (memoryIdx == 0)
        {
            memory1Btn.image.color = StaticVars.UI_GRAY;
            memory2Btn.image.color = StaticVars.UI_DARK;
            memory3Btn.image.color = StaticVars.UI_DARK;
            memory4Btn.image.color = StaticVars.UI_DARK;
        }
        else if (memoryIdx == 1)
        {
            memory1Btn.image.color = StaticVars.UI_DARK;
            memory2Btn.image.color = StaticVars.UI_GRAY;
            memory3Btn.image.color = StaticVars.UI_DARK;
            memory4Btn.image.color = StaticVars.UI_DARK;
        }
        else if (memoryIdx == 2)
        {
            memory1Btn.image.color = StaticVars.UI_DARK;
            memory2Btn.image.color = StaticVars.UI_DARK;
            memory3Btn.image.color = StaticVars.UI_GRAY;
            memory4Btn.image.color = StaticVars.UI_DARK;
        }
        else if (memoryIdx == 3)
        {
            memory1Btn.image.color = StaticVars.UI_DARK;
            memory2Btn.image.color = StaticVars.UI_DARK;
            memory3Btn.image.color = StaticVars.UI_DARK;
            memory4Btn.image.color = StaticVars.UI_GRAY;
        }
        currentPreset = memoryIdx;
    }

    private void yesBtnOverwriteMemCallback()
    {
        // cursorIsOnMemBtn still holds the long-pressed index, because OnPointerUp leaves it alone
        // after a long press. The memory is saved locally first, then highlighted (which sets
        // currentPreset), then written to the hardware.
        storePreset(cursorIsOnMemBtn);
        updateMemorySelection(cursorIsOnMemBtn);
        storePresetInHardware((byte)cursorIsOnMemBtn);
        cursorIsOnMemBtn = -1;
        Persister.instance.memParamChanged = false;
    }

    public static void storePresetInHardware(byte memory)
    {
        // Sends three commands in order: store the current parameters into this memory, store all
        // presets to EEPROM, then select the memory with the recall byte 0 so the device keeps its
        // current parameters.
        if (Persister.instance.hardwareIsAlive)
        {
            avoid_memParamChanged_SetTrue(2.5f, true);
            sendStoreCurrentParamsIntoMemoryToHW(memory);
            sendStoreAllPresetsToHW();
            sendPresetNumberToHW(memory, false);
        }
    }

    private void noBtnOverwriteMemCallback()
    {
        // Declining the overwrite clears both indexes, so Update stops treating the button as
        // held.
        cursorWasOnMemBtn = cursorIsOnMemBtn = -1;
    }

    private void yesBtnParamChangedCallback()
    {
        // The target comes from cursorWasOnMemBtn, which was saved when the prompt opened. It is
        // highlighted and recalled locally before the hardware is told.
        updateMemorySelection(cursorWasOnMemBtn);
        recallPreset(cursorWasOnMemBtn);
        if (Persister.instance.hardwareIsAlive)
        {
            avoid_memParamChanged_SetTrue(1, true);
            Debug.Log("Setting ignorePresetFromHWTimeOut...");
            // Starts the same six-second ignore window as a direct short press, so a hardware echo
            // of the previous preset is not adopted.
            ignorePresetFromHWTimeOut = 6; //number of seconds to ignore what comes in for preset from handler.
            sendPresetNumberToHW((byte)cursorWasOnMemBtn, !Persister.instance.isADSMaestroInterfaceEnable);
        }
        ViewSelectorPanel.mustUpdateSelectedDevice = true;
        cursorWasOnMemBtn = -1;
        Persister.instance.memParamChanged = false;
    }

    private void noBtnParamChangedCallback()
    {
        // Declining the discard clears both indexes and keeps the current unsaved parameters.
        cursorWasOnMemBtn = cursorIsOnMemBtn = -1;
    }

    /// <summary>
    /// Copies the current device into memories[presetIdx] field by field. Channels are matched by
    /// position, so the memory needs at least as many channel entries as the device. Array values
    /// are copied element by element up to the StaticVars band counts.
    /// </summary>
    public static void storePreset(int presetIdx)
    {
        Device currentDevice = Persister.instance.currentDevice;
        int i = 0;
        foreach (InputChannel inputChannel in currentDevice.inputChannels)
        {
            memories[presetIdx].inputChannelMemories[i].inputGain = inputChannel.inputGain;
            memories[presetIdx].inputChannelMemories[i].left180DegOn = inputChannel.left180DegOn;
            memories[presetIdx].inputChannelMemories[i].right180DegOn = inputChannel.right180DegOn;
            memories[presetIdx].inputChannelMemories[i].mono180degOn = inputChannel.mono180degOn;
            memories[presetIdx].inputChannelMemories[i].leftDelay = inputChannel.leftDelay;
            memories[presetIdx].inputChannelMemories[i].rightDelay = inputChannel.rightDelay;
            memories[presetIdx].inputChannelMemories[i].monoDelay = inputChannel.monoDelay;
            memories[presetIdx].inputChannelMemories[i].muteOn = inputChannel.muteOn;
            memories[presetIdx].inputChannelMemories[i].chName = inputChannel.chName;
            i++;
        }

        int j = 0;
        foreach (OutputChannel outputChannel in currentDevice.outputChannels)
        {
            memories[presetIdx].outputChannelMemories[j].levelLeft = outputChannel.levelLeft;
            memories[presetIdx].outputChannelMemories[j].levelRight = outputChannel.levelRight;
            memories[presetIdx].outputChannelMemories[j].monoOn = outputChannel.monoOn;
            memories[presetIdx].outputChannelMemories[j].muteOnLeft = outputChannel.muteOnLeft;
            memories[presetIdx].outputChannelMemories[j].muteOnRight = outputChannel.muteOnRight;
            memories[presetIdx].outputChannelMemories[j]._180degOnLeft = outputChannel._180degOnLeft;
            memories[presetIdx].outputChannelMemories[j]._180degOnRight = outputChannel._180degOnRight;
            memories[presetIdx].outputChannelMemories[j].accubassBypassOn = outputChannel.accubassBypassOn;
            memories[presetIdx].outputChannelMemories[j].ACR3LevelOn = outputChannel.ACR3LevelOn;
            memories[presetIdx].outputChannelMemories[j].inputSummingChannels = outputChannel.inputSummingChannels;
            memories[presetIdx].outputChannelMemories[j].accubassLevel = outputChannel.accubassLevel;
            memories[presetIdx].outputChannelMemories[j].accubassThres = outputChannel.accubassThres;
            memories[presetIdx].outputChannelMemories[j].xoverHighFreq = outputChannel.xoverHighFreq;
            memories[presetIdx].outputChannelMemories[j].xoverLowFreq = outputChannel.xoverLowFreq;
            memories[presetIdx].outputChannelMemories[j].xoverHighSlope = outputChannel.xoverHighSlope;
            memories[presetIdx].outputChannelMemories[j].xoverLowSlope = outputChannel.xoverLowSlope;
            memories[presetIdx].outputChannelMemories[j].leftDelay = outputChannel.leftDelay;
            memories[presetIdx].outputChannelMemories[j].rightDelay = outputChannel.rightDelay;
            memories[presetIdx].outputChannelMemories[j].monoDelay = outputChannel.monoDelay;
            memories[presetIdx].outputChannelMemories[j].EQBypass = outputChannel.EQBypass;
            memories[presetIdx].outputChannelMemories[j].EQLinkState = outputChannel.EQLinkState;

            for (int i2 = 0; i2 < StaticVars.cMaxNumEQBands; i2++)
            {
                memories[presetIdx].outputChannelMemories[j].EQValuesLeft[i2] = outputChannel.EQValuesLeft[i2];
                memories[presetIdx].outputChannelMemories[j].EQValuesRight[i2] = outputChannel.EQValuesRight[i2];
            }

            memories[presetIdx].outputChannelMemories[j].APFChState = outputChannel.APFChState;

            for (int i3 = 0; i3 < StaticVars.cMaxNumAPFBands; i3++)
            {
                memories[presetIdx].outputChannelMemories[j].APFFreqLeft[i3] = outputChannel.APFFreqLeft[i3];
                memories[presetIdx].outputChannelMemories[j].APFFreqRight[i3] = outputChannel.APFFreqRight[i3];
                memories[presetIdx].outputChannelMemories[j].APFQLeft[i3] = outputChannel.APFQLeft[i3];
                memories[presetIdx].outputChannelMemories[j].APFQRight[i3] = outputChannel.APFQRight[i3];
                memories[presetIdx].outputChannelMemories[j].APFOrderOptionLeft[i3] = outputChannel.APFOrderOptionLeft[i3];
                memories[presetIdx].outputChannelMemories[j].APFOrderOptionRight[i3] = outputChannel.APFOrderOptionRight[i3];
            }

            for (int i4 = 0; i4 < StaticVars.cMaxNumPEQBands; i4++)
            {
                memories[presetIdx].outputChannelMemories[j].PEQFrequencyLeft[i4] = outputChannel.PEQFrequencyLeft[i4];
                memories[presetIdx].outputChannelMemories[j].PEQFrequencyRight[i4] = outputChannel.PEQFrequencyRight[i4];
                memories[presetIdx].outputChannelMemories[j].QValuesLeft[i4] = outputChannel.QValuesLeft[i4];
                memories[presetIdx].outputChannelMemories[j].QValuesRight[i4] = outputChannel.QValuesRight[i4];
                memories[presetIdx].outputChannelMemories[j].PEQValuesLeft[i4] = outputChannel.PEQValuesLeft[i4];
                memories[presetIdx].outputChannelMemories[j].PEQValuesRight[i4] = outputChannel.PEQValuesRight[i4];
            }

            memories[presetIdx].outputChannelMemories[j].chName = outputChannel.chName;

            // Output routing is written into the j-th output entry of every preset, not only
            // presetIdx, so routing stays the same across all presets. This loop needs memories to
            // hold at least cMaxNumPresets entries.
            for (int i6 = 0; i6 < StaticVars.cMaxNumPresets; i6++)
            {
                memories[i6].outputChannelMemories[j].ADSOutputRoutingLeft = outputChannel.ADSOutputRoutingLeft;
                memories[i6].outputChannelMemories[j].ADSOutputRoutingRight = outputChannel.ADSOutputRoutingRight;
            }

            j++;
        }

        // The current link flags are stored with the preset so recallPreset can restore them.
        memories[presetIdx].chLinking.link12_34 = currentChLinking.link12_34;
        memories[presetIdx].chLinking.link56_78 = currentChLinking.link56_78;
        memories[presetIdx].chLinking.link9_10 = currentChLinking.link9_10;
        memories[presetIdx].chLinking.link34_56 = currentChLinking.link34_56;
        memories[presetIdx].chLinking.link7_8 = currentChLinking.link7_8;
    }

    public static void recallPreset(int presetIdx)
    {
        // Does nothing until Update has filled memories. After that, it copies memories[presetIdx]
        // back onto the device's channels by position, the reverse of storePreset.
        if (memories.Count > 0)
        {
            Device currentDevice = Persister.instance.currentDevice;
            int i = 0;

            foreach (InputChannel inputChannel in currentDevice.inputChannels)
            {
                inputChannel.inputGain = memories[presetIdx].inputChannelMemories[i].inputGain;
                inputChannel.muteOn = memories[presetIdx].inputChannelMemories[i].muteOn;
                inputChannel.mono180degOn = memories[presetIdx].inputChannelMemories[i].mono180degOn;
                inputChannel.left180DegOn = memories[presetIdx].inputChannelMemories[i].left180DegOn;
                inputChannel.right180DegOn = memories[presetIdx].inputChannelMemories[i].right180DegOn;
                inputChannel.monoDelay = memories[presetIdx].inputChannelMemories[i].monoDelay;
                inputChannel.leftDelay = memories[presetIdx].inputChannelMemories[i].leftDelay;
                inputChannel.rightDelay = memories[presetIdx].inputChannelMemories[i].rightDelay;
                inputChannel.chName = memories[presetIdx].inputChannelMemories[i].chName;
                i++;
            }

            int j = 0;
            foreach (OutputChannel outputChannel in currentDevice.outputChannels)
            {
                outputChannel.levelLeft = memories[presetIdx].outputChannelMemories[j].levelLeft;
                outputChannel.levelRight = memories[presetIdx].outputChannelMemories[j].levelRight;
                outputChannel.ACR3LevelOn = memories[presetIdx].outputChannelMemories[j].ACR3LevelOn;
                outputChannel.monoOn = memories[presetIdx].outputChannelMemories[j].monoOn;
                outputChannel.muteOnLeft = memories[presetIdx].outputChannelMemories[j].muteOnLeft;
                outputChannel.muteOnRight = memories[presetIdx].outputChannelMemories[j].muteOnRight;
                outputChannel._180degOnLeft = memories[presetIdx].outputChannelMemories[j]._180degOnLeft;
                outputChannel._180degOnRight = memories[presetIdx].outputChannelMemories[j]._180degOnRight;

                outputChannel.inputSummingChannels = memories[presetIdx].outputChannelMemories[j].inputSummingChannels;
                outputChannel.accubassBypassOn = memories[presetIdx].outputChannelMemories[j].accubassBypassOn;
                outputChannel.accubassLevel = memories[presetIdx].outputChannelMemories[j].accubassLevel;
                outputChannel.accubassThres = memories[presetIdx].outputChannelMemories[j].accubassThres;
                outputChannel.xoverHighFreq = memories[presetIdx].outputChannelMemories[j].xoverHighFreq;
                outputChannel.xoverLowFreq = memories[presetIdx].outputChannelMemories[j].xoverLowFreq;
                outputChannel.xoverHighSlope = memories[presetIdx].outputChannelMemories[j].xoverHighSlope;
                outputChannel.xoverLowSlope = memories[presetIdx].outputChannelMemories[j].xoverLowSlope;
                outputChannel.leftDelay = memories[presetIdx].outputChannelMemories[j].leftDelay;
                outputChannel.rightDelay = memories[presetIdx].outputChannelMemories[j].rightDelay;
                outputChannel.monoDelay = memories[presetIdx].outputChannelMemories[j].monoDelay;
                outputChannel.EQBypass = memories[presetIdx].outputChannelMemories[j].EQBypass;
                outputChannel.EQLinkState = memories[presetIdx].outputChannelMemories[j].EQLinkState;

                for (int i2 = 0; i2 < StaticVars.cMaxNumEQBands; i2++)
                {
                    outputChannel.EQValuesLeft[i2] = memories[presetIdx].outputChannelMemories[j].EQValuesLeft[i2];
                    outputChannel.EQValuesRight[i2] = memories[presetIdx].outputChannelMemories[j].EQValuesRight[i2];
                }

                outputChannel.APFChState = memories[presetIdx].outputChannelMemories[j].APFChState;

                for (int i3 = 0; i3 < StaticVars.cMaxNumAPFBands; i3++)
                {
                    outputChannel.APFFreqLeft[i3] = memories[presetIdx].outputChannelMemories[j].APFFreqLeft[i3];
                    outputChannel.APFFreqRight[i3] = memories[presetIdx].outputChannelMemories[j].APFFreqRight[i3];
                    outputChannel.APFQLeft[i3] = memories[presetIdx].outputChannelMemories[j].APFQLeft[i3];
                    outputChannel.APFQRight[i3] = memories[presetIdx].outputChannelMemories[j].APFQRight[i3];
                    outputChannel.APFOrderOptionLeft[i3] = memories[presetIdx].outputChannelMemories[j].APFOrderOptionLeft[i3];
                    outputChannel.APFOrderOptionRight[i3] = memories[presetIdx].outputChannelMemories[j].APFOrderOptionRight[i3];
                }

                for (int i4 = 0; i4 < StaticVars.cMaxNumPEQBands; i4++)
                {
                    outputChannel.PEQFrequencyLeft[i4] = memories[presetIdx].outputChannelMemories[j].PEQFrequencyLeft[i4];
                    outputChannel.PEQFrequencyRight[i4] = memories[presetIdx].outputChannelMemories[j].PEQFrequencyRight[i4];
                    outputChannel.QValuesLeft[i4] = memories[presetIdx].outputChannelMemories[j].QValuesLeft[i4];
                    outputChannel.QValuesRight[i4] = memories[presetIdx].outputChannelMemories[j].QValuesRight[i4];
                    outputChannel.PEQValuesLeft[i4] = memories[presetIdx].outputChannelMemories[j].PEQValuesLeft[i4];
                    outputChannel.PEQValuesRight[i4] = memories[presetIdx].outputChannelMemories[j].PEQValuesRight[i4];
                }

                // Routing is read from the selected memory; storePreset keeps this routing
                // identical in every memory.
                outputChannel.ADSOutputRoutingLeft = memories[presetIdx].outputChannelMemories[j].ADSOutputRoutingLeft;
                outputChannel.ADSOutputRoutingRight = memories[presetIdx].outputChannelMemories[j].ADSOutputRoutingRight;
                outputChannel.chName = memories[presetIdx].outputChannelMemories[j].chName;

                j++;
            }

            // Restoring the link flags into the shared currentChLinking makes them the ones
            // storePreset captures next.
            currentChLinking.link12_34 = memories[presetIdx].chLinking.link12_34;
            currentChLinking.link56_78 = memories[presetIdx].chLinking.link56_78;
            currentChLinking.link9_10 = memories[presetIdx].chLinking.link9_10;
            currentChLinking.link34_56 = memories[presetIdx].chLinking.link34_56;
            currentChLinking.link7_8 = memories[presetIdx].chLinking.link7_8;
        }
    }

    public static void sendPresetNumberToHW(byte preset, bool mustRecallPreset)
    {
        // Builds a three-byte command: command code, preset number, and
        // Convert.ToByte(mustRecallPreset), which gives 1 for true and 0 for false.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_CHANGE_PRESET, preset, Convert.ToByte(mustRecallPreset) }, true);
    }

    public static void sendRecallPresetToHW()
    {
        // This is a single-byte command with no arguments.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_RECALL_PRESET_FROM_EEPROM }, true);
    }

    public static void sendStoreCurrentParamsIntoMemoryToHW(byte memory)
    {
        // Carries the command code followed by the target memory index.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_STORE_CURRENT_PARAMS_INTO_CURRENT_PRESET, memory }, true);
    }

    public static void sendStoreAllPresetsToHW()
    {
        // This is a single-byte command; storePresetInHardware sends it after the
        // store-current-parameters command.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_STORES_ALL_PRESETS_INTO_EEPROM }, true);
    }

    public static void sendPresetNameToMCU(String memoryName, byte memoryIdx)
    {
        // Builds a fixed 26-byte frame: command code, memory index, then 24 name bytes.
        byte[] ba = new byte[26];

        ba[0] = StaticVars.CMD_APP_SET_MEMORY_NAME;
        ba[1] = memoryIdx;
        // Encoding.ASCII replaces non-ASCII characters with '?'. Example: "Car" fills bytes 2–4,
        // and bytes 5–25 are set to zero. A name longer than 24 bytes is cut to its first 24.
        byte[] memNameBytes = System.Text.Encoding.ASCII.GetBytes(memoryName);
        for (int i = 0; i < 24; i++)
        {
            if (i < memNameBytes.Length)
            {
                ba[i + 2] = memNameBytes[i];
            }
            else {
                ba[i + 2] = 0;
            }
        }
        CommManager.sendDataToHardware(ba, true);
    }
}
