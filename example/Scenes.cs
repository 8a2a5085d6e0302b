// The Unity editor's part: the AppLoader and MainScene scenes and their prefabs as code (objects, inspector fields, wired listeners).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>
    /// The root of all templates; static, so it outlives the scene loads.
    /// </summary>
    static GameObject prefabs;
    static MessageBox messageBoxPrefab;
    static InputBoxModifier inputBoxPrefab;
    static FWAutoUpdateModifier fwAutoUpdatePrefab;
    static GameObject viewChannelPrefab, summingChannelPrefab;

    /// <summary>
    /// Both scenes are built from code, and the execution order is registered here.
    /// </summary>
    public static void Register()
    {
        Player.RegisterScene("AppLoader", BuildAppLoader);
        Player.RegisterScene("MainScene", BuildMainScene);
        // the project's Script Execution Order: the view selector refreshes the panels from the channels (after a
        // recall or an Open) before the EQs copy their sliders into the channels
        Player.SetExecutionOrder(typeof(ViewSelectorPanel), -100);
    }

    /// <summary>
    /// Builds the persistent managers. Prefabs come first because CommManager takes its templates
    /// from them.
    /// </summary>
    static void BuildAppLoader()
    {
        MakePrefabs();
        new GameObject("JSONReader").AddComponent<JSONReader>();
        // Fill first turns null strings into empty ones; the real settings below then overwrite
        // them.
        Persister persister = Fill(new GameObject("Persister").AddComponent<Persister>());
        persister.IdentityPoolId = "us-east-1:5f1c8a2e-0d3b-4c6e-9a7f-2b4d6e8f0a1c";
        persister.CognitoIdentityRegion = "us-east-1";
        persister.S3Region = "us-east-1";
        persister.FirmwareBucketName = "dm-smart-dsp-firmware";
        persister.AppBucketName = "dm-smart-dsp-app";
        persister.DisableAWSFeatures = false;
        GameObject comm = new GameObject("CommManager");
        CommManager commManager = Fill(comm.AddComponent<CommManager>());
        commManager.inputBoxPrefab = inputBoxPrefab;
        commManager.messageBoxPrefab = messageBoxPrefab;
        commManager.FWAutoUpdatePrefab = fwAutoUpdatePrefab;
        // USB_FTDI and the managers share CommManager's object, so DontDestroyOnLoad in
        // CommManager.Awake keeps them all across scenes.
        comm.AddComponent<USB_FTDI>();
        comm.AddComponent<FWBinaryManager>().messageBoxPrefab = messageBoxPrefab;
        comm.AddComponent<BC127UpdaterManager>().messageBoxPrefab = messageBoxPrefab;
        new GameObject("ChangeLanguage").AddComponent<ChangeLanguage>();
        new GameObject("AppLoader").AddComponent<AppLoader>();
    }

    // Prefab assets: templates under an inactive root kept across scenes (and rebuilt after Player.Reset)
    static void MakePrefabs()
    {
        // A destroyed root compares equal to null in Unity, so after a reset the templates are
        // built again.
        if (prefabs != null)
            return;
        prefabs = new GameObject("Prefabs");
        // An inactive root keeps the templates from running Awake, Start or Update.
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);

        messageBoxPrefab = Fill(Prefab<MessageBox>("MessageBox"));
        messageBoxPrefab.rightButton.onClick.AddListener(messageBoxPrefab.RightButtonOnPointerUp);
        messageBoxPrefab.leftButton.onClick.AddListener(messageBoxPrefab.LeftButtonOnPointerUp);
        // The centre button fires the same handler as the left button.
        messageBoxPrefab.centerButton.onClick.AddListener(messageBoxPrefab.LeftButtonOnPointerUp);

        inputBoxPrefab = Fill(Prefab<InputBoxModifier>("InputBox"));
        fwAutoUpdatePrefab = Prefab<FWAutoUpdateModifier>("FWAutoUpdate");
        fwAutoUpdatePrefab.messageBoxPrefab = messageBoxPrefab;
        Fill(fwAutoUpdatePrefab);

        viewChannelPrefab = Make<Button>(prefabs.transform, "Channel").gameObject;
        // Make gives every Button a child named "Text"; this one is renamed "Label".
        viewChannelPrefab.transform.GetChild(0).name = "Label";
        viewChannelPrefab.AddComponent<EventTrigger>();
        Make<InputField>(viewChannelPrefab.transform, "InputField");
        Make<Text>(viewChannelPrefab.transform, "HoverText").gameObject.AddComponent<EventTrigger>();
        summingChannelPrefab = Make<Button>(prefabs.transform, "InputChannel").gameObject;
    }

    /// <summary>
    /// Each template is also inactive itself, so instances copied from it start inactive.
    /// </summary>
    static T Prefab<T>(string name) where T : Component
    {
        GameObject go = Child(prefabs.transform, name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    // Generic rule: every serialized UI field still null gets a child object named after the field (and, as Unity
    // serializes them, null strings become "")
    static readonly Type[] UiTypes = { typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(Text), typeof(Button),
        typeof(Image), typeof(Slider), typeof(InputField), typeof(Dropdown), typeof(Scrollbar), typeof(LayoutElement),
        typeof(HorizontalLayoutGroup), typeof(UILineRenderer) };

    static T Fill<T>(T c) where T : Component
    {
        // c must derive from MonoBehaviour, because the walk stops only there. DeclaredOnly visits
        // each field once, at the class that declares it.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && f.GetValue(c) is null)
                {
                    // Only strings and the UiTypes are filled; any other null field, such as a
                    // controller reference, stays null.
                    if (f.FieldType == typeof(string))
                        f.SetValue(c, "");
                    else if (Array.IndexOf(UiTypes, f.FieldType) >= 0)
                        f.SetValue(c, Make(f.FieldType, c.transform, f.Name));
                }
        return c;
    }

    static T Make<T>(Transform parent, string name) { return (T)Make(typeof(T), parent, name); }

    /// <summary>
    /// Creates a child named after the field and adds the UI component with the parts it needs to
    /// work.
    /// </summary>
    static object Make(Type type, Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        if (type == typeof(GameObject))
            return go;
        // A bare object has a plain Transform; it has a RectTransform only once a UI component has
        // been added.
        if (type == typeof(Transform) || type == typeof(RectTransform))
            return go.transform;
        // The Image is added first so the Selectable below can take it as its target graphic.
        if (type == typeof(Button) || type == typeof(InputField))
            go.AddComponent<Image>();
        Component c = go.AddComponent(type);
        if (c is Selectable s)
            s.image = go.GetComponent<Image>();
        // A button's label lives in a child Text, localized by the button's name.
        if (c is Button)
            Localize(Make<Text>(go.transform, "Text"), name);
        if (c is Text text)
            Localize(text, name);
        if (c is Dropdown dropdown)
        {
            dropdown.captionText = Make<Text>(go.transform, "Label");
            Make<Image>(go.transform, "Arrow");
        }
        if (c is Slider slider)
        {
            // The handle is a bare 20 x 20 child that Place and the EQ bands position.
            slider.handleRect = (RectTransform)Child(go.transform, "Handle").transform;
            slider.handleRect.sizeDelta = new Vector2(20, 20);
        }
        return c;
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        // worldPositionStays is false, so the child keeps its default local position and scale.
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(Transform parent, string name) where T : Component { return Child(parent, name).AddComponent<T>(); }

    static Slider Range(Slider slider, float min, float max)
    {
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }

    /// <summary>
    /// Reuses one EventTrigger per object, and each call appends a new entry. The event data is
    /// dropped because none of the handlers take it.
    /// </summary>
    static void On(Component target, EventTriggerType type, UnityAction call)
    {
        EventTrigger trigger = target.GetComponent<EventTrigger>();
        if (trigger == null)
            trigger = target.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(data => call());
        trigger.triggers.Add(entry);
    }

    // Texts the editor translates with LocalizationText, by field or object name
    static readonly Dictionary<string, TextID> Labels = new Dictionary<string, TextID>
    {
        { "inputTitle", TextID.input_channels }, { "outputTitle", TextID.output_channels }, { "inputViewBtn", TextID.input_view },
        { "outputViewBtn", TextID.output_view }, { "dashboardViewBtn", TextID.dashboard_view },
        { "HWConnectionStatusLabel", TextID.HW_connection_status_label }, { "muteBtn", TextID.mute }, { "muteStereoBtn", TextID.mute },
        { "muteLeftBtn", TextID.mute }, { "muteRightBtn", TextID.mute }, { "monoBtn", TextID.mono }, { "ACR3LevelBtn", TextID.acr_remote },
        { "outputSummingLabel", TextID.output_summing }, { "ClipText", TextID.milc_clip }, { "ADSDisabled", TextID.ads_disable_label },
        { "flatBtn", TextID.flat }, { "drawEQBtn", TextID.draw }, { "autoEQBtn", TextID.auto }, { "bypassBtn", TextID.bypass },
        { "EQLabel", TextID.output_eq }, { "firstOrder_1", TextID.first_order }, { "firstOrder_2", TextID.first_order },
        { "secondOrder_1", TextID.second_order }, { "secondOrder_2", TextID.second_order }, { "dB50", TextID._50_db },
        { "dB60", TextID._60_db }, { "dB70", TextID._70_db }, { "dB80", TextID._80_db }, { "dB90", TextID._90_db },
        { "Fast", TextID.fast }, { "Medium", TextID.medium }, { "Slow", TextID.slow }, { "OkButton", TextID.ok },
        { "CancelButton", TextID.cancel }, { "OkBtn", TextID.ok }, { "MemoriesTitle", TextID.memory_presets }
    };

    static void Localize(Text text, string key)
    {
        // Keys not in Labels leave the text unlocalized.
        if (Labels.TryGetValue(key, out TextID id))
            text.gameObject.AddComponent<LocalizationText>().textId = id;
    }
}
