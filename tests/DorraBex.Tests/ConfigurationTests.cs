/*
 * Drives the configuration pages through AppSession's phone commands and checks the printed
 * screen. A data set is opened from the library (drawer 4), edited on its parameter tab and then
 * either saved under a new name or sent to the demo unit TV2Float, which is reached through the
 * connect page (drawer 1) and unlocked with a password. Rows and spinner entries are found by
 * their printed text, not by fixed positions. Each test starts its own session, so nothing carries
 * over between tests.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace DorraBex.Tests
{
    // the configuration pages: a data set changed, checked, saved in the library or written to a unit
    public class ConfigurationTests
    {
        /// <summary>
        /// Returns the row number printed before a name, for example "3" from "3. D-PRS-PEAK ...",
        /// and skips the optional "[x] " that a selected row carries. The name must be followed by
        /// a space, so "Mine" does not match the row "Mine2". Regex.Escape makes the dashes in
        /// names match literally. When no row matches, the result is the empty string.
        /// </summary>
        internal static string Row(AppSession app, string name) =>
            Regex.Match(app.Screen.Print(), @"(\d+)\. (\[x\] )?" + Regex.Escape(name) + " ").Groups[1].Value;

        [Fact]
        public void ATemplateChangedAndSavedUnderANameIsInTheLibraryAfterARestart()
        {
            using var app = new AppSession();
            app.Do("drawer 4");
            // The parameter tab's printed text is kept so that the spinner's entries can be read
            // from it.
            string parameters = app.Do("tap dataset_overview_listview " + Row(app, "D-PRS-PEAK"), "menu action_edit", "tap tabs 1");
            // The index of "Pump 2 base load" is taken from the printed spinner list, such as "(0
            // Unused, 1 Alarm, ...)". The pattern takes a single digit only.
            app.Do("type et_max_on_time 5", "tap spinner_switchOver " + Regex.Match(parameters, @"(\d) Pump 2 base load").Groups[1].Value,
                "menu action_save", "tap list 1", "type title_input Pump5", "tap button1");
            Assert.Equal("Pump5", app.Find<Android.Widget.TextView>("dataset_name_value").Text);

            // A restart checks that the saved set comes back from storage and not from the open
            // page.
            app.Restart();
            app.Do("drawer 4");
            // The template is still listed, so saving under a new name added a set and did not
            // replace the old one.
            Assert.Contains("D-PRS-PEAK |", app.Screen.Print());
            string detail = app.Do("tap dataset_overview_listview " + Row(app, "Pump5"));
            Assert.Contains("dataset_maxStartTime_value TextView: \"5 h\"", detail);
            // The description was not edited, so it is carried over from D-PRS-PEAK.
            Assert.Contains("dataset_description_value TextView: \"Dual pump, bubbler, peak load\"", detail);
            Assert.Contains("dataset_switchOver_value TextView: \"Pump 2 base load\"", detail);
        }

        [Fact]
        public void AValueOutOfRangeIsRefusedWithTheAppsMessage()
        {
            using var app = new AppSession();
            app.Do("drawer 4");
            app.Do("tap dataset_overview_listview " + Row(app, "E-420-250"), "menu action_edit", "tap tabs 1", "type et_alarm_delay 256");
            string screen = app.Do("menu action_save", "tap list 1");
            Assert.Contains("-- dialog: Invalid input: Alarm delay --", screen);
            Assert.Contains("The value is out of the allowed range.", screen);
            // The name prompt never appears, so an invalid value stops the save before naming.
            Assert.DoesNotContain("title_input", screen);

            screen = app.Do("tap button1", "type et_alarm_delay 1", "type et_alarm_level 10", "menu action_save", "tap list 1");
            Assert.Contains("-- dialog: Invalid input: Alarm level --", screen);

            // A value that is not a number is refused while typing, not at save time, and the
            // field keeps its earlier value of 3.
            screen = app.Do("tap button1", "type et_max_on_time x");
            Assert.Contains("-- dialog: Invalid input: Special --", screen);
            Assert.Contains("et_max_on_time EditText: \"3\"", screen);
        }

        [Fact]
        public void ADataSetChosenForTheConnectedUnitKeepsItsOutletWhenItsMeasuringSystemDiffers()
        {
            using var app = new AppSession();
            app.Do("drawer 1", "wait 4", "wait 4", "tap button2");
            app.Do("tap lv_devices " + Row(app, "TV2Float"));
            // The unit answers in the background, so the test waits until every dialog has closed
            // before it goes on.
            app.WaitFor(() => Android.StandIn.Host.OpenDialogs.Count == 0);
            app.Do("drawer 3", "type authentication_input 4662", "tap button1", "tap settings_configuration_chooseDataSetButton");
            string screen = app.Do("tap list " + Row(app, "D-PRS-PEAK"));
            Assert.Contains("settings_configuration_dataSetNameField TextView: \"D-PRS-PEAK\"", screen);
            // Index 3, Compressor control, is kept after D-PRS-PEAK is chosen.
            Assert.Contains("settings_configuration_outlet230VoltSpinner Spinner: 3 (0 Unused, 1 Alarm, 2 Power outlet, 3 Compressor control)", screen);
        }

        [Fact]
        public void AChangedDataSetWrittenToADemoUnitWithoutAConnectionIsWhatTheUnitReportsOnItsNextRead()
        {
            using var app = new AppSession();
            app.Do("drawer 4");
            // Option 0 of the save menu leads to the connect page (see the title check below),
            // where the unit is then picked.
            app.Do("tap dataset_overview_listview " + Row(app, "E-FLOAT-1"), "menu action_edit", "tap tabs 1", "type et_max_on_time 9",
                "menu action_save", "tap list 0", "wait 4", "wait 4", "tap button2");
            Assert.Equal("Connect", app.Screen.Title);
            app.Do("tap lv_devices " + Row(app, "TV2Float"), "wait 5", "type authentication_input 4662", "tap button1");
            Assert.Contains("et_max_on_time EditText: \"9\"", app.Screen.Print());
            Assert.Contains("The values on the unit will be overwritten.", app.Screen.Print());
            // The new value is in the form before it is written, and a warning says the unit's
            // values will be replaced.
            Assert.Contains("The data set was written to the unit.", app.Do("tap button1", "wait 3"));
            app.Do("tap button1", "wait 3", "drawer 1", "wait 4", "wait 4", "tap button2");

            // The unit is read again over a new connection, so the status page shows what the unit
            // holds.
            app.Do("tap lv_devices " + Row(app, "TV2Float"), "wait 5");
            app.WaitFor(() => Android.StandIn.Host.OpenDialogs.Count == 0);
            string status = app.Do("tap sliding_tabs 1");
            Assert.Equal("Site status", app.Screen.Title);
            Assert.Contains("fab_siteStatus_ds_maxOnTime TextView: \"9 ", status);
        }
    }
}
