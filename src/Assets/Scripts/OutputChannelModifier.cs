/*
 * Stores an output channel, then runs UI setup and default loading in that order; subclasses
 * override the UI step.
 */
using SimpleFileBrowser;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;

public class OutputChannelModifier : BaseChannelModifier
{
    protected OutputChannel outputChannel;
    public void Initialize(OutputChannel channel)
    {
        // Assigned before the two calls so overrides can read it.
        outputChannel = channel;
        InitUIElements();
        GetDefaultValues();
    }

    protected virtual void InitUIElements()
    {
        // The base version only logs an error.
        Debug.LogError("Function must be overwritten");
    }
}
