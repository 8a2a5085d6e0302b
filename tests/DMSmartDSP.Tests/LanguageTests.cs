/*
 * Switches the interface language from the Tools menu and checks the translated menus, view title
 * and message boxes. It also checks that the choice is kept in the actual_lang preference across a
 * second Start, and that choosing English again restores the English texts.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Language: English, Chinese and Spanish texts.
public class LanguageTests : App
{
    /// <summary>
    /// Hides the base Header with the one HeaderPanel active in the hierarchy; Single throws when
    /// none or several are active, so a hidden or doubled header fails the test at once.
    /// </summary>
    static new HeaderPanel Header => Player.FindAll<HeaderPanel>().Single(h => h.gameObject.activeInHierarchy);

    static string[] Menu(Dropdown d) => d.options.Select(o => o.text).ToArray();

    [Fact]
    public void SpanishFromToolsReloadsInSpanishSurvivesARestartAndEnglishRestores()
    {
        // The setup file goes into dir before Start, and the driver message checked after the
        // restart is expected in Spanish.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "CDM21228_Setup.exe"), Path.Combine(dir, "CDM21228_Setup.exe"));
        Start();
        Assert.Contains("    Spanish", Menu(Header.ToolsDropdown));
        // Index 5 is Spanish, as the English menu shows again at the end; in the Spanish menu,
        // index 3 returns to English.
        Header.ToolsDropdown.value = 5;
        Frames(5);

        Assert.Equal("ES", PlayerPrefs.GetString("actual_lang"));
        Assert.Equal(new[] { "Ayuda", "Vídeos", "Política de privacidad", "Acerca de" }, Menu(Header.HelpDropdown));
        Assert.Equal("Idioma...", Menu(Header.ToolsDropdown)[2]);
        Assert.Equal("Canales de entrada", Views.inputTitle.text);
        Header.ProductDropdown.value = 3;
        Assert.StartsWith("Cambiar de producto", Box("¿Desea continuar?").messageToShow.text);

        Start();
        Assert.Equal("Ayuda", Menu(Header.HelpDropdown)[0]);
        Assert.StartsWith("Se actualizarán los controladores", Box("FTDI").messageToShow.text);

        Header.ToolsDropdown.value = 3;
        Frames(5);
        Assert.Equal("EN", PlayerPrefs.GetString("actual_lang"));
        Assert.Equal(new[] { "Help", "Videos", "Privacy policy", "About" }, Menu(Header.HelpDropdown));
        Assert.Equal("    Spanish", Menu(Header.ToolsDropdown)[5]);
        Assert.Equal("Input channels", Views.inputTitle.text);
    }
}
