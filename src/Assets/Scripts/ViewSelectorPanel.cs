/*
 * Builds one button per input and output channel of the current device and switches between the
 * Input, Output and Dashboard views, activating the matching panel and loading it with the
 * selected channel. Instance fields hold the selection on each side, and public static flags such
 * as mustUpdateSelectedDevice let a later Update rebuild the lists. Update also tells the hardware
 * which channel the RTA should follow whenever the selection or view has changed and no transfer
 * is pending. Double-clicking a channel name opens it for editing; a name that is not empty is
 * stored on the channel and in the current preset memory, then sent to the hardware.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using Extensions;

public class ViewSelectorPanel : MonoBehaviour
{
    /// <summary>
    /// None means no view has been chosen yet; OnDeviceSelected also sets it for a moment before it
    /// reselects the previous view.
    /// </summary>
    public enum ActiveView
    {
        None,
        Input,
        Output,
        Dashboard
    }

    /// <summary>
    /// Seconds allowed between two clicks on a channel name for PointerClickDelegate to treat them
    /// as a double click.
    /// </summary>
    [HideInInspector]
    public float doubleClickThreshold = 0.2f;

    public GameObject               channelPref;
    public HorizontalLayoutGroup    inputChannelsCont, 
                                    outputChannelsCont;
    public Button                   inputViewBtn, 
                                    outputViewBtn,
                                    dashboardViewBtn;
    public Text                     inputTitle,
                                    outputTitle;

    public InputPanel               inputPanel;
    public OutputPanel              outputPanel;
    public DashboardPanel           dashboardPanel;

    List<InputChannel>              inputChannels;
    List<OutputChannel>             outputChannels;
    /// <summary>
    /// Update compares prevView with currentView to decide whether the RTA channel must be sent
    /// again.
    /// </summary>
    public static ActiveView        currentView = ActiveView.None,
                                    prevView    = ActiveView.None;
    /// <summary>
    /// Starting at -1 means the first click is at least one second after it, so it is never a
    /// double click. One field serves every channel name, so clicks on two different names within
    /// the threshold also count as a double click.
    /// </summary>
    float                           lastClickTime = -1;
    /// <summary>
    /// Remembered per side so that EnableChannelsInContainer can click the previous selection again
    /// when a view is re-entered.
    /// </summary>
    Button                          lastInputChannelBtn, 
                                    lastOutputChannelBtn;

    /// <summary>
    /// Index of the selected channel on each side. Update sends it to the hardware when it differs
    /// from the matching prev value.
    /// </summary>
    int                             currentRTAInCh = 0,
                                    currentRTAOutCh = 0;
    int                             prevRTAInCh,
                                    prevRTAOutCh;

    /// <summary>
    /// Set after a channel rename; Update clears it and rebuilds the lists on the next frame.
    /// </summary>
    public static bool              mustUpdateSelectedDevice = false;
    public static bool              mustUpdateChsNames = false;

    /*
    * This function start displaying the selected device values
    */
    void Start()
    {
        // The channel lists are built from Persister's current device, and the Input view is
        // opened, only when a JSONReader instance exists.
        if (JSONReader.instance != null)
        {
            Initialize(Persister.instance.currentDevice);
            OnViewSelected(ActiveView.Input);
        }
    }

    /*
    * Initializes the current values that should be shown in the view
    */
    void Initialize(Device device)
    {
        // Both layout groups stay disabled while their children are destroyed and recreated, and
        // are turned back on once both lists are built.
        inputChannelsCont.enabled = outputChannelsCont.enabled = false;

        inputChannels = device.inputChannels;
        outputChannels = device.outputChannels;

        inputChannelsCont.transform.DestroyAllChildren();
        outputChannelsCont.transform.DestroyAllChildren();
        CreateChannelsForContainer<InputChannel>(inputChannels, inputChannelsCont.transform, ActiveView.Input);
        // The first channel button on each side becomes the default remembered selection.
        lastInputChannelBtn = inputChannelsCont.transform.GetChild(0).GetComponent<Button>();

        CreateChannelsForContainer<OutputChannel>(outputChannels, outputChannelsCont.transform, ActiveView.Output);
        lastOutputChannelBtn = outputChannelsCont.transform.GetChild(0).GetComponent<Button>();

        inputChannelsCont.enabled = outputChannelsCont.enabled = true;

        // Initialize runs again on every device change and rename. Without removing the old
        // listeners, each rebuild would add one more, and one click would then call OnViewSelected
        // several times.
        inputViewBtn.onClick.RemoveAllListeners();
        outputViewBtn.onClick.RemoveAllListeners();
        dashboardViewBtn.onClick.RemoveAllListeners();
        inputViewBtn.onClick.AddListener(delegate { OnViewSelected(ActiveView.Input); });
        outputViewBtn.onClick.AddListener(delegate { OnViewSelected(ActiveView.Output); });
        dashboardViewBtn.onClick.AddListener(delegate { OnViewSelected(ActiveView.Dashboard); });

        // One-shot step: reload the JSON defaults, apply them to the device, then clear the flag
        // so later rebuilds keep the user's values.
        if (Persister.instance.mustSetDefaultValues == true)
        {
            JSONReader.instance.Initialize();
            Persister.instance.setDeviceDefaultValues(device);
            Persister.instance.mustSetDefaultValues = false;
        }

    }

    void Update()
    {
        // The flag is cleared before rebuilding. Reselecting currentView reloads the active panel
        // with the rebuilt buttons.
        if (mustUpdateSelectedDevice)
        {
            mustUpdateSelectedDevice = false;
            MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
            Initialize(Persister.instance.currentDevice);
            OnViewSelected(currentView);
        }

        // The RTA channel is sent only when the PIN has been entered, no transfer or channel
        // update is running, and the last command succeeded with no reply pending. Otherwise the
        // prev values stay unchanged, so the send is retried on a later frame.
        if (Persister.instance != null
            && Persister.instance.userEnteredCorrectPIN
            && !Persister.instance.txInProgress
            && CommManager.wasLastCmdReceivedSuccessfully
            && !CommManager.waitingForReplyFromHW
            && !BaseChannelModifier.updateInProgress)
        {
          // The input channel is sent only in the Input view. Because prev values change only
          // inside that branch, a new input selection made elsewhere stays pending until the Input
          // view is shown.
          if (MemoriesModifier.ignorePresetFromHWTimeOut < 0 && (prevRTAInCh != currentRTAInCh || prevView != currentView))
          {
            if (currentView == ActiveView.Input)
            {
              prevRTAInCh = currentRTAInCh;
              prevView = currentView;
              sendRTAInputChToDSPs((byte) currentRTAInCh);
            }
          }

          // && binds tighter than ||, so this reads: the output index changed, or the view changed
          // to something other than Input. Example: going from Output to Dashboard sends the
          // output channel. Going to Input lets the branch above send the input channel and set
          // prevView, so this branch is skipped in that frame.
          if (MemoriesModifier.ignorePresetFromHWTimeOut < 0 && (prevRTAOutCh != currentRTAOutCh || prevView != currentView && currentView != ActiveView.Input))
          {
            prevRTAOutCh = currentRTAOutCh;
            prevView = currentView;
            sendRTAOutputChToDSPs((byte) currentRTAOutCh);
          }
        }
    }
    
    /// <summary>
    /// For each channel it instantiates the prefab under the container, wires the click to select
    /// the channel, and wires the name's edit and double-click handling. It fills the hover text
    /// with chName and the label with chTitle.
    /// </summary>
    void CreateChannelsForContainer<T>(List<T> channels, Transform container, ActiveView view)
    {
        for (int i = 0; i < channels.Count; i++)
        {
            GameObject      go = Instantiate(channelPref);
            Button          btn;
            // Copying i gives each listener its own index; a lambda capturing the loop variable
            // would see channels.Count for every button.
            int             chIdx = i;
            Channel         inOutChannel = channels[i] as Channel;

            go.transform.SetParent(container);
            // SetParent keeps the world transform by default, so the local scale is reset to one
            // to match the container.
            go.transform.localScale = Vector3.one;
            btn = go.GetComponent<Button>();

            btn.onClick.AddListener(delegate {
                MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f);
                OnChannelSelected(btn, chIdx, view);
            });

            // textCount follows the position of t in the Text array, so the second
            // GetComponentsInChildren call below reaches the same Text as t.
            byte textCount = 0;

            foreach (var t in go.GetComponentsInChildren<Text>())
            {
                if (t.name == "HoverText")
                {
                    var hoverText = t;

                    var inputField = btn.GetComponentInChildren<InputField>();
                    inputField.onEndEdit.AddListener(delegate { OnValueChangedChName(chIdx, view, inOutChannel, btn, hoverText); });

                    EventTrigger.Entry  entry;
                    // This trigger, on the EventTrigger under the name Text, only checks for a
                    // double click.
                    entry = new EventTrigger.Entry();   entry.eventID = EventTriggerType.PointerClick;  entry.callback.AddListener(delegate (BaseEventData data) { PointerClickDelegate(data as PointerEventData, (byte)chIdx, hoverText, inputField); });
                    go.GetComponentsInChildren<Text>()[textCount].gameObject.GetComponentInChildren<EventTrigger>().triggers.Add(entry);

                    // This trigger, on the first EventTrigger found from the button, also switches
                    // to this channel's view and selects it. Clicking a channel on the greyed-out
                    // side therefore still switches views, even though that button is disabled.
                    entry = new EventTrigger.Entry();   entry.eventID = EventTriggerType.PointerClick;  entry.callback.AddListener(delegate (BaseEventData data) { PointerClickDelegate(data as PointerEventData, (byte)chIdx, hoverText, inputField); OnViewSelected(view); OnChannelSelected(btn, chIdx, view); });
                    btn.gameObject.GetComponentInChildren<EventTrigger>().triggers.Add(entry);

                    if (view == ActiveView.Input)
                        t.text = inputChannels[chIdx].chName;
                    else if (view == ActiveView.Output)
                        t.text = outputChannels[chIdx].chName;
                }
                else if (t.name == "Label")
                {
                    t.text = inOutChannel.chTitle;
                }

                textCount++;
            }
        }
    }
    
    /*
    * Checks for double click into the channel name text box
    */
    void PointerClickDelegate(PointerEventData data, byte index, Text hoverText, InputField inputField)
    {
        // Example: clicks at 10.00 s and 10.15 s differ by 0.15 < 0.2, so the hover text hides and
        // the input field takes focus. lastClickTime is updated on every click, so a third click
        // at 10.30 s also counts.
        if (Time.time - lastClickTime < doubleClickThreshold)
        {
            hoverText.gameObject.SetActive(false);
            inputField.ActivateInputField();
        }

        lastClickTime = Time.time;
    }

    /*
     * When input box value is changed, call this function to check its value and assign the new
     * name to the channel only if its not blank. 
     */
    void OnValueChangedChName(int chIdx, ActiveView channelView, Channel ch, Button btn, Text hoverText)
    {
        var inputField = btn.GetComponentInChildren<InputField>();

        // An empty entry keeps the old name and shows the hover text again; nothing is stored or
        // sent.
        if (inputField.text == "")
        {
            hoverText.gameObject.SetActive(true);
        }
        else
        {
          ch.chName = inputField.text;

          Persister.instance.globalParamChanged = true;

          if (channelView == ActiveView.Input)
          {
            // The name is also written into the current preset's memory for that side, at index
            // chNumber, and then sent to the hardware.
            MemoriesModifier.memories[MemoriesModifier.currentPreset].inputChannelMemories[ch.chNumber].chName =
              ch.chName;
            sendChNameToMCU(ch.chName, false, ch.chNumber);
          }
          else
          {
            MemoriesModifier.memories[MemoriesModifier.currentPreset].outputChannelMemories[ch.chNumber].chName =
              ch.chName;
            sendChNameToMCU(ch.chName, true, ch.chNumber);
          }
          // The rebuild on the next Update replaces every button, including the one being edited,
          // so all of them show the new name.
          mustUpdateSelectedDevice = true;
        }
    }


    /// <summary>
    /// Each call loads six textures from Resources and creates new sprites for the three radio
    /// buttons. The input and output panels are switched only through EnableChannelsInContainer,
    /// which clicks the remembered buttons and so reaches OnChannelSelected.
    /// </summary>
    void OnViewSelected(ActiveView newView)
    {
        currentView = newView;
        
        Texture2D       texture = Resources.Load("radioInputViewOff") as Texture2D;
        Sprite          inputViewOff = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        texture = Resources.Load("radioInputViewOn") as Texture2D;
        Sprite          inputViewOn = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        inputViewBtn.image.sprite = currentView == ActiveView.Input ? inputViewOn : inputViewOff;

        texture = Resources.Load("radioOutputViewOff") as Texture2D;
        Sprite          outputViewOff = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        texture = Resources.Load("radioOutputViewOn") as Texture2D;
        Sprite          outputViewOn = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        outputViewBtn.image.sprite = currentView == ActiveView.Output ? outputViewOn : outputViewOff;

        texture = Resources.Load("radioDashboardViewOff") as Texture2D;
        Sprite          dashboardViewOff = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        texture = Resources.Load("radioDashboardViewOn") as Texture2D;
        Sprite          dashboardViewOn = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        dashboardViewBtn.image.sprite = currentView == ActiveView.Dashboard ? dashboardViewOn : dashboardViewOff;

        inputTitle.color = currentView == ActiveView.Input ? Color.white : StaticVars.UI_GRAY;
        outputTitle.color = currentView == ActiveView.Output ? Color.white : StaticVars.UI_GRAY;

        EnableChannelsInContainer(inputChannelsCont.transform, ActiveView.Input);
        EnableChannelsInContainer(outputChannelsCont.transform, ActiveView.Output);

        // In the Dashboard view both sides are enabled, so the remembered input and output buttons
        // are both clicked above, each loading its channel into the dashboard panel.
        if (currentView == ActiveView.Dashboard)
        {
            inputPanel.gameObject.SetActive(false);
            outputPanel.gameObject.SetActive(false);
            dashboardPanel.gameObject.SetActive(true);
        }
    }

    void EnableChannelsInContainer(Transform container, ActiveView view)
    {
        // Example: in the Output view the input buttons turn grey and are disabled, while the
        // output buttons stay active and the remembered output button is clicked.
        bool    enabled = currentView == view || currentView == ActiveView.Dashboard;

        for (int i = 0; i < container.childCount; i++)
        {
            var         child = container.GetChild(i);
            Button      btn = child.GetComponent<Button>();

            // Every button is reset to dark here; the click on the remembered button below greys
            // only the selected one again.
            btn.image.color = StaticVars.UI_DARK;
            child.GetComponentInChildren<Text>().color = enabled ? Color.white : StaticVars.UI_GRAY;
            btn.enabled = enabled;
        }

        Button      selectedChBtn = view == ActiveView.Input ? lastInputChannelBtn : lastOutputChannelBtn;
        if (enabled)
            selectedChBtn.onClick.Invoke();
    }

    /// <summary>
    /// Highlights the clicked button, records it with its index for its side, and then loads the
    /// panel chosen by currentView, not by channelView.
    /// </summary>
    void OnChannelSelected(Button btn, int channelIdx, ActiveView channelView)
    {
        Transform   container = channelView == ActiveView.Input ? inputChannelsCont.transform : outputChannelsCont.transform;
        foreach (Transform child in container)
        {
            Button      b = child.GetComponent<Button>();
            b.image.color = btn == b ? StaticVars.UI_GRAY : StaticVars.UI_DARK;
        }

        if (channelView == ActiveView.Input)
        {
            lastInputChannelBtn = btn;
            currentRTAInCh = channelIdx;
        }
          
        else
        {
            lastOutputChannelBtn = btn;
            currentRTAOutCh = channelIdx;
        }

                
        switch (currentView)
        {
            case ActiveView.Input:
                inputPanel.gameObject.SetActive(true);
                // Here channelIdx indexes the list of the current view's side.
                inputPanel.Initialize(Persister.instance.currentDevice.inputChannels[channelIdx]);
                outputPanel.gameObject.SetActive(false);
                dashboardPanel.gameObject.SetActive(false);
                break;

            case ActiveView.Output:
                outputPanel.gameObject.SetActive(true);
                outputPanel.Initialize(Persister.instance.currentDevice.outputChannels[channelIdx]);
                inputPanel.gameObject.SetActive(false);
                dashboardPanel.gameObject.SetActive(false);
                break;

            case ActiveView.Dashboard:
                dashboardPanel.gameObject.SetActive(true);
                if (channelView == ActiveView.Input)
                    dashboardPanel.InitializeInput(Persister.instance.currentDevice.inputChannels[channelIdx]);
                else
                    dashboardPanel.InitializeOutput(Persister.instance.currentDevice.outputChannels[channelIdx]);
                inputPanel.gameObject.SetActive(false);
                outputPanel.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable keeps the static event from calling
    /// this panel while it is disabled.
    /// </summary>
    private void OnEnable()
    {
        HeaderPanel.onDeviceSelected += OnDeviceSelected;
    }

    private void OnDisable()
    {
        HeaderPanel.onDeviceSelected -= OnDeviceSelected;
    }
  
  void OnDeviceSelected(Device device)
  {
    // Sets BaseChannelModifier.updateInProgress during the rebuild and clears it afterwards only
    // if this method set it, so an update already running elsewhere stays flagged.
    bool updateInProgressWasTrue = false;
    if (BaseChannelModifier.updateInProgress)
      updateInProgressWasTrue = true;
    else
      BaseChannelModifier.updateInProgress = true;

    // When recallAfterLostConnection is true, the device is not reloaded into the view.
    if (Persister.instance.recallAfterLostConnection == false)
    {
      Initialize(device);
      prevView = currentView;
      // Setting None and then reselecting the saved view forces a full refresh. Afterwards
      // prevView equals currentView, so Update resends the RTA channels only if an index changed.
      currentView = ActiveView.None;
      OnViewSelected(prevView);
    }

    // If the active update was set by this class, deactivate now after all data has been sent
    if (updateInProgressWasTrue == false)
      BaseChannelModifier.updateInProgress = false;
  }

    private void sendRTAInputChToDSPs(byte inCh)
    {
      // Two-byte command: the command code followed by the input channel index.
      CommManager.sendDataToHardware(new byte []{StaticVars.CMD_APP_SET_RTA_INPUT, inCh});
    }
  
    private void sendRTAOutputChToDSPs(byte outCh)
    {
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_RTA_OUTPUT, outCh });
    }

    /// <summary>
    /// Builds a 27-byte packet: byte 0 is the command, byte 1 is 1 for output and 0 for input, byte
    /// 2 is the channel. Then come cChNameMaxLength bytes of the ASCII name, zero-padded; any
    /// remaining bytes are zero. Example: "Sub" gives 'S','u','b' followed by zeros. Longer names
    /// are cut at the limit, and the ASCII encoding turns non-ASCII characters into '?'.
    /// </summary>
    public static void sendChNameToMCU(string chName, bool isOutput, byte chIdx)
    {
        byte[] tx = new byte[27];

        tx[0] = StaticVars.CMD_APP_SET_CH_NAME;
        tx[1] = Convert.ToByte(isOutput);
        tx[2] = chIdx;

        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(chName);

        for (int i = 0; i < StaticVars.cChNameMaxLength; i++)
        {
            if (i < bytes.Length)
                tx[i+3] = bytes[i];
            else
                tx[i+3] = 0;
        }

        CommManager.sendDataToHardware(tx, true);
    }
}
