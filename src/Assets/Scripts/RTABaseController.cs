/*
 * Drives a spectrum-analyser panel made of UI bars: Update redraws the live bars from Persister's
 * input or output band data on a fixed timer, and a second row of memory bars shows one stored
 * snapshot. A dropdown stores the current output reading in six slots, recalls a slot, averages
 * the slots, clears them or shows a fixed target curve, asking for confirmation through a message
 * box where needed. Scale buttons and fast/medium/slow buttons save their choice in Persister,
 * recolour themselves and send a two-byte command to the hardware through CommManager. Initialize
 * must run before the first Update, because it sets whether this panel follows the input or the
 * output data.
 */
using UnityEngine;
using UnityEngine.UI;

public class RTABaseController : MonoBehaviour
{
  public MessageBox messageBoxPrefab;
  private MessageBox messageBox;
  /// <summary>
  /// Update adds frame time to _timer and redraws once it passes this interval, so the bars refresh
  /// at most once per frame.
  /// </summary>
  public float barsUpdateTime = 0.028571429f;//35 fps
  public Transform BarsContainer;
  public Transform MemBarsContainer;
  /// <summary>
  /// On a dashboard, Start lowers the full bar heights to 110 for input and 215 for output.
  /// </summary>
  public bool isDashboardRTA;
  public bool visualizeRTAMem;
	/// <summary>
	/// Any code can set this flag. Update resets it on first sight, so only the first controller
	/// that sees it deselects its memory.
	/// </summary>
	public static bool clearMemoryRecall;
	public Transform dBButtonsContainer;
  public Button FMSButton;

  [HideInInspector]
  public RTAObject rta;

  /// <summary>
  /// Filled in hierarchy order from the containers' children. Bar i shows band i of the RTA data.
  /// </summary>
  private System.Collections.Generic.List<LayoutElement> _bars = new System.Collections.Generic.List<LayoutElement>();
  private System.Collections.Generic.List<LayoutElement> _memBars = new System.Collections.Generic.List<LayoutElement>();

  private int maxBarSizeInputRTA = 325;
  private int maxBarSizeOutputRTA = 325;

  private float _timer;

  private bool _isOutputRTA;

	/// <summary>
	/// Slot that storeRTAMemory will write to. It is set when a Store entry is picked and read only
	/// after the user confirms.
	/// </summary>
	private int memoryToSave = -1;
  public Dropdown RTARecallDropdown;
	/// <summary>
	/// Thirty band offsets. storeTargetCurve turns each into a level as 102 + value * 7, so the
	/// first value, 3.0, becomes 123.
	/// </summary>
	private double[] TargetCurve = {
			300/100.0, 400/100.0, 450/100.0, 500/100.0,
			550/100.0, 500/100.0, 400/100.0, 300/100.0, 200/100.0, 100/100.0,
			000/100.0, -50/100.0, -100/100.0, -100/100.0, -100/100.0,
			-150/100.0, -200/100.0, -100/100.0, 000/100.0, 000/100.0,
			000/100.0, 000/100.0, 000/100.0, 000/100.0, 000/100.0,
			-50/100.0, -100/100.0, -100/100.0, -200/100.0, -300/100.0};

  /// <summary>
  /// Also sets the dB-button and response-time colours, which read Persister.instance, so Persister
  /// must exist before this call.
  /// </summary>
  public void Initialize(RTAObject rtaObj, bool isOutputRTA)
  {
    rta = rtaObj;
    _isOutputRTA = isOutputRTA;

    BarsContainer.GetComponent<LayoutGroup>().enabled = true;//Unity 2018.x show the bars on load, Unity 2019.2.x does not. Workaround.
    MemBarsContainer.GetComponent<LayoutGroup>().enabled = true;
    UpdateFMSVisuals();
    Update_dB_Visuals();
  }

