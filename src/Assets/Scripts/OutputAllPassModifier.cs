/*
 * Drives the panel for two all-pass filter bands on an output channel, keeping UI controls, the
 * channel's per-side parameter arrays and the DSP in step. SetHandlers wires buttons and sliders
 * so that each user action updates outputChannel and then sends an order, frequency or Q command
 * through CommManager. The odd side uses the Left arrays and the even side uses the Right arrays,
 * with index 0 or 1 picking the band. UpdateChannelAndUI commits typed text when a field loses
 * focus and refreshes labels, button numbers and colours. GetDefaultValues pushes stored values
 * into the sliders and enables only the controls the current order uses. The shared static
 * BaseChannelModifier.updateInProgress flag suppresses sending while controls are set from code,
 * and Persister.instance.memParamChanged is raised when a user change is sent.
 */
using System.Collections;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Band index 0 always pairs with allPassOneSlider, FreqText_1, QText_1 and the *_1 buttons, and
/// index 1 with the *_2 controls; outputChannel.APFChState picks which array set each handler reads
/// and writes.
/// </summary>
public class OutputAllPassModifier : OutputChannelModifier{
	public GameObject allPassFilters;
	public GameObject channelSelection;

	/// <summary>
	/// Slider positions run from 0 to 1 in three segments: 0–0.3 covers 20–100 Hz, 0.3–0.6 covers
	/// 100–1000 Hz and 0.6–1 covers 1000–20000 Hz.
	/// </summary>
	public Slider allPassOneSlider;//位相小区间1滑动条
	public Slider allPassTwoSlider;//位相小区间2滑动条

	public InputField FreqText_1;//位相频率文本编辑框1

	public InputField FreqText_2;//位相频率2文本编辑框

	public InputField QText_1;//位相Q 1文本编辑框
	public InputField QText_2;//位相Q 2文本编辑框

	public Button firstOrder_1;//一阶按钮1
	public Button firstOrder_2;//一阶按钮2
	
	public Button secondOrder_1;//二阶按钮1
	public Button secondOrder_2;//二阶按钮2

	/// <summary>
	/// Selecting a side sends the channel state to the DSP and reloads both bands' controls from
	/// that side's arrays.
	/// </summary>
	public Button oddChannelState; //奇数通道按钮
	public Button evenChannelState; //偶数通道按钮

	//上一帧的焦点状态，用于判断输入是否结束
	bool FreqText_1_WasFocused;
	bool FreqText_2_WasFocused;
	bool QText_1_WasFocused;
	bool QText_2_WasFocused;

