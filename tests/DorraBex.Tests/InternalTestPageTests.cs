/*
 * Covers the internal test page. OpenTestPage restarts the app, connects to a demo unit and logs
 * in with the unit's password after one rejected try. One test unlocks the page through the hidden
 * help row and checks the readings and the pause, resume and disconnect menu. The other turns the
 * page on in the settings and writes a chosen data set under a new Bluetooth name.
 */
using System.Linq;
using Android.Widget;
using com.synelix.dorrabex.core;
using Xunit;

namespace DorraBex.Tests
{
    public class InternalTestPageTests
    {
        // the drawer's test page (after a restart), a demo unit connected, the internal tester logged in with the unit's password
        private static void OpenTestPage(AppSession app)
        {
            // Both callers unlock the page before this call, and the restart comes before the
            // drawer is opened.
            app.Restart();
            app.Do("drawer 12", "wait 4", "wait 4", "tap button2", "tap lv_devices 0", "wait 3");
            // A wrong password shows authentication_fail, and the next line retries in the same
            // input.
            Assert.Contains("authentication_fail", app.Do("type authentication_input 1234", "tap button1"));
            app.Do("type authentication_input 4662", "tap button1", "wait 3");
            Assert.Equal("Test page", app.Screen.Title);
            Assert.True(ServtoothCore.GetInstance().IsInternalTestUser);
        }

        [Fact]
        public void TheHiddenHelpRowUnlocksTheTestPageWhichPausesResumesAndDisconnects()
        {
            using var app = new AppSession();
            app.Do("drawer 7", "tap help_row032");
            // Eleven taps, one more than the runtime-log unlock, make the test page reachable.
            app.Do(Enumerable.Repeat("tap helpSubDevByQuanobex", 11).ToArray());
            OpenTestPage(app);
            Assert.Contains("board_version_label TextView: \"TSingle\"", app.Screen.Print());
            // the unit's own readings: temperature, battery, current of TSingle
            Assert.Contains("temp_pump_one_value TextView: \"15\"", app.Screen.Print());
            Assert.Contains("battery_voltage_value TextView: \"20\"", app.Screen.Print());
            Assert.Contains("current_pump_one_value TextView: \"22\"", app.Screen.Print());
            Assert.Contains("menu: action_pause \"Pause\" action_disconnect \"Disconnect\"", app.Screen.Print());

            // Pause swaps the menu to Resume, and Resume swaps it back after a wait.
            Assert.Contains("menu: action_resume \"Resume\" action_disconnect", app.Do("menu action_pause"));
            Assert.Contains("menu: action_pause \"Pause\" action_disconnect", app.Do("menu action_resume", "wait 3"));

            app.Do("menu action_disconnect", "wait 3");
            Assert.Equal("Home", app.Screen.Title);
            Assert.False(ServtoothCore.GetInstance().NavigationActivity.BtService.IsConnected);
        }

        [Fact]
        public void TheTestPageUploadsAChosenDataSetUnderANewName()
        {
            using var app = new AppSession();
            var settings = ServtoothCore.GetInstance().DataHandler.GetSettings();
            settings.ShowInternalTestSite = true;
            ServtoothCore.GetInstance().DataHandler.UpdateSettings(settings);
            OpenTestPage(app);

            app.Do("tap upload_data_set_btn");
            // The name field starts as PCM- with four hex digits, and a name containing a space is
            // refused.
            Assert.Matches("^PCM-[0-9A-F]{4}$", app.Find<EditText>("board_version_value").Text);
            Assert.Contains("Invalid Bluetooth name.", app.Do("type board_version_value bad name", "tap write_main_configuration_btn"));

            // The reference is taken before the write, and the asserts expect this same object to
            // carry the new name and data set 5's name.
            var written = ServtoothCore.GetInstance().CurrentSiteData;
            string screen = app.Do("type board_version_value PCM-1A2B", "tap data_set 5", "tap write_main_configuration_btn", "wait 3");
            Assert.Equal("Connect", app.Screen.Title);
            Assert.DoesNotContain("could not be written", screen);
            Assert.Equal("PCM-1A2B", written.BluetoothName);
            Assert.Equal("V1-PRS-CMP", written.DataSet.DataSetName);
        }
    }
}
