/*
 * Tests the shipped theme settings and prompts files in the UX folder next to the test binaries.
 * The theme test reads the shipped settings, changes three values, writes them to a temporary file
 * and reads that file back into a new object. The prompts test registers a prompts file by path
 * and then looks prompts up by that file's name without its extension.
 */
using System;
using System.IO;
using Advance.AdvSettings;
using Advance.AdvTranslations;
using Xunit;

namespace SteelAddOns.Tests.Ui
{
    /// <summary>
    /// 007's theme file and prompts file as shipped (bin/UX/), read and written the way the data panel,
    /// the palettes and the settings dialog use them.
    /// </summary>
    public class ThemeSettingsTests
    {
        /// <summary>
        /// Resolved from the test run's base directory, so the UX files must be copied to the build
        /// output.
        /// </summary>
        private static readonly string Ux = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UX");

        [Fact]
        public void ThemeFileIsReadAndTheDialogsChangesAreWrittenBack()
        {
            var settings = new SettingsData();
            settings.Deserialize(Path.Combine(Ux, "UXThemeSettings.xml"));
            Assert.Equal(2, settings.PaletteItemColumns);
            Assert.Equal("#FF303030", settings.BkgColor);
            Assert.Equal(0.9, settings.Opacity);

            // A fresh GUID in the name keeps repeated or parallel runs from sharing a file, and
            // the finally block removes it.
            string user = Path.Combine(Path.GetTempPath(), "UXThemeSettings_User-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                settings.PaletteItemColumns = 3;
                settings.PaletteTitleBarOpacity = 0.35;
                settings.TextColor = "#FF00FF00";
                settings.Serialize(user);

                var read = new SettingsData();
                read.Deserialize(user);
                Assert.Equal(3, read.PaletteItemColumns);
                Assert.Equal(0.35, read.PaletteTitleBarOpacity);
                Assert.Equal("#FF00FF00", read.TextColor);
                // This value was never set here, so it checks that an untouched value comes
                // through the write and read.
                Assert.Equal(5000, read.ToolTipShowDuration);
            }
            finally
            {
                File.Delete(user);
            }
        }

        [Fact]
        public void PromptsAreFoundByFileNameAndMissingOnesKeepTheCallersText()
        {
            Translations.AddResource(Path.Combine(Ux, "UXPrompts.xml"));

            string text = "Title";
            Assert.True(Translations.ReadPrompt("UXPrompts", "UXSettings_15", ref text));
            Assert.Equal("Title bar opacity", text);

            // A missing key returns false and leaves the text from the earlier lookup unchanged.
            Assert.False(Translations.ReadPrompt("UXPrompts", "UXSettings_99", ref text));
            Assert.Equal("Title bar opacity", text);

            Translations.ReadPrompt("UXPrompts", "UXPalette_3", "Pin", ref text);
            Assert.Equal("Pin", text);

            // A prompts file that is not there: callers keep their own texts.
            Translations.AddResource(Path.Combine(Ux, "NoSuchPrompts.xml"));
            Assert.False(Translations.ReadPrompt("NoSuchPrompts", "UXGeneral_1", ref text));
        }
    }
}
