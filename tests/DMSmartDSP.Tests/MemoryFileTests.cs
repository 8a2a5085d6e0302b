/*
 * Runs the app offline and exercises the four memory buttons, the site-file and RTA-file menu
 * entries, the Help and About menu, and quitting. A memory is stored by a long press and recalled
 * by a short one, and each step is confirmed or refused by answering a message box with its left
 * or right button. Stored() flattens all memory parameters and names to JSON, so a whole state can
 * be compared before and after a save, a reset and an open. Files are written under dir.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Offline: memories 1-4, site and RTA files, Help and About, quit.
public class MemoryFileTests : App
{
    /// <summary>
    /// Expression-bodied shortcuts are evaluated on each use, so they follow a product change or a
    /// reload.
    /// </summary>
    MemoriesModifier Memories => Find<MemoriesModifier>();
    InputGainModifier Gain => Views.inputPanel.gain;
    /// <summary>
    /// In1 goes through currentDevice every time, so after a site file is opened it reads the
    /// loaded device's channel, not an earlier object.
    /// </summary>
    InputChannel In1 => Persister.instance.currentDevice.inputChannels[0];

    /// <summary>
    /// xUnit builds a new instance for each test, so every Fact starts the app afresh.
    /// </summary>
    public MemoryFileTests() { Start(); }

    // A press on a memory button held for some frames (60 = 2 s), then released
    static void Press(Button memory, int frames = 2)
    {
        Input.SetMouseButton(0, true);
        Fire(memory, EventTriggerType.PointerDown);
        Frames(frames);
        Input.SetMouseButton(0, false);
        Fire(memory, EventTriggerType.PointerClick);
        Frames(2);
    }


    /// <summary>
    /// Trims option texts so entries compare without the leading spaces some menus carry.
    /// </summary>
    static string[] Menu(Dropdown menu) => menu.options.Select(o => o.text.Trim()).ToArray();

    // Every parameter of the 4 memories and their names, as the file keeps them: input summing as a set, and
    // the channel names once (memory 1's, for all memories)
    static string Stored() => Regex.Replace(JsonSerializer.Serialize(new { MemoriesModifier.memories, Persister.instance.memoriesNames },
        new JsonSerializerOptions { IncludeFields = true }), "\"inputSummingChannels\":\"([^\"]*)\"|\"chName\":\"[^\"]*\"",
        m => string.Join(",", m.Groups[1].Value.Split(',').Where(s => s != "").OrderBy(s => s)));

    /// <summary>
    /// Input names followed by output names; Concat&lt;Channel&gt; treats both lists as their
    /// common Channel type so one array comes out.
    /// </summary>
    static string[] ChannelNames(Memory m) => m.inputChannelMemories.Concat<Channel>(m.outputChannelMemories).Select(c => c.chName).ToArray();

    [Fact]
    public void MemoryLongPressStoresSelectRecallsAndDoubleClickRenames()
    {
        // Gain 6 on the first input, then a long hold on memory 2 asks to overwrite it; the right
        // button confirms and the button turns UI_GRAY.
        Gain.inputGainSlider.value = 6;
        Press(Memories.memory2Btn, 70);
        Box("overwrite memory location 2").rightButton.onClick.Invoke();
        Frames(2);
        Assert.Equal(6, MemoriesModifier.memories[1].inputChannelMemories[0].inputGain);
        Assert.Equal(StaticVars.UI_GRAY, Memories.memory2Btn.image.color);

        // An unsaved change makes the short press on memory 1 ask first; its left button discards
        // the change and recalls memory 1, whose gain is 0; currentPreset counts from 0.
        Gain.inputGainSlider.value = -4;
        Press(Memories.memory1Btn);
        Box("Current changes will be discarded").leftButton.onClick.Invoke();
        Frames(3);
        Assert.Equal(0, MemoriesModifier.currentPreset);
        Assert.Equal(0, In1.inputGain);
        Assert.Equal(0, Gain.inputGainSlider.value);

        // With nothing changed since the recall, the press on memory 2 recalls at once without a
        // box, bringing gain 6 back into both the channel and the slider.
        Press(Memories.memory2Btn);
        Assert.Equal(1, MemoriesModifier.currentPreset);
        Assert.Equal(6, In1.inputGain);
        Assert.Equal(6, Gain.inputGainSlider.value);

        // Two clicks on the label act as a double click: the label hides and the field gets focus;
        // ending the edit writes index 2 of memoriesNames, the third memory.
        Fire(Memories.textMem3, EventTriggerType.PointerClick);
        Fire(Memories.textMem3, EventTriggerType.PointerClick);
        Assert.False(Memories.textMem3.gameObject.activeSelf);
        Assert.True(Memories.inputField_mem3.isFocused);
        Memories.inputField_mem3.onEndEdit.Invoke(Memories.inputField_mem3.text = "Party");
        Assert.Equal("Party", Persister.instance.memoriesNames[2]);
        Assert.Equal("Party", Memories.textMem3.text);
    }

    [Fact]
    public void RecallWithTheEqOnScreenShowsAndKeepsTheMemorysValues()
    {
        Views.outputViewBtn.onClick.Invoke();
        Frames(2);
        Slider band = Views.outputPanel.eq.SlidersContainer.GetChild(4).GetComponent<Slider>();
        // Memory 2 is stored with band 4 at 4 while the EQ is on screen.
        band.value = 4;
        Press(Memories.memory2Btn, 70);
        Box("overwrite memory location 2").rightButton.onClick.Invoke();
        for (int phase = 0; phase < 3; phase++)   // the EQ copies its sliders into the channel every 0.05 s: each frame's turn
        {
            // Each phase makes band 11 an unsaved change, waits 3, 4 or 5 frames so the recall
            // falls at a different point of the copy cycle, then recalls memory 2.
            band.value = 11;
            Frames(3 + phase);
            Press(Memories.memory2Btn);
            Box("Current changes will be discarded").leftButton.onClick.Invoke();
            for (int i = 0; i < 4; i++)
            {
                Frames(1);
                // For four frames after the recall both the slider and EQValuesLeft[4] must stay
                // at the recalled 4, so the pending 11 is never copied back over it.
                Assert.Equal((4f, 4f), (band.value, Persister.instance.currentDevice.outputChannels[0].EQValuesLeft[4]));
            }
        }
    }

    [Fact]
    public void SiteFileSaveAsThenOpenRestoresTheFourMemoriesAndTheirNames()
    {
        // Memory 1 gets gain 3. Memory 2 gets gain 6, mute, mono, a 12 low slope, an AccuBass
        // level and an EQ band on output 1, and memory 3 is renamed, so the file covers several
        // kinds of parameter.
        Gain.inputGainSlider.value = 3;
        Press(Memories.memory1Btn, 70);
        Box("overwrite memory location 1").rightButton.onClick.Invoke();
        Gain.inputGainSlider.value = 6;
        Gain.muteBtn.onClick.Invoke();
        OutputPanel output = Output(1);
        output.summing.monoBtn.onClick.Invoke();
        output.crossover.lowSlope12Btn.onClick.Invoke();
        output.accuBass.levelSlider.value = 0.5f;
        output.eq.SlidersContainer.GetChild(3).GetComponent<Slider>().value = 4;
        Press(Memories.memory2Btn, 70);
        Box("overwrite memory location 2").rightButton.onClick.Invoke();
        Fire(Memories.textMem3, EventTriggerType.PointerClick);
        Fire(Memories.textMem3, EventTriggerType.PointerClick);
        Memories.inputField_mem3.onEndEdit.Invoke(Memories.inputField_mem3.text = "Party");
        // Save is missing from the site-file menu until the app has a current file name.
        Assert.DoesNotContain("Save", Menu(Header.SiteFileDropdown));

        string path = Path.Combine(dir, "site.auc");
        // The dialog returns a path without extension and the file is written as site.auc, which
        // becomes currentFileName and brings Save into the menu.
        Dialog(Path.Combine(dir, "site"));
        Choose(Header.SiteFileDropdown, "Save as...");
        Assert.True(File.Exists(path));
        Assert.Equal(path, Persister.instance.currentFileName);
        Assert.Contains("Save", Menu(Header.SiteFileDropdown));

        Gain.inputGainSlider.value = 2;
        Choose(Header.SiteFileDropdown, "Save");
        // Save with a current file asks before overwriting both the current memory and the file;
        // the right button confirms, so gain 2 goes into both.
        Box("overwrite current memory and the selected Site File").rightButton.onClick.Invoke();
        // Stored() replaces each inputSummingChannels pair with its sorted non-empty members and
        // drops each chName pair. For example, "inputSummingChannels":"3,1," becomes 1,3, so
        // neither summing order nor per-memory channel names affect the comparison.
        string stored = Stored();
        // Memory 1's channel names, which every memory must carry after the reopen.
        string[] names = ChannelNames(MemoriesModifier.memories[0]);

        // New clears the file name and resets the memory names; storing memory 2 afterwards makes
        // Stored() differ, so the open below has something to restore.
        Choose(Header.SiteFileDropdown, "New");
        Assert.DoesNotContain("Save", Menu(Header.SiteFileDropdown));
        Assert.Equal("Memory 3", Memories.textMem3.text);
        Press(Memories.memory1Btn);
        Press(Memories.memory2Btn, 70);
        Box("overwrite memory location 2").rightButton.onClick.Invoke();
        Assert.NotEqual(stored, Stored());

        Dialog(path);
        // Opening restores the snapshot exactly, plus the third memory's name, gain 2 in both the
        // channel and the slider, output 1's mono flag and the Save entry.
        Choose(Header.SiteFileDropdown, "Open");
        Frames(2);
        Assert.Equal(stored, Stored());
        Assert.All(MemoriesModifier.memories, m => Assert.Equal(names, ChannelNames(m)));
        Assert.Equal("Party", Memories.textMem3.text);
        Assert.Equal(2, In1.inputGain);
        Assert.Equal(2, Gain.inputGainSlider.value);
        Assert.True(Persister.instance.currentDevice.outputChannels[1].monoOn);
        Assert.Contains("Save", Menu(Header.SiteFileDropdown));
    }

    [Fact]
    public void SiteFileOfAnotherProductChosenOfflineOpensAgain()
    {
        // Index 1 of the product menu is confirmed with the right button, and mono is switched on
        // for output 0 before saving.
        Header.ProductDropdown.value = 1;
        Box("Changing product").rightButton.onClick.Invoke();
        Frames(3);
        Views.outputViewBtn.onClick.Invoke();
        Frames(2);
        Views.outputPanel.summing.monoBtn.onClick.Invoke();
        string path = Path.Combine(dir, "dm608.auc");
        Dialog(path);
        Choose(Header.SiteFileDropdown, "Save as...");
        // For Save as, the right answer of the parameters box goes ahead and writes the file; mono
        // is then turned off so the open has to bring it back.
        Box("Parameters have changed!").rightButton.onClick.Invoke();
        Views.outputPanel.summing.monoBtn.onClick.Invoke();
        Assert.False(Persister.instance.currentDevice.outputChannels[0].monoOn);

        Dialog(path);
        Choose(Header.SiteFileDropdown, "Open");
        // For Open, the left answer of the same box goes ahead; the device loaded is the product
        // stored in the file, with mono on again.
        Box("Parameters have changed!").leftButton.onClick.Invoke();
        Frames(2);
        Assert.Equal("DM-608", Persister.instance.currentDevice.name);
        Assert.True(Persister.instance.currentDevice.outputChannels[0].monoOn);
    }

    [Fact]
    public void SiteFileSavedWithADecimalCommaOpensWithADecimalPoint()
    {
        // CurrentCulture applies to the running thread, so it is kept here and put back in
        // finally, or de-DE would leak into later tests.
        CultureInfo culture = CultureInfo.CurrentCulture;
        string path = Path.Combine(dir, "comma.auc");
        Gain.inputGainSlider.value = 2.5f;
        try
        {
            // The file is saved under de-DE, whose decimal separator is a comma, and read back
            // under en-US.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Dialog(path);
            Choose(Header.SiteFileDropdown, "Save as...");
            Box("Parameters have changed!").rightButton.onClick.Invoke();
            Frames(2);
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // and as earlier versions wrote it there
            foreach (string text in new[] { File.ReadAllText(path), File.ReadAllText(path).Replace("\"2.5\"", "\"2,5\"") })
            {
                // The file is written once as saved and once with the quoted "2.5" changed to
                // "2,5"; both must load as 2.5.
                File.WriteAllText(path, text);
                // Zeroing the gain first means only the load can bring back 2.5.
                Gain.inputGainSlider.value = 0;
                Dialog(path);
                Choose(Header.SiteFileDropdown, "Open");
                Box("Parameters have changed!").leftButton.onClick.Invoke();
                Frames(2);
                Assert.Equal(2.5f, In1.inputGain);
            }
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void NewWithChangesAndNoFileSavesBeforeTheNamesAreReset()
    {
        // Memory 3 is renamed and the gain changed while there is no current file, so New has to
        // prompt.
        Fire(Memories.textMem3, EventTriggerType.PointerClick);
        Fire(Memories.textMem3, EventTriggerType.PointerClick);
        Memories.inputField_mem3.onEndEdit.Invoke(Memories.inputField_mem3.text = "Party");
        Gain.inputGainSlider.value = 6;
        string path = Path.Combine(dir, "before-new.auc");
        Dialog(path);
        Choose(Header.SiteFileDropdown, "New");
        // The right answer saves to the dialog's path before New runs, so the file still holds
        // "Party" while the label is back to Memory 3.
        Box("Parameters have changed!").rightButton.onClick.Invoke();
        Frames(2);
        Assert.Contains("\"Party\"", File.ReadAllText(path));
        Assert.Equal("Memory 3", Memories.textMem3.text);
        Assert.DoesNotContain("Save", Menu(Header.SiteFileDropdown));
    }

    [Fact]
    public void RtaFileSaveAsSaveAndOpenRoundTripTheStoredRtaMemories()
    {
        RTABaseController rta = Views.outputPanel.rta;
        using FakeDsp dsp = new FakeDsp();
        // The FakeDsp lets output RTA frames be streamed; using disposes it when the test ends.
        Connect(dsp);
        Choose(Header.SiteFileDropdown, "Save as RTA file...");
        // Save as RTA file is refused with a box while no RTA memory is stored.
        Assert.NotNull(Box("There is no memory stored!"));

        // Each stream fills bins from i, so bin 0 is 100 here, then 200 for memory 3 and 77 for
        // memory 6; column 0 of RecallMemory therefore ends as 100, 0, 200, 0, 0, 77 for memories
        // 1 to 6.
        StreamOutputRta(dsp, i => (byte)(100 + i));
        Choose(rta.RTARecallDropdown, "Store 1");
        Box("to memory 1?").leftButton.onClick.Invoke();
        StreamOutputRta(dsp, i => (byte)(200 - i));
        Choose(rta.RTARecallDropdown, "Store 3");
        Box("to memory 3?").leftButton.onClick.Invoke();
        string path = Path.Combine(dir, "room.rta");
        Dialog(path);
        Choose(Header.SiteFileDropdown, "Save as RTA file...");
        // After Save as, the menu offers Save RTA file for the current RTA file.
        Assert.Contains("Save RTA file", Menu(Header.SiteFileDropdown));

        StreamOutputRta(dsp, i => (byte)(i == 0 ? 77 : 200 - i));
        Choose(rta.RTARecallDropdown, "Store 6");
        Box("to memory 6?").leftButton.onClick.Invoke();
        Choose(Header.SiteFileDropdown, "Save RTA file");
        // Save RTA file asks before overwriting the current file; the right button confirms.
        Box("overwrite current file").rightButton.onClick.Invoke();
        // Clone copies the values, so the snapshot is not the array that the clear and the open
        // then change.
        double[,] stored = (double[,])Persister.instance.RecallMemory.Clone();

        Choose(rta.RTARecallDropdown, "Clear all memories");
        Box("clear all memories?").leftButton.onClick.Invoke();
        Assert.Equal(0, Persister.instance.RecallMemory[0, 0]);
        Dialog(path);
        Choose(Header.SiteFileDropdown, "Open RTA file...");
        // Opening asks before overwriting the stored memories; the right answer loads the file,
        // which must match the snapshot.
        Box("overwrite stored memories").rightButton.onClick.Invoke();
        Frames(2);
        Assert.Equal(stored, Persister.instance.RecallMemory);
        Assert.Equal(new double[] { 100, 0, 200, 0, 0, 77 }, Enumerable.Range(0, 6).Select(m => Persister.instance.RecallMemory[m, 0]));
    }

    [Fact]
    public void AnsweringNoCancellingADialogOrAnEmptyNameChangesNothing()
    {
        // Snapshot taken before each file action runs with an empty dialog path.
        string stored = Stored();
        foreach (string choice in new[] { "Save as...", "Open", "Open RTA file..." })
        {
            Dialog("");
            // With an empty path, none of the three choices may save, load or set a file name.
            Choose(Header.SiteFileDropdown, choice);
        }
        Assert.Equal(stored, Stored());
        Assert.Empty(Directory.GetFiles(dir, "*.auc"));
        // String concatenation treats null as empty, so this holds only when both file names are
        // null or empty.
        Assert.True(string.IsNullOrEmpty(Persister.instance.currentFileName + Persister.instance.currentRTAFileName));
        Assert.DoesNotContain("Save", Menu(Header.SiteFileDropdown));

        Gain.inputGainSlider.value = 6;
        Press(Memories.memory2Btn, 70);
        // The left answer refuses the overwrite, and the right answer to the discard box keeps the
        // unsaved change: the preset stays 0 and the gain stays 6.
        Box("overwrite memory location 2").leftButton.onClick.Invoke();
        Press(Memories.memory2Btn);
        Box("Current changes will be discarded").rightButton.onClick.Invoke();
        Frames(2);
        Assert.Equal(stored, Stored());
        Assert.Equal(0, MemoriesModifier.currentPreset);
        Assert.Equal(6, In1.inputGain);

        Fire(Memories.textMem1, EventTriggerType.PointerClick);
        Fire(Memories.textMem1, EventTriggerType.PointerClick);
        // An empty name is rejected: the default Memory 1 stays and the label comes back.
        Memories.inputField_mem1.onEndEdit.Invoke(Memories.inputField_mem1.text = "");
        Assert.Equal("Memory 1", Persister.instance.memoriesNames[0]);
        Assert.True(Memories.textMem1.gameObject.activeSelf);
    }

    [Fact]
    public void HelpLinksOpenTheirAddressesAndAboutShowsBuildDateAndNoFirmware()
    {
        // Console output is captured and restored in finally; the three links are read back from
        // the OpenURL: lines in the order chosen, with the 9-character prefix cut off.
        StringWriter console = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(console);
        try
        {
            foreach (string choice in new[] { "Videos", "Privacy policy", "Help" })
                Choose(Header.HelpDropdown, choice);
        }
        finally { Console.SetOut(old); }
        Assert.Equal(new[] { "https://www.youtube.com/user/BrightsoundCar/", "https://www.brightsound.example/terms-and-privacy/",
            "http://www.brightsound.example/downloads/car/current/dm-series/dm-series-manual.pdf" },
            console.ToString().Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).Trim()));

        // About shows BuildDate's text and N/A for both firmware versions, with no device
        // connected in this test; the single child named CloseBtn hides it.
        AboutMenuModifier about = Header.aboutMenu;
        Choose(Header.HelpDropdown, "About");
        Assert.True(about.gameObject.activeInHierarchy);
        Assert.Equal("App build date: " + BuildDate.ToString(), about.textBuildDate.text);
        Assert.NotEqual(new DateTime(2000, 1, 1), BuildDate.Date());
        Assert.Equal("Firmware version: N/A", about.textFirmwareVersion.text);
        Assert.Equal("AC-BT24 firmware version: N/A", about.textBT24FirmwareVersion.text);
        about.GetComponentsInChildren<Button>().Single(b => b.name == "CloseBtn").onClick.Invoke();
        Assert.False(about.gameObject.activeSelf);
    }

    [Fact]
    public void QuitAsksWhenParametersChangedAndNoKeepsRunning()
    {
        // With no changes, Quit ends at once.
        Application.Quit();
        Assert.True(Player.hasQuit);

        // Starting again after the quit and changing the gain makes Quit ask: the left answer
        // keeps running and the right one quits.
        Start();
        Gain.inputGainSlider.value = 6;
        Application.Quit();
        Box("If you close the application the changes will be lost").leftButton.onClick.Invoke();
        Frames(2);
        Assert.False(Player.hasQuit);
        Application.Quit();
        Box("If you close the application the changes will be lost").rightButton.onClick.Invoke();
        Assert.True(Player.hasQuit);
    }
}