  private void Start()
  {
    // The box is placed under the root transform with worldPositionStays false, so it takes its
    // layout from that root rather than from this object.
    messageBox = Instantiate<MessageBox>(messageBoxPrefab);
    messageBox.gameObject.transform.SetParent(transform.root, false);
    if (isDashboardRTA)
    {
      maxBarSizeInputRTA = 110;
      maxBarSizeOutputRTA = 215;
    }
    GetBars();
    GetMemBars();
    // Memory bars start empty until a slot is recalled.
    InitializeMemBars();
		int index = 0;
		foreach (Transform child in dBButtonsContainer)
		{
			Button btn = child.GetComponent<Button>();
			int btnId = index; //I need to pass "child" before clicked. If I use "child", after the loop ends, "child" will be always the last element (dB90)
			// Each button's position among the container's children becomes its scale index, so
			// the child order must match scale50dB..scale90dB. At click time the listener writes
			// that index to the input or output setting, recolours the buttons and sends the
			// matching byte to the hardware.
			btn.onClick.AddListener(() => {
		  if (_isOutputRTA) {
			Persister.instance.outputRTAScale = btnId;
		  } else {
			Persister.instance.inputRTAScale = btnId;
		  }
			Update_dB_Visuals();
		  if(_isOutputRTA) {
			outputRTAScaling(Persister.instance.outputRTAScale);
			} else {
			inputRTAScaling(Persister.instance.inputRTAScale);
		  }
			});
		index++;}
		if (visualizeRTAMem) {
			// Slot 7 is refilled from TargetCurve on every Start. The recall entry for slot 7
			// therefore always shows the curve, even if something else was stored there.
			storeTargetCurve();
			updateRTARecallDropdown();
			RTARecallDropdown.onValueChanged.AddListener(delegate {
				RTARecallDropdownOnChange();
			});
			if (Persister.instance != null) {
				recallRTAMemory(Persister.instance.currentRecalledMemory);
			}
		}
  }

	/// <summary>
	/// Rebuilds the whole option list each time, so the "&gt;&gt; " marker follows
	/// currentRecalledMemory. In that variable, slots 0-5 are user memories, 6 is the average, 7 is
	/// the target curve and -1 means none.
	/// </summary>
	private void updateRTARecallDropdown()
	{
		if (Persister.instance != null) {
			RTARecallDropdown.ClearOptions();
	
			System.Collections.Generic.List<string> recallDropdownList = new System.Collections.Generic.List<string>();
			recallDropdownList.Add("--------");
			if (Persister.instance.currentRecalledMemory == 7) {
				recallDropdownList.Add(">> " + JsonController.GetText(TextID.recall_target_curve, "WelneVan House Curve"));
			} else {
				recallDropdownList.Add(JsonController.GetText(TextID.recall_target_curve, "WelneVan House Curve"));
			}
			recallDropdownList.Add("--------");
			if (Persister.instance.currentRecalledMemory == 6) {
				recallDropdownList.Add(">> " + JsonController.GetText(TextID.average_all_memories, "Average all memories"));
			} else {
				recallDropdownList.Add(JsonController.GetText(TextID.average_all_memories, "Average all memories"));
			}
			recallDropdownList.Add(JsonController.GetText(TextID.deselect_current_memory, "Deselect current memory"));
			recallDropdownList.Add(JsonController.GetText(TextID.clear_all_memories, "Clear all memories"));
			recallDropdownList.Add("--------");
			for (int j=0; j < 6; j++) {
				recallDropdownList.Add(JsonController.GetText(TextID.store, "Store") + " " + (j+1));
			}
			recallDropdownList.Add("--------");
			for (int j=0; j < 6; j++) {
				if (Persister.instance.currentRecalledMemory == j) {
					recallDropdownList.Add(">> " + JsonController.GetText(TextID.recall, "Recall") + " " + (j+1));
				} else {
					recallDropdownList.Add(JsonController.GetText(TextID.recall, "Recall") + " " + (j+1));
				}
			}
			recallDropdownList.Add("--------");
			RTARecallDropdown.AddOptions (recallDropdownList);
		}
	}

