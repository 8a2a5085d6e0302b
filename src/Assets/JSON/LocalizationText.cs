/*
 * Swaps the attached Text's content for its translation on Awake, keeping the original as
 * fallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationText : MonoBehaviour
{
    public TextID textId;

    private void Awake()
    {
        Text compText = GetComponent<Text>();
        compText.text = JsonController.GetText(textId, compText.text);
    }
}
