/*
 * Drives the service page of the demo units through an AppSession with scripted steps such as tap,
 * type, menu and wait, then checks the printed screen and the site data the core holds. Each test
 * opens its own session and goes from Home through the unit search and the log-in with
 * OpenService. It then waits with Until, because the unit's answers arrive after the steps return.
 * Some tests clear a field of the current site data before a reread, so the value seen afterwards
 * must come from the unit. Others send a finished-communication broadcast carrying a failure, so
 * the page reacts as it would to a refusing or silent unit.
 */
using System;
using System.Threading;
using Android.Content;
using Android.StandIn;
using Android.Widget;
using AndroidX.LocalBroadcastManager.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.bluetooth;
using DorraBex.objects;
using Xunit;

namespace DorraBex.Tests
{
    // The service pages with a demo unit: figures, service values, password, execute commands, lists
    public class ServiceTests
    {
        /// <summary>
        /// Evaluated on every use, so it gives the site data the core holds at that moment, not one
        /// captured when the test began.
        /// </summary>
        private static SiteData Site => ServtoothCore.GetInstance().CurrentSiteData;

        // Home, Service: the search, the demo unit, its password; the page once the unit is read
        private static string OpenService(AppSession app, int unit, string shown)
        {
            // The two waits let the unit search run to its end before button2 answers the dialog
            // it ends with; the index picks an entry of lv_devices and the demo unit's password is
            // typed into the log-in prompt.
            app.Do("tap start_nav_grid 3", "wait 4", "wait 4", "tap button2", "tap lv_devices " + unit, "type authentication_input 4662", "tap button1");
            // Checking the title before waiting makes a refused log-in fail here, not as a timeout
            // inside Until.
            Assert.Equal("Service", app.Screen.Title);
            return Until(app, shown);
        }

        // the unit answers in real time: the screen once it shows that text
        private static string Until(AppSession app, string shown)
        {
            // After the condition holds the screen is printed once more and returned, so callers
            // can assert further lines of the same state.
            app.WaitFor(() => app.Screen.Print().Contains(shown));
            return app.Screen.Print();
        }


        /// <summary>
        /// The hard cast throws if the list holds another adapter; GetItem gives the entry objects
        /// themselves, which the tests compare by reference.
        /// </summary>
        private static ArrayAdapter<Incivent> Entries(AppSession app) => (ArrayAdapter<Incivent>)app.Find<ListView>("operation_overview_itemlist").Adapter;

        [Fact]
        public void TheServicePageShowsTheUnitsFiguresAndItsRefreshReadsThemAgain()
        {
            using var app = new AppSession();
            // Pump one's start count is the text waited for, since the figures appear only once
            // the unit has been read.
            string screen = OpenService(app, 2, "service_overview_pump_one_starts TextView: \"22\"");
            Assert.Contains("service_overview_pump_one_runningtime TextView: \"12\"", screen);
            Assert.Contains("service_maintenances_days TextView: \"0\"", screen);
            Assert.Contains("service_maintenances_interval_days EditText: \"365\"", screen);
            Assert.Contains("service_maintenances_signal_active Switch: \"Maintenance signal\" [off]", screen);
            // a single float unit: no second pump, no sensor to calibrate
            Assert.DoesNotContain("pump_two", screen);
            Assert.DoesNotContain("service_operation_main_sensor_calibration", screen);

            // a value changed but not uploaded is the unit's again after the refresh
            app.Do("type service_maintenances_interval_days 180", "menu action_refresh");
            // The typed 180 stays on screen until the reread arrives, so the test waits for 365
            // instead of asserting at once.
            Until(app, "service_maintenances_interval_days EditText: \"365\"");
        }

        [Fact]
        public void ChangedServiceValuesAreUploadedToTheUnit()
        {
            using var app = new AppSession();
            OpenService(app, 1, "service_maintenances_interval_days EditText: \"365\"");
            // Two values are changed, the interval and the switch, so the reread below can show
            // both as written.
            app.Do("type service_maintenances_interval_days 180", "tap service_maintenances_signal_active", "menu action_save");
            // The first entry of the save list leads to the overwrite warning, and the following
            // button1 confirms it.
            Assert.Contains("The values on the unit will be overwritten.", app.Do("tap list 0"));
            app.Do("tap button1");
            Until(app, "Transfer successful");

            // after the OK the unit is read again: it has the new values
            Site.DataSet.MaintenanceInterval = 0;
            // With the interval zeroed in the local data just before the OK, a 180 seen afterwards
            // can only come from the reread.
            app.Do("tap button1");
            string screen = Until(app, "service_maintenances_interval_days EditText: \"180\"");
            Assert.Contains("service_maintenances_signal_active Switch: \"Maintenance signal\" [on]", screen);
        }

