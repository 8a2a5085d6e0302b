using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A Unity component that sets its UI Text to the real-world build date/time of the current application.</summary>
[RequireComponent(typeof(Text))]
public class BuildDate : MonoBehaviour {

    // --- Inspector fields ---
    /// <summary>Date/time format.</summary>
    [Tooltip("Date/time format.")]
    public string format = "g";

    // --- Messages ---
    void Start() {
        // RequireComponent guarantees a Text component is present.
        this.GetComponent<Text>().text = BuildDate.ToString(format);
    }

    // --- Methods ---
    public static System.Version Version() {
        return Assembly.GetExecutingAssembly().GetName().Version;
    }

    public static DateTime Date() {

        System.Version version = BuildDate.Version();

        // Build is a day count from the base date, and Revision is seconds halved. For example,
        // Revision 21600 gives 43200 s, which is 12:00.
        return new DateTime(2000, 1, 1).Add(new TimeSpan(
            days: version.Build,
            hours: 0,
            minutes: 0,
            seconds: version.Revision * 2));
    }

    /// <summary>Get this application's build date.</summary>
    /// <returns>The build date.</returns>
    /// <param name="format">Format string.</param>
    public static string ToString(string format = null) {
        // A null format falls back to the default general format.
        return BuildDate.Date().ToString(format);
    }
}
