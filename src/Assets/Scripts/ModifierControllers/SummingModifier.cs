/*
 * Runs the output-channel panel for level, mute, mono, ACR3 level, input summing, ADS routing and
 * channel linking. UI events become changes on the outputChannel model and command packets sent
 * through CommManager. Button listeners and slider callbacks edit the model and send at once.
 * UpdateChannelAndUI runs on every refresh to sync the text fields and button colours, and while a
 * link pair is active it copies this channel's parameters onto the channel at
 * outputChannel.linkTo, using one countdown float per parameter so each packet goes out only after
 * the value stops changing. Confirming a link instead starts copyParamsToLinkedCh, which sends a
 * fixed list of parameters one step every half second behind a please-wait box.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// outputChannel and updateInProgress come from the base OutputChannelModifier; the four protected
/// overrides below replace its virtual members.
/// </summary>
public class SummingModifier : OutputChannelModifier
{
	/// <summary>
	/// channelPref is instantiated once per input channel as a toggle button; leftRightLevel and
	/// stereoLevel are the two level groups, and UpdateChannelAndUI keeps exactly one of them
	/// active depending on EQLinkState.
	/// </summary>
	public GameObject channelPref, leftRightLevel, stereoLevel;
	public HorizontalLayoutGroup inputChannelsCont;
	/// <summary>
	/// messageBoxPrefab is the template for both dialogs; linkChMessageBox is replaced by a fresh
	/// instance in SetHandlers, so any reference assigned to it beforehand is overwritten.
	/// </summary>
	public MessageBox messageBoxPrefab;
	public MessageBox linkChMessageBox;
	public Slider levelStereoSlider, levelLeftSlider, levelRightSlider;
	public InputField levelStereoText, levelLeftText, levelRightText;
	public Button muteStereoBtn, muteLeftBtn, muteRightBtn, ACR3LevelBtn, monoBtn, linkBtn;
	/// <summary>
	/// The dropdown index itself is stored in the model, and getADSOutputRoutingCode turns it into
	/// the byte sent to hardware.
	/// </summary>
	public Dropdown ADSRoutingLeft, ADSRoutingRight;
	public Text outputSummingLabel;

	/// <summary>
	/// Static, so each instance's SetHandlers replaces it; the copy sequence shows and hides
	/// whichever box was created last.
	/// </summary>
	private static MessageBox pleaseWaitMessage;

	/// <summary>
	/// isFocused values from the previous refresh; a field that was focused then and is not now has
	/// just lost focus, which commits its typed value.
	/// </summary>
	private bool _levelStereoTextWasFocused, _levelLeftTextWasFocused, _levelRightTextWasFocused;
	/// <summary>
	/// Seconds since the last local level edit; while below 0.5, a pending updateLevelFromACR3
	/// request is dropped so a hardware-sourced level cannot overwrite the user's change.
	/// </summary>
	private float _ignoreLevelFromHWTimeout;

	/// <summary>
	/// True while the copy sequence runs; UpdateChannelAndUI then skips its text sync, colour
	/// updates and per-refresh linking.
	/// </summary>
	public static bool sendingLinkedParamsInProgress;
	/// <summary>
	/// Request to refresh the level sliders from the model; honoured only when ACR3 level is on and
	/// at least 0.5 s have passed since the last local edit.
	/// </summary>
	public static bool updateLevelFromACR3;
	/// <summary>
	/// One-shot request, cleared by the next UpdateChannelAndUI after it copies the model levels
	/// into all three sliders.
	/// </summary>
	public static bool updateLevelSliders;

	/// <summary>
	/// Countdown per mirrored parameter: -1 is idle, a positive value counts down after a change,
	/// and a value in (-0.5, 0] means send once and return to -1. At about 60 refreshes per second,
	/// 0.1 runs down in roughly six refreshes and the packet goes out on the refresh after that.
	/// _timeoutLinkCopyingParams is the step timer of the copy sequence instead.
	/// </summary>
	private float _timeoutLinkCopyingParams = -1, _timeoutLinkOutputLevel = -1, _timeoutLink180degLeft = -1, _timeoutLink180degRight = -1, _timeoutLinkMono = -1, _timeoutLinkInputSumming = -1, _timeoutLinkACR3Level = -1, _timeoutLinkMute = -1,
		_timeoutLinkAccubassLevel = -1, _timeoutLinkAccubassThres = -1, _timeoutLinkAccubassBypass = -1, _timeoutLinkDelayLeft = -1, _timeoutLinkDelayRight = -1, _timeoutLinkDelayMono = -1, _timeoutLinkAPFChState = -1,
		_timeoutLinkAPFFreqBand0Left = -1, _timeoutLinkAPFFreqBand1Left = -1, _timeoutLinkAPFFreqBand0Right = -1, _timeoutLinkAPFFreqBand1Right = -1, _timeoutLinkAPFQBand0Left = -1, _timeoutLinkAPFQBand1Left = -1,
		_timeoutLinkAPFQBand0Right = -1, _timeoutLinkAPFQBand1Right = -1, _timeoutLinkAPFOrderBand0Left = -1, _timeoutLinkAPFOrderBand1Left = -1, _timeoutLinkAPFOrderBand0Right = -1, _timeoutLinkAPFOrderBand1Right = -1,
		_timeoutLinkXOverLowFreq = -1, _timeoutLinkXOverHighFreq = -1, _timeoutLinkXOverLowSlope = -1, _timeoutLinkXOverHighSlope = -1, _timeoutLinkEQValues = -1, _timeoutLinkEQBypass = -1, _timeoutLinkPEQQValues = -1, _timeoutLinkPEQFreqValues = -1;

	/// <summary>
	/// Last crossover frequencies seen on each linked channel, indexed by that channel's number; an
	/// entry of zero means nothing recorded yet, so the first sighting is stored without sending.
	/// </summary>
	private float[] _prevLinkedChXOverLowFreq = new float[StaticVars.cMaxNumOutputs], _prevLinkedChXOverHighFreq = new float[StaticVars.cMaxNumOutputs];

	/// <summary>
	/// Current step of copyParamsToLinkedCh; -1 before the sequence starts, incremented before each
	/// step and reset to -1 after the last.
	/// </summary>
	private int _linkParamIndex = -1;

	// C'tor
	public SummingModifier ()
	{
	}

	/// <summary>
	/// Wires the button listeners, creates both message boxes and binds the link dialog's
	/// callbacks; the boxes must exist before setMessageBoxHandlers runs.
	/// </summary>
	protected override void SetHandlers()
	{
		// The stereo mute takes its new state from the inverted left flag and forces the right
		// flag to match; with left muted and right unmuted, one click leaves both unmuted.
		muteStereoBtn.onClick.AddListener (() => 
		{
			bool muteVal = !outputChannel.muteOnLeft;
			outputChannel.muteOnLeft = muteVal;
			outputChannel.muteOnRight = muteVal;

			// During updateInProgress the click changes only the model; nothing is marked as
			// changed and no packet is sent.
			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				// The packet always carries both current mute flags, so one command covers the
				// stereo and single-side buttons alike.
				sendOutputMuteToDSP(outputChannel.chNumber, outputChannel.muteOnLeft, outputChannel.muteOnRight);
			}
		});

		// The left and right mute buttons each flip one side and leave the other as it is.
		muteLeftBtn.onClick.AddListener (() => 
		{
			outputChannel.muteOnLeft = !outputChannel.muteOnLeft;

			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendOutputMuteToDSP(outputChannel.chNumber, outputChannel.muteOnLeft, outputChannel.muteOnRight);
			}
		});

		muteRightBtn.onClick.AddListener (() => 
		{
			outputChannel.muteOnRight = !outputChannel.muteOnRight;

			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendOutputMuteToDSP(outputChannel.chNumber, outputChannel.muteOnLeft, outputChannel.muteOnRight);
			}
		});
		
		// Only the ACR3 flag is sent here; UpdateChannelAndUI handles level refreshes while it is
		// on, via updateLevelFromACR3 and _ignoreLevelFromHWTimeout.
		ACR3LevelBtn.onClick.AddListener (() => 
		{
			outputChannel.ACR3LevelOn = !outputChannel.ACR3LevelOn;

			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendACR3LevelToHardware(outputChannel.chNumber, outputChannel.ACR3LevelOn);
			}
		});

		monoBtn.onClick.AddListener(() => 
		{
			outputChannel.monoOn = !outputChannel.monoOn;

			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendOutputMonoToDSPs(outputChannel.chNumber, outputChannel.monoOn);
			}
		});

		// The link button does not toggle directly; enquireChLinking either asks for confirmation
		// before linking or unlinks at once.
		linkBtn.onClick.AddListener(() => 
		{	
			enquireChLinking();
		});

		// worldPositionStays false keeps the prefab's local position, rotation and scale under the
		// root object.
		pleaseWaitMessage = Instantiate<MessageBox>(messageBoxPrefab);
		pleaseWaitMessage.gameObject.transform.SetParent(transform.root, false);

		linkChMessageBox = Instantiate<MessageBox>(messageBoxPrefab);
		linkChMessageBox.gameObject.transform.SetParent(transform.root, false);

		// Binds No and Yes on linkChMessageBox; it must follow the Instantiate above, since it
		// binds to the new instance.
		setMessageBoxHandlers ();
	}

	/// <summary>
	/// Stereo slider handler. It acts only in the linked EQ state and not on the frame an arrow key
	/// went down, which is left to the OnMove handlers. The value goes to both model sides and to
	/// the left and right sliders, so switching to the split layout shows the same level.
	/// </summary>
	public void sliderOutputLevelStereoOnDrag()
	{
		if(!Input.GetKeyDown(KeyCode.RightArrow) && !Input.GetKeyDown(KeyCode.LeftArrow) && outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
		{
			// Restarts the 0.5 s hold-off, so a hardware level request in that time is discarded
			// rather than moving the slider under the user.
			_ignoreLevelFromHWTimeout = 0;
			updateLevelFromACR3 = false;

			float val = outputChannel.levelLeft = outputChannel.levelRight = levelStereoSlider.value;
			levelLeftSlider.value = levelRightSlider.value = val;

			// Only the dirty mark depends on updateInProgress; the level is sent either way.
			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
			}

			sendOutputLevelToDSPs ();
		}
	}
	
	/// <summary>
	/// Left slider handler, active only in the odd or even (split) EQ states; the packet still
	/// carries both sides' current levels.
	/// </summary>
	public void sliderOutputLevelLeftOnDrag()
	{
		if(!Input.GetKeyDown(KeyCode.RightArrow) && !Input.GetKeyDown(KeyCode.LeftArrow) && (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven))
		{
			_ignoreLevelFromHWTimeout = 0;
			updateLevelFromACR3 = false;

			outputChannel.levelLeft = levelLeftSlider.value;

			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
			}

			sendOutputLevelToDSPs();
		}
	}

	/// <summary>
	/// Right slider handler with the same guards as the left one; it writes only levelRight before
	/// sending both sides.
	/// </summary>
	public void sliderOutputLevelRightOnDrag()
	{
		if(!Input.GetKeyDown(KeyCode.RightArrow) && !Input.GetKeyDown(KeyCode.LeftArrow) && (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven))
		{
			_ignoreLevelFromHWTimeout = 0;
			updateLevelFromACR3 = true;
			
			outputChannel.levelRight = levelRightSlider.value;
			
			if(!updateInProgress)
			{
				Persister.instance.memParamChanged = true;
			}
			
			sendOutputLevelToDSPs ();
		}
	}

	/// <summary>
	/// Keyboard step for the left or stereo slider: each call while an arrow is pressed or held
	/// moves by 0.5, on both sides in the linked state. With levelLeft 0.2 below cMaxOutputLevel,
	/// one right-arrow step would pass the maximum and is clamped to it.
	/// </summary>
	public void sliderOutputLevelLeftOnMove()
	{
		_ignoreLevelFromHWTimeout = 0;

		if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			Debug.Log ("sliderOutputLevelLeftOnMove() - RightArrow - called!");

			Persister.instance.memParamChanged = true;

			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) 
			{
				outputChannel.levelLeft += 0.5f;
				outputChannel.levelRight += 0.5f;
			}
			else
			{
				outputChannel.levelLeft += 0.5f;
			}
			// Both sides are clamped, because in the linked state both were stepped.
			if(outputChannel.levelLeft > StaticVars.cMaxOutputLevel)
			{
				outputChannel.levelLeft = StaticVars.cMaxOutputLevel;
			}
			if(outputChannel.levelRight > StaticVars.cMaxOutputLevel)
			{
				outputChannel.levelRight = StaticVars.cMaxOutputLevel;
			}

			// The stereo and left sliders both follow levelLeft; assigning Slider.value also
			// clamps to each slider's own min and max.
			levelStereoSlider.value = outputChannel.levelLeft;
			levelLeftSlider.value = outputChannel.levelLeft;

			// Linked: the stereo slider value is sent for both sides; split: each side's own
			// slider value.
			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) 
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
			}
			else
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);
			}
		}
		else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			Debug.Log ("sliderOutputLevelLeftOnMove() - LeftArrow - called!");

			Persister.instance.memParamChanged = true;

			// Same stepping as the right-arrow branch, downward by 0.5 and clamped at
			// cMinOutputLevel.
			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) 
			{
				outputChannel.levelLeft -= 0.5f;
				outputChannel.levelRight -= 0.5f;
			}
			else
			{
				outputChannel.levelLeft -= 0.5f;
			}
			if(outputChannel.levelLeft < StaticVars.cMinOutputLevel)
			{
				outputChannel.levelLeft = StaticVars.cMinOutputLevel;
			}
			if(outputChannel.levelRight < StaticVars.cMinOutputLevel)
			{
				outputChannel.levelRight = StaticVars.cMinOutputLevel;
			}
			
			levelStereoSlider.value = outputChannel.levelLeft;
			levelLeftSlider.value = outputChannel.levelLeft;
			
			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) 
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
			}
			else
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);
			}
		}
	}

	/// <summary>
	/// Keyboard step for the right slider only: ±0.5 per call on levelRight, clamped to the output
	/// range, then the packet is built from the slider values.
	/// </summary>
	public void sliderOutputLevelRightOnMove()
	{
		_ignoreLevelFromHWTimeout = 0;

		if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			Debug.Log ("sliderOutputLevelRightOnMove() - RightArrow - called!");

			Persister.instance.memParamChanged = true;

			outputChannel.levelRight += 0.5f;
			if(outputChannel.levelRight > StaticVars.cMaxOutputLevel)
			{
				outputChannel.levelRight = StaticVars.cMaxOutputLevel;
			}
			
			levelRightSlider.value = outputChannel.levelRight;
			
			// In the linked state the packet takes the stereo slider value for both sides rather
			// than levelRight.
			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) 
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
			}
			else
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);
			}
		}
		else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			Debug.Log ("sliderOutputLevelRightOnMove() - LeftArrow - called!");

			Persister.instance.memParamChanged = true;

			outputChannel.levelRight -= 0.5f;
			if(outputChannel.levelRight < StaticVars.cMinOutputLevel)
			{
				outputChannel.levelRight = StaticVars.cMinOutputLevel;
			}
			
			levelRightSlider.value = outputChannel.levelRight;

			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) 
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
			}
			else
			{
				sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);
			}
		}
	}

	/// <summary>
	/// Picks the link pair from linkTo and the device name. If that pair is off, it shows the
	/// overwrite prompt naming the channels that will change and leaves the decision to the dialog
	/// callbacks. If it is on, it clears it and sends the unlink at once with no prompt. A linkTo
	/// outside the handled values, including -1, only sets memParamChanged.
	/// </summary>
	private void enquireChLinking()
	{
		Persister.instance.memParamChanged = true;

		int linkCh = outputChannel.linkTo;
		// One device name maps linkTo 1 or 2 to link34_56 and 3 or 4 to link7_8; every other
		// device maps 0 or 1 to link12_34, 2 or 3 to link56_78 and 4 or 5 to link9_10.
		if(Persister.instance.currentDevice.name == "DM-608")
		{
			if(linkCh == 1 || linkCh == 2)
			{
				if(!MemoriesModifier.currentChLinking.link34_56)
				{
					if(linkCh == 1)
					{
						// The left button reads No and the right Yes, matching the delegates bound
						// in setMessageBoxHandlers.
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "3-4" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
					else if(linkCh == 2)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "5-6" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
				}
				else
				{
					MemoriesModifier.currentChLinking.link34_56 = false;

					// Send link params reset to both channels
					sendChLinkToHardware(StaticVars.cLink34_56Index, false);	
				}
			}
			else if(linkCh == 3 || linkCh == 4)
			{
				if(!MemoriesModifier.currentChLinking.link7_8)
				{
					if(linkCh == 3)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "7" + JsonController.GetText(TextID.override_channel_2,     " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
					else if(linkCh == 4)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "8" + JsonController.GetText(TextID.override_channel_2,     " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
				}
				else
				{
					MemoriesModifier.currentChLinking.link7_8 = false;
					
					// Send link params reset to both channels
					sendChLinkToHardware(StaticVars.cLink7_8Index, false);
				}
			}
		}
		else
		{
			// Same prompt-or-unlink pattern for the three pairs of the other devices.
			if(linkCh == 0 || linkCh == 1)
			{
				if(!MemoriesModifier.currentChLinking.link12_34)
				{
					if(linkCh == 0)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "1-2" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
					else if(linkCh == 1)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "3-4" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
				}
				else
				{
					MemoriesModifier.currentChLinking.link12_34 = false;

					// Send link params reset to both channels
					sendChLinkToHardware(StaticVars.cLink12_34Index, false);	
				}
			}
			else if(linkCh == 2 || linkCh == 3)
			{
				if(!MemoriesModifier.currentChLinking.link56_78)
				{
					if(linkCh == 2)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "5-6" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
					else if(linkCh == 3)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "7-8" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
				}
				else
				{
					MemoriesModifier.currentChLinking.link56_78 = false;
					
					// Send link params reset to both channels
					sendChLinkToHardware(StaticVars.cLink56_78Index, false);
				}
			}
			else if(linkCh == 4 || linkCh == 5)
			{
				if(!MemoriesModifier.currentChLinking.link9_10)
				{
					if(linkCh == 4)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "9" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
					else if(linkCh == 5)
					{
						linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "10" + JsonController.GetText(TextID.override_channel_2,   " settings.\nAre you sure?"),
							JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
					}
				}
				else
				{
					MemoriesModifier.currentChLinking.link9_10 = false;
					
					// Send link params reset to both channels
					sendChLinkToHardware(StaticVars.cLink9_10Index, false);
				}
			}
		}
	}

	/// <summary>
	/// Called from both SetHandlers and InitUIElements, so the dialog is bound to this instance's
	/// callbacks after either.
	/// </summary>
	private void setMessageBoxHandlers()
	{
		linkChMessageBox.setLeftBtnDelegate (linkChMessageBoxNoButton);
		linkChMessageBox.setRightBtnDelegate (linkChMessageBoxYesButton);
	}

	/// <summary>
	/// No still goes through changeLinkState, which writes false and sends an unlink for the pair
	/// even if it was already off.
	/// </summary>
	private void linkChMessageBoxNoButton()
	{
		changeLinkState (false);
	}

	/// <summary>
	/// The link flag is set and sent first, then the copy sequence is armed; its first step fires
	/// once 0.1 s of UpdateChannelAndUI calls have passed.
	/// </summary>
	private void linkChMessageBoxYesButton()
	{
		changeLinkState (true);
		sendingLinkedParamsInProgress = true;
		_timeoutLinkCopyingParams = 0.100f;
	}

	/// <summary>
	/// Uses the same linkTo-to-pair mapping as enquireChLinking, writes the flag into
	/// MemoriesModifier.currentChLinking and sends it to hardware with the pair's index constant.
	/// </summary>
	private void changeLinkState(bool linkState)
	{
		int linkCh = outputChannel.linkTo;
		if(Persister.instance.currentDevice.name == "DM-608")
		{
			if(linkCh == 1 || linkCh == 2)
			{
				MemoriesModifier.currentChLinking.link34_56 = linkState;

				sendChLinkToHardware(StaticVars.cLink34_56Index, linkState);	
			}
			else if(linkCh == 3 || linkCh == 4) 
			{
				MemoriesModifier.currentChLinking.link7_8 = linkState;
				
				sendChLinkToHardware(StaticVars.cLink7_8Index, linkState);
			}
		}
		else
		{
			if(linkCh == 0 || linkCh == 1)
			{
				MemoriesModifier.currentChLinking.link12_34 = linkState;

				sendChLinkToHardware(StaticVars.cLink12_34Index, linkState);	
			}
			else if(linkCh == 2 || linkCh == 3) 
			{
				MemoriesModifier.currentChLinking.link56_78 = linkState;
				
				sendChLinkToHardware(StaticVars.cLink56_78Index, linkState);
			}
			else if(linkCh == 4 || linkCh == 5) 
			{
				MemoriesModifier.currentChLinking.link9_10 = linkState;
				
				sendChLinkToHardware(StaticVars.cLink9_10Index, linkState);
			}
		}
	}

	/// <summary>
	/// Rebuilds the input buttons from the current device's input list, sets the link button label,
	/// rebinds the dialog and fills both routing dropdowns from the model.
	/// </summary>
	protected override void InitUIElements()
	{
		// Ignore processing while creating new input channel objects
		inputChannelsCont.enabled = false;

		// Old buttons are destroyed before new ones are made, so repeated calls do not pile up
		// duplicates.
		inputChannelsCont.transform.DestroyAllChildren ();
		CreateChannelsForContainer (Persister.instance.currentDevice.inputChannels , inputChannelsCont.gameObject.transform);

		// Enable processing again
		inputChannelsCont.enabled = true;

		// linkTo -1 means no partner: the label shows N/A and the button is greyed, and a click
		// then changes nothing, since no branch in enquireChLinking matches -1.
		if(outputChannel.linkTo != -1)
		{
			linkBtn.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.link, "Link") + ": " + Persister.instance.currentDevice.outputChannels[outputChannel.linkTo].chTitle;
		}
		else
		{
			linkBtn.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.link, "Link") + " N/A ";
			linkBtn.image.color = new Color32(35, 35, 35, 255);
		}
		
		setMessageBoxHandlers ();

		// 23 options at indices 0 to 22; the order must stay aligned with the cases in
		// getADSOutputRoutingCode.
		List<string> routingOptions = new List<string>();
		routingOptions.Add("< Channel not used >");
		routingOptions.Add("Front Left Full Range");
		routingOptions.Add("Front Right Full Range");
		routingOptions.Add("Front Left Tweeter");
		routingOptions.Add("Front Right Tweeter");
		routingOptions.Add("Front Left Mid");
		routingOptions.Add("Front Right Mid");
		routingOptions.Add("Front Left Mid-Hi");
		routingOptions.Add("Front Right Mid-Hi");
		routingOptions.Add("Front Left Woofer");
		routingOptions.Add("Front Right Woofer");
		routingOptions.Add("Rear Left Full Range ");
		routingOptions.Add("Rear Right Full Range");
		routingOptions.Add("Rear Left Tweeter");
		routingOptions.Add("Rear Right Tweeter");
		routingOptions.Add("Rear Left Woofer");
		routingOptions.Add("Rear Right  Woofer");
		routingOptions.Add("Center Full Range");
		routingOptions.Add("Center Tweeter");
		routingOptions.Add("Center Woofer");
		routingOptions.Add("Sub-Woofer");
		routingOptions.Add("Left sub-Woofer");
		routingOptions.Add("Right  Sub-Woofer");

		ADSRoutingLeft.ClearOptions ();
		ADSRoutingRight.ClearOptions ();
		ADSRoutingLeft.AddOptions (routingOptions);
		ADSRoutingRight.AddOptions (routingOptions);

		// The dropdowns appear only with ADS hardware online or offline editing on; mono channels
		// show only the left one.
		if(Persister.instance.isADSMaestroHWOnline || Persister.instance.isADSMaestroOfflineEditingOn)
		{
			ADSRoutingLeft.gameObject.SetActive(true);
			if(!outputChannel.isChMono)
			{
				ADSRoutingRight.gameObject.SetActive(true);
			}
			else
			{
				ADSRoutingRight.gameObject.SetActive(false);
			}
		}
		else
		{
			ADSRoutingLeft.gameObject.SetActive(false);
			ADSRoutingRight.gameObject.SetActive(false);
		}

		// The stored index is restored into each dropdown.
		ADSRoutingLeft.value = (int)outputChannel.ADSOutputRoutingLeft;
		ADSRoutingRight.value = (int)outputChannel.ADSOutputRoutingRight;
	}

	/// <summary>
	/// Stores the raw dropdown index and sends the mapped code with the right-channel flag false;
	/// the right-hand version sends true.
	/// </summary>
	public void OnValueChangedADSRoutingLeftDropdown()
	{
		outputChannel.ADSOutputRoutingLeft = (byte)ADSRoutingLeft.value;

		byte routingCode = getADSOutputRoutingCode((byte)ADSRoutingLeft.value);
		sendADSOutputRoutingToHardware (outputChannel.chNumber, routingCode, false);
	}

	public void OnValueChangedADSRoutingRightDropdown()
	{
		outputChannel.ADSOutputRoutingRight = (byte)ADSRoutingRight.value;
		
		byte routingCode = getADSOutputRoutingCode((byte)ADSRoutingRight.value);
		sendADSOutputRoutingToHardware (outputChannel.chNumber, routingCode, true);
	}

	/// <summary>
	/// Copies the model levels into the sliders under updateInProgress, so handlers that check it
	/// skip the dirty mark. The stereo slider takes levelLeft. The clash flag makes the method
	/// clear updateInProgress only if it set it, leaving a caller's update in progress untouched.
	/// </summary>
	protected override void GetDefaultValues()
	{
		bool chUpdateClash = false;
		if(updateInProgress)
		{
			chUpdateClash = true;
		}
		else
		{
			updateInProgress = true;
		}

		levelLeftSlider.value = outputChannel.levelLeft;
		levelRightSlider.value = outputChannel.levelRight;
		levelStereoSlider.value = outputChannel.levelLeft;

		if(!chUpdateClash)
		{
			updateInProgress = false;
		}
	}

	/// <summary>
	/// Makes one button per input channel under the container, labelled with the channel title and
	/// coloured by whether that input is in this output's summing set.
	/// </summary>
	private void CreateChannelsForContainer(List<InputChannel> channels, Transform container)
	{
		// Create new channel objects
		for (int i = 0; i < channels.Count; i++) 
		{
			GameObject go = Instantiate<GameObject> (channelPref);
			go.GetComponentInChildren<Text> ().text = channels [i].chTitle;
			go.transform.SetParent (container);
			// Scale is reset after SetParent because SetParent without a second argument keeps
			// world scale, which can leave the child scaled by the container.
			go.transform.localScale = Vector3.one;

			Button btn = go.GetComponent<Button> ();
			// A per-iteration copy: a C# for-loop variable is shared across iterations, so a
			// lambda capturing i would see channels.Count once the loop ends.
			int idx = i;

			btn.onClick.AddListener (()=>
			{
				OnInputChannelSelected (btn, idx);
			});

			btn.image.color = OutputChannel.IsInputChannelEnabled(idx, outputChannel.inputSummingChannels) ? StaticVars.UI_BLUE : Color.black;
		}
	}

	/// <summary>
	/// Flips the input's membership from the model's current state, recolours the button, updates
	/// inputSummingChannels and sends the whole summing set for this channel.
	/// </summary>
	private void OnInputChannelSelected(Button btn, int channelIdx)
	{
		bool currentState = OutputChannel.IsInputChannelEnabled (channelIdx, outputChannel.inputSummingChannels);
		currentState = !currentState;

		btn.image.color = currentState ? StaticVars.UI_BLUE : Color.black;
	
		outputChannel.modifyInputSummingChannels (channelIdx, currentState);
		sendChannelSummingToDSPs(outputChannel.chNumber, outputChannel.inputSummingChannels);
	}

	/// <summary>
	/// Per-refresh sync. It does nothing without a channel, runs the copy sequence when armed and
	/// otherwise syncs text fields, colours and link mirroring. It also applies or drops hardware
	/// level requests and picks the stereo or split level layout.
	/// </summary>
	protected override void UpdateChannelAndUI ()
	{
		if(outputChannel == null)
		{
			return;
		}
	
		// In ADS mode the routing dropdowns replace the input summing buttons and their label.
		if(Persister.instance.isADSMaestroHWOnline || Persister.instance.isADSMaestroOfflineEditingOn)
		{
			ADSRoutingLeft.gameObject.SetActive(true);
			ADSRoutingRight.gameObject.SetActive(!outputChannel.isChMono);
			inputChannelsCont.gameObject.SetActive(false);
			outputSummingLabel.gameObject.SetActive(false);
		}
		else
		{
			ADSRoutingLeft.gameObject.SetActive(false);
			ADSRoutingRight.gameObject.SetActive(false);
			inputChannelsCont.gameObject.SetActive(true);
			outputSummingLabel.gameObject.SetActive(true);
		}

		if(updateLevelSliders)
		{
			updateLevelSliders = false;
			levelStereoSlider.value = outputChannel.levelLeft;
			levelLeftSlider.value = outputChannel.levelLeft;
			levelRightSlider.value = outputChannel.levelRight;
		}

		// While the sequence runs, the block below is skipped, so no text sync, colour update or
		// per-refresh linking happens.
		if(sendingLinkedParamsInProgress)
		{
			copyParamsToLinkedCh();
		}

		if(!sendingLinkedParamsInProgress)
		{
			// float.Parse throws on empty text or text that still carries a suffix, such as the dB
			// text added below. The exception is logged and skipped, and the focus flags are still
			// updated, so the same text is not retried.
			try
			{
				// Commit on focus loss: the slider clamps the parsed number to its range, and the
				// model takes the clamped slider value for both sides.
				if(!levelStereoText.isFocused && _levelStereoTextWasFocused)
				{
					levelStereoSlider.value = float.Parse(levelStereoText.text);
					outputChannel.levelLeft = outputChannel.levelRight = levelStereoSlider.value;
					levelStereoText.text += JsonController.GetText(TextID.db, "dB");

					sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
				}
				else if(!levelStereoText.isFocused)
				{
					levelStereoText.text = levelStereoSlider.value.ToString ("0.0") + JsonController.GetText(TextID.db, "dB");
				}
				
				if(!levelLeftText.isFocused && _levelLeftTextWasFocused)
				{
					levelLeftSlider.value = float.Parse(levelLeftText.text);
					outputChannel.levelLeft = levelLeftSlider.value;
					levelLeftText.text += JsonController.GetText(TextID.db, "dB");

					sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
				}
				else if(!levelLeftText.isFocused)
				{
					levelLeftText.text = levelLeftSlider.value.ToString ("0.0") + JsonController.GetText(TextID.db, "dB");
				}
				
				if(!levelRightText.isFocused && _levelRightTextWasFocused)
				{
					levelRightSlider.value = float.Parse(levelRightText.text);
					outputChannel.levelRight = levelRightSlider.value;
					levelRightText.text += JsonController.GetText(TextID.db, "dB");

					sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
				}
				else if(!levelRightText.isFocused)
				{
					levelRightText.text = levelRightSlider.value.ToString ("0.0") + JsonController.GetText(TextID.db, "dB");
				}
			}
			catch(Exception e)
			{
				Debug.Log (e);
			}
			
			// Recorded after the checks so the next refresh can detect the focused-to-unfocused
			// transition.
			_levelStereoTextWasFocused = levelStereoText.isFocused;
			_levelLeftTextWasFocused = levelLeftText.isFocused;
			_levelRightTextWasFocused = levelRightText.isFocused;

			// In split states the per-side mute buttons show each flag; otherwise the stereo
			// button shows the left flag.
			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven)
			{
				muteLeftBtn.image.color = outputChannel.muteOnLeft ? StaticVars.UI_BLUE : Color.black;
				muteRightBtn.image.color = outputChannel.muteOnRight ? StaticVars.UI_BLUE : Color.black;
			}
			else
			{
				muteStereoBtn.image.color = outputChannel.muteOnLeft ? StaticVars.UI_BLUE : Color.black;
			}

			ACR3LevelBtn.image.color = outputChannel.ACR3LevelOn ? StaticVars.UI_BLUE : Color.black;
			monoBtn.image.color = outputChannel.monoOn ? StaticVars.UI_BLUE : Color.black;
			
			// For mono channels the mono button is disabled and greyed, overriding the colour set
			// just above.
			if(outputChannel.isChMono)
			{
				monoBtn.enabled = false;
				monoBtn.image.color = new Color32(35, 35, 35, 255);
				monoBtn.GetComponentInChildren<Text>().color = new Color32(100, 100, 100, 255);
			}
			else
			{
				monoBtn.enabled = true;
				monoBtn.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
			}
			
			// The link button colour shows the pair's flag, and while that flag is on,
			// updateLinkedCh runs on every refresh.
			int linkCh = outputChannel.linkTo;
			if(Persister.instance.currentDevice.name == "DM-608")
			{
				if(linkCh == 1 || linkCh == 2)
				{
					bool linkState = MemoriesModifier.currentChLinking.link34_56;
					linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;

					if(linkState)
					{
						updateLinkedCh();
					}
				}
				else if(linkCh == 3 || linkCh == 4)
				{
					bool linkState = MemoriesModifier.currentChLinking.link7_8;
					linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
					
					if(linkState)
					{
						updateLinkedCh();
					}
				}
			}
			else
			{
				if(linkCh == 0 || linkCh == 1)
				{
					bool linkState = MemoriesModifier.currentChLinking.link12_34;
					linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;

					if(linkState)
					{
						updateLinkedCh();
					}
				}
				else if(linkCh == 2 || linkCh == 3)
				{
					bool linkState = MemoriesModifier.currentChLinking.link56_78;
					linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
					
					if(linkState)
					{
						updateLinkedCh();
					}
				}
				else if(linkCh == 4 || linkCh == 5)
				{
					bool linkState = MemoriesModifier.currentChLinking.link9_10;
					linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
					
					if(linkState)
					{
						updateLinkedCh();
					}
				}
			}	

			// Hardware level requests: after a drag at t = 0 the timer restarts, and for the next
			// 0.5 s any updateLevelFromACR3 request is cleared with no effect. After that, a set
			// request with ACR3 level on copies the model levels into the sliders once.
			if(outputChannel.ACR3LevelOn && updateLevelFromACR3 && _ignoreLevelFromHWTimeout >= 0.5f)
			{
				updateLevelFromACR3 = false;
				if(outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
				{
					levelStereoSlider.value = outputChannel.levelLeft;
				}
				else
				{
					levelLeftSlider.value = outputChannel.levelLeft;
					levelRightSlider.value = outputChannel.levelRight;
				}
			}
			else if(_ignoreLevelFromHWTimeout < 0.5f)
			{
				updateLevelFromACR3 = false;
				_ignoreLevelFromHWTimeout += Time.deltaTime;
			}
			
			// Split states show the left/right level group; the linked state shows the stereo
			// group.
			if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven)
			{
				leftRightLevel.SetActive(true);
				stereoLevel.SetActive(false);
			}
			else
			{
				leftRightLevel.SetActive(false);
				stereoLevel.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Runs the six mirroring passes toward the partner channel; skipped when linkTo is -1.
	/// </summary>
	private void updateLinkedCh()
	{
		if(outputChannel.linkTo != -1)
		{
			updateSummingBlockLinking ((byte)outputChannel.linkTo);
			updateAccubassLinking ((byte)outputChannel.linkTo);
			updateDelayLinking ((byte)outputChannel.linkTo);
			updateAllPassLinking ((byte)outputChannel.linkTo);
			updateXOverLinking ((byte)outputChannel.linkTo);
			updateEQLinking ((byte)outputChannel.linkTo);		
		}
	}
		
	/// <summary>
	/// Each change is copied into the partner's model at once and restarts its 0.1 s timer, so a
	/// continuous drag sends only after it stops. Left and right levels share one timer in an
	/// else-if, so a change on both sides takes two refreshes to copy, and the single packet then
	/// carries both.
	/// </summary>
	private void updateSummingBlockLinking(byte linkingTo)
	{
		if(Persister.instance.currentDevice.outputChannels[linkingTo].levelLeft != outputChannel.levelLeft) 
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].levelLeft = outputChannel.levelLeft;
			_timeoutLinkOutputLevel = 0.1f;
		}
		else if(Persister.instance.currentDevice.outputChannels[linkingTo].levelRight != outputChannel.levelRight)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].levelRight = outputChannel.levelRight;
			_timeoutLinkOutputLevel = 0.1f;
		}
		else if(_timeoutLinkOutputLevel > 0)
		{
			_timeoutLinkOutputLevel -= Time.deltaTime;
		}
		else if(_timeoutLinkOutputLevel > -0.5f)
		{
			sendOutputLevelToDSPs((byte)outputChannel.linkTo, outputChannel.levelLeft, outputChannel.levelRight);
			_timeoutLinkOutputLevel = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].monoOn != outputChannel.monoOn)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].monoOn = outputChannel.monoOn;
			_timeoutLinkMono = 0.1f;
		}
		else if(_timeoutLinkMono > 0)
		{
			_timeoutLinkMono -= Time.deltaTime;
		}
		else if(_timeoutLinkMono > -0.5f)
		{
			sendOutputMonoToDSPs((byte)outputChannel.linkTo, outputChannel.monoOn);
			_timeoutLinkMono = -1;
		}
		
		// Strings compare by value here, so only a real change in the summing set arms the timer.
		if(Persister.instance.currentDevice.outputChannels[linkingTo].inputSummingChannels != outputChannel.inputSummingChannels)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].inputSummingChannels = outputChannel.inputSummingChannels;
			_timeoutLinkInputSumming = 0.1f;
		}
		else if(_timeoutLinkInputSumming > 0)
		{
			_timeoutLinkInputSumming -= Time.deltaTime;
		}
		else if(_timeoutLinkInputSumming > -0.5f)
		{
			sendChannelSummingToDSPs((byte)outputChannel.linkTo, outputChannel.inputSummingChannels);
			_timeoutLinkInputSumming = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].ACR3LevelOn != outputChannel.ACR3LevelOn)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].ACR3LevelOn = outputChannel.ACR3LevelOn;
			_timeoutLinkACR3Level = 0.1f;
		}
		else if(_timeoutLinkACR3Level > 0)
		{
			_timeoutLinkACR3Level -= Time.deltaTime;
		}
		else if(_timeoutLinkACR3Level > -0.5f)
		{
			sendACR3LevelToHardware((byte)outputChannel.linkTo, outputChannel.ACR3LevelOn);
			_timeoutLinkACR3Level = -1;
		}
		
		// Mute left and right also share one timer, and one packet carries both flags.
		if(Persister.instance.currentDevice.outputChannels[linkingTo].muteOnLeft != outputChannel.muteOnLeft)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].muteOnLeft = outputChannel.muteOnLeft;		
			_timeoutLinkMute = 0.1f;
		}
		else if(Persister.instance.currentDevice.outputChannels[linkingTo].muteOnRight != outputChannel.muteOnRight)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].muteOnRight = outputChannel.muteOnRight;
			_timeoutLinkMute = 0.1f;
		}
		else if(_timeoutLinkMute > 0)
		{
			_timeoutLinkMute -= Time.deltaTime;
		}
		else if(_timeoutLinkMute > -0.5f)
		{
			sendOutputMuteToDSP((byte)outputChannel.linkTo, outputChannel.muteOnLeft, outputChannel.muteOnRight);
			_timeoutLinkMute = -1;
		}
	}

	/// <summary>
	/// Mirrors the accubass level, threshold and bypass, each with its own 0.1 s timer and send
	/// call.
	/// </summary>
	private void updateAccubassLinking(byte linkingTo)
	{
		if(Persister.instance.currentDevice.outputChannels[linkingTo].accubassLevel != outputChannel.accubassLevel) 
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].accubassLevel = outputChannel.accubassLevel;
			_timeoutLinkAccubassLevel = 0.1f;
		}
		else if(_timeoutLinkAccubassLevel > 0)
		{
			_timeoutLinkAccubassLevel -= Time.deltaTime;
		}
		else if(_timeoutLinkAccubassLevel > -0.5f)
		{
			AccuBassModifier.sendAccubassLevelToDSPs (linkingTo, outputChannel.accubassLevel);
			_timeoutLinkAccubassLevel = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].accubassThres != outputChannel.accubassThres) 
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].accubassThres = outputChannel.accubassThres;
			_timeoutLinkAccubassThres = 0.1f;
		}
		else if(_timeoutLinkAccubassThres > 0)
		{
			_timeoutLinkAccubassThres -= Time.deltaTime;
		}
		else if(_timeoutLinkAccubassThres > -0.5f)
		{
			AccuBassModifier.sendAccubassThresholdToDSPs (linkingTo, outputChannel.accubassThres);
			_timeoutLinkAccubassThres = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].accubassBypassOn != outputChannel.accubassBypassOn) 
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].accubassBypassOn = outputChannel.accubassBypassOn;
			_timeoutLinkAccubassBypass = 0.1f;
		}
		else if(_timeoutLinkAccubassBypass > 0)
		{
			_timeoutLinkAccubassBypass -= Time.deltaTime;
		}
		else if(_timeoutLinkAccubassBypass > -0.5f)
		{
			AccuBassModifier.sendAccubassBypassToDSPs (linkingTo, outputChannel.accubassBypassOn);
			_timeoutLinkAccubassBypass = -1;
		}
	}

	/// <summary>
	/// Mono channels mirror monoDelay and only the left 180deg flag; stereo channels mirror both
	/// delays and both 180deg flags. Both branches share _timeoutLink180degLeft.
	/// </summary>
	private void updateDelayLinking(byte linkingTo)
	{
		if(outputChannel.isChMono) 
		{
			if(Persister.instance.currentDevice.outputChannels[linkingTo].monoDelay != outputChannel.monoDelay)
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].monoDelay = outputChannel.monoDelay;
				_timeoutLinkDelayMono = 0.1f;
			}
			else if(_timeoutLinkDelayMono > 0)
			{
				_timeoutLinkDelayMono -= Time.deltaTime;
			}
			else if(_timeoutLinkDelayMono > -0.5f)
			{
				CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs (linkingTo, outputChannel.monoDelay);
				_timeoutLinkDelayMono = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo]._180degOnLeft != outputChannel._180degOnLeft)
			{
				Persister.instance.currentDevice.outputChannels[linkingTo]._180degOnLeft = outputChannel._180degOnLeft;
				_timeoutLink180degLeft = 0.1f;
			}
			else if(_timeoutLink180degLeft > 0)
			{
				_timeoutLink180degLeft -= Time.deltaTime;
			}
			else if(_timeoutLink180degLeft > -0.5f)
			{
				// The second argument is 0 for the left flag and 1 for the right, as in the stereo
				// branch.
				CrossoverOutDelayModifier.sendOutput180degToDSP((byte)outputChannel.linkTo, 0, outputChannel._180degOnLeft);
				_timeoutLink180degLeft = -1;
			}
		}
		else 
		{
			if(Persister.instance.currentDevice.outputChannels[linkingTo].leftDelay != outputChannel.leftDelay)
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].leftDelay = outputChannel.leftDelay;
				_timeoutLinkDelayLeft = 0.1f;
			}
			else if(_timeoutLinkDelayLeft > 0)
			{
				_timeoutLinkDelayLeft -= Time.deltaTime;
			}
			else if(_timeoutLinkDelayLeft > -0.5f)
			{
				CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs (linkingTo, outputChannel.leftDelay);
				_timeoutLinkDelayLeft = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo].rightDelay != outputChannel.rightDelay)
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].rightDelay = outputChannel.rightDelay;
				_timeoutLinkDelayRight = 0.1f;
			}
			else if(_timeoutLinkDelayRight > 0)
			{
				_timeoutLinkDelayRight -= Time.deltaTime;
			}
			else if(_timeoutLinkDelayRight > -0.5f)
			{
				CrossoverOutDelayModifier.sendOutputDelayRightToDSPs (linkingTo, outputChannel.rightDelay);
				_timeoutLinkDelayRight = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo]._180degOnLeft != outputChannel._180degOnLeft)
			{
				Persister.instance.currentDevice.outputChannels[linkingTo]._180degOnLeft = outputChannel._180degOnLeft;
				_timeoutLink180degLeft = 0.1f;
			}
			else if(_timeoutLink180degLeft > 0)
			{
				_timeoutLink180degLeft -= Time.deltaTime;
			}
			else if(_timeoutLink180degLeft > -0.5f)
			{
				CrossoverOutDelayModifier.sendOutput180degToDSP((byte)outputChannel.linkTo, 0, outputChannel._180degOnLeft);
				_timeoutLink180degLeft = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo]._180degOnRight != outputChannel._180degOnRight) 
			{
				Persister.instance.currentDevice.outputChannels[linkingTo]._180degOnRight = outputChannel._180degOnRight;
				_timeoutLink180degRight = 0.1f;
			}
			else if(_timeoutLink180degRight > 0)
			{
				_timeoutLink180degRight -= Time.deltaTime;
			}
			else if(_timeoutLink180degRight > -0.5f)
			{
				CrossoverOutDelayModifier.sendOutput180degToDSP((byte)outputChannel.linkTo, 1, outputChannel._180degOnRight);
				_timeoutLink180degRight = -1;
			}
		}
	}

	/// <summary>
	/// All-pass mirroring uses 0.2 s timers, one per band and parameter; right-side values are
	/// mirrored only for non-mono channels. Every send passes this channel's APFChState.
	/// </summary>
	private void updateAllPassLinking(byte linkingTo)
	{
		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFChState != outputChannel.APFChState)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFChState = outputChannel.APFChState;
			_timeoutLinkAPFChState = 0.2f;
		}
		else if(_timeoutLinkAPFChState > 0)
		{
			_timeoutLinkAPFChState -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFChState > -0.5f)
		{
			OutputAllPassModifier.sendAPFChannelToDSP (linkingTo, outputChannel.APFChState);
			_timeoutLinkAPFChState = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqLeft[0] != outputChannel.APFFreqLeft[0])
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqLeft[0] = outputChannel.APFFreqLeft[0];
			_timeoutLinkAPFFreqBand0Left = 0.2f;
		}
		else if(_timeoutLinkAPFFreqBand0Left > 0)
		{
			_timeoutLinkAPFFreqBand0Left -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFFreqBand0Left > -0.5f)
		{
			OutputAllPassModifier.sendAPFFreqToDSP (linkingTo, outputChannel.APFChState, 0, outputChannel.APFFreqLeft[0], false);
			_timeoutLinkAPFFreqBand0Left = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqLeft[1] != outputChannel.APFFreqLeft[1])
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqLeft[1] = outputChannel.APFFreqLeft[1];
			_timeoutLinkAPFFreqBand1Left = 0.2f;
		}
		else if(_timeoutLinkAPFFreqBand1Left > 0)
		{
			_timeoutLinkAPFFreqBand1Left -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFFreqBand1Left > -0.5f)
		{
			OutputAllPassModifier.sendAPFFreqToDSP (linkingTo, outputChannel.APFChState, 1, outputChannel.APFFreqLeft[1], false);
			_timeoutLinkAPFFreqBand1Left = -1;
		}

		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFQLeft[0] != outputChannel.APFQLeft[0])
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFQLeft[0] = outputChannel.APFQLeft[0];
			_timeoutLinkAPFQBand0Left = 0.2f;
		}
		else if(_timeoutLinkAPFQBand0Left > 0)
		{
			_timeoutLinkAPFQBand0Left -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFQBand0Left > -0.5f)
		{
			OutputAllPassModifier.sendAPF_QToDSP (linkingTo, outputChannel.APFChState, 0, outputChannel.APFQLeft[0]);
			_timeoutLinkAPFQBand0Left = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFQLeft[1] != outputChannel.APFQLeft[1])
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFQLeft[1] = outputChannel.APFQLeft[1];
			_timeoutLinkAPFQBand1Left = 0.2f;
		}
		else if(_timeoutLinkAPFQBand1Left > 0)
		{
			_timeoutLinkAPFQBand1Left -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFQBand1Left > -0.5f)
		{
			OutputAllPassModifier.sendAPF_QToDSP (linkingTo, outputChannel.APFChState, 1, outputChannel.APFQLeft[1]);
			_timeoutLinkAPFQBand1Left = -1;
		}

		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionLeft[0] != outputChannel.APFOrderOptionLeft[0])
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionLeft[0] = outputChannel.APFOrderOptionLeft[0];
			_timeoutLinkAPFOrderBand0Left = 0.2f;
		}
		else if(_timeoutLinkAPFOrderBand0Left > 0)
		{
			_timeoutLinkAPFOrderBand0Left -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFOrderBand0Left > -0.5f)
		{
			OutputAllPassModifier.sendAPFOrderToDSP (linkingTo, outputChannel.APFChState, 0, outputChannel.APFOrderOptionLeft[0]);
			_timeoutLinkAPFOrderBand0Left = -1;
		}

		if(Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionLeft[1] != outputChannel.APFOrderOptionLeft[1])
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionLeft[1] = outputChannel.APFOrderOptionLeft[1];
			_timeoutLinkAPFOrderBand1Left = 0.2f;
		}
		else if(_timeoutLinkAPFOrderBand1Left > 0)
		{
			_timeoutLinkAPFOrderBand1Left -= Time.deltaTime;
		}
		else if(_timeoutLinkAPFOrderBand1Left > -0.5f)
		{
			OutputAllPassModifier.sendAPFOrderToDSP (linkingTo, outputChannel.APFChState, 1, outputChannel.APFOrderOptionLeft[1]);
			_timeoutLinkAPFOrderBand1Left = -1;
		}

		if(outputChannel.isChMono == false)
		{
			if(Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqRight[0] != outputChannel.APFFreqRight[0])
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqRight[0] = outputChannel.APFFreqRight[0];
				_timeoutLinkAPFFreqBand0Right = 0.2f;
			}
			else if(_timeoutLinkAPFFreqBand0Right > 0)
			{
				_timeoutLinkAPFFreqBand0Right -= Time.deltaTime;
			}
			else if(_timeoutLinkAPFFreqBand0Right > -0.5f)
			{
				OutputAllPassModifier.sendAPFFreqToDSP (linkingTo, outputChannel.APFChState, 0, outputChannel.APFFreqRight[0], false);
				_timeoutLinkAPFFreqBand0Right = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqRight[1] != outputChannel.APFFreqRight[1])
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].APFFreqRight[1] = outputChannel.APFFreqRight[1];
				_timeoutLinkAPFFreqBand1Right = 0.2f;
			}
			else if(_timeoutLinkAPFFreqBand1Right > 0)
			{
				_timeoutLinkAPFFreqBand1Right -= Time.deltaTime;
			}
			else if(_timeoutLinkAPFFreqBand1Right > -0.5f)
			{
				OutputAllPassModifier.sendAPFFreqToDSP (linkingTo, outputChannel.APFChState, 1, outputChannel.APFFreqRight[1], false);
				_timeoutLinkAPFFreqBand1Right = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo].APFQRight[0] != outputChannel.APFQRight[0])
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].APFQRight[0] = outputChannel.APFQRight[0];
				_timeoutLinkAPFQBand0Right = 0.2f;
			}
			else if(_timeoutLinkAPFQBand0Right > 0)
			{
				_timeoutLinkAPFQBand0Right -= Time.deltaTime;
			}
			else if(_timeoutLinkAPFQBand0Right > -0.5f)
			{
				OutputAllPassModifier.sendAPF_QToDSP (linkingTo, outputChannel.APFChState, 0, outputChannel.APFQRight[0]);
				_timeoutLinkAPFQBand0Right = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo].APFQRight[1] != outputChannel.APFQRight[1])
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].APFQRight[1] = outputChannel.APFQRight[1];
				_timeoutLinkAPFQBand1Right = 0.2f;
			}
			else if(_timeoutLinkAPFQBand1Right > 0)
			{
				_timeoutLinkAPFQBand1Right -= Time.deltaTime;
			}
			else if(_timeoutLinkAPFQBand1Right > -0.5f)
			{
				OutputAllPassModifier.sendAPF_QToDSP (linkingTo, outputChannel.APFChState, 1, outputChannel.APFQRight[1]);
				_timeoutLinkAPFQBand1Right = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionRight[0] != outputChannel.APFOrderOptionRight[0])
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionRight[0] = outputChannel.APFOrderOptionRight[0];
				_timeoutLinkAPFOrderBand0Right = 0.2f;
			}
			else if(_timeoutLinkAPFOrderBand0Right > 0)
			{
				_timeoutLinkAPFOrderBand0Right -= Time.deltaTime;
			}
			else if(_timeoutLinkAPFOrderBand0Right > -0.5f)
			{
				OutputAllPassModifier.sendAPFOrderToDSP (linkingTo, outputChannel.APFChState, 0, outputChannel.APFOrderOptionRight[0]);
				_timeoutLinkAPFOrderBand0Right = -1;
			}
			
			if(Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionRight[1] != outputChannel.APFOrderOptionRight[1])
			{
				Persister.instance.currentDevice.outputChannels[linkingTo].APFOrderOptionRight[1] = outputChannel.APFOrderOptionRight[1];
				_timeoutLinkAPFOrderBand1Right = 0.2f;
			}
			else if(_timeoutLinkAPFOrderBand1Right > 0)
			{
				_timeoutLinkAPFOrderBand1Right -= Time.deltaTime;
			}
			else if(_timeoutLinkAPFOrderBand1Right > -0.5f)
			{
				OutputAllPassModifier.sendAPFOrderToDSP (linkingTo, outputChannel.APFChState, 1, outputChannel.APFOrderOptionRight[1]);
				_timeoutLinkAPFOrderBand1Right = -1;
			}
		}
	}

	/// <summary>
	/// For some pairs the partner's crossover frequencies are derived from this channel's rather
	/// than copied: Lo2Hi for one partner index, Hi2Lo for the other, and a direct copy for the
	/// last pair of each named device. This runs every refresh, and change detection uses
	/// _prevLinkedChXOver* instead of this channel's values.
	/// </summary>
	private void updateXOverLinking(byte linkingTo)
	{
		// Two device names get their own pair tables; any other device handles only the link12_34
		// pair.
		if(Persister.instance.currentDevice.name == "DM-810")
		{
			if(MemoriesModifier.currentChLinking.link12_34 && linkingTo == 1)
			{
				copyXOverLinkParamsLo2Hi (linkingTo);
			}
			else if(MemoriesModifier.currentChLinking.link12_34 && linkingTo == 0)
			{
				copyXOverLinkParamsHi2Lo (linkingTo);
			}
			
			if(MemoriesModifier.currentChLinking.link56_78 && linkingTo == 2)
			{
				copyXOverLinkParamsLo2Hi (linkingTo);
			}
			else if(MemoriesModifier.currentChLinking.link56_78 && linkingTo == 3)
			{
				copyXOverLinkParamsHi2Lo (linkingTo);
			}
			
			if(MemoriesModifier.currentChLinking.link9_10 && (linkingTo == 4 || linkingTo == 5))
			{
				Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq = outputChannel.xoverLowFreq;
				Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq = outputChannel.xoverHighFreq;
			}
		}
		else if(Persister.instance.currentDevice.name == "DM-608")
		{
			if(MemoriesModifier.currentChLinking.link34_56 && linkingTo == 1)
			{
				copyXOverLinkParamsLo2Hi (linkingTo);
			}
			else if(MemoriesModifier.currentChLinking.link34_56 && linkingTo == 2)
			{
				copyXOverLinkParamsHi2Lo (linkingTo);
			}		
			
			if(MemoriesModifier.currentChLinking.link7_8 && (linkingTo == 3 || linkingTo == 4))
			{
				Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq = outputChannel.xoverLowFreq;
				Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq = outputChannel.xoverHighFreq;
			}
		}
		else
		{
			if(MemoriesModifier.currentChLinking.link12_34 && linkingTo == 1)
			{
				copyXOverLinkParamsLo2Hi (linkingTo);
			}
			else if(MemoriesModifier.currentChLinking.link12_34 && linkingTo == 0)
			{
				copyXOverLinkParamsHi2Lo (linkingTo);
			}
		}
		
		// When the partner's stored low frequency differs from the last one seen, the timer is
		// armed, except on a first sighting (recorded value 0), and the new value is recorded. The
		// first refresh after linking records 2000 without sending; a later 2500 arms the 0.1 s
		// timer.
		if(Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq != _prevLinkedChXOverLowFreq[linkingTo]) 
		{
			if(_prevLinkedChXOverLowFreq[linkingTo] != 0) 
			{
				_timeoutLinkXOverLowFreq = 0.1f;
			}
			
			_prevLinkedChXOverLowFreq[linkingTo] = Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq;
		}
		else if(_timeoutLinkXOverLowFreq > 0)
		{
			_timeoutLinkXOverLowFreq -= Time.deltaTime;
		}
		else if(_timeoutLinkXOverLowFreq > -0.5f)
		{
			CrossoverOutDelayModifier.sendXOverLowFreqToDSPs (linkingTo, (int)Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq, false);
			_timeoutLinkXOverLowFreq = -1;
		}

		if(Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq != _prevLinkedChXOverHighFreq[linkingTo]) 
		{
			if(_prevLinkedChXOverHighFreq[linkingTo] != 0)
			{
				_timeoutLinkXOverHighFreq = 0.1f;
			}
			
			_prevLinkedChXOverHighFreq[linkingTo] = Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq;
		}
		else if(_timeoutLinkXOverHighFreq > 0)
		{
			_timeoutLinkXOverHighFreq -= Time.deltaTime;
		}
		else if(_timeoutLinkXOverHighFreq > -0.5f)
		{
			CrossoverOutDelayModifier.sendXOverHighFreqToDSPs (linkingTo, (int)Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq, false);
			_timeoutLinkXOverHighFreq = -1;
 		}

		// Slopes are copied directly; a change in either slope sends both in one packet.
		if(Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowSlope != outputChannel.xoverLowSlope)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowSlope = outputChannel.xoverLowSlope;
			_timeoutLinkXOverLowSlope = 0.1f;
		}
		else if(_timeoutLinkXOverLowSlope > 0)
		{
			_timeoutLinkXOverLowSlope -= Time.deltaTime;
		}
		else if(_timeoutLinkXOverLowSlope > -0.5f)
		{
			CrossoverOutDelayModifier.sendXOverSlopeToDSPs(linkingTo, outputChannel.xoverLowSlope, outputChannel.xoverHighSlope);
			_timeoutLinkXOverLowSlope = -1;
		}
		
		if(Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighSlope != outputChannel.xoverHighSlope)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighSlope = outputChannel.xoverHighSlope;			
			_timeoutLinkXOverHighSlope = 0.1f;
		}
		else if(_timeoutLinkXOverHighSlope > 0)
		{
			_timeoutLinkXOverHighSlope -= Time.deltaTime;
		}
		else if(_timeoutLinkXOverHighSlope > -0.5f)
		{
			CrossoverOutDelayModifier.sendXOverSlopeToDSPs(linkingTo, outputChannel.xoverLowSlope, outputChannel.xoverHighSlope);
			_timeoutLinkXOverHighSlope = -1;
		}
	}

	/// <summary>
	/// The partner's low frequency takes this channel's high. If this high is above half the
	/// partner's high, the partner's high becomes twice this high, capped at cXOverMaxFreq. If this
	/// high is above 3500, the partner's low is clamped to 3500. With this high 2000 and partner
	/// high 3000: 2000 &gt; 1500, so the partner gets low 2000 and high 4000.
	/// </summary>
	private void copyXOverLinkParamsHi2Lo(byte linkingTo)
	{
		Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq = outputChannel.xoverHighFreq;
		
		if(outputChannel.xoverHighFreq > Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq / 2) 
		{
			Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq = 2 * outputChannel.xoverHighFreq;
			
			if(Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq > StaticVars.cXOverMaxFreq) 
			{
				Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq = StaticVars.cXOverMaxFreq;
			}
		}
		
		if(outputChannel.xoverHighFreq > 3500) 
		{
			Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq = 3500;
		}
	}
	
	/// <summary>
	/// The partner's high frequency takes this channel's low. If that is below twice the partner's
	/// low, the partner's low becomes half of it, floored at cXOverMinFreq. With this low 300 and
	/// partner low 200: 300 &lt; 400, so the partner gets high 300 and low 150. If this low is
	/// below 100, the partner's high is forced to 100 at the end.
	/// </summary>
	private void copyXOverLinkParamsLo2Hi(byte linkingTo)
	{
		Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq = outputChannel.xoverLowFreq;
		
		if(outputChannel.xoverLowFreq < 2 * Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq)
		{
			Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq = outputChannel.xoverLowFreq / 2;
			
			if(Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq < StaticVars.cXOverMinFreq)
			{
				Persister.instance.currentDevice.outputChannels [linkingTo].xoverLowFreq = StaticVars.cXOverMinFreq;
			}
		}
		
		if(outputChannel.xoverLowFreq < 100)
		{
			Persister.instance.currentDevice.outputChannels [linkingTo].xoverHighFreq = 100;
		}
	}

	/// <summary>
	/// EQ bypass uses its own 0.1 s timer. Band values and the EQLinkState change share one 0.8 s
	/// timer, so one all-bands packet follows the last change. Within each band the left value is
	/// checked before the right in an else-if.
	/// </summary>
	private void updateEQLinking(byte linkingTo)
	{
		if(Persister.instance.currentDevice.outputChannels[linkingTo].EQBypass != outputChannel.EQBypass) 
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].EQBypass = outputChannel.EQBypass;
			_timeoutLinkEQBypass = 0.1f;
		}
		else if(_timeoutLinkEQBypass > 0)
		{
			_timeoutLinkEQBypass -= Time.deltaTime;
		}
		else if(_timeoutLinkEQBypass > -0.5f)
		{
			EQBaseController.sendEQBypassToDSP (linkingTo, outputChannel.EQBypass);
			_timeoutLinkEQBypass = -1;
		}
		
		// eqType other than 1 uses the EQValues arrays; eqType 1 uses the PEQ arrays, plus the Q
		// and frequency arrays mirrored further down.
		if(EQObject.eqType != 1)
		{
			for (int i = 0; i < StaticVars.cMaxNumEQBands; i++) 
			{
				if(Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesLeft[i] != outputChannel.EQValuesLeft[i])
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesLeft[i] = outputChannel.EQValuesLeft[i];
					_timeoutLinkEQValues = 0.8f;
				}
				else if(Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesRight[i] != outputChannel.EQValuesRight[i])
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesRight[i] = outputChannel.EQValuesRight[i];
					_timeoutLinkEQValues = 0.8f;
				}
			}
		}
		else
		{
			for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) 
			{
				if(Persister.instance.currentDevice.outputChannels[linkingTo].PEQValuesLeft[i] != outputChannel.PEQValuesLeft[i])
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].PEQValuesLeft[i] = outputChannel.PEQValuesLeft[i];
					_timeoutLinkEQValues = 0.8f;
				}
				else if(Persister.instance.currentDevice.outputChannels[linkingTo].PEQValuesRight[i] != outputChannel.PEQValuesRight[i])
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].PEQValuesRight[i] = outputChannel.PEQValuesRight[i];
					_timeoutLinkEQValues = 0.8f;
				}
			}
		}

		if(Persister.instance.currentDevice.outputChannels[linkingTo].EQLinkState != outputChannel.EQLinkState)
		{
			Persister.instance.currentDevice.outputChannels[linkingTo].EQLinkState = outputChannel.EQLinkState;
			_timeoutLinkEQValues = 0.8f;
		}

		if(_timeoutLinkEQValues > 0)
		{
			_timeoutLinkEQValues -= Time.deltaTime;
		}
		else if(_timeoutLinkEQValues > -0.5f)
		{
			// The left array is sent when the state is odd or linked, otherwise the right. For
			// PEQ, if either EQBaseController moving flag is set when the timer runs out, nothing
			// is sent, yet the timer still goes idle.
			if(EQObject.eqType != 1)
			{
				if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
				{
					EQBaseController.sendEQAllBandsToDSP(linkingTo, outputChannel.EQValuesLeft, outputChannel.EQLinkState);
				}
				else
				{
					EQBaseController.sendEQAllBandsToDSP(linkingTo, outputChannel.EQValuesRight, outputChannel.EQLinkState);
				}
			}
			else if(EQBaseController._movingPEQSlider == false && EQBaseController._movingQbubble == false)
			{
				if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
				{
					EQBaseController.sendPEQAllBandsToDSP(linkingTo, outputChannel.PEQValuesLeft, outputChannel.EQLinkState);
				}
				else
				{
					EQBaseController.sendPEQAllBandsToDSP(linkingTo, outputChannel.PEQValuesRight, outputChannel.EQLinkState);
				}
			}
			
			_timeoutLinkEQValues = -1;
		}

		// PEQ Q values have their own 0.8 s timer and the same send rules as the band values.
		if(EQObject.eqType == 1)
		{
			for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) 
			{
				if (Persister.instance.currentDevice.outputChannels[linkingTo].QValuesLeft [i] != outputChannel.QValuesLeft[i]) 
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].QValuesLeft [i] = outputChannel.QValuesLeft [i];
					_timeoutLinkPEQQValues = 0.8f;
				} else if (Persister.instance.currentDevice.outputChannels[linkingTo].QValuesRight [i] != outputChannel.QValuesRight [i]) 
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].QValuesRight [i] = outputChannel.QValuesRight[i];
					_timeoutLinkPEQQValues = 0.8f;
				}
			}
		}

		if(_timeoutLinkPEQQValues > 0)
		{
			_timeoutLinkPEQQValues -= Time.deltaTime;
		}
		else if(_timeoutLinkPEQQValues > -0.5f)
		{
			if(EQBaseController._movingPEQSlider == false && EQBaseController._movingQbubble == false)
			{
				if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
				{
					EQBaseController.sendPEQAllQFilterToDSP(linkingTo, outputChannel.QValuesLeft, outputChannel.EQLinkState);
				}
				else
				{
					EQBaseController.sendPEQAllQFilterToDSP(linkingTo, outputChannel.QValuesRight, outputChannel.EQLinkState);
				}
			}
			
			_timeoutLinkPEQQValues = -1;
		}
		
		// PEQ frequencies likewise have their own 0.8 s timer and the same send rules.
		if(EQObject.eqType == 1)
		{
			for (int i = 0; i < StaticVars.cMaxNumPEQBands; i++) 
			{
				if (Persister.instance.currentDevice.outputChannels[linkingTo].PEQFrequencyLeft [i] != outputChannel.PEQFrequencyLeft [i]) 
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].PEQFrequencyLeft [i] = outputChannel.PEQFrequencyLeft [i];
					_timeoutLinkPEQFreqValues = 0.8f;
				} else if (Persister.instance.currentDevice.outputChannels[linkingTo].PEQFrequencyRight [i] != outputChannel.PEQFrequencyRight [i]) 
				{
					Persister.instance.currentDevice.outputChannels[linkingTo].PEQFrequencyRight [i] = outputChannel.PEQFrequencyRight[i];
					_timeoutLinkPEQFreqValues = 0.8f;
				}
			}
		}
		
		if(_timeoutLinkPEQFreqValues > 0)
		{
			_timeoutLinkPEQFreqValues -= Time.deltaTime;
		}
		else if(_timeoutLinkPEQFreqValues > -0.5f)
		{
			if(EQBaseController._movingPEQSlider == false && EQBaseController._movingQbubble == false)
			{
				if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
				{
					EQBaseController.sendPEQAllFreqsToDSP(linkingTo, outputChannel.PEQFrequencyLeft, outputChannel.EQLinkState);
				}
				else
				{
					EQBaseController.sendPEQAllFreqsToDSP(linkingTo, outputChannel.PEQFrequencyRight, outputChannel.EQLinkState);
				}
			}
			
			_timeoutLinkPEQFreqValues = -1;
		}
	}

	/// <summary>
	/// Step machine, driven by UpdateChannelAndUI while sendingLinkedParamsInProgress is set. The
	/// first step fires 0.1 s after Yes and each later step 0.5 s after the one before. Steps 0 to
	/// 33 send one parameter each, so the default branch ends the sequence about 17.1 s after Yes.
	/// EQ steps for the type not in use send nothing but still take their half second.
	/// </summary>
	private void copyParamsToLinkedCh()
	{
		if(_timeoutLinkCopyingParams > 0)
		{
			_timeoutLinkCopyingParams -= Time.deltaTime;
		}
		else if(_timeoutLinkCopyingParams > -0.5f)
		{
			// The timer is reset before the step runs, so every step is followed by the same 0.5 s
			// gap.
			_timeoutLinkCopyingParams = 0.5f;
			_linkParamIndex++;
			
			switch(_linkParamIndex)
			{
			case 0:
				// The please-wait box has empty button labels; only the default branch hides it.
				pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", ""); 
				sendOutputLevelToDSPs((byte)outputChannel.linkTo, outputChannel.levelLeft, outputChannel.levelRight);
				break;
			case 1:
				CrossoverOutDelayModifier.sendOutput180degToDSP((byte)outputChannel.linkTo, 0, outputChannel._180degOnLeft);
				break;
			case 2:
				CrossoverOutDelayModifier.sendOutput180degToDSP((byte)outputChannel.linkTo, 1, outputChannel._180degOnRight);
				break;
			case 3:
				sendOutputMonoToDSPs((byte)outputChannel.linkTo, outputChannel.monoOn);
				break;
			case 4:
				sendChannelSummingToDSPs((byte)outputChannel.linkTo, outputChannel.inputSummingChannels);
				break;
			case 5:
				sendACR3LevelToHardware((byte)outputChannel.linkTo, outputChannel.ACR3LevelOn);
				break;
			case 6:
				sendOutputMuteToDSP((byte)outputChannel.linkTo, outputChannel.muteOnLeft, outputChannel.muteOnRight);
				break;
			case 7:
				AccuBassModifier.sendAccubassThresholdToDSPs ((byte)outputChannel.linkTo, outputChannel.accubassThres);
				break;
			case 8:
				AccuBassModifier.sendAccubassLevelToDSPs ((byte)outputChannel.linkTo, outputChannel.accubassLevel);
				break;
			case 9:
				AccuBassModifier.sendAccubassBypassToDSPs ((byte)outputChannel.linkTo, outputChannel.accubassBypassOn);
				break;
			case 10:
				CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs ((byte)outputChannel.linkTo, outputChannel.leftDelay);
				break;
			case 11:
				CrossoverOutDelayModifier.sendOutputDelayRightToDSPs ((byte)outputChannel.linkTo, outputChannel.rightDelay);
				break;
			case 12:
				// Steps 12 and 13 send the partner's stored frequencies, which updateXOverLinking
				// may have derived, not this channel's own values.
				CrossoverOutDelayModifier.sendXOverLowFreqToDSPs ((byte)outputChannel.linkTo, (int)Persister.instance.currentDevice.outputChannels [outputChannel.linkTo].xoverLowFreq, false);
				break;
			case 13: 
				CrossoverOutDelayModifier.sendXOverHighFreqToDSPs ((byte)outputChannel.linkTo, (int)Persister.instance.currentDevice.outputChannels [outputChannel.linkTo].xoverHighFreq, false);
				break;
			case 14:
				CrossoverOutDelayModifier.sendXOverSlopeToDSPs ((byte)outputChannel.linkTo, outputChannel.xoverLowSlope, outputChannel.xoverHighSlope);
				break;
			case 15:
				OutputAllPassModifier.sendAPFChannelToDSP ((byte)outputChannel.linkTo, outputChannel.APFChState);
				break;
			case 16:
				// In the all-pass steps the second argument is 0 for left values and 1 for right
				// values, and the third is the band index.
				OutputAllPassModifier.sendAPFFreqToDSP ((byte)outputChannel.linkTo, 0, 0, outputChannel.APFFreqLeft[0], false);
				break;
			case 17:
				OutputAllPassModifier.sendAPFFreqToDSP ((byte)outputChannel.linkTo, 1, 0, outputChannel.APFFreqRight[0], false);
				break;
			case 18:
				OutputAllPassModifier.sendAPFFreqToDSP ((byte)outputChannel.linkTo, 0, 1, outputChannel.APFFreqLeft[1], false);
				break;
			case 19:
				OutputAllPassModifier.sendAPFFreqToDSP ((byte)outputChannel.linkTo, 1, 1, outputChannel.APFFreqRight[1], false);
				break;
			case 20:
				OutputAllPassModifier.sendAPF_QToDSP ((byte)outputChannel.linkTo, 0, 0, outputChannel.APFQLeft [0]);
				break;
			case 21:
				OutputAllPassModifier.sendAPF_QToDSP ((byte)outputChannel.linkTo, 1, 0, outputChannel.APFQRight [0]);
				break;
			case 22:
				OutputAllPassModifier.sendAPF_QToDSP ((byte)outputChannel.linkTo, 0, 1, outputChannel.APFQLeft [1]);
				break;
			case 23:
				OutputAllPassModifier.sendAPF_QToDSP ((byte)outputChannel.linkTo, 1, 1, outputChannel.APFQRight [1]);
				break;
			case 24:
				OutputAllPassModifier.sendAPFOrderToDSP ((byte)outputChannel.linkTo, 0, 0, outputChannel.APFOrderOptionLeft [0]);
				break;
			case 25:
				OutputAllPassModifier.sendAPFOrderToDSP ((byte)outputChannel.linkTo, 1, 0, outputChannel.APFOrderOptionRight [0]);
				break;
			case 26:
				OutputAllPassModifier.sendAPFOrderToDSP ((byte)outputChannel.linkTo, 0, 1, outputChannel.APFOrderOptionLeft [1]);
				break;
			case 27:
				OutputAllPassModifier.sendAPFOrderToDSP ((byte)outputChannel.linkTo, 1, 1, outputChannel.APFOrderOptionRight [1]);
				break;
			case 28:
				// Steps 28 to 30 send the left bands as odd, the right bands as even, then the
				// bands for the current EQLinkState; steps 31 to 33 do the same for PEQ.
				if(EQObject.eqType != 1)
				{					
					EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesLeft, StaticVars.cEQLinkStateOdd);
				}
				break;
			case 29:
				if(EQObject.eqType != 1)
				{					
					EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesRight, StaticVars.cEQLinkStateEven);
				}
				break;
			case 30:
				if(EQObject.eqType != 1)
				{
					if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
					{
						EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesLeft, outputChannel.EQLinkState);
					}
					else
					{
						EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesRight, outputChannel.EQLinkState);
					}
				}
				break;
			case 31:
				if(EQObject.eqType == 1)
				{					
					EQBaseController.sendPEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.PEQValuesLeft, StaticVars.cEQLinkStateOdd);
				}
				break;
			case 32:
				if(EQObject.eqType == 1)
				{					
					EQBaseController.sendPEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.PEQValuesRight, StaticVars.cEQLinkStateEven);
				}
				break;
			case 33:
				if(EQObject.eqType == 1)
				{
					if(outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
					{
						EQBaseController.sendPEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.PEQValuesLeft, outputChannel.EQLinkState);
					}
					else
					{
						EQBaseController.sendPEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.PEQValuesRight, outputChannel.EQLinkState);
					}
				}
				break;
			// After step 33 everything resets and the box is hidden; UpdateChannelAndUI resumes
			// its normal sync on the next refresh.
			default:
				_timeoutLinkCopyingParams = -1;
				sendingLinkedParamsInProgress = false;
				_linkParamIndex = -1;
				pleaseWaitMessage.Hide();
				break;
			}
		}
	}

	/// <summary>
	/// Maps a dropdown index, in routingOptions order, to the routing byte sent to hardware; any
	/// index outside 0 to 22 returns 0xFF. C# has no octal literals, so the leading zeros do not
	/// change the values.
	/// </summary>
	private byte getADSOutputRoutingCode(byte outputIndex)
	{
		switch(outputIndex)
		{
		case 0:
			return 000;
		case 1:
			return 040;
		case 2:
			return 048;
		case 3:
			return 043;
		case 4:
			return 051;
		case 5:
			return 041;
		case 6:
			return 049;
		case 7:
			return 042;
		case 8:
			return 050;
		case 9:
			return 044;
		case 10:
			return 052;
		case 11:
			return 072;
		case 12:
			return 080;
		case 13:
			return 075;
		case 14:
			return 083;
		case 15:
			return 076;
		case 16:
			return 084;
		case 17:
			return 096;
		case 18:
			return 099;
		case 19:
			return 100;
		case 20:
			return 128;
		case 21:
			return 136;
		case 22:
			return 144;
		}

		return 0xFF;
	}

	#region HARDWARE COMMUNICATION

	/// <summary>
	/// Packet: command, channel, then left and right mute as 1 or 0, since Convert.ToByte(bool)
	/// gives 1 for true.
	/// </summary>
	public static void sendOutputMuteToDSP(byte chNumber, bool muteLeft, bool muteRight)
	{
		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_OUTPUT_MUTE, chNumber, System.Convert.ToByte(muteLeft), System.Convert.ToByte(muteRight) });
	}

	/// <summary>
	/// Packet: command, channel, then the ACR3 flag as 1 or 0.
	/// </summary>
	public static void sendACR3LevelToHardware(byte chNumber, bool ACR3Level)
	{
		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_ACR3_LEVEL, chNumber, System.Convert.ToByte(ACR3Level)});
	}

	/// <summary>
	/// Packet: command, channel, then the mono flag as 1 or 0.
	/// </summary>
	public static void sendOutputMonoToDSPs(byte chNumber, bool isChMono)
	{
		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_OUTPUT_MONO, chNumber, System.Convert.ToByte(isChMono) });
	}

	/// <summary>
	/// Shortcut that sends this channel's current model levels.
	/// </summary>
	private void sendOutputLevelToDSPs()
	{
		sendOutputLevelToDSPs (outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
	}

	/// <summary>
	/// Each level maps to 0..255 as 255 × (level − cMinOutputLevel) / cOutputLevelRange, truncated
	/// by the byte cast. The minimum gives 0, the minimum plus the range gives 255, and the
	/// midpoint gives 127.5, which becomes 127. Levels are expected within that range.
	/// </summary>
	public static void sendOutputLevelToDSPs(byte chNumber, float levelLeft, float levelRight)
	{
		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_OUTPUT_LEVEL, chNumber,
			(byte)(255.0 * ((levelLeft - StaticVars.cMinOutputLevel) / StaticVars.cOutputLevelRange)),
			(byte)(255.0 * ((levelRight - StaticVars.cMinOutputLevel) / StaticVars.cOutputLevelRange)) });
	}

	/// <summary>
	/// Builds one byte per input, 0xFF if the input is in the summing set and 0x00 if not, and
	/// sends entries 0 to 4 after the command and channel; cMaxNumInputs must be at least 5.
	/// </summary>
	public static void sendChannelSummingToDSPs(byte chNumber, string inputSumming)
	{
		byte[] allCh = new byte[StaticVars.cMaxNumInputs];

		for(byte i = 0; i < StaticVars.cMaxNumInputs; i++)
		{
			if(OutputChannel.IsInputChannelEnabled(i, inputSumming))
			{
				allCh[i] = 0xFF;
			}
			else
			{
				allCh[i] = 0x00;
			}
		}

		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_INPUT_SUMMING, chNumber, allCh[0], allCh[1], allCh[2], allCh[3], allCh[4]});
	}

	/// <summary>
	/// Packet: command, link pair index, then 1 to link or 0 to unlink.
	/// </summary>
	public static void sendChLinkToHardware(byte linkIndex, bool linkState)
	{
		CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_CH_LINKING, linkIndex, System.Convert.ToByte(linkState)});
	}

	/// <summary>
	/// Packet: command, output channel, 1 for the right side or 0 for the left, then the routing
	/// code from getADSOutputRoutingCode.
	/// </summary>
	private void sendADSOutputRoutingToHardware(byte outCh, byte outputRoutingCode, bool isRightCh)
	{
		CommManager.sendDataToHardware (new byte[] { StaticVars.CMD_APP_SET_ADS_OUTPUT_ROUTING, outCh, System.Convert.ToByte(isRightCh), outputRoutingCode});
	}

	#endregion
}
