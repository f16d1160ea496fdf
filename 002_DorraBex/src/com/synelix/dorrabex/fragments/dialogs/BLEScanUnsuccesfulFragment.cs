/*
 * Shows an alert that a device scan failed on timeout and offers to try again or cancel. A static
 * IS_SHOWING flag, shared by every instance, stops Show from opening a second copy. Show raises
 * the flag just before showing, and OnDismiss, OnCancel and OnDetach each lower it. Try again
 * closes the dialog and asks the ConnectFragment stored by Show to refresh its device list with
 * its own view. It then drops that reference, so the refresh runs at most once per dialog.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class BLEScanUnsuccesfulFragment : DialogFragment
    {
        private ConnectFragment _callback;
        /// <summary>
        /// Static, so one flag covers all instances; while it stays true, Show silently does
        /// nothing.
        /// </summary>
        private static bool IS_SHOWING = false;

        public BLEScanUnsuccesfulFragment()
        {
        }


        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(Resource.String.ble_device_scan_unsuccesful);
            builder.SetMessage(Resource.String.ble_scan_failed_from_timeout);
            builder.SetPositiveButton(Resource.String.action_try_again, (sender, args) => { PerformOkButtonAction(); });
            // Cancel only closes the dialog; the stored ConnectFragment is not told.
            builder.SetNegativeButton(Resource.String.cancel, (sender, args) => { Dialog.Hide(); Dialog.Dismiss(); });

            return builder.Create();
        }

        private void PerformOkButtonAction()
        {
            Dialog.Hide();
            Dialog.Dismiss();
            if (_callback != null)
            {
                _callback.RefreshDevicesList(_callback.View);
                _callback = null;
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
        }

        public override void OnDetach()
        {
            base.OnDetach();
            IS_SHOWING = false;
        }

        public static void Show(FragmentManager fragmentManager, ConnectFragment callback)
        {
            // Returns before building anything when a copy is up. The flag is only raised when the
            // manager is not destroyed, so a call against a destroyed manager leaves it false.
            if (IS_SHOWING) { return; }
            BLEScanUnsuccesfulFragment fragment = new BLEScanUnsuccesfulFragment();
            fragment._callback = callback;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "BLEScanUnsuccesfulFragment");
            }
        }
    }

}