	/// <summary>
	/// Works out the action by comparing the caption text with the same localized labels used to
	/// build the list, so both places must use the same TextIDs and formats.
	/// </summary>
	private void RTARecallDropdownOnChange()
	{
	  if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.store, "Store") + " 1") {
				messageBox.setLeftBtnDelegate (storeRTAMemory);
				messageBox.setRightBtnDelegate (null);
		// The Yes button runs storeRTAMemory and the No button does nothing. The slot is only
		// written after Yes, using the memoryToSave value set below.
		messageBox.Show ($"{JsonController.GetText(TextID.store_current_rta_memory, "Would you like to store the current RTA reading to memory")} 1?", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
		memoryToSave = 0;
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.store, "Store") + " 2") {
				messageBox.setLeftBtnDelegate (storeRTAMemory);
				messageBox.setRightBtnDelegate (null);
		messageBox.Show ($"{JsonController.GetText(TextID.store_current_rta_memory, "Would you like to store the current RTA reading to memory")} 2?", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
		memoryToSave = 1;
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.store, "Store") + " 3") {
				messageBox.setLeftBtnDelegate (storeRTAMemory);
				messageBox.setRightBtnDelegate (null);
		messageBox.Show ($"{JsonController.GetText(TextID.store_current_rta_memory, "Would you like to store the current RTA reading to memory")} 3?", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
		memoryToSave = 2;
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.store, "Store") + " 4") {
				messageBox.setLeftBtnDelegate (storeRTAMemory);
				messageBox.setRightBtnDelegate (null);
		messageBox.Show ($"{JsonController.GetText(TextID.store_current_rta_memory, "Would you like to store the current RTA reading to memory")} 4?", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
		memoryToSave = 3;
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.store, "Store") + " 5") {
				messageBox.setLeftBtnDelegate (storeRTAMemory);
				messageBox.setRightBtnDelegate (null);
		messageBox.Show ($"{JsonController.GetText(TextID.store_current_rta_memory, "Would you like to store the current RTA reading to memory")} 5?", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
		memoryToSave = 4;
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.store, "Store") + " 6") {
				messageBox.setLeftBtnDelegate (storeRTAMemory);
				messageBox.setRightBtnDelegate (null);
		messageBox.Show ($"{JsonController.GetText(TextID.store_current_rta_memory, "Would you like to store the current RTA reading to memory")} 6?", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
		memoryToSave = 5;
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall, "Recall") + " 1") {
				recallRTAMemory(0);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall, "Recall") + " 2") {
				recallRTAMemory(1);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall, "Recall") + " 3") {
				recallRTAMemory(2);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall, "Recall") + " 4") {
				recallRTAMemory(3);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall, "Recall") + " 5") {
				recallRTAMemory(4);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall, "Recall") + " 6") {
				recallRTAMemory(5);
	  } else if (RTARecallDropdown.captionText.text.EndsWith(JsonController.GetText(TextID.average_all_memories, "Average all memories"))) {
			// Stores each band's mean of slots 0-5 in slot 6. For example, if one slot holds 60
			// and the rest hold 0, the result is 10.
			for(int k = 0; k < StaticVars.cMaxNumRTABands; k++) {
				double avg = 0;
                for(int i = 0; i < 6; i++) {
					avg += Persister.instance.RecallMemory[i, k];
				}
				avg = avg / 6.0;
				Persister.instance.RecallMemory[6, k] = avg;
			}
				recallRTAMemory(6);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.deselect_current_memory, "Deselect current memory")) {
				recallRTAMemory(-1);
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.clear_all_memories, "Clear all memories")) {
				messageBox.setLeftBtnDelegate (clearAllMemories);
				messageBox.setRightBtnDelegate (null);
				messageBox.Show ($"{JsonController.GetText(TextID.clear_all_memories_question, "Are you sure you want to clear all memories?")}", $"{JsonController.GetText(TextID.yes, "Yes")}", $"{JsonController.GetText(TextID.no, "No")}");
	  } else if (RTARecallDropdown.captionText.text == JsonController.GetText(TextID.recall_target_curve, "WelneVan House Curve")) {
				recallRTAMemory (7);
	  }
	  // Refreshes the list so the marker shows the slot that was just picked.
	  updateRTARecallDropdown ();
	}

	/// <summary>
	/// Zeroes slots 0-5 only. Slot 6 keeps its last average and slot 7 keeps the target curve.
	/// </summary>
	public void clearAllMemories()
	{
		for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
			for (int j = 0; j < 6; j++) {
				Persister.instance.RecallMemory[j, i] = 0;
			}
		}
		recallRTAMemory (-1);
		updateRTARecallDropdown ();
	}

	private void storeRTAMemory()
	{
		// If the slot being overwritten is the one on display, it is deselected first and the
		// memory bars are cleared, so they never show old data under a new value.
		if (Persister.instance.currentRecalledMemory == memoryToSave) {
			recallRTAMemory (-1);
		}
		if (memoryToSave >= 0) {
			Persister.instance.memRTAStoredChange = true;
			for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
				// Always copies the output RTA reading, whichever RTA this panel shows.
				Persister.instance.RecallMemory [memoryToSave, i] = Persister.instance.outputRTA.rtaData [i];
			}	
		}
		updateRTARecallDropdown ();
	}

	private void storeTargetCurve()
	{
		if (Persister.instance != null) {
			for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
				Persister.instance.RecallMemory[7, i] = 102.0 + TargetCurve[i] * 7.0;
			}
		}
	}

	/// <summary>
	/// Sets currentRecalledMemory even when there are no memory bars. When there are, _memBars must
	/// have at least cMaxNumRTABands entries.
	/// </summary>
	public void recallRTAMemory(int memory)
	{
		Persister.instance.currentRecalledMemory = memory;
		if (_memBars.Count > 0) {
			if (memory == -1) {
				for ( int i = 0; i < StaticVars.cMaxNumRTABands; i++ ) {
					_memBars[i].preferredHeight = 0;//Clear
				}
			} else {
				for ( int i = 0; i < StaticVars.cMaxNumRTABands; i++ ) {
					// Maps a level from 0-255 onto 0..maxBarSizeOutputRTA. For example, the
					// target-curve level 123 gives 325 * 123 / 255 = 156.8, which is cut down to
					// 156.
					_memBars[i].preferredHeight = (int)((float)maxBarSizeOutputRTA * (Persister.instance.RecallMemory[memory,i] / 255.0));
				}
			}
		}
	}

  /// <summary>
  /// These are button indices, which the scaling methods turn into the byte values below that are
  /// sent to the hardware.
  /// </summary>
  private const byte scale50dB = 0;
  private const byte scale60dB = 1;
  private const byte scale70dB = 2;
  private const byte scale80dB = 3;
  private const byte scale90dB = 4;
  private const byte scale50dBToMCU = 1;
  private const byte scale60dBToMCU = 4;
  private const byte scale70dBToMCU = 16;
  private const byte scale80dBToMCU = 64;
  private const byte scale90dBToMCU = 0xff;

  private const int cRTAFast = 0;
  private const int cRTAMedium = 1;
  private const int cRTASlow = 2;

  /// <summary>
  /// Turns the stored response-time choice into a value for sendRTA_RMS_TC_ToDSPs. Any other stored
  /// value sends nothing.
  /// </summary>
  public static void sendRTAResponseTimeToHardware(bool isOutput)
  {
    switch (Persister.instance.outputRTAResponseTime)
    {
      case cRTAFast:
        sendRTA_RMS_TC_ToDSPs(60, isOutput);//60ms
        break;
      case cRTAMedium:
        sendRTA_RMS_TC_ToDSPs(30, isOutput);//30ms
        break;
      case cRTASlow:
        sendRTA_RMS_TC_ToDSPs(10, isOutput);//10ms
        break;
    }
  }

	/// <summary>
	/// Each of these setters saves the choice, recolours the buttons and then sends it to the
	/// hardware, for the RTA set by Initialize.
	/// </summary>
	public void setRTAResponseTimeFast()
  {
    Persister.instance.outputRTAResponseTime = cRTAFast;
    UpdateFMSVisuals();
    sendRTAResponseTimeToHardware(_isOutputRTA);
  }

  public void setRTAResponseTimeMedium()
  {
    Persister.instance.outputRTAResponseTime = cRTAMedium;
    UpdateFMSVisuals();
    sendRTAResponseTimeToHardware(_isOutputRTA);
  }

  public void setRTAResponseTimeSlow()
  {
    Persister.instance.outputRTAResponseTime = cRTASlow;
    UpdateFMSVisuals();
    sendRTAResponseTimeToHardware(_isOutputRTA);
  }

  private void Update()
  {
    _timer += Time.deltaTime;
    if (_timer > barsUpdateTime)
    {
      UpdateBars();
      // Subtracting the interval, rather than setting the timer to zero, keeps the leftover time,
      // so the average redraw rate stays near barsUpdateTime.
      _timer -= barsUpdateTime;
    }

		if (clearMemoryRecall) {
			clearMemoryRecall = false;
			recallRTAMemory (-1);
			updateRTARecallDropdown ();
		}
  }

  private void GetBars()
  {
    foreach (Transform child in BarsContainer)
    {
      _bars.Add(child.GetComponent<LayoutElement>());
    }
  }

  private void GetMemBars()
  {
    foreach (Transform child in MemBarsContainer)
    {
      _memBars.Add(child.GetComponent<LayoutElement>());
    }
  }

  private void UpdateBars()
  {
    if (Persister.instance == null)
    {
      return;
    }
    // The loop is bounded by the number of bars, so the RTA data array needs at least as many
    // entries as there are bars.
    for (int i = 0; i < _bars.Count; i++)
    {
      if (_isOutputRTA)
      {
        // Levels run from 0 to 255. For example, a level of 128 on a 325-pixel output bar gives
        // 163.1, which becomes 163.
        _bars[i].preferredHeight = (int)(maxBarSizeOutputRTA * (Persister.instance.outputRTA.rtaData[i] / 255.0f));
      }
      else
      {
        _bars[i].preferredHeight = (int)(maxBarSizeInputRTA * (Persister.instance.inputRTA.rtaData[i] / 255.0f));
      }
    }
  }

  private void InitializeMemBars()
  {
    for (int i = 0; i < _memBars.Count; i++)
    {
      _memBars[i].preferredHeight = 0;//Clear
    }
	}

  private void UpdateFMSVisuals()
  {
		int index = 0;
		// The first, second and third children match cRTAFast, cRTAMedium and cRTASlow, so the
		// selected one turns UI_BLUE and the others turn black.
		foreach (Transform child in FMSButton.transform)
		{
		  child.GetComponent<Image>().color = (Persister.instance.outputRTAResponseTime == index) ? StaticVars.UI_BLUE : Color.black;
			index++;
		}
	}
	
  private void Update_dB_Visuals()
  {
	int index = 0;
	foreach (Transform child in dBButtonsContainer)
	{
		int selectedScale = 0;
		if (_isOutputRTA) {
			selectedScale = Persister.instance.outputRTAScale;
		} else {
			selectedScale = Persister.instance.inputRTAScale;
		}
	  if (selectedScale == index) {
		child.GetComponent<Image>().color = StaticVars.UI_BLUE;
	  } else {
		child.GetComponent<Image>().color = Color.black;
	  }
	  index++;
	}
  }

  /// <summary>
  /// Scale indices outside 0-4 send nothing.
  /// </summary>
  private void inputRTAScaling(int scale) 
  {
    switch (scale) {
    case scale50dB:
      sendRTAScaleToMCU(scale50dBToMCU, false);
      break;
    case scale60dB:
      sendRTAScaleToMCU(scale60dBToMCU, false);
      break;
    case scale70dB:
      sendRTAScaleToMCU(scale70dBToMCU, false);
      break;
    case scale80dB:
      sendRTAScaleToMCU(scale80dBToMCU, false);
      break;
    case scale90dB:
      sendRTAScaleToMCU(scale90dBToMCU, false);
      break;
    default:
      break;
    }
  }

  private void outputRTAScaling(int scale) 
  {
    switch (scale) {
    case scale50dB:
      sendRTAScaleToMCU(scale50dBToMCU, true);
      break;
    case scale60dB:
      sendRTAScaleToMCU(scale60dBToMCU, true);
      break;
    case scale70dB:
      sendRTAScaleToMCU(scale70dBToMCU, true);
      break;
    case scale80dB:
      sendRTAScaleToMCU(scale80dBToMCU, true);
      break;
    case scale90dB:
      sendRTAScaleToMCU(scale90dBToMCU, true);
      break;
    default:
      break;
    }
  }

	private void sendRTAScaleToMCU(byte RTAScale, bool isOutput)
  {
    if (RTAScale > 255) {
      RTAScale = 255;
    }
    if (isOutput) {
      // The command byte selects input or output scale and is followed by the scale byte.
      CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_OUTPUT_RTA_SCALE, RTAScale }); //0x23:35 - output auto scale is: 1dB, 4dB, 16dB, 64dB and 255dB correspond to 50, 60, 70, 80 and 90 dB. Defaut 255:90dB scale
		} else {
			CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_INPUT_RTA_SCALE, RTAScale }); //0x22:34 - input auto scale
		}
	}

  public static void sendRTA_RMS_TC_ToDSPs(byte RMS_TC, bool isOutput)//only for fast, med and slow scale. It is not a direct millisec value.
  {
      // Divides by ten, so the fast, medium and slow choices send 6, 3 and 1.
      byte DSPRMS_TC = (byte)(RMS_TC / 10);
      DSPRMS_TC = (DSPRMS_TC > 255) ? (byte)255 : DSPRMS_TC;
      CommManager.sendDataToHardware(new byte[] { (isOutput ? StaticVars.CMD_APP_SET_OUTPUT_RTA_RMS_TC : StaticVars.CMD_APP_SET_INPUT_RTA_RMS_TC) , DSPRMS_TC });//0x21:33 / 0x20:32 - Output or Input RTA smooth - max: 255*10ms, min: 10*10ms;
  }
}