	//=========================================General Section===========================
	protected override void SetHandlers()
	{

		//选择奇数通道
		oddChannelState.onClick.AddListener(delegate {
			// APFChState must be set before GetDefaultValues, because GetDefaultValues reads
			// whichever side is selected at the time it runs.
			outputChannel.APFChState = StaticVars.cAPFChStateOdd;	
			sendAPFChannelToDSP(outputChannel.chNumber,outputChannel.APFChState); 	
			GetDefaultValues ();
		});

		//选择偶数通道
		evenChannelState.onClick.AddListener(delegate {
			outputChannel.APFChState = StaticVars.cAPFChStateEven;
			sendAPFChannelToDSP(outputChannel.chNumber,outputChannel.APFChState); 
			GetDefaultValues ();
		});

		//第一频点切换1阶
		firstOrder_1.onClick.AddListener (delegate {

			// If APFChState is neither odd nor even, current stays 0 and the press always yields
			// order 1.
			int current = 0;
			int newState = 0;

			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				current = outputChannel.APFOrderOptionLeft[0];
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				current = outputChannel.APFOrderOptionRight[0];
			}

			//按一次切换一次状态 0 1 0 1 ...
			if(current == 1)
			{
				newState = 0;
			}else{
				// Any value other than 1, including 2, becomes 1, so pressing first order on a
				// second-order band switches it to first order rather than off.
				newState = 1;
			}

			// While updateInProgress is set, the state below still changes but nothing is sent and
			// memParamChanged is not raised. The order command goes out before the array is
			// updated, which is fine because it carries newState explicitly.
			if(!BaseChannelModifier.updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendAPFOrderToDSP((byte)0, newState);
			}

			//更新状态
			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				outputChannel.APFOrderOptionLeft[0] = newState;
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				outputChannel.APFOrderOptionRight[0] = newState;
			}

			//显示更新
			if(newState == 1)
			{
				//设置Q默认值为0.666
				float defaultQ = 0.666f;

				// Turning first order on resets this band's Q on the selected side to 0.666,
				// replacing any Q set earlier for second order.
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFQLeft[0] = defaultQ;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFQRight[0] = defaultQ;
				}

				//1 状态时，Q参数无意义，禁用Q参数设置
				QText_1.text = defaultQ.ToString("0.00") + "Q";
				QText_1.interactable = false;
				QText_1.image.color = Color.gray;

				//在1状态时，频率参数生效，允许设置
				FreqText_1.interactable = true;
				FreqText_1.image.color = Color.black;
				allPassOneSlider.interactable = true;

				// The Q command is delayed by the coroutine. The coroutine reads APFChState and
				// the Q array when its wait ends, so a side switch within that second changes
				// which side's Q is sent.
				StartCoroutine(sendAPF_Q_coroutine(0));
			}else if(newState == 0)
			{
				//0 状态时，禁用频率和Q参数
				QText_1.interactable = false;
				QText_1.image.color = Color.gray;
				FreqText_1.interactable = false;
				FreqText_1.image.color = Color.gray;
				allPassOneSlider.interactable = false;
			}
		});

		//第二频点切换1阶
		firstOrder_2.onClick.AddListener (delegate {

			// Same toggle as the first band's first-order button, applied to index 1 and the *_2
			// controls.
			int current = 0;
			int newState = 0;

			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				current = outputChannel.APFOrderOptionLeft[1];
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				current = outputChannel.APFOrderOptionRight[1];
			}

			//按一次切换一次状态 0 1 0 1 ...
			if(current == 1)
			{
				newState = 0;
			}else{
				newState = 1;
			}

			if(!BaseChannelModifier.updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendAPFOrderToDSP((byte)1, newState);
			}

			//更新状态
			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				outputChannel.APFOrderOptionLeft[1] = newState;
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				outputChannel.APFOrderOptionRight[1] = newState;
			}

			//显示更新
			if(newState == 1)
			{
				//设置Q默认值为0.666
				float defaultQ = 0.666f;

				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFQLeft[1] = defaultQ;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFQRight[1] = defaultQ;
				}

				//1 状态时，Q参数无意义，禁用Q参数设置
				QText_2.text = defaultQ.ToString("0.00") + "Q";
				QText_2.interactable = false;
				QText_2.image.color = Color.gray;

				//在1状态时，频率参数生效，允许设置
				FreqText_2.interactable = true;
				FreqText_2.image.color = Color.black;
				allPassTwoSlider.interactable = true;

				StartCoroutine(sendAPF_Q_coroutine(1));
			}else if(newState == 0)
			{
				//0 状态时，禁用频率和Q参数
				QText_2.interactable = false;
				QText_2.image.color = Color.gray;
				FreqText_2.interactable = false;
				FreqText_2.image.color = Color.gray;
				allPassTwoSlider.interactable = false;
			}
		});

		//第一频点切换2阶
		secondOrder_1.onClick.AddListener (delegate {

			// Second-order toggle: 2 goes to 0, and anything else, including 1, goes to 2. Unlike
			// the first-order path, Q keeps its stored value.
			int current = 0;
			int newState = 0;

			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				current = outputChannel.APFOrderOptionLeft[0];
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				current = outputChannel.APFOrderOptionRight[0];
			}

			//按一次切换一次状态 0 2 0 2 0 2 ...
			if(current == 2)
			{
				newState = 0;
			}else{
				newState = 2;
			}

			if(!BaseChannelModifier.updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendAPFOrderToDSP((byte)0, newState);
			}

			//更新状态
			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				outputChannel.APFOrderOptionLeft[0] = newState;
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				outputChannel.APFOrderOptionRight[0] = newState;
			}

			// Order 2 enables both Q and frequency, but no Q command is sent on this path.
			if(newState == 2)
			{
				//在2阶状态时，Q参数频率参数均生效
				QText_1.interactable = true;
				QText_1.image.color = Color.black;
				FreqText_1.interactable = true;
				FreqText_1.image.color = Color.black;
				allPassOneSlider.interactable = true;
			}else if(newState == 0)
			{
				//0 状态时，禁用频率和Q参数
				QText_1.interactable = false;
				QText_1.image.color = Color.gray;
				FreqText_1.interactable = false;
				FreqText_1.image.color = Color.gray;
				allPassOneSlider.interactable = false;
			}
		});

		//第二频点切换2阶
		secondOrder_2.onClick.AddListener (delegate {

			// Mirror of the first band's second-order toggle for index 1.
			int current = 0;
			int newState = 0;

			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				current = outputChannel.APFOrderOptionLeft[1];
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				current = outputChannel.APFOrderOptionRight[1];
			}

			//按一次切换一次状态 0 2 0 2 0 2 ...
			if(current == 2)
			{
				newState = 0;
			}else{
				newState = 2;
			}

			if(!BaseChannelModifier.updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				sendAPFOrderToDSP((byte)1, newState);
			}

			//更新状态
			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				outputChannel.APFOrderOptionLeft[1] = newState;
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				outputChannel.APFOrderOptionRight[1] = newState;
			}

			if(newState == 2)
			{
				//在2阶状态时，Q参数频率参数均生效
				QText_2.interactable = true;
				QText_2.image.color = Color.black;
				FreqText_2.interactable = true;
				FreqText_2.image.color = Color.black;
				allPassTwoSlider.interactable = true;
			}else if(newState == 0)
			{
				//0 状态时，禁用频率和Q参数
				QText_2.interactable = false;
				QText_2.image.color = Color.gray;
				FreqText_2.interactable = false;
				FreqText_2.image.color = Color.gray;
				allPassTwoSlider.interactable = false;
			}
		});


	//============================sliders==========================================
		allPassOneSlider.onValueChanged.AddListener(delegate(float val)
		{
			// A value change in the frame an arrow key goes down is ignored here.
			// sliderAllPassOneMove reads the arrow keys itself and applies them in fixed hertz
			// steps.
			if (!Input.GetKeyDown (KeyCode.RightArrow) && !Input.GetKeyDown (KeyCode.LeftArrow))
			{
				float freq = 0f;

				// Example: 0.45 fails the first test and passes the second, so it is scaled from
				// 0.3–0.6 onto 100–1000 Hz. Exactly 0.6 falls to the last segment.
				if (allPassOneSlider.value < 0.3f) {
					freq = allPassOneSlider.value.ScaleInRange(0f, 0.3f, 20f, 100f);
				} else if (allPassOneSlider.value >= 0.3f && allPassOneSlider.value < 0.6f) {
					freq = allPassOneSlider.value.ScaleInRange(0.3f, 0.6f, 100f, 1000f);
				} else {						
					freq = allPassOneSlider.value.ScaleInRange(0.6f, 1f, 1000f, 20000f);
				}

				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFFreqLeft[0] = freq;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFFreqRight[0] = freq;
				}

				
				// Setting slider.value from code also fires this listener. While GetDefaultValues
				// holds updateInProgress, only the array is written and nothing is sent. Drags
				// send with mustWaitForResponse true, so a move is dropped when the previous
				// command was not acknowledged.
				if(!BaseChannelModifier.updateInProgress)
				{
					Persister.instance.memParamChanged = true;
					if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
					{
						sendAPFFreqToDSP((byte)0, outputChannel.APFFreqLeft[0], true);
					}			
					else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
					{
						sendAPFFreqToDSP((byte)0, outputChannel.APFFreqRight[0], true);
					}
				}
				
			}
		});

		// Mirror of the first slider's listener for band 1.
		allPassTwoSlider.onValueChanged.AddListener(delegate(float val)
		{
			if (!Input.GetKeyDown (KeyCode.RightArrow) && !Input.GetKeyDown (KeyCode.LeftArrow))
			{
				float freq = 0f;

				if (allPassTwoSlider.value < 0.3f) {
					freq = allPassTwoSlider.value.ScaleInRange(0f, 0.3f, 20f, 100f);
				} else if (allPassTwoSlider.value >= 0.3f && allPassTwoSlider.value < 0.6f) {
					freq = allPassTwoSlider.value.ScaleInRange(0.3f, 0.6f, 100f, 1000f);
				} else {						
					freq = allPassTwoSlider.value.ScaleInRange(0.6f, 1f, 1000f, 20000f);
				}

				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFFreqLeft[1] = freq;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFFreqRight[1] = freq;
				}
				if(!BaseChannelModifier.updateInProgress)
				{
					Persister.instance.memParamChanged = true;
					if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
					{
						sendAPFFreqToDSP((byte)1, outputChannel.APFFreqLeft[1], true);
					}			
					else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
					{
						sendAPFFreqToDSP((byte)1, outputChannel.APFFreqRight[1], true);
					}
				}
			}
		});
	}

	protected override void InitUIElements()
	{

	}

	/// <summary>
	/// Works off focus edges: a field that was focused on the previous call but is not now has just
	/// been left, and only then is its text parsed, clamped, stored and sent. Otherwise unfocused
	/// fields are rewritten from the slider or the stored Q, so typed input is committed only by
	/// leaving the field.
	/// </summary>
	protected override void UpdateChannelAndUI () {

		// Without a channel nothing is refreshed and the focus flags keep their old values.
		if (outputChannel == null) {
			return;
		}

		//设置频率文本或滑动条的参数

		//输入过程中允许手动写入滑动条
		if(!FreqText_1.isFocused && FreqText_1_WasFocused)
		{
			// On losing focus the frequency is first taken from the slider position. The parsed
			// text below overwrites it when parsing succeeds; if parsing throws, this
			// slider-derived value is what remains.
			float freq = 0f;

			if (allPassOneSlider.value < 0.3f) {
				freq = allPassOneSlider.value.ScaleInRange(0f, 0.3f, 20f, 100f);
			} else if (allPassOneSlider.value >= 0.3f && allPassOneSlider.value < 0.6f) {
				freq = allPassOneSlider.value.ScaleInRange(0.3f, 0.6f, 100f, 1000f);
			} else {						
				freq = allPassOneSlider.value.ScaleInRange(0.6f, 1f, 1000f, 20000f);
			}

			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				outputChannel.APFFreqLeft[0] = freq;
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				outputChannel.APFFreqRight[0] = freq;
			}
		}

		if(!FreqText_2.isFocused && FreqText_2_WasFocused)
		{
			float freq = 0f;
			
			if (allPassTwoSlider.value < 0.3f) {
				freq = allPassTwoSlider.value.ScaleInRange(0f, 0.3f, 20f, 100f);
			} else if (allPassTwoSlider.value >= 0.3f && allPassTwoSlider.value < 0.6f) {
				freq = allPassTwoSlider.value.ScaleInRange(0.3f, 0.6f, 100f, 1000f);
			} else {						
				freq = allPassTwoSlider.value.ScaleInRange(0.6f, 1f, 1000f, 20000f);
			}
			
			if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
			{
				outputChannel.APFFreqLeft[1] = freq;
			}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
			{
				outputChannel.APFFreqRight[1] = freq;
			}
		}

		//显示各参数

		// There are several UIs that need to get updated
		try
		{
			//填写频率并写入滑动条

			if(!FreqText_1.isFocused && FreqText_1_WasFocused)
			{					
				//取出输入的频率
				float freq = float.Parse(FreqText_1.text);

				//范围限定
				if(freq < 20f)
				{
					// Typed values are clamped to 20–20000 Hz, so 15 becomes 20 and 25000 becomes
					// 20000.
					freq = 20f;
				}else if(freq > 20000f)
				{
					freq = 20000f;
				}

				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFFreqLeft[0] = freq;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFFreqRight[0] = freq;
				}

				// The slider position follows the same three segments in reverse, so 550 Hz falls
				// in 100–1000 and lands between 0.3 and 0.6. Setting value fires the slider
				// listener, which writes the array again from the position and may send with
				// mustWaitForResponse true.
				if(freq < 100f)
				{
					//20-100的区间与 0-0.3的区间滑动条对应
					allPassOneSlider.value = freq.ScaleInRange(20f, 100f, 0f, 0.3f);
				}else if(freq >= 100f && freq < 1000f)
				{
					//100-1000的区间与滑动条0.3-0.6对应
					allPassOneSlider.value = freq.ScaleInRange(100f, 1000f, 0.3f, 0.6f);
				}else{
					//1000-20000的区间与滑动条0.6-1.0对应
					allPassOneSlider.value = freq.ScaleInRange(1000f, 20000f, 0.6f, 1f);
				}

				// Appends the unit to what the user typed, so "550" shows as "550Hz" until a later
				// call replaces it with GetSliderHertz text.
				FreqText_1.text += "Hz";
				
				
				//V1.2.427版本更新，调整DSP端滤波器设计
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					// Typed frequencies are sent with mustWaitForResponse false, so they go out
					// even if the last command was not acknowledged.
					sendAPFFreqToDSP((byte)0,outputChannel.APFFreqLeft[0], false);
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					sendAPFFreqToDSP((byte)0,outputChannel.APFFreqRight[0], false);
				}
			}else if(!FreqText_1.isFocused)
			{							
				// A field that is neither focused nor just left shows the slider's frequency,
				// formatted by GetSliderHertz.
				FreqText_1.text = GetSliderHertz(allPassOneSlider.value);
			}
			
			
			
			//========================================================================================
			if(!FreqText_2.isFocused && FreqText_2_WasFocused)
			{
				//取出输入的频率
				float freq = float.Parse(FreqText_2.text);
				
				//范围限定
				if(freq < 20f)
				{
					freq = 20f;
				}else if(freq > 20000f)
				{
					freq = 20000f;
				}
				
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFFreqLeft[1] = freq;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFFreqRight[1] = freq;
				}
				
				if(freq < 100f)
				{
					//20-100的区间与 0-0.3的区间滑动条对应
					allPassTwoSlider.value = freq.ScaleInRange(20f, 100f, 0f, 0.3f);
				}else if(freq >= 100f && freq < 1000f)
				{
					//100-1000的区间与滑动条0.3-0.6对应
					allPassTwoSlider.value = freq.ScaleInRange(100f, 1000f, 0.3f, 0.6f);
				}else{
					//1000-20000的区间与滑动条0.6-1.0对应
					allPassTwoSlider.value = freq.ScaleInRange(1000f, 20000f, 0.6f, 1f);
				}
				
				FreqText_2.text += "Hz";
				
				//V1.2.427版本更新，调整DSP端滤波器设计
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					sendAPFFreqToDSP((byte)1, outputChannel.APFFreqLeft[1], false);
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					sendAPFFreqToDSP((byte)1, outputChannel.APFFreqRight[1], false);
				}
			}else if(!FreqText_2.isFocused)
			{							
				FreqText_2.text = GetSliderHertz(allPassTwoSlider.value);
			}
		
			//填写Q参数
			if(!QText_1.isFocused && QText_1_WasFocused)
			{
				float set = 0;

				// Q entry follows the same commit-on-focus-loss path as frequency. Text that
				// float.Parse rejects throws into the catch below.
				set = float.Parse(QText_1.text);

				//范围限定
				if(set < 0.25f)
				{
					// Q is clamped to 0.25–30, so 0.1 becomes 0.25 and 45 becomes 30. The field is
					// then rewritten with two decimals, so a stored 1.234 shows as "1.23Q".
					set = 0.25f;
				}else if(set > 30f)
				{
					set = 30f;
				}

				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFQLeft[0] = set;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFQRight[0] = set;
				}

				QText_1.text = set.ToString("0.00") + "Q";

				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					// A typed Q is sent immediately, unlike the delayed send after a first-order
					// switch.
					sendAPF_QToDSP((byte)0, outputChannel.APFQLeft[0]);
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					sendAPF_QToDSP((byte)0, outputChannel.APFQRight[0]);
				}
			}else if(!QText_1.isFocused)
			{
				// Idle Q fields show the stored value of the selected side.
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					QText_1.text = outputChannel.APFQLeft[0].ToString("0.00") + "Q";
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					QText_1.text = outputChannel.APFQRight[0].ToString("0.00") + "Q";
				}
			}
			
			if(!QText_2.isFocused && QText_2_WasFocused)
			{
				float set = 0;
				
				set = float.Parse(QText_2.text);
				
				//范围限定
				if(set < 0.25f)
				{
					set = 0.25f;
				}else if(set > 30f)
				{
					set = 30f;
				}
				
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					outputChannel.APFQLeft[1] = set;
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					outputChannel.APFQRight[1] = set;
				}
				
				QText_2.text = set.ToString("0.00") + "Q";
				
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					sendAPF_QToDSP((byte)1, outputChannel.APFQLeft[1]);
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					sendAPF_QToDSP((byte)1, outputChannel.APFQRight[1]);
				}
			}else if(!QText_2.isFocused)
			{
				if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
				{
					QText_2.text = outputChannel.APFQLeft[1].ToString("0.00") + "Q";
				}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
				{
					QText_2.text = outputChannel.APFQRight[1].ToString("0.00") + "Q";
				}
			}
		}
		catch (System.Exception ex){
			// Any exception, such as one from float.Parse, is logged, and the fields after it in
			// the try block are skipped for this call.
			Debug.Log(ex.Message);
		}

		// Recording focus after the commit logic makes the edge tests above fire once per focus
		// loss. These assignments run even after an exception, so a rejected entry is not parsed
		// again.
		FreqText_1_WasFocused = FreqText_1.isFocused;
		FreqText_2_WasFocused = FreqText_2.isFocused;
		QText_1_WasFocused = QText_1.isFocused;
		QText_2_WasFocused = QText_2.isFocused;

		
		//=========================
		//=================
		//设置按钮上显示的数字
		if(outputChannel.isChMono == false)
		{
			// Stereo numbering example: chNumber 0 labels the buttons 1 and 2, and chNumber 1
			// labels them 3 and 4.
			evenChannelState.gameObject.SetActive(true);
			if(Persister.instance.currentDeviceIndex == StaticVars.cD5_1300 && outputChannel.chNumber == 3)
			{
				oddChannelState.GetComponentInChildren<Text>().text = (7).ToString();
				evenChannelState.GetComponentInChildren<Text>().text = (8).ToString();
			}else{
				oddChannelState.GetComponentInChildren<Text>().text = (2 * outputChannel.chNumber + 1).ToString();
				evenChannelState.GetComponentInChildren<Text>().text = (2 * outputChannel.chNumber + 2).ToString();
			}
		}else{
			// Mono channels hide the even button and force the odd side, so every mono edit goes
			// to the Left arrays.
			evenChannelState.gameObject.SetActive(false);
			outputChannel.APFChState = StaticVars.cAPFChStateOdd;

			//不同的设备类型，对应的按钮编号可能不同
			//这里直接按是映射显示，而不用(2 * outputChannel.chNumber + 1)，是为了页面给用户的显示可以更好看一些，编号应该连续
			if(Persister.instance.currentDeviceIndex == StaticVars.cDM810)
			{
				// On cDM810, channel 4 shows 9 and channel 5 shows 10. Under cDM608, channels 3
				// and 4 show 7 and 8, and on cD5_1300 channel 2 shows 5. Other channel numbers on
				// these devices leave the label as it was.
				if(outputChannel.chNumber == 4)
				{
					oddChannelState.GetComponentInChildren<Text>().text = (2 * outputChannel.chNumber + 1).ToString();
				}else if(outputChannel.chNumber == 5)
				{
					oddChannelState.GetComponentInChildren<Text>().text = (2 * outputChannel.chNumber).ToString();
				}
			}else if(Persister.instance.currentDeviceIndex == StaticVars.cDM608)
			{
				if(outputChannel.chNumber == 3)
				{
					oddChannelState.GetComponentInChildren<Text>().text = (7).ToString();
				}else if(outputChannel.chNumber == 4)
				{
					oddChannelState.GetComponentInChildren<Text>().text = (8).ToString();
				}
			}else if(Persister.instance.currentDeviceIndex == StaticVars.cD5_1300)
			{
				if(outputChannel.chNumber == 2)
				{
					oddChannelState.GetComponentInChildren<Text>().text = (5).ToString();
				}
			}else{
				// Any other device shows 2 * chNumber, so chNumber 3 shows 6.
				oddChannelState.GetComponentInChildren<Text>().text = (2 * outputChannel.chNumber).ToString();
			}
			
		}

		// The selected side is highlighted with StaticVars.UI_BLUE and the other side is drawn
		// black.
		oddChannelState.image.color = (outputChannel.APFChState == StaticVars.cAPFChStateOdd)? StaticVars.UI_BLUE : Color.black;
		evenChannelState.image.color = (outputChannel.APFChState == StaticVars.cAPFChStateEven)? StaticVars.UI_BLUE : Color.black;

		// Order values are 0 for off, 1 for first order and 2 for second order. The first-order
		// button is blue only when the order is not 0 or 2, and the second-order button only when
		// it is not 0 or 1, so a value outside 0–2 lights both.
		int order1 = 0;
		int order2 = 0;
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			order1 = outputChannel.APFOrderOptionLeft[0];
			order2 = outputChannel.APFOrderOptionLeft[1];
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			order1 = outputChannel.APFOrderOptionRight[0];
			order2 = outputChannel.APFOrderOptionRight[1];
		}
		//刷新1阶状态
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			firstOrder_1.image.color = (order1 == 0 || order1 == 2)? Color.black : StaticVars.UI_BLUE;
			firstOrder_2.image.color = (order2 == 0 || order2 == 2)? Color.black : StaticVars.UI_BLUE;
		
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			firstOrder_1.image.color = (order1 == 0 || order1 == 2)? Color.black : StaticVars.UI_BLUE;
			firstOrder_2.image.color = (order2 == 0 || order2 == 2)? Color.black : StaticVars.UI_BLUE;
		}

		//刷新2阶状态
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			secondOrder_1.image.color = (order1 == 0 || order1 == 1)? Color.black : StaticVars.UI_BLUE;
			secondOrder_2.image.color = (order2 == 0 || order2 == 1)? Color.black : StaticVars.UI_BLUE;
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			secondOrder_1.image.color = (order1 == 0 || order1 == 1)? Color.black : StaticVars.UI_BLUE;
			secondOrder_2.image.color = (order2 == 0 || order2 == 1)? Color.black : StaticVars.UI_BLUE;
		}
	}

	//将Slider得到的数值，折合成频率
	private string GetSliderHertz(float value)
	{
		// These boundaries use <=, so exactly 0.3 takes the first segment and exactly 0.6 the
		// second. Above 0.6 the frequency is divided by 1000 and shown with one decimal: a scaled
		// 5500 Hz shows as "5.5KHz", while 550 Hz shows as "550.0Hz".
		float freq = 0f;
		string unit = "";

		if (value <= 0.3)
		{
			//位置比例值为 0～30%，映射到 20～100Hz 的区间
			freq = value.ScaleInRange(0f, 0.3f, 20f, 100f);
			//单位为Hz
			unit = "Hz";
		}
		else if (value > 0.3 && value <= 0.6)
		{
			//位置比例值为 31～60%，映射到 100～1000hz 的区间
			freq = value.ScaleInRange(0.3f, 0.6f, 100f, 1000f);
			//单位为Hz
			unit = "Hz";
		}
		else
		{
			//位置比例值为 61～100%，映射到 1～20KHz 的区间
			freq = value.ScaleInRange(0.6f, 1f, 1000f, 20000f);
			freq = freq / 1000f;
			//单位为kHz
			unit = "KHz";
		}

		return freq.ToString("0.0") + unit;
	}

	protected override void GetDefaultValues()
	{
		// Remembers whether a caller already holds updateInProgress, so that only the caller that
		// raised the flag clears it.
		bool alreadyInUpdate = false;


		if(BaseChannelModifier.updateInProgress == true)
		{
			alreadyInUpdate = true;
		}else{
			// While the flag is set, the slider assignments below fire the onValueChanged
			// listeners, which update the arrays but send nothing.
			BaseChannelModifier.updateInProgress = true;
		}

		//设置滑动条
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			//滑动条1 左声道
			if(outputChannel.APFFreqLeft[0] <= 100f)
			{
				//20-100的区间与 0-0.3的区间滑动条对应
				allPassOneSlider.value = outputChannel.APFFreqLeft[0].ScaleInRange(20f, 100f, 0f, 0.3f);
			}else if(outputChannel.APFFreqLeft[0] > 100f && outputChannel.APFFreqLeft[0] < 1000f)
			{
				//100-1000的区间与滑动条0.3-0.6对应
				allPassOneSlider.value = outputChannel.APFFreqLeft[0].ScaleInRange(100f, 1000f, 0.3f, 0.6f);
			}else{
				//1000-20000的区间与滑动条0.6-1.0对应
				allPassOneSlider.value = outputChannel.APFFreqLeft[0].ScaleInRange(1000f, 20000f, 0.6f, 1f);
			}
			
			//滑动条2 左声道
			if(outputChannel.APFFreqLeft[1] <= 100f)
			{
				//20-100的区间与 0-0.3的区间滑动条对应
				allPassTwoSlider.value = outputChannel.APFFreqLeft[1].ScaleInRange(20f, 100f, 0f, 0.3f);
			}else if(outputChannel.APFFreqLeft[1] > 100f && outputChannel.APFFreqLeft[1] < 1000f)
			{
				//100-1000的区间与滑动条0.3-0.6对应
				allPassTwoSlider.value = outputChannel.APFFreqLeft[1].ScaleInRange(100f, 1000f, 0.3f, 0.6f);
			}else{
				//1000-20000的区间与滑动条0.6-1.0对应
				allPassTwoSlider.value = outputChannel.APFFreqLeft[1].ScaleInRange(1000f, 20000f, 0.6f, 1f);
			}
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			//滑动条1 右声道
			if(outputChannel.APFFreqRight[0] <= 100f)
			{
				//20-100的区间与 0-0.3的区间滑动条对应
				allPassOneSlider.value = outputChannel.APFFreqRight[0].ScaleInRange(20f, 100f, 0f, 0.3f);
			}else if(outputChannel.APFFreqRight[0] > 100f && outputChannel.APFFreqRight[0] < 1000f)
			{
				//100-1000的区间与滑动条0.3-0.6对应
				allPassOneSlider.value = outputChannel.APFFreqRight[0].ScaleInRange(100f, 1000f, 0.3f, 0.6f);
			}else{
				//1000-20000的区间与滑动条0.6-1.0对应
				allPassOneSlider.value = outputChannel.APFFreqRight[0].ScaleInRange(1000f, 20000f, 0.6f, 1f);
			}
			
			//滑动条2 右声道
			if(outputChannel.APFFreqRight[1] <= 100f)
			{
				//20-100的区间与 0-0.3的区间滑动条对应
				allPassTwoSlider.value = outputChannel.APFFreqRight[1].ScaleInRange(20f, 100f, 0f, 0.3f);
			}else if(outputChannel.APFFreqRight[1] > 100f && outputChannel.APFFreqRight[1] < 1000f)
			{
				//100-1000的区间与滑动条0.3-0.6对应
				allPassTwoSlider.value = outputChannel.APFFreqRight[1].ScaleInRange(100f, 1000f, 0.3f, 0.6f);
			}else{
				//1000-20000的区间与滑动条0.6-1.0对应
				allPassTwoSlider.value =outputChannel.APFFreqRight[1].ScaleInRange(1000f, 20000f, 0.6f, 1f);
			}
		}




		//================
		if(alreadyInUpdate == false)
		{
			// The flag is dropped once the sliders are set, before the Q text and interactable
			// states are applied. None of those later steps sends to the DSP.
			BaseChannelModifier.updateInProgress = false;
		}
		//=========
		
		//设置Q参数
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			// Q text is refreshed from the stored value with two decimals, so 0.666 shows as
			// "0.67Q".
			QText_1.text = outputChannel.APFQLeft[0].ToString("0.00") + "Q";
			QText_2.text = outputChannel.APFQLeft[1].ToString("0.00") + "Q";
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			QText_1.text= outputChannel.APFQRight[0].ToString("0.00") + "Q";
			QText_2.text = outputChannel.APFQRight[1].ToString("0.00") + "Q";
		}

		// Controls are enabled by order: 0 disables all of them, 1 enables frequency and slider
		// only, and 2 enables Q as well. Any other value leaves them as they were.
		int order1 = 0;
		int order2 = 0;
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			order1 = outputChannel.APFOrderOptionLeft[0];
			order2 = outputChannel.APFOrderOptionLeft[1];
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			order1 = outputChannel.APFOrderOptionRight[0];
			order2 = outputChannel.APFOrderOptionRight[1];
		}
		//按阶数状态禁用部分参数设置
		if(order1 == 0)
		{
			QText_1.interactable = false;
			QText_1.image.color = Color.gray;
			FreqText_1.interactable = false;
			FreqText_1.image.color = Color.gray;
			allPassOneSlider.interactable = false;
		}else if(order1 == 1)
		{
			QText_1.interactable = false;
			QText_1.image.color = Color.gray;
			FreqText_1.interactable = true;
			FreqText_1.image.color = Color.black;
			allPassOneSlider.interactable = true;
		}else if(order1 == 2)
		{
			QText_1.interactable = true;
			QText_1.image.color = Color.black;
			FreqText_1.interactable = true;
			FreqText_1.image.color = Color.black;
			allPassOneSlider.interactable = true;
		}
		//==============
		if(order2 == 0)
		{
			QText_2.interactable = false;
			QText_2.image.color = Color.gray;
			FreqText_2.interactable = false;
			FreqText_2.image.color = Color.gray;
			allPassTwoSlider.interactable = false;
		}else if(order2 == 1)
		{
			QText_2.interactable = false;
			QText_2.image.color = Color.gray;
			FreqText_2.interactable = true;
			FreqText_2.image.color = Color.black;
			allPassTwoSlider.interactable = true;
		}else if(order2 == 2)
		{
			QText_2.interactable = true;
			QText_2.image.color = Color.black;
			FreqText_2.interactable = true;
			FreqText_2.image.color = Color.black;
			allPassTwoSlider.interactable = true;
		}
		
		
		if(alreadyInUpdate == false)
		{
			BaseChannelModifier.updateInProgress = false;
		}

	}

	//=========================================滑动条控制==================================
	//移动滑动条位置
	public void sliderAllPassOneMove()
	{
		// Steps the band-0 frequency by arrow key in hertz sized by the current range, not by
		// slider position. memParamChanged is set even when no key is held.
		Persister.instance.memParamChanged = true;
		float numInit = 0f;//初始值
		float numChange = 0f;//调整后的值

		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			numInit = outputChannel.APFFreqLeft[0];
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			numInit = outputChannel.APFFreqRight[0];
		}
		// With no arrow key held, numChange stays equal to the stored value, which is still
		// written back, mapped to the slider and sent.
		numChange = numInit;

		// Step size is picked from the value before the step: ±5 below 100, ±25 for 100–999, ±250
		// for 1000–9999 and ±500 from 10000 up. Examples: right moves 95 to 100, 990 to 1015, and
		// 19800 to 20300, which is clamped to 20000. Left moves 22 to 17, which is clamped to 20.
		if(Input.GetKeyDown(KeyCode.RightArrow)|| Input.GetKey(KeyCode.RightArrow))
		{
			if(numInit < 100)
			{
				numChange = numChange + 5;
			}
			else if(numInit >= 100 && numInit < 1000)
			{
				numChange = numChange + 25;
			}
			else if(numInit >= 1000 && numInit < 10000)
			{
				numChange = numChange + 250;
			}
			else if(numInit >= 10000)
			{
				numChange = numChange + 500;
			}

			//范围限制
			if(numChange > 20000)
			{
				numChange = 20000;
			}
		}else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if(numInit < 100)
			{
				numChange = numChange - 5;
			}
			else if(numInit >= 100 && numInit < 1000)
			{
				numChange = numChange - 25;
			}
			else if(numInit >= 1000 && numInit < 10000)
			{
				numChange = numChange - 250;
			}
			else if(numInit >= 10000)
			{
				numChange = numChange - 500;
			}
			
			//范围限制
			if(numChange < 20)
			{
				numChange = 20;
			}
		}
		
		
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			outputChannel.APFFreqLeft[0] = numChange;
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			outputChannel.APFFreqRight[0] = numChange;
		}
		
		
		//设置滑动条进度值
		if(numChange < 100)
		{
			// Setting value here also fires the slider listener. In the first frame of an arrow
			// key that listener skips; otherwise it rewrites the array from the new position.
			allPassOneSlider.value = numChange.ScaleInRange(20f, 100f, 0f,0.3f);					
		}else if(numChange >= 100 && numChange < 1000)
		{
			allPassOneSlider.value = numChange.ScaleInRange(100f, 1000f, 0.3f, 0.6f);					
		}else{
			allPassOneSlider.value = numChange.ScaleInRange(1000f, 20000f, 0.6f, 1f);					
		}
		
		// Sent with mustWaitForResponse true, so repeats from a held key are dropped while the
		// last command is unacknowledged. numChange is passed directly rather than read back from
		// the array.
		sendAPFFreqToDSP((byte)0, numChange, true);
	}
	
	//Pointer抬起
	public void sliderAllPassOnePointerUp()
	{
		//V1.2.427版本更新，调整DSP端滤波器设计		
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			// On release the final stored frequency is sent without waiting for acknowledgement,
			// so the last value goes out even when earlier moves were dropped.
			sendAPFFreqToDSP((byte)0, outputChannel.APFFreqLeft[0], false);
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			sendAPFFreqToDSP((byte)0, outputChannel.APFFreqRight[0], false);
		}
	}
	
	//滑动条2---------------------------------------------------------
	public void sliderAllPassTwoMove()
	{
		// Same stepping as sliderAllPassOneMove, applied to band 1 and allPassTwoSlider.
		Persister.instance.memParamChanged = true;
		float numInit = 0f;//初始值
		float numChange = 0f;//调整后的值

		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			numInit = outputChannel.APFFreqLeft[1];
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			numInit = outputChannel.APFFreqRight[1];
		}
		numChange = numInit;

		if(Input.GetKeyDown(KeyCode.RightArrow)|| Input.GetKey(KeyCode.RightArrow))
		{
			if(numInit < 100)
			{
				numChange = numChange + 5;
			}
			else if(numInit >= 100 && numInit < 1000)
			{
				numChange = numChange + 25;
			}
			else if(numInit >= 1000 && numInit < 10000)
			{
				numChange = numChange + 250;
			}
			else if(numInit >= 10000)
			{
				numChange = numChange + 500;
			}
			
			//范围限制
			if(numChange > 20000)
			{
				numChange = 20000;
			}
		}else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if(numInit < 100)
			{
				numChange = numChange - 5;
			}
			else if(numInit >= 100 && numInit < 1000)
			{
				numChange = numChange - 25;
			}
			else if(numInit >= 1000 && numInit < 10000)
			{
				numChange = numChange - 250;
			}
			else if(numInit >= 10000)
			{
				numChange = numChange - 500;
			}
			
			//范围限制
			if(numChange < 20)
			{
				numChange = 20;
			}
		}



		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			outputChannel.APFFreqLeft[1] = numChange;
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			outputChannel.APFFreqRight[1] = numChange;
		}
		
		
		//设置滑动条进度值
		if(numChange < 100)
		{
			allPassTwoSlider.value = numChange.ScaleInRange(20f, 100f, 0f, 0.3f);					
		}else if(numChange >= 100 && numChange < 1000)
		{
			allPassTwoSlider.value = numChange.ScaleInRange(100f, 1000f, 0.3f, 0.6f);					
		}else{
			allPassTwoSlider.value = numChange.ScaleInRange(1000f, 20000f, 0.6f, 1f);					
		}
		
		sendAPFFreqToDSP((byte)1, numChange, true);
	}
	
	//Pointer抬起
	public void sliderAllPassTwoPointerUp()
	{
		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			sendAPFFreqToDSP((byte)1, outputChannel.APFFreqLeft[1], false);
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			sendAPFFreqToDSP((byte)1, outputChannel.APFFreqRight[1], false);
		}
	}

	IEnumerator sendAPF_Q_coroutine(byte _apf_band)
	{
		// The coroutine runs on this MonoBehaviour, so it ends without sending if the GameObject
		// is deactivated or destroyed before the second passes.
		yield return new WaitForSeconds(1f); //等待1s

		if(outputChannel.APFChState == StaticVars.cAPFChStateOdd)
		{
			sendAPF_QToDSP(_apf_band, outputChannel.APFQLeft[_apf_band]);
		}else if(outputChannel.APFChState == StaticVars.cAPFChStateEven)
		{
			sendAPF_QToDSP(_apf_band,outputChannel.APFQRight[_apf_band]);
		}
	}


	//================MUC communication with DSP===========================================
	//阶数发送
	private void sendAPFOrderToDSP(byte _apf_band, int _apf_orderOption)
	{
		// The instance wrappers fill in the channel number and side from outputChannel; the static
		// forms take them as arguments.
		sendAPFOrderToDSP (outputChannel.chNumber, outputChannel.APFChState, _apf_band, _apf_orderOption);
	}
	
	/// <summary>
	/// The order packet is five bytes: command, channel, side, band and order. Convert.ToByte
	/// throws for order values outside 0–255. While updateInProgress is set, the packet is not sent
	/// and only a log line is written.
	/// </summary>
	public static void sendAPFOrderToDSP(byte chNumber, byte chState, byte band, int _apf_orderOption)
	{
		if(!BaseChannelModifier.updateInProgress)
		{
			CommManager.sendDataToHardware( new byte[]{ StaticVars.CMD_APP_APF_ORDER, chNumber, chState, band, System.Convert.ToByte(_apf_orderOption) });
			Debug.Log("sendAPFOrderToDSP() = " + _apf_orderOption.ToString());
		}else{
			Debug.Log("ERROR!!! sendAPFOrderToDSP() missed!");
		}
	}

	private void sendAPFFreqToDSP(byte _apf_band, float APF_Freq, bool mustWaitForResponse)
	{
		sendAPFFreqToDSP (outputChannel.chNumber, outputChannel.APFChState, _apf_band, APF_Freq, mustWaitForResponse);
	}
	
	public static void sendAPFFreqToDSP(byte chNumber, byte chState, byte band, float APF_Freq, bool mustWaitForResponse)
	{
		if(!BaseChannelModifier.updateInProgress)
		{
			// && binds tighter than ||. The packet goes out when not waiting, or when waiting and
			// CommManager.wasLastCmdReceivedSuccessfully is true; otherwise control falls through
			// to the error log.
			if(mustWaitForResponse && CommManager.wasLastCmdReceivedSuccessfully || !mustWaitForResponse)
			{

				// The cast truncates toward zero, so 1000.7 Hz goes out as 1000, and clamped
				// frequencies of 20–20000 fit a ushort. BlockCopy keeps native memory order, which
				// is low byte first on little-endian platforms, so 1000 (0x03E8) is sent as 0xE8,
				// 0x03.
				ushort[] tmpuInt16	=	{(ushort)APF_Freq};
				byte[]	tmpByte	=	new byte[2];
				System.Buffer.BlockCopy(tmpuInt16, 0, tmpByte, 0, 2);

				CommManager.sendDataToHardware( new byte[]{ StaticVars.CMD_APP_APF_FREQ, chNumber, chState, band, tmpByte[0], tmpByte[1] });
				Debug.Log("sendAPFFreqToDSP() = " + APF_Freq.ToString());
				return;
			}
		}
		Debug.Log("ERROR!!! sendAPFFreqToDSP() missed!");
	}

	//Q值发送
	private void sendAPF_QToDSP(byte _apf_band, float APF_Q)
	{
		sendAPF_QToDSP (outputChannel.chNumber, outputChannel.APFChState, _apf_band, APF_Q);
	}
	
	public static void sendAPF_QToDSP(byte chNumber, byte chState, byte band, float APF_Q)
	{
		if(!BaseChannelModifier.updateInProgress)
		{
			//计算后，Q值对应2字节
			float reCalu_apf_Q = (APF_Q - 0.25f)/30*65535;//Q改为0.25 ～ 30的范围，根据DSP手册计算公式转换而来
			
			// Q is mapped linearly onto 0–65535 and truncated: 0.25 gives 0, 0.666 gives 908.75
			// and sends 908, 1.0 gives 1638.375 and sends 1638, and 30 gives 64988.625 and sends
			// 64988.
			ushort[] tmpuInt16	=	{(ushort)reCalu_apf_Q};
			byte[]	tmpByte		=	new byte[2];
			
			System.Buffer.BlockCopy(tmpuInt16, 0, tmpByte, 0, 2);

			CommManager.sendDataToHardware( new byte[]{ StaticVars.CMD_APP_APF_Q, chNumber, chState, band, tmpByte[0], tmpByte[1] });
			
			Debug.Log("sendAPF_QToDSP() = " + reCalu_apf_Q.ToString());
		}else{
			Debug.Log("ERROR!!! sendAPF_QToDSP() missed!");
		}
	}

	public static void sendAPFChannelToDSP(byte chNumber, byte chState)
	{
		// This three-byte packet is not gated by updateInProgress, unlike the other senders, so it
		// goes out even during a programmatic update.
		CommManager.sendDataToHardware( new byte[]{ StaticVars.CMD_APP_SET_APF_CHANNEL, chNumber, chState });
	}
}