        [Fact]
        public void ANewPasswordIsWrittenToTheUnitAndAskedForAfterwards()
        {
            using var app = new AppSession();
            OpenService(app, 1, "service_maintenances_days TextView: \"125\"");
            // The first button1 submits the old password and the new one typed twice, and the
            // second confirms the overwrite warning.
            app.Do("tap service_operation_main_change_password", "type et_old_password 4662", "type et_new_password 1234", "type et_new_password2 1234", "tap button1", "tap button1");
            Until(app, "Transfer successful");
            // Clearing the password locally means the wait below only ends once the reread after
            // the OK has delivered the new one.
            Site.Password = null;
            app.Do("tap button1");
            app.WaitFor(() => Site.Password == "1234");

            // The old password is now refused and the dialog stays open with its message, so the
            // next step retypes only the old-password field.
            string dialog = app.Do("tap service_operation_main_change_password", "type et_old_password 4662", "type et_new_password 5555", "type et_new_password2 5555", "tap button1");
            Assert.Contains("The old password is wrong.", dialog);
            Assert.Contains("The values on the unit will be overwritten.", app.Do("type et_old_password 1234", "tap button1"));

            // the unit keeps its new password: disconnected on the Connect page, found again, it asks for the new one
            app.Do("tap button2", "drawer 1", "wait 4", "wait 4", "tap button2", "hold lv_devices 1");
            // Holding the list entry opens the menu whose Disconnect entry drops the connection,
            // after which unit 1 is listed as not connected.
            Assert.Contains("1. TDouble | Not connected", app.Do("menu Disconnect"));
            // The log-in prompt stays open with authentication_fail shown, so the steps that
            // follow can type the new password into the same prompt.
            Assert.Contains("authentication_fail", app.Do("drawer 0", "tap start_nav_grid 3", "wait 4", "wait 4", "tap button2",
                "tap lv_devices 1", "type authentication_input 4662", "tap button1"));
            // the app left and opened again while the log-in is asked: one tap logs in once, the page is read and comes to rest
            app.Do("leave", "return", "type authentication_input 1234", "tap button1");
            Assert.Equal("Service", app.Screen.Title);
            // No dialog left open shows that the single log-in led to one read of the page and
            // that no second prompt or progress dialog remained.
            app.WaitFor(() => Host.OpenDialogs.Count == 0);
        }

        [Fact]
        public void AFailedWriteLeavesThePasswordTheUnitHas()
        {
            using var app = new AppSession();
            OpenService(app, 1, "service_maintenances_days TextView: \"125\"");
            // the unit takes five characters: a longer password is not written, the old one stays
            app.Do("tap service_operation_main_change_password", "type et_old_password 4662", "type et_new_password 123456", "type et_new_password2 123456", "tap button1", "tap button1");
            // Until waits for the error dialog showing this number; the password is checked right
            // after it, before any later step.
            Until(app, "Error number: 2002");
            Assert.Equal("4662", Site.Password);

            // button1 first closes the error dialog, then the same change is made and confirmed
            // with a four-character password.
            app.Do("tap button1", "tap service_operation_main_change_password", "type et_old_password 4662", "type et_new_password 1234", "type et_new_password2 1234", "tap button1", "tap button1");
            Until(app, "Transfer successful");
            app.Do("tap button1");
            // Waiting for the success text to go makes sure its dialog is closed before the
            // refusal below is broadcast.
            app.WaitFor(() => !app.Screen.Print().Contains("Transfer successful"));

            // a later write the unit refuses (its error byte) does not bring back the password before the change
            var refused = new Intent(DorraBexBluetoothService.ACTION_COMMUNICATION_FINISHED);
            // The failure and the command travel as name strings in the extras, the same form the
            // receiver in UnitTests reads back.
            refused.PutExtra(DorraBexBluetoothService.INTENT_EXTRA_FAILURE, "RECEIVED_ERROR_BYTE");
            refused.PutExtra(DorraBexBluetoothService.INTENT_EXTRA_COMMAND, "WRITE_FROM_SERVICE_COMMAND");
            // Sending through the local broadcast manager of the app context makes the page handle
            // the intent without any exchange with the unit.
            LocalBroadcastManager.GetInstance(Host.AppContext).SendBroadcast(refused);
            Until(app, "The unit rejected the command.");
            Assert.Equal("1234", Site.Password);
        }

        [Fact]
        public void SensorCalibrationAndResetOfMaintenanceDaysAreConfirmedSentAndAnswered()
        {
            using var app = new AppSession();
            // Waiting for the calibration value makes sure the execute buttons belong to a page
            // already filled from unit 1.
            OpenService(app, 1, "service_calibration_value TextView: \"87\"");
            Assert.Contains("Calibrate the sensor now?", app.Do("tap service_operation_main_sensor_calibration"));
            app.Do("tap button1");
            Until(app, "Transfer successful");
            app.Do("tap button1");
            // After the OK the page is read again and the maintenance days are still 125, so the
            // calibration left them alone.
            Until(app, "service_maintenances_days TextView: \"125\"");

            Assert.Contains("Reset the maintenance days?", app.Do("tap service_operation_main_maintenance"));
            // button2 cancels the question: nothing is sent, so no success message appears.
            Assert.DoesNotContain("Transfer successful", app.Do("tap button2"));
            app.Do("tap service_operation_main_maintenance", "tap button1");
            Until(app, "Transfer successful");
            app.Do("tap button1");
            // Zero days after the reread shows the reset reached the unit, down from the 125 seen
            // before.
            Until(app, "service_maintenances_days TextView: \"0\"");
        }

