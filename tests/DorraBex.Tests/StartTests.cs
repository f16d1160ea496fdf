/*
 * Covers the start page, the navigation drawer and the back button, each on a fresh AppSession.
 */
using System;
using Android.StandIn;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dataset;
using Xunit;

namespace DorraBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnItsStartPageAndTheDrawerOpensAPage()
        {
            using var app = new AppSession();
            Assert.Contains("start_nav_grid GridView", app.Screen.Print());

            app.Do("drawer 6");
            Assert.Equal("History", app.Screen.Title);

            // After a restart the app opens on Home again, not on the page last shown.
            app.Restart();
            Assert.Equal("Home", app.Screen.Title);
        }

        [Fact]
        public void APageThatNeedsAUnitLeadsToTheConnectPage()
        {
            using var app = new AppSession();
            // Drawer entry 2 needs a connected unit; with none connected it lands on the Connect
            // page.
            app.Do("drawer 2");
            Assert.Equal("Connect", app.Screen.Title);
        }

        [Fact]
        public void BackClosesTheDrawerGoesToTheParentPageAndLeavesTheAppFromTheStartPage()
        {
            using var app = new AppSession();
            // Without an index the step only opens the drawer, and back closes it again while
            // staying on Home.
            app.Do("drawer", "back");
            Assert.Throws<ArgumentException>(() => app.Find("left_drawer_list"));
            Assert.Equal("Home", app.Screen.Title);

            app.Do("drawer 4", "tap dataset_overview_listview 0");
            // A data-set entry opens its detail page, and back returns to the data-set list before
            // reaching Home.
            Assert.IsType<DataSetDetailFragment>(ServtoothCore.GetInstance().ActiveFragment);
            app.Do("back");
            Assert.IsType<DataSetFragment>(ServtoothCore.GetInstance().ActiveFragment);
            app.Do("back");
            Assert.Equal("Home", app.Screen.Title);

            // Back on the start page closes the app, so there is no current activity left.
            app.Do("back");
            Assert.Null(Host.CurrentActivity);
        }
    }
}
