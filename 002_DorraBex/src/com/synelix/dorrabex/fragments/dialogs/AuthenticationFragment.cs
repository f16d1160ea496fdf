/*
 * Shows a password dialog that guards navigation to a page. Show creates the fragment with the
 * target page and a test-auth flag. HandlePositiveClick passes the typed text to
 * ServtoothCore.Authenticate, then navigates on success or reveals the failure text otherwise. A
 * static flag stops a second dialog from opening while one is up; Show sets it and dismiss, cancel
 * or detach clear it. Cancelling while the active page reports NAV_CONNECT stores the target for
 * after connecting and calls BtService.DoDisconnect.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class AuthenticationFragment : AndroidX.Fragment.App.DialogFragment
    {
        private static readonly QualeVel.SynelixLogger LOGGER = new QualeVel.SynelixLogger(typeof(AuthenticationFragment));

        /// <summary>
        /// Shared by all instances. It is true from a Show that actually displayed the dialog until
        /// that dialog is dismissed, cancelled or detached, so Show calls in between are ignored.
        /// </summary>
        private static bool IS_SHOWING;
        
        /// <summary>
        /// Page passed to NavigateTo on a successful password, or stored as NavigateToAfterConnect
        /// when the dialog is cancelled on the connect page.
        /// </summary>
        private int _targetedPage;
        private bool _isInternalTestAuth;

        public AuthenticationFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(Activity);

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.alert_dialog_authentication, null);
            builder.SetView(view);
            builder.SetTitle(Resource.String.dialog_authentication_confirm);
            builder.SetPositiveButton(Resource.String.dialog_authentication_confirm,
                (sender, args) => HandlePositiveClick());
            builder.SetNegativeButton(Resource.String.dialog_authentication_fail,
                delegate
                {
                    // Cancel is used rather than Dismiss so that OnCancel runs and can set up the
                    // after-connect navigation.
                    Dialog.Hide();
                    Dialog.Cancel();
                });
            
            return builder.Create();
        }

        public override void OnResume()
        {
            base.OnResume();

            var alert = (AlertDialog)Dialog;
            // The button only exists once the dialog is shown, so it is wired here. Removing the
            // handler before adding it keeps exactly one subscription across repeated resumes. The
            // handler replaces the button's built-in click listener, so a wrong password leaves
            // the dialog open.
            alert.GetButton((int)DialogButtonType.Positive).Click -= PositiveButtonClicked;
            alert.GetButton((int)DialogButtonType.Positive).Click += PositiveButtonClicked;
        }

        private void PositiveButtonClicked(object sender, EventArgs args)
        {
            HandlePositiveClick();
        }

        public void HandlePositiveClick()
        {
            var core = ServtoothCore.GetInstance();
            
            var passwd = ((TextView) Dialog.FindViewById(Resource.Id.authentication_input)).Text;
            if (core.Authenticate(passwd, _isInternalTestAuth))
            {
                Dialog.Hide();
                Dialog.Dismiss();
                core.NavigateTo(_targetedPage);
            }
            else
            {
                // The dialog stays open so the user can retry; this code never hides the failure
                // text again.
                Dialog.FindViewById(Resource.Id.authentication_fail).Visibility = ViewStates.Visible;
            }
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            IS_SHOWING = false;
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            IS_SHOWING = false;
            var core = ServtoothCore.GetInstance();
            
            // Null when no page is active, which ends the method. Otherwise the active page's nav
            // rule decides whether a connect flow is being interrupted.
            var targetedPageBeforeNav = core.ActiveFragment?.GetNavRuleOfPage();
            if (targetedPageBeforeNav == null)
            {
                return;
            }

            try
            {
                if (targetedPageBeforeNav == ServtoothCore.NAV_CONNECT)
                {
                    core.NavigateToAfterConnect = _targetedPage;
                    core.NavigationActivity.BtService.DoDisconnect();
                }
            }
            catch (Exception e)
            {
                LOGGER.Log(e);
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();
            IS_SHOWING = false;
        }

        public static void Show(AndroidX.Fragment.App.FragmentManager fragmentManager, int targetedPage)
        {
            Show(fragmentManager, targetedPage, false);
        }
        
        public static void Show(AndroidX.Fragment.App.FragmentManager fragmentManager, int targetedPage, bool isInternalTestAuth)
        {
            if (IS_SHOWING)
            {
                return;
            }
            
            var authenticationFragment = new AuthenticationFragment();
            authenticationFragment._targetedPage = targetedPage;
            authenticationFragment._isInternalTestAuth = isInternalTestAuth;
            
            // The flag is raised only when the dialog is really shown, so a destroyed manager
            // leaves later Show calls free to try again.
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                authenticationFragment.Show(fragmentManager, "AuthenticationFragment");
            }
        }
    }
}