        [Fact]
        public void EachListOpensWithTheUnitsEntriesAndRefreshReadsThemAgain()
        {
            using var app = new AppSession();
            OpenService(app, 1, "service_maintenances_days TextView: \"125\"");
            // The history button opens the Events page, which lists the unit's events with their
            // codes.
            string screen = app.Do("tap service_operation_overview_history");
            Assert.Equal("Events", app.Screen.Title);
            Assert.Contains("20. Pump 1 start (21)", screen);
            // back returns to the service page before each next button; the events button leads to
            // a page showing the unit's data-set name.
            Assert.Contains("dataset_name_value TextView: \"TSetDouble\"", app.Do("back", "tap service_operation_overview_events"));

            screen = app.Do("back", "tap service_operation_overview_incidents");
            Assert.Equal("Incidents", app.Screen.Title);
            Assert.Contains("20. No flow (12)", screen);

            // the automatic refresh reads the list again and again; switched off it stops, the refresh reads once
            Incivent first = Entries(app).GetItem(0);
            // Entries are compared by reference, so a different first object shows the list was
            // read again even when its text is the same.
            app.WaitFor(() => first != Entries(app).GetItem(0));
            // The menu entry toggles the automatic refresh, and its icon turns to the disabled
            // sync icon when switched off.
            Assert.Contains("service_operation_autorefresh \"Auto refresh\" [ic_sync_disabled_black_36dp]", app.Do("menu service_operation_autorefresh"));
            first = Entries(app).GetItem(0);
            // The sleep and app.Run give a still-running automatic refresh time to replace the
            // first entry; Assert.Same then shows none did.
            Thread.Sleep(1500);
            app.Run();
            Assert.Same(first, Entries(app).GetItem(0));
            // A manual refresh still reads the list once with the automatic one off.
            app.Do("menu service_operation_refresh");
            app.WaitFor(() => first != Entries(app).GetItem(0));

            // switched on again, it stops with a warning when the unit fails to answer it five times
            app.Do("menu service_operation_autorefresh");
            // One intent is built and sent five times; each pairs COMMUNICATION_TIMEOUT with
            // READ_INCIDENTS_COMMAND, so each counts as an unanswered incidents read.
            var failed = new Intent(DorraBexBluetoothService.ACTION_COMMUNICATION_FINISHED);
            failed.PutExtra(DorraBexBluetoothService.INTENT_EXTRA_FAILURE, "COMMUNICATION_TIMEOUT");
            failed.PutExtra(DorraBexBluetoothService.INTENT_EXTRA_COMMAND, "READ_INCIDENTS_COMMAND");
            for (int i = 0; i < 5; i++)
            {
                LocalBroadcastManager.GetInstance(Host.AppContext).SendBroadcast(failed);
            }
            string warned = Until(app, "Communication with the unit failed. Auto refresh was stopped.");
            // After the stop the icon shows the same disabled state as when switched off through
            // the menu.
            Assert.Contains("service_operation_autorefresh \"Auto refresh\" [ic_sync_disabled_black_36dp]", warned);
        }

        [Fact]
        public void SelectedEntriesAreMarkedAcknowledged()
        {
            using var app = new AppSession();
            OpenService(app, 1, "service_maintenances_days TextView: \"125\"");
            // The automatic refresh is switched off first, so a reread cannot replace the entries
            // checked below while the test runs.
            app.Do("tap service_operation_overview_incidents", "menu service_operation_autorefresh");
            Assert.False(Entries(app).GetItem(12).Acknowledged);

            // Holding entry 12 starts the selection with it and tapping 14 adds a second, so the
            // screen reports two selected.
            Assert.Contains("selection 2:", app.Do("hold operation_overview_itemlist 12", "tap operation_overview_itemlist 14"));
            // Acknowledging marks the selected entries and ends the selection mode.
            string list = app.Do("menu service_incident_acknowledge");
            Assert.DoesNotContain("selection", list);
            // An acknowledged entry is printed dimmed.
            Assert.Contains("14. No flow (12) (dimmed)", list);
            Assert.True(Entries(app).GetItem(12).Acknowledged && Entries(app).GetItem(14).Acknowledged);
            // Entry 13 lies between the two and stays unacknowledged, so only the tapped entries
            // are marked, not the range.
            Assert.False(Entries(app).GetItem(13).Acknowledged);
        }
    }
}
