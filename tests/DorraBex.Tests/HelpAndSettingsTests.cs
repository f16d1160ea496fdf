/*
 * Walks the help pages, documents, start page, intro and settings through AppSession's text
 * commands, checking printed screens, titles and the settings the core stores. A document shown in
 * the app appears as VIEWER followed by a file path under the data directory. Opening a document
 * outside the app shows up as an android.intent.action.VIEW line for application/pdf. Several
 * tests restart the app to check that settings, accepted terms and the chosen language are kept.
 */
using System.Linq;
using Android.Widget;
using com.synelix.dorrabex.core;
using DorraBex.enums;
using Xunit;

namespace DorraBex.Tests
{
    public class HelpAndSettingsTests
    {
        /// <summary>
        /// Prefix of the address the built-in viewer loads, followed by the file's path.
        /// </summary>
        private const string VIEWER = "viewer.html?file=file://";

        [Fact]
        public void HelpRowsOpenTheirTextsAndTheAppVersion()
        {
            using var app = new AppSession();
            app.Do("drawer 7", "tap help_row001");
            Assert.Equal("Connect to a unit", app.Find<TextView>("help_title").Text);
            Assert.StartsWith("Open Connect", app.Find<TextView>("help_text").Text);

            // back returns to the help list, whose version row shows the exact text asserted
            // below.
            app.Do("back", "tap help_row_version_info");
            Assert.Equal("App version 1.0 (1)", app.Find<TextView>("help_text").Text);
        }

        [Fact]
        public void DocumentsOpenInTheAppTheToolbarOpensThemOutsideAndThePlanZooms()
        {
            using var app = new AppSession();
            // Tab 1 of the help page lists the documents. Only the start of the manual's file name
            // is fixed, so only a prefix is matched.
            string screen = app.Do("drawer 7", "tap tabLayout 1", "tap documentation_pcm");
            Assert.Equal("PCM manual", app.Screen.Title);
            Assert.Contains(VIEWER + app.DataDir + "/files/DownloadedManuals/manual_pcm_en_", screen);
            // The toolbar action hands the same file to another app, printed as a VIEW intent
            // line.
            Assert.Contains("-> android.intent.action.VIEW application/pdf " + app.DataDir + "/files/DownloadedManuals/manual_pcm_en_",
                app.Do("menu action_open_in_external_viewer"));

            screen = app.Do("back", "tap tabLayout 1", "tap service_msp", "tap list 3");
            Assert.Contains(VIEWER + app.DataDir + "/files/plan_engine_protection_pump_one.pdf", screen);

            // The plan is shown as an image, a 1x1 bitmap scaled to 1080x1080, and a pinch by 2
            // doubles it to 2160x2160.
            Assert.Contains("pdf_fragment_image ZoomableImageView: bitmap 1x1 shown 1080x1080",
                app.Do("back", "tap tabLayout 1", "tap extra_cinfiguration_plan"));
            Assert.Contains("shown 2160x2160", app.Do("pinch pdf_fragment_image 2"));
        }

        [Fact]
        public void WithTheInternalViewerSwitchedOffDocumentsOpenOutsideTheApp()
        {
            using var app = new AppSession();
            // With the switch off, the same kind of row opens the file outside the app, and the
            // title stays Help, so no viewer page was opened.
            app.Do("drawer 11", "tap fab_settings_sw_useInternalPdfViewer", "drawer 7", "tap tabLayout 1");
            Assert.Contains("VIEW application/pdf " + app.DataDir + "/files/plan_compressor.pdf",
                app.Do("tap service_msp", "tap list 0"));
            Assert.Equal("Help", app.Screen.Title);
        }

        [Fact]
        public void TheStartPageAsksForTermsNotAcceptedWhichOfferAcceptOnceRead()
        {
            using var app = new AppSession();
            var core = ServtoothCore.GetInstance();
            var settings = core.DataHandler.GetSettings();
            // Clearing the accepted version makes the start page ask again, and with the viewer
            // off the policy opens outside the app.
            settings.AcceptedVersionOfPrivacy = null;
            settings.UseInternalPdfViewer = false;
            core.DataHandler.UpdateSettings(settings);

            Assert.Contains("Please read and accept the privacy policy.", app.Do("drawer 0"));
            string screen = app.Do("tap button1");
            Assert.Contains("tabLayout TabLayout: 0* Privacy", screen);
            // accept_privacy is absent until the policy has been opened. Tapping it afterwards
            // leads Home with no dialog left and the terms approved.
            Assert.DoesNotContain("accept_privacy", screen);
            screen = app.Do("tap open_pdf_externally_btn");
            Assert.Contains("VIEW application/pdf " + app.DataDir + "/files/privacy_en.pdf", screen);

            app.Do("tap accept_privacy");
            Assert.Equal("Home", app.Screen.Title);
            Assert.Empty(Android.StandIn.Host.OpenDialogs);
            Assert.Equal(PrivacyState.Approved, core.CheckPrivacyApproved());
        }

