/*
 * Input channel modifier that adds nothing to InputChannelModifier.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputAllPassModifier : InputChannelModifier
{

}
