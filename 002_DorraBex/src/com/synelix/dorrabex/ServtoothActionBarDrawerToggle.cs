/*
 * Drawer toggle that asks NavigationActivity to rebuild its options menu each time the drawer
 * finishes opening or closing, so OnPrepareOptionsMenu can hide every action while the drawer is
 * open and show them again afterwards.
 */
using Android.App;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;

namespace com.synelix.dorrabex
{
    class ServtoothActionBarDrawerToggle : ActionBarDrawerToggle
    {
        private readonly NavigationActivity _activity;

        public ServtoothActionBarDrawerToggle(NavigationActivity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
            _activity = activity;
        }

        /// <summary>
        /// The base call keeps the toggle's usual indicator handling.
        /// </summary>
        public override void OnDrawerClosed(View view)
        {
            base.OnDrawerClosed(view);
            _activity.ToogleVisibilityOfActions();
        }

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            _activity.ToogleVisibilityOfActions();
        }
    }
}
