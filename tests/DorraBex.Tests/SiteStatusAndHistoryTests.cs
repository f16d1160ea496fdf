using System;
using System.Threading;
using com.synelix.dorrabex.core;
using DorraBex.helper;
using Xunit;

namespace DorraBex.Tests
{
    // the site status page of a connected demo unit, readouts saved in the history, shared and deleted
    public class SiteStatusAndHistoryTests
    {
        // a demo unit connected on the connect page; its site status is read (the page's reading ends after a second)
        private static void Connect(AppSession app, int unit)
        {
            app.Do("drawer 1", "wait 4", "wait 4", "tap button2", "tap lv_devices " + unit);
            Assert.Equal("Site status", app.Screen.Title);
            WaitFor(app, () => !app.Screen.Print().Contains("Reading data"));
        }

        // the unit is read in the background in real time
        private static void WaitFor(AppSession app, Func<bool> condition)
        {
            for (int i = 0; i < 60 && !condition(); i++)
            {
                Thread.Sleep(50);
                app.Run();
            }
            Assert.True(condition());
        }

        [Fact]
        public void RefreshAndTheAutomaticRefreshReadTheUnitAgain()
        {
            var unitDataSet = TestDataCreator.CreateTestDataSetTwo();
            using var app = new AppSession();
            try
            {
                Connect(app, 1);
                Assert.Contains("fab_siteStatus_ds_maxOnTime TextView: \"200 min\"", app.Do("tap sliding_tabs 1"));

                unitDataSet.MaxOnTime = 150;
                WaitFor(app, () => app.Screen.Print().Contains("\"150 min\""));

                app.Do("menu sitestatus_auto_refresh");
                unitDataSet.MaxOnTime = 120;
                Thread.Sleep(1500);
                Assert.Contains("\"150 min\"", app.Do("wait 1"));
                app.Do("menu sitestatus_refresh");
                WaitFor(app, () => app.Screen.Print().Contains("\"120 min\""));
            }
            finally
            {
                unitDataSet.MaxOnTime = 200;
            }
        }
    }
}
