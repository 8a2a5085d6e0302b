/*
 * Starts the app and checks the main scene: the product menu built from the configuration with the
 * first product shown, the input view active, and strip counts per product. Changing product asks
 * first. The view buttons switch panels, and each panel's bound channel is read through Get and
 * compared by reference with the device's own channels.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Start, choose product, views and channel selection.
public class StartTests : App
{

    public StartTests() { Start(); }

    [Fact]
    public void StartShowsMainSceneWithTheDevicesFromConfig()
    {
        // Product names come in configuration order, and the first is shown.
        Assert.Equal(new[] { "DM-810", "DM-608", "D-6.1200", "D-4.800", "D-5.1300" }, Header.ProductDropdown.options.Select(o => o.text));
        Assert.Equal("DM-810", Header.ProductDropdown.captionText.text);
        // The first product has 5 input strips and opens in the input view.
        Assert.Equal(5, Views.inputChannelsCont.transform.childCount);
        Assert.Equal(ViewSelectorPanel.ActiveView.Input, ViewSelectorPanel.currentView);
        Assert.True(Views.inputPanel.gameObject.activeSelf);
        Assert.False(Views.outputPanel.gameObject.activeSelf);
    }

    [Fact]
    public void ChoosingAProductAsksAndYesLoadsItsChannels()
    {
        // The left answer keeps the current product and puts the menu back to index 0.
        Header.ProductDropdown.value = 3;
        Box("Changing product").leftButton.onClick.Invoke();
        Frames(3);
        Assert.Equal("DM-810", Persister.instance.currentDevice.name);
        Assert.Equal(0, Header.ProductDropdown.value);

        Header.ProductDropdown.value = 3;
        // The right answer loads index 3, whose 3 inputs and 3 outputs rebuild both strip
        // containers.
        Box("Changing product").rightButton.onClick.Invoke();
        Frames(3);
        Assert.Equal("D-4.800", Persister.instance.currentDevice.name);
        Assert.Equal(3, Views.inputChannelsCont.transform.childCount);
        Assert.Equal(3, Views.outputChannelsCont.transform.childCount);
    }

    [Fact]
    public void OutputViewShowsTheChosenChannelAndDashboardShowsBoth()
    {
        Views.outputViewBtn.onClick.Invoke();
        Views.outputChannelsCont.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Frames(2);
        Assert.True(Views.outputPanel.gameObject.activeSelf);
        Assert.False(Views.inputPanel.gameObject.activeSelf);
        // Assert.Same checks reference identity, so the panel must edit the device's own channel 2
        // object.
        Assert.Same(Persister.instance.currentDevice.outputChannels[2], Get<OutputChannel>(Views.outputPanel.summing, "outputChannel"));

        Views.dashboardViewBtn.onClick.Invoke();
        Frames(2);
        DashboardPanel dashboard = Views.dashboardPanel;
        Assert.True(dashboard.gameObject.activeSelf);
        Assert.False(Views.outputPanel.gameObject.activeSelf);
        // The dashboard binds input channel 0 and keeps output channel 2, chosen earlier in the
        // output view.
        Assert.Same(Persister.instance.currentDevice.inputChannels[0], Get<InputChannel>(dashboard.gain, "channel"));
        Assert.Same(Persister.instance.currentDevice.outputChannels[2], Get<OutputChannel>(dashboard.summing, "outputChannel"));
    }
}
