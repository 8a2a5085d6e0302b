/*
 * Base for channel editors: Start calls SetHandlers once and Update calls UpdateChannelAndUI every
 * frame. The base versions only log an error, so subclasses override them.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseChannelModifier : MonoBehaviour {
	/// <summary>
	/// Static, so every modifier instance shares one flag.
	/// </summary>
	public static bool updateInProgress = false;

	private void Start() {
		SetHandlers();
	}

	private void Update() {
		UpdateChannelAndUI();
	}

	protected virtual void SetHandlers() {
		Debug.LogError("Function must be overwritten");
	}

	protected virtual void UpdateChannelAndUI() {
		Debug.LogError("Function must be overwritten");
	}

	protected virtual void GetDefaultValues() {
		Debug.LogError("Function must be overwritten");
	}

}
