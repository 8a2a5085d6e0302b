/*
 * Tests run the app's startup through Start() with HOME pointed at the fixture's dir, so downloads
 * land there, then inspect the message boxes and the comm state. The first test fills a local
 * bucket folder named by DM_S3_FOLDER and checks that only a later installer is offered, that
 * declining still reaches WaitingForHWAlive, and that accepting copies its bytes into
 * Documents/WelneVan. The second test checks that the driver prompt appears only when a setup
 * executable is in dir, and is not repeated once its name is stored in PlayerPrefs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// App update from S3, and the FTDI driver installer prompt.
public class StartupUpdateTests : App
{
    /// <summary>
    /// Captured at construction so Dispose can put both variables back.
    /// </summary>
    readonly string home = Environment.GetEnvironmentVariable("HOME");
    readonly string xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public StartupUpdateTests()
    {
        Environment.SetEnvironmentVariable("HOME", dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        // The accepted download is read back from Documents/WelneVan under this HOME.
        Directory.CreateDirectory(Path.Combine(dir, "Documents"));
    }

    static bool Offered() => Showing("new version of the app");

    [Fact]
    public void ANewerAppInTheBucketIsOfferedAndYesDownloadsIt()
    {
        string bucket = Path.Combine(dir, "s3", "dm-smart-dsp-app");
        Directory.CreateDirectory(bucket);
        Environment.SetEnvironmentVariable("DM_S3_FOLDER", Path.Combine(dir, "s3"));
        // With only this file in the bucket nothing is offered and startup goes on to wait for
        // hardware.
        File.WriteAllText(Path.Combine(bucket, "dm-smart-dsp_win_01-02-2001_10-30.exe"), "#!/bin/sh\nexit 0\n");
        Start();
        Assert.False(Offered());
        Assert.Equal(CommManager.States.WaitingForHWAlive, CommManager.currentState);

        string newer = "dm-smart-dsp_win_12-31-2099_23-59.exe";
        byte[] installer = System.Text.Encoding.ASCII.GetBytes("#!/bin/sh\necho installed\n");
        File.WriteAllBytes(Path.Combine(bucket, newer), installer);
        Start();
        // Declining brings a second box whose center button closes it, and startup continues.
        Box("new version of the app").leftButton.onClick.Invoke();
        Box("as soon as possible").centerButton.onClick.Invoke();
        Assert.Equal(CommManager.States.WaitingForHWAlive, CommManager.currentState);

        Start();
        // Accepting copies the file, and the test compares the exact bytes.
        Box("new version of the app").rightButton.onClick.Invoke();
        Assert.Equal(installer, File.ReadAllBytes(Path.Combine(dir, "Documents", "WelneVan", newer)));
        Assert.NotNull(Box("downloaded successfully"));

        // An absent bucket leaves no offer and does not block startup.
        Directory.Delete(bucket, true);
        Start();
        Assert.False(Offered());
        Assert.Equal(CommManager.States.WaitingForHWAlive, CommManager.currentState);
    }

    [Fact]
    public void TheDriverInstallerRunsOnceAndItsErrorCodeIsShown()
    {
        Start();   // none beside the program: nothing to run, no question
        Assert.False(Showing("drivers will be updated"));

        // the stand-in from stubs/, which the build puts beside the program
        string setup = Path.Combine(dir, "CDM21228_Setup.exe");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "CDM21228_Setup.exe"), setup);
        Start();
        Box("drivers will be updated").centerButton.onClick.Invoke();
        Assert.NotNull(Box("installed successfully"));
        // The stored version is the setup file's name.
        Assert.Equal("CDM21228_Setup.exe", PlayerPrefs.GetString("FTDIDriverInstalledVersion"));

        Start();
        Assert.DoesNotContain(Shown(), m => m.messageToShow.text.Contains("drivers will be updated"));

        File.Delete(setup);
        setup = Path.Combine(dir, "Y_Setup.exe");
        File.WriteAllText(setup, "#!/bin/sh\nexit 2\n");
        // Execute bits let the script run, and its exit status 2 is what the error message must
        // end with.
        File.SetUnixFileMode(setup, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        Start();
        Box("drivers will be updated").centerButton.onClick.Invoke();
        Assert.EndsWith("Error code: 2", Box("could not be installed").messageToShow.text);
        // A failed install leaves the earlier stored name unchanged.
        Assert.Equal("CDM21228_Setup.exe", PlayerPrefs.GetString("FTDIDriverInstalledVersion"));
    }

    public override void Dispose()
    {
        // Restored before base.Dispose so later tests see the original environment.
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
        base.Dispose();
    }
}
