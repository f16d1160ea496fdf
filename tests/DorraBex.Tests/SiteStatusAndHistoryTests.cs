/*
 * Drives the site status page of the demo units and the history of saved readouts through scripted
 * AppSession steps. It checks the printed screen, the page titles and, for shares, the intents
 * handed to other apps. Connect and Save are the shared steps. Connect goes through the connect
 * page's search and waits until the reading text is gone; Save stores the shown readout under a
 * title. Some tests change values on the objects a demo unit answers with, so the next read shows
 * the change; one of them restores the value in a finally block.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using Android.StandIn;
using DorraBex.helper;
using DorraBex.objects;
using Xunit;

namespace DorraBex.Tests
{
    // the site status page of a connected demo unit, readouts saved in the history, shared and deleted
    public class SiteStatusAndHistoryTests
    {
        // a demo unit connected on the connect page; its site status is read (the page's reading ends after a second)
        private static void Connect(AppSession app, int unit)
        {
            // The search ends without a real unit before button2 closes its dialog; tapping a demo
            // unit connects and opens the site status page.
            app.Do("drawer 1", "wait 4", "wait 4", "tap button2", "tap lv_devices " + unit);
            Assert.Equal("Site status", app.Screen.Title);
            // Waiting for the reading text to go keeps later prints from seeing a half-filled
            // page.
            app.WaitFor(() => !app.Screen.Print().Contains("Reading data"));
        }


        /// <summary>
        /// Entry 1 of the save list stores the readout under the typed title; entry 0 stores its
        /// data set instead, which then shows on the data-set page.
        /// </summary>
        private static void Save(AppSession app, string name) =>
            app.Do("menu action_save", "tap list 1", "type title_input " + name, "tap button1");

        // the shared data-set file (the app writes it base64-encoded)
        private static string SharedFile() => Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(
            Host.FilePathOf((Android.Net.Uri)((Intent)Host.ExternalIntents[^1].Extras.Get(Intent.ExtraIntent)).Extras.Get(Intent.ExtraStream)))));

        [Fact]
        public void TheFourTabsShowTheConnectedUnitsValuesAndEditOpensItsDataSet()
        {
            using var app = new AppSession();
            Connect(app, 2);
            // the screen turned: the page is made again and reads the unit again
            app.Do("rotate");
            // The dialogs of the repeated read must be gone before the screen is printed and
            // checked.
            app.WaitFor(() => Host.OpenDialogs.Count == 0);
            Assert.Equal("Site status", app.Screen.Title);
            string screen = app.Screen.Print();
            Assert.Contains("text_modeltype_rt TextView: \"TV2Float\"", screen);
            Assert.Contains("start_count_one_rt TextView: \"22\"", screen);
            // On demo unit 2 no second current is shown, and the first tab offers no edit action.
            Assert.DoesNotContain("current_value_two_rt", screen);
            Assert.DoesNotContain("action_edit", screen);
            // Tab 1 shows the data set, and its menu adds Edit next to Save and Share.
            screen = app.Do("tap sliding_tabs 1");
            Assert.Contains("fab_siteStatus_ds_datasetName TextView: \"V2Float\"", screen);
            Assert.Contains("fab_siteStatus_ds_floatType TextView: \"2\"", screen);
            Assert.DoesNotContain("fab_siteStatus_ds_alarmLevel", screen);
            Assert.Contains("menu: action_save \"Save\" action_share \"Share\" action_edit \"Edit\"", screen);
            // Tabs 2 and 3 list the incidents and the events read from the unit.
            Assert.Contains("0. No flow (12) | ", app.Do("tap sliding_tabs 2"));
            Assert.Contains("20. Pump 1 start (21) | -", app.Do("tap sliding_tabs 3"));

            // Connecting to unit 1 through the connect page replaces the unit shown before.
            app.Do("drawer 1", "wait 4", "wait 4", "tap button2", "tap lv_devices 1");
            app.WaitFor(() => !app.Screen.Print().Contains("Reading data"));
            screen = app.Screen.Print();
            Assert.Contains("text_modeltype_rt TextView: \"TDouble\"", screen);
            Assert.Contains("current_value_two_rt TextView: \"10.0 A\"", screen);
            Assert.Contains("led_operational_text TextView: \"87 %\"", screen);
            screen = app.Do("tap sliding_tabs 1");
            Assert.Contains("fab_siteStatus_ds_measuringSystem TextView: \"Pressure\"", screen);
            Assert.Contains("fab_siteStatus_ds_alarmLevel TextView: \"100 A\"", screen);

            // Edit asks for the unit's password, then opens the configuration page with the unit's
            // data set.
            app.Do("menu action_edit", "type authentication_input 4662", "tap button1");
            Assert.Equal("Configuration", app.Screen.Title);
            Assert.Contains("settings_configuration_dataSetNameField TextView: \"TSetDouble\"", app.Screen.Print());
        }

        [Fact]
        public void RefreshAndTheAutomaticRefreshReadTheUnitAgain()
        {
            // The test relies on this data set being the one demo unit 1 answers with, so a change
            // to its MaxOnTime shows after the next read.
            var unitDataSet = TestDataCreator.CreateTestDataSetTwo();
            using var app = new AppSession();
            try
            {
                Connect(app, 1);
                Assert.Contains("fab_siteStatus_ds_maxOnTime TextView: \"200 min\"", app.Do("tap sliding_tabs 1"));

                unitDataSet.MaxOnTime = 150;
                // No action is taken between the change and the wait, so the 150 can only come
                // from the automatic refresh.
                app.WaitFor(() => app.Screen.Print().Contains("\"150 min\""));

                // automatic refresh off: the page keeps its values until refresh is chosen
                app.Do("menu sitestatus_auto_refresh");
                unitDataSet.MaxOnTime = 120;
                // The sleep and a short wait give a still-running automatic refresh time to show
                // 120; the 150 staying proves it stopped.
                Thread.Sleep(1500);
                Assert.Contains("\"150 min\"", app.Do("wait 1"));
                app.Do("menu sitestatus_refresh");
                // The manual refresh then reads once and shows the 120.
                app.WaitFor(() => app.Screen.Print().Contains("\"120 min\""));
            }
            finally
            {
                // Set back to the 200 the first assertion expects, so a later test on unit 1 finds
                // the same value.
                unitDataSet.MaxOnTime = 200;
            }
        }

        // the user leaves the app (home button) before the connect has finished: on return the unit is read and shown
        [Fact]
        public void AUnitConnectedWhileTheAppIsLeftIsReadWhenTheUserReturns()
        {
            using var app = new AppSession();
            app.Do("drawer 1", "wait 4", "wait 4", "tap button2");
            app.Screen.Do("tap lv_devices 1");
            app.Do("leave", "return");
            // left again while the unit is read: the reading that ends meanwhile is shown on the return
            app.WaitFor(() => app.Screen.Print().Contains("Reading data"));
            app.Do("leave");
            // The two-second sleep is longer than the page's reading, so the reading ends while
            // the app is left; app.Run then lets the session carry on.
            Thread.Sleep(2000);
            app.Run();
            app.Do("return");
            // On return the result of that reading is shown with no dialog left open.
            app.WaitFor(() => Host.OpenDialogs.Count == 0);
            Assert.Equal("Site status", app.Screen.Title);
            Assert.Contains("text_modeltype_rt TextView: \"TDouble\"", app.Screen.Print());
        }

        // the demo unit's battery voltage falls below 26 between two refreshes: the battery LED turns from green to red
        [Fact]
        public void TheBatteryLedTurnsRedWhenTheUnitsVoltageFallsBetweenRefreshes()
        {
            using var app = new AppSession();
            Connect(app, 1);
            Assert.Contains("batt_rt ImageView: led_green_on", app.Screen.Print());

            // The private _testData field of the device at index 1 holds the SiteData that unit 1
            // answers with, so lowering its voltage changes what the next read returns.
            var unit = (SiteData)typeof(TestDataDevice).GetField("_testData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TestDataCreator.GetTestDevices()[1]);
            unit.RealTimeData.BatteryVoltage = 20;
            // No refresh is triggered here; the wait relies on the automatic refresh picking up
            // the lower voltage.
            app.WaitFor(() => app.Screen.Print().Contains("batt_rt ImageView: led_on"));
        }

        [Fact]
        public void AReadoutSavedUnderANameOpensAfterARestartWithTheSameValues()
        {
            using var app = new AppSession();
            Connect(app, 1);
            // An empty title is refused with "Invalid input" and the dialog stays open, so the
            // next step types into the same field.
            string screen = app.Do("menu action_save", "tap list 1", "type title_input ", "tap button1");
            Assert.Contains("title_mismatch TextView: \"Invalid input\"", screen);
            // the app left and opened again while a save dialog is open: one tap saves once
            app.Do("type title_input Pumps A", "leave", "return", "tap button1");
            // Entry 0 stores the data set as PumpsDS, again with a leave and return before the
            // confirming tap.
            app.Do("menu action_save", "tap list 0", "type title_input PumpsDS", "leave", "return", "tap button1");

            // Restart starts the app anew, so the history below comes from what was stored.
            app.Restart();
            // Pumps A appears only at index 0, so the save across leave and return was not done
            // twice.
            Assert.DoesNotContain("1. Pumps A", app.Do("drawer 6"));
            Assert.Contains("0. Pumps A | ", app.Do("drawer 6"));
            // The saved readout opens titled with its name and shows unit 1's values in all four
            // tabs.
            screen = app.Do("tap history_list_view 0");
            Assert.Equal("Pumps A", app.Screen.Title);
            Assert.Contains("text_modeltype_rt TextView: \"TDouble\"", screen);
            Assert.Contains("temp_two_rt TextView: \"43 °C\"", screen);
            Assert.Contains("fab_siteStatus_ds_datasetName TextView: \"TSetDouble\"", app.Do("tap sliding_tabs 1"));
            Assert.Contains("20. No flow (12) | -", app.Do("tap sliding_tabs 2"));
            Assert.Contains("0. Pump 1 start (21) | ", app.Do("tap sliding_tabs 3"));
            screen = app.Do("drawer 4");
            // Splitting on "PumpsDS | " and dropping the first piece leaves one piece per
            // occurrence, so exactly one PumpsDS appears on the data-set page.
            Assert.Single(screen.Split("PumpsDS | ")[1..]);
        }

        [Fact]
        public void TheSiteStatusAndAReadoutAreSharedAsTextOrDataSetFile()
        {
            using var app = new AppSession();
            Connect(app, 2);
            // The share dialog offers three ways: entry 0 the data-set file, entry 1 a mail
            // request with the file, entry 2 plain text.
            Assert.Contains("-- dialog: Share as --", app.Do("menu action_share"));
            string screen = app.Do("tap list 2");
            // The text goes out through a chooser wrapping a SEND of text/plain.
            Assert.Contains(">> other app: android.intent.action.CHOOSER -> android.intent.action.SEND text/plain", screen);
            Assert.Contains("Site name : TV2Float", screen);
            Assert.Contains("Floats : 2", screen);

            screen = app.Do("menu action_share", "tap list 0");
            Assert.Contains("SEND text/dorrabex file ", screen);
            // SharedFile reads the stream of the last external intent, so it decodes the data set
            // just shared.
            Assert.Contains("V2Float", SharedFile());
            screen = app.Do("menu action_share", "tap list 1");
            Assert.Contains("SEND message/rfc822 to datasets@pump-vendor.example subject \"DorraBex data set request\" file ", screen);

            // A saved readout is shared the same way from its history page, and its text includes
            // the incidents.
            Save(app, "Float");
            app.Do("drawer 6", "tap history_list_view 0");
            screen = app.Do("menu action_share", "tap list 2");
            Assert.Contains("Site name : TV2Float", screen);
            Assert.Contains("Incidents\n  20", screen);
            app.Do("menu action_share", "tap list 0");
            Assert.Contains("V2Float", SharedFile());
        }

        [Fact]
        public void AReadoutIsDeletedOnItsPageAndSeveralAtOnceInTheSelection()
        {
            using var app = new AppSession();
            Connect(app, 3);
            Save(app, "R1");
            Save(app, "R2");
            Save(app, "R3");
            Save(app, "R4");

            // History lists the readouts oldest first, so entry 0 is R1; deleting it on its own
            // page returns to History.
            app.Do("drawer 6", "tap history_list_view 0", "menu action_delete", "tap button1");
            Assert.Equal("History", app.Screen.Title);
            Assert.DoesNotContain("R1 |", app.Screen.Print());

            // Hold starts the selection with R2 at index 0, the taps add R3 and R4, and the second
            // tap on index 1 removes R3 again, so the share holds R2 and R4.
            string screen = app.Do("hold history_list_view 0", "tap history_list_view 1", "tap history_list_view 2", "tap history_list_view 1", "menu share");
            Assert.Contains("R2\n  Site name : TV2Press", screen);
            Assert.DoesNotContain("R3\n  Site name", screen);
            Assert.Contains("R4\n  Site name : TV2Press", screen);
            // Selecting R2 and R3 and deleting them leaves R4 alone at index 0.
            screen = app.Do("hold history_list_view 0", "tap history_list_view 1", "menu delete");
            Assert.Contains("0. R4 | ", screen);
            Assert.DoesNotContain("R2 |", screen);
            Assert.DoesNotContain("R3 |", screen);
        }
    }
}
