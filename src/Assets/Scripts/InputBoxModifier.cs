/*
 * Text prompt panel: Show clears and focuses the field, and OK (button or Enter) stores the text,
 * hides the panel and runs the OK delegate if one was set. Cancel hides the panel and runs the
 * cancel delegate. Callers read the result afterwards through getUserInput.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputBoxModifier : MonoBehaviour {
    public InputField inputFieldText;
    public Button OkButton;
    public Button CancelButton;
	public Text promptText;

    public delegate void callbackFncs();
    protected callbackFncs _OKBtnCallback;
    protected callbackFncs _CancelBtnCallback;
    private bool _mustCallCallbackOK = false;
    private bool _mustCallCallbackCancel = false;
    private bool _formIsOnScreen = false;
    /// <summary>
    /// Static, so it is shared by every input box; it makes one held Enter press fire OK once, and
    /// it resets only after both Enter keys are released.
    /// </summary>
    private static bool _enterKeyWasAlreadyPressed = false;
    private string _userInputText = "";

    // Use this for initialization
    void Start () {
        OkButton.onClick.AddListener(delegate { _userInputText =inputFieldText.text; gameObject.SetActive(false); OkButtonCallback(); });
 
        CancelButton.onClick.AddListener(delegate {
            gameObject.SetActive(false);
            _formIsOnScreen = false;
            if (_mustCallCallbackCancel && _CancelBtnCallback != null)
            {
                _CancelBtnCallback();
            }
        });
    }
    
    /// <summary>
    /// Unity calls Update only while the panel is active, so Enter is watched only while the box is
    /// shown.
    /// </summary>
    void Update()
    {
        if(!_enterKeyWasAlreadyPressed)
        {
			if(Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Return))
            {
                _enterKeyWasAlreadyPressed = true;
                OkButtonCallback();
            }
        }

		if(!Input.GetKey(KeyCode.KeypadEnter) && !Input.GetKey(KeyCode.Return))
        {
            _enterKeyWasAlreadyPressed = false;
        }
    }

    public bool isOnScreen()
    {
        return _formIsOnScreen;
    }

    public void Show()
    {
        inputFieldText.text = "";
        _userInputText = "";
        gameObject.SetActive(true);
        inputFieldText.Select();
        inputFieldText.ActivateInputField();
        _formIsOnScreen = true;
    }

    private void OkButtonCallback()
    {
        _userInputText = inputFieldText.text;
        gameObject.SetActive(false);
        _formIsOnScreen = false;
        if (_mustCallCallbackOK && _OKBtnCallback != null)
        {
            _OKBtnCallback();
        }
    }

    public void setPromptText(string text)
    {
        promptText.text = text;
    }

    public void setOKBtnDelegate(callbackFncs callback)
    {
        _OKBtnCallback = callback;
        // The delegate runs only after this setter has been called, and it stays set across later
        // Show calls.
        _mustCallCallbackOK = true;
    }

    public void setCancelBtnDelegate(callbackFncs callback)
    {
        _CancelBtnCallback = callback;
        _mustCallCallbackCancel = true;
    }

    public void Hide()
    {
        _formIsOnScreen = false;
        _userInputText = "";
        gameObject.SetActive(false);
    }

    public string getUserInput()
    {
        // Strips all line breaks, e.g. "ab\r\ncd" returns "abcd".
        return this._userInputText.Replace("\r\n","").Replace("\n","").Replace("\r", "");
    }
}
