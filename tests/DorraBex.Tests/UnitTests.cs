/*
 * Exercises the demo units in the connect list through the app's Bluetooth service binder, then
 * checks the site data the core holds afterwards. Connect runs the search, checks that it ends
 * with no real unit and with the demo units listed, and connects to one by index. Send wraps
 * commands in a QueuedCommandWrapper and starts them on the service. The write test also counts
 * the finished-communication broadcasts through Receiver. The error test changes the data set demo
 * unit 0 answers with and resets it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.StandIn;
using AndroidX.LocalBroadcastManager.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.bluetooth;
using com.synelix.dorrabex.core.objects;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using Xunit;

namespace DorraBex.Tests
{
    // The demo units of a Debug build: search, connect, read and write through the app's protocol code, and the failures
    public class UnitTests
    {
        private static ServtoothCore Core => ServtoothCore.GetInstance();

        /// <summary>
        /// Reached through the core's navigation activity on every use, so after a reconnect it
        /// still gives the current binder.
        /// </summary>
        private static DorraBexBluetoothService.DorraBexBluetoothServiceBinder BtService => Core.NavigationActivity.BtService;

        // the connect page's search, which ends without a real unit, then a tap on a demo unit
        private static void Connect(AppSession app, int unit)
        {
            string list = app.Do("drawer 1", "wait 4", "wait 4");
            // The first and the last demo entries are checked to be listed and not connected after
            // a fresh search.
            Assert.Contains("No unit was found", list);
            Assert.Contains("0. TSingle | Not connected", list);
            Assert.Contains("4. TV2420mA | Not connected", list);
            app.Do("tap button2");
            app.Do("tap lv_devices " + unit);
            // The wait ends once the connect and its first read have no dialog open.
            app.WaitFor(() => Host.OpenDialogs.Count == 0);
        }


        private static void Send(params BluetoothCommand[] commands)
        {
            // The commands are queued in the order given, and the write test's expected broadcast
            // order depends on that.
            BtService.StartCommunication(new QueuedCommandWrapper(false, false, commands));
        }

        [Fact]
        public void ADemoUnitIsConnectedReadAndItsSiteStatusShown()
        {
            using var app = new AppSession();
            Connect(app, 2);

            Assert.Equal("Site status", app.Screen.Title);
            SiteData site = Core.CurrentSiteData;
            // Unit 2 is IsProt2Capable while unit 1 is not, so the tests between them use both
            // kinds of unit.
            Assert.True(BtService.IsConnected && site.IsProt2Capable);
            Assert.Equal("TV2Float", site.BluetoothName);
            Assert.Equal("4662", site.Password);
            Assert.Equal("Lorem ipsum dolor sit amet consetet", site.DataSet.DataSetDescription);
            Assert.Equal(FloatType.TWO, site.DataSet.FloatType);
            Assert.Equal(Outlet230Volt.POWER_OUTLET, site.DataSet.Outlet230Volt);
            Assert.Equal(22, site.RealTimeData.StartCountOne);
            Assert.True(site.RealTimeData.LedDryRunningProtection && !site.RealTimeData.LedOperational);

            Send(BluetoothCommand.READ_INCIDENTS_COMMAND, BluetoothCommand.READ_EVENTS_COMMAND);
            // The lists may still be null after the connect, hence the null-conditional Count;
            // each holds 21 entries once read.
            app.WaitFor(() => Core.CurrentSiteData.RealTimeData.EventList?.Count == 21 && Core.CurrentSiteData.RealTimeData.IncidentList?.Count == 21);
            List<Incivent> incidents = Core.CurrentSiteData.RealTimeData.IncidentList;
            // Every incident of this demo unit carries code 12, and 7 of the 21 are acknowledged.
            Assert.All(incidents, i => Assert.Equal(12, i.Code));
            Assert.Equal(7, incidents.Count(i => i.Acknowledged));
            Assert.Equal(11, Core.CurrentSiteData.RealTimeData.EventList.Count(e => e.Acknowledged));
        }

        [Fact]
        public void AWriteChangesTheDemoUnitAndTheNextReadReturnsIt()
        {
            using var app = new AppSession();
            Connect(app, 1);
            app.Do("drawer 0");
            SiteData site = Core.CurrentSiteData;
            Assert.False(site.IsProt2Capable);
            Assert.Equal(125, site.RealTimeData.Maintenance);

            // These local values are what the writes send: a new name, a nominal current of 0, an
            // interval of 200 and a new password.
            site.BluetoothName = "TRenamed";
            site.DataSet.NominalCurrentOne = 0;
            site.DataSet.MaintenanceInterval = 200;
            site.Password = "1111";
            var finished = new List<string>();
            var filter = new IntentFilter();
            filter.AddAction(DorraBexBluetoothService.ACTION_COMMUNICATION_FINISHED);
            // The receiver is registered before Send, so none of the three finished broadcasts is
            // missed.
            LocalBroadcastManager.GetInstance(Host.AppContext).RegisterReceiver(new Receiver(finished), filter);
            Send(BluetoothCommand.WRITE_DATA_SET_COMMAND, BluetoothCommand.WRITE_FROM_SERVICE_COMMAND, BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS);
            app.WaitFor(() => finished.Count == 3);
            // With no failure extra the receiver records the command name, so three names in send
            // order mean each command finished without a failure.
            Assert.Equal(new[] { "WRITE_DATA_SET_COMMAND", "WRITE_FROM_SERVICE_COMMAND", "EXECUTE_RESET_MAINTENANCE_DAYS" }, finished);

            // the connected unit is read again; unconfigured now, it opens the data-set page
            Connect(app, 1);
            Assert.Equal("Data sets", app.Screen.Title);
            site = Core.CurrentSiteData;
            Assert.Equal("TRenamed", site.BluetoothName);
            Assert.Equal("TSetDouble", site.DataSet.DataSetName);
            Assert.Equal(0, site.DataSet.NominalCurrentOne);
            Assert.Equal(200, site.DataSet.MaintenanceInterval);
            // Maintenance 0 comes from EXECUTE_RESET_MAINTENANCE_DAYS, down from the 125 read
            // before.
            Assert.Equal(0, site.RealTimeData.Maintenance);
            Assert.Equal("1111", site.Password);

            // the service page asks for the unit's password: the old one is refused now
            Assert.Contains("authentication_fail", app.Do("drawer 5", "type authentication_input 4662", "tap button1"));
            app.Do("type authentication_input 1111", "tap button1");
            Assert.Equal("Service", app.Screen.Title);
        }

        [Fact]
        public void AnErrorAnswerShowsTheFailureAndRepeatedOnesEndTheConnection()
        {
            DataSet unitDataSet = TestDataCreator.CreateTestDataSetOne();
            using var app = new AppSession();
            try
            {
                // The test relies on unit 0 answering with the data set from CreateTestDataSetOne,
                // which it alters below.
                Connect(app, 0);
                // Returning to the connect page and closing the search leaves unit 0 connected
                // while the read is sent.
                app.Do("drawer 1", "wait 4", "wait 4", "tap button2");

                // a data set the unit cannot put into its answer: it answers the error byte
                unitDataSet.AlarmHandling = (AlarmHandling)9;
                // A single read answered with the error byte already shows its error number and
                // ends the connection.
                Send(BluetoothCommand.READ_DATA_SET_COMMAND);
                app.WaitFor(() => app.Screen.Print().Contains("Error number: 1209"));
                Assert.False(BtService.IsConnected);

                unitDataSet.AlarmHandling = AlarmHandling.BLINKING;
                // button1 closes the error, then a new search and a tap reconnect unit 0 with a
                // valid data set.
                app.Do("tap button1", "wait 4", "wait 4", "tap button2", "tap lv_devices 0");
                Assert.Equal("Site status", app.Screen.Title);
                unitDataSet.AlarmHandling = (AlarmHandling)9;
                // Five reads in one queue all get the error byte; the page then reports the lost
                // connection and the core holds no site data.
                Send(Enumerable.Repeat(BluetoothCommand.READ_DATA_SET_COMMAND, 5).ToArray());
                app.WaitFor(() => app.Screen.Print().Contains("The connection to the unit was lost."));
                Assert.False(BtService.IsConnected);
                Assert.Null(Core.CurrentSiteData);
            }
            finally
            {
                // BLINKING is put back, so later tests on unit 0 read a valid data set.
                unitDataSet.AlarmHandling = AlarmHandling.BLINKING;
            }
        }

        [Fact]
        public void ASensorCalibrationTheUnitRefusesIsShownAsRefused()
        {
            using var app = new AppSession();
            Connect(app, 4);
            app.Do("drawer 5", "type authentication_input 4662", "tap button1");
            // The wait needs both the log-in dialog closed and the calibration button present on
            // the filled page.
            app.WaitFor(() => Host.OpenDialogs.Count == 0 && app.Screen.Print().Contains("service_operation_main_sensor_calibration"));

            // a unit that refuses the calibration answers its error byte: the service reports it for the command sent
            var refused = new Intent(DorraBexBluetoothService.ACTION_COMMUNICATION_FINISHED);
            refused.PutExtra(DorraBexBluetoothService.INTENT_EXTRA_FAILURE, "RECEIVED_ERROR_BYTE");
            refused.PutExtra(DorraBexBluetoothService.INTENT_EXTRA_COMMAND, "EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION");
            // Nothing is sent to the unit; the broadcast alone has to bring up the refusal
            // message.
            LocalBroadcastManager.GetInstance(Host.AppContext).SendBroadcast(refused);
            app.WaitFor(() => app.Screen.Print().Contains("The unit rejected the command."));
        }

        [Fact]
        public void ARealUnitOutOfReachEndsInTheConnectFailure()
        {
            using var app = new AppSession();
            app.Do("drawer 1", "wait 4", "wait 4", "tap button2");
            // The device is built through its non-public constructor by reflection from an address
            // and a name, and no demo unit answers for it.
            var radioDevice = (BluetoothDevice)Activator.CreateInstance(typeof(BluetoothDevice), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { "00:11:22:33:44:55", "PCM" }, null);
            ((ServtoothBtEnabledFragment)Core.ActiveFragment).StartConnect(new ServtoothLEDevice(radioDevice));

            // The four waits of 6 give the connect time to fail, after which the error dialog
            // shows 1103.
            string screen = app.Do("wait 6", "wait 6", "wait 6", "wait 6");
            Assert.Contains("Error number: 1103", screen);
            Assert.False(BtService.IsConnected);
            // Once the error is closed, refresh starts a new search.
            Assert.Contains("Searching for units", app.Do("tap button1", "menu action_refresh"));
        }

        /// <summary>
        /// Records each finished communication into the test's list: the failure name when the
        /// intent carries one, otherwise the command name.
        /// </summary>
        private class Receiver : BroadcastReceiver
        {
            private readonly List<string> _commands;

            internal Receiver(List<string> commands)
            {
                _commands = commands;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                _commands.Add(intent.GetStringExtra(DorraBexBluetoothService.INTENT_EXTRA_FAILURE) ?? intent.GetStringExtra(DorraBexBluetoothService.INTENT_EXTRA_COMMAND));
            }
        }
    }
}
