/*
 * Base for input channel panels: Initialize stores the InputChannel, then calls InitUIElements and
 * GetDefaultValues in that order, which subclasses override.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputChannelModifier : BaseChannelModifier
{
    protected InputChannel channel;

    public void Initialize(InputChannel inputChannel)
    {
        channel = inputChannel;
        InitUIElements();
        GetDefaultValues();
    }

    protected virtual void InitUIElements()
    {
        Debug.LogError("Function must be overwritten");
    }

}
