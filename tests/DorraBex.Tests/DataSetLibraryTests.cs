/*
 * Covers the data-set library: showing sets, editing them, sharing them as files, deleting them
 * and importing them. Store copies the downloaded set E-420-250 under new names as local sets,
 * which unlike online sets may be changed and deleted. A share is read back through the last
 * external intent the host recorded. An import is started by restarting the app with a view intent
 * on a .dorrabex file. That file is base64 text of the XML, whether the app wrote it or ViewIntent
 * built it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Content;
using Android.StandIn;
using com.synelix.dorrabex.core;
using DorraBex.objects;
using Xunit;
using static DorraBex.Tests.ConfigurationTests;

namespace DorraBex.Tests
{
    // the data-set library: stored and downloaded data sets shown, edited, shared as .dorrabex files, deleted, imported
    public class DataSetLibraryTests
    {
        /// <summary>
        /// Each name reloads E-420-250 afresh, so every copy starts from the same values. Clearing
        /// OnlineDataSet turns the copy into a local set that can be edited and deleted.
        /// </summary>
        private static void Store(params string[] names)
        {
            var data = ServtoothCore.GetInstance().DataHandler;
            foreach (string name in names)
            {
                DataSet dataSet = data.LoadCompleteDataSets(data.GetDataSetOverviewList()).Single(d => d.DataSetName == "E-420-250");
                dataSet.DataSetName = name;
                dataSet.OnlineDataSet = false;
                data.AddDataSet(dataSet);
            }
        }

        /// <summary>
        /// The last external intent wraps the send intent under ExtraIntent. Its ExtraStream Uri is
        /// turned back into a local file path.
        /// </summary>
        private static string SharedFile() =>
            Host.FilePathOf((Android.Net.Uri)((Intent)Host.ExternalIntents[^1].Extras.Get(Intent.ExtraIntent)).Extras.Get(Intent.ExtraStream));

        /// <summary>
        /// Builds a two-level-pump 4-20 mA file in which only the name and the alarm level differ
        /// between sets. The XML is written as base64, as the app's own shared files are.
        /// </summary>
        private static Intent ViewIntent(AppSession app, params (string Name, int AlarmLevel)[] dataSets)
        {
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><dorrabex><version>200</version><dataSetList>" + string.Concat(dataSets.Select(d =>
                $"<dataSet><dataSetVersion>2</dataSetVersion><name>{d.Name}</name><siteType>single</siteType><measuringSystem>4-20ma</measuringSystem>" +
                $"<nominalCurrentOne>4.5</nominalCurrentOne><measuringRange>250</measuringRange><offBasePump>20</offBasePump><onBasePump>60</onBasePump>" +
                $"<alarmLevel>{d.AlarmLevel}</alarmLevel><maxOnTime>3</maxOnTime></dataSet>")) + "</dataSetList></dorrabex>";
            string path = Path.Combine(app.DataDir, "from-mail.dorrabex");
            File.WriteAllText(path, Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)));
            return ViewIntent(path);
        }

        /// <summary>
        /// new Uri(path).AbsoluteUri gives a file: URI for the absolute path in DataSetDir's
        /// folder.
        /// </summary>
        private static Intent ViewIntent(string path) => new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(new Uri(path).AbsoluteUri) };

        [Fact]
        public void AStoredDataSetIsEditedSharedAsAFileThatTheImportReadsBackAndDeleted()
        {
            using var app = new AppSession();
            Store("Mine");
            app.Do("drawer 4");
            // The downloaded set refuses deletion with a dialog, which is then dismissed before
            // leaving the page.
            Assert.Contains("Online data sets cannot be changed or deleted.", app.Do("tap dataset_overview_listview " + Row(app, "E-420-250"), "menu action_delete"));
            app.Do("tap button1", "back");
            app.Do("tap dataset_overview_listview " + Row(app, "Mine"), "menu action_edit", "tap tabs 1",
                "type et_alarm_level 180", "menu action_save", "tap list 1", "type title_input Mine2", "tap button1");

            string detail = app.Do("menu action_share", "tap list 0");
            Assert.Contains("dataset_name_value TextView: \"Mine2\"", detail);
            Assert.Contains("dataset_alarmLevel_value TextView: \"180 ", detail);
            Assert.Contains("android.intent.action.SEND text/plain file ", detail);
            string file = Path.Combine(app.DataDir, "shared.dorrabex");
            // The shared file is copied into the data folder, and this copy is imported after the
            // restart.
            File.Copy(SharedFile(), file);

            // Only Mine2 is deleted. The check on "Mine |" shows that the similar name Mine stays.
            string list = app.Do("menu action_delete", "tap button1");
            Assert.Contains("Mine |", list);
            Assert.DoesNotContain("Mine2", list);

            // Restarting with the view intent imports the copied file. Mine2 was deleted, so its
            // alarm level of 180 can only come from the file.
            app.Restart(ViewIntent(file));
            Assert.Contains("The data sets were updated.", app.Screen.Print());
            app.Do("tap button1");
            Assert.Contains("dataset_alarmLevel_value TextView: \"180 ", app.Do("tap dataset_overview_listview " + Row(app, "Mine2")));
        }

        [Fact]
        public void SeveralDataSetsAreSharedInOneFileAndOnlyStoredOnesAreDeleted()
        {
            using var app = new AppSession();
            Store("Mine1", "Mine2");
            app.Do("drawer 4");
            app.Do("hold dataset_overview_listview " + Row(app, "Mine1"), "tap dataset_overview_listview " + Row(app, "E-420-250"));
            // A multi-selection that includes an online set is refused as a whole, and E-420-250
            // stays listed.
            Assert.Contains("Online data sets cannot be changed or deleted.", app.Do("menu action_delete_list"));
            Assert.Contains("E-420-250 |", app.Do("tap button1"));

            app.Do("hold dataset_overview_listview " + Row(app, "Mine1"), "tap dataset_overview_listview " + Row(app, "Mine2"));
            // Option 1 shares by mail. The attached file is decoded from base64 to check that both
            // selected names are inside it.
            Assert.Contains("message/rfc822 to datasets@vendor.example subject \"DorraBex data set request\"", app.Do("menu action_share_list", "tap list 1"));
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(SharedFile())));
            Assert.Contains("Mine1", xml);
            Assert.Contains("Mine2", xml);

            app.Do("hold dataset_overview_listview " + Row(app, "Mine1"), "tap dataset_overview_listview " + Row(app, "Mine2"));
            string list = app.Do("menu action_delete_list");
            // Deleting two local sets removes both and leaves the online set.
            Assert.DoesNotContain("Mine", list);
            Assert.Contains("E-420-250 |", list);
        }

        [Fact]
        public void AShareWhoseFileCannotBeWrittenSendsNoFile()
        {
            using var app = new AppSession();
            Store("Mine1", "Mine2");
            app.Do("drawer 4");
            app.Do("tap dataset_overview_listview " + Row(app, "Mine1"), "menu action_share", "tap list 0", "back");
            // Counts the external intents after the first share, so that a new send would show up
            // as a higher count.
            int sent = Host.ExternalIntents.Count;
            // the mail app still holds the first file
            using (new FileStream(SharedFile(), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                app.Do("tap dataset_overview_listview " + Row(app, "Mine2"), "menu action_share", "tap list 0");
            }
            // With the file locked by FileShare.None, the second share cannot write it, and no
            // intent is sent.
            Assert.Equal(sent, Host.ExternalIntents.Count);
        }

        [Fact]
        public void ThePhoneStartedWithADorrabexFileImportsItsDataSets()
        {
            using var app = new AppSession();
            app.Restart(ViewIntent(app, ("IMP-A", 150), ("IMP-B", 200)));
            Assert.Equal("Data sets", app.Screen.Title);
            string list = app.Do("tap button1");
            // An imported set is listed with "- - -" and the type Custom.
            Assert.Contains("IMP-A | - - - | Custom", list);
            Assert.Contains("dataset_alarmLevel_value TextView: \"200 ", app.Do("tap dataset_overview_listview " + Row(app, "IMP-B")));
        }

        [Fact]
        public void AFileWithAWrongDataSetImportsNothing()
        {
            using var app = new AppSession();
            // BAD differs from IMP-A only by its alarm level of 40, which lies between the off
            // level of 20 and the on level of 60. Level 150 lies above both.
            app.Restart(ViewIntent(app, ("IMP-A", 150), ("BAD", 40)));
            Assert.Contains("-- dialog: Download failed --", app.Screen.Print());
            Assert.Contains("The data sets could not be read.", app.Screen.Print());
            // One bad set keeps all sets out, so IMP-A is missing too.
            Assert.DoesNotContain("IMP-A", app.Do("tap button1"));
            // Leaving the library and opening it again does not bring the failure dialog back.
            Assert.DoesNotContain("Download failed", app.Do("drawer 0", "drawer 4"));
        }
    }
}
