using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
    public delegate void callbackFncs();

    public Text     messageToShow;
    public Button   rightButton,
                    leftButton,
                    centerButton;
    public Image    background;

    protected callbackFncs  rightBtnCallback,
                             leftBtnCallback;

    private bool            callLeftCallback;
    private bool            callRightCallback;
    /*
    * Shows the message box with a message and the texts in the buttons, both buttons are optional
    */
    public void Show(string message, string leftBtnText, string rightBtnText)
    {
        // Activate the panel
        gameObject.SetActive(true);

        // Write the message in the text
        messageToShow.text = message;

        // No button, show nothing :)
        if (rightBtnText == "" && leftBtnText == "")
        {
            rightButton.gameObject.SetActive(false);
            leftButton.gameObject.SetActive(false);
            centerButton.gameObject.SetActive(false);
            return;
        }

        // Only one button provided, show it in a smaller size
        if (rightBtnText == "" || leftBtnText == "")
        {
            rightButton.gameObject.SetActive(false);
            leftButton.gameObject.SetActive(false);
            centerButton.gameObject.SetActive(true);

            // Only one text is non-empty here, and the center button shows whichever one it is.
            if (rightBtnText != "")
                centerButton.GetComponentInChildren<Text>().text = rightBtnText;
            else
                centerButton.GetComponentInChildren<Text>().text = leftBtnText;

            return;
        }

        // If we are here, it means that we have received the texts of both buttons :)
        rightButton.gameObject.SetActive(true);
        leftButton.gameObject.SetActive(true);
        centerButton.gameObject.SetActive(false);
        rightButton.GetComponentInChildren<Text>().text = rightBtnText;
        leftButton.GetComponentInChildren<Text>().text = leftBtnText;
    }

    /*
    *   This is the function that is called when the user releases the right button
    */
    public void RightButtonOnPointerUp()
    {
        // Hide runs before the callback, so a callback that calls Show again leaves the box
        // visible.
        Hide();

        // The flags are set only by the setters and are never cleared, so a stored delegate also
        // fires on later Show calls. A null delegate is skipped.
        if (callRightCallback && rightBtnCallback != null)
        {
            rightBtnCallback();
        }
    }

    /*
    *   Same, but with left button
    */
    public void LeftButtonOnPointerUp()
    {
        Hide();

        if (callLeftCallback && leftBtnCallback != null)
        {
            leftBtnCallback();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /*
    *   Store the delegate of the right button
    */
    public void setRightBtnDelegate(callbackFncs callback)
    {
        rightBtnCallback = callback;
        callRightCallback = true;
    }

    public void setLeftBtnDelegate(callbackFncs callback)
    {
        leftBtnCallback = callback;
        callLeftCallback = true;
    }
}