        [Fact]
        public void TheIntroGoesThroughItsStepsAndTheAcceptedTermsAreKept()
        {
            using var app = new AppSession(throughIntro: false);
            // Only the first hint shows at the start. The privacy hint appears after the policy
            // page has been visited, and the download hint after accepting.
            string screen = app.Screen.Print();
            Assert.Contains("intro_hint_start", screen);
            Assert.DoesNotContain("intro_hint_privacy", screen);

            screen = app.Do("tap intro_action", "tap intro_action");
            Assert.Equal("Privacy", app.Screen.Title);
            Assert.Contains(VIEWER + app.DataDir + "/files/privacy_en.pdf", screen);
            Assert.Contains("accept_privacy Button", screen);
            screen = app.Do("back");
            Assert.Equal("Welcome", app.Screen.Title);
            Assert.Contains("intro_hint_privacy", screen);
            Assert.DoesNotContain("intro_hint_download", screen);

            screen = app.Do("tap intro_action", "tap accept_privacy");
            Assert.Equal(PrivacyState.Approved, ServtoothCore.GetInstance().CheckPrivacyApproved());
            Assert.Contains("intro_hint_download", screen);
            Assert.Contains("intro_action Button: \"Download updates\"", screen);
            // The action reads Download updates, then Continue, and the next tap ends at Home.
            // After a restart the app opens at Home with no dialog, so the intro is not shown
            // again.
            Assert.Contains("intro_action Button: \"Continue\"", app.Do("tap intro_action"));
            app.Do("tap intro_action");
            Assert.Equal("Home", app.Screen.Title);

            app.Restart();
            Assert.Equal("Home", app.Screen.Title);
            Assert.Empty(Android.StandIn.Host.OpenDialogs);
        }

        [Fact]
        public void TheAppComesBackInGermanAfterTheSwitchAndShowsTheGermanTerms()
        {
            using var app = new AppSession();
            // the activity is made again in the new language, on the page that was shown
            app.Do("drawer 11", "tap fab_settings_sp_language 0");
            // Entry 0 switches to German and entry 1 back to English, as the titles show; drawer
            // 10 then shows the German policy file.
            Assert.Equal("Einstellungen", app.Screen.Title);
            Assert.Contains(VIEWER + app.DataDir + "/files/privacy_de.pdf", app.Do("drawer 10"));

            app.Restart();
            // After a restart the home page still has its German title, so the language choice was
            // stored.
            Assert.Equal("Start", app.Screen.Title);
            app.Do("drawer 11", "tap fab_settings_sp_language 1");
            Assert.Equal("Settings", app.Screen.Title);
        }

        [Fact]
        public void SettingsAreKeptAndSwitchingWiFiOnlyOffWarns()
        {
            using var app = new AppSession();
            // Turning Wi-Fi only off shows a warning, closed with button1. After that the viewer
            // switch goes off and error numbers go on.
            string screen = app.Do("drawer 11", "tap fab_settings_sp_autoSyncInterval 4", "tap fab_settings_sw_autoSyncWlanOnly");
            Assert.Contains("Data sets are now also downloaded over mobile data.", screen);
            app.Do("tap button1", "tap fab_settings_sw_useInternalPdfViewer", "tap fab_settings_sw_showErrorCodes");

            app.Restart();
            screen = app.Do("drawer 11");
            // After the restart each switch shows its stored state. The runtime-logger switch is
            // absent, since it has not been unlocked here.
            Assert.Contains("fab_settings_sp_autoSyncInterval Spinner: \"Update interval\" 4", screen);
            Assert.Contains("fab_settings_sw_autoSyncWlanOnly Switch: \"Download data sets over Wi-Fi only\" [off]", screen);
            Assert.Contains("fab_settings_sw_useInternalPdfViewer Switch: \"Use the built-in PDF viewer\" [off]", screen);
            Assert.Contains("fab_settings_sw_showErrorCodes Switch: \"Error numbers\" [on]", screen);
            Assert.DoesNotContain("fab_settings_sw_useRuntimeLogger", screen);
        }

        [Fact]
        public void TheHiddenHelpRowUnlocksTheRuntimeLogWhoseMessagesAreShared()
        {
            using var app = new AppSession();
            app.Do("drawer 7", "tap help_row032");
            Assert.Equal("Developed by", app.Screen.Title);
            // Ten taps unlock the runtime log but not the test page, since ShowInternalTestSite
            // stays false. One more tap leads to a screen without the row.
            app.Do(Enumerable.Repeat("tap helpSubDevByQuanobex", 10).ToArray());
            Assert.False(ServtoothCore.GetInstance().DataHandler.GetSettings().ShowInternalTestSite);
            Assert.DoesNotContain("helpSubDevByQuanobex", app.Do("tap helpSubDevByQuanobex"));

            app.Do("drawer 11", "tap fab_settings_sw_useRuntimeLogger");
            string shared = app.Do("tap fab_settings_div_shareLogR");
            // Sharing sends the log as plain text, and the activation message is the one line
            // checked.
            Assert.Contains("-> android.intent.action.SEND text/plain\n", shared);
            Assert.Contains(" : 0xFFFF : LogR activated", shared);
        }
    }
}
