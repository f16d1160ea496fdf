/*
 * Shows a warning dialog that explains why a Bluetooth permission is needed, and reports the
 * user's answer to a ConnectFragment. The static Show method builds an instance, stores the
 * permission string and callback on it, and displays it unless the shared flag says another
 * instance is already up. OnCreateDialog wires the buttons so that OK reports true and Abort
 * reports false, each for the stored permission. Dismiss, cancel and detach each clear the shared
 * flag, so the next Show call can go ahead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using com.synelix.dorrabex.core;
using DorraBex.core;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class BluetoothPermissionRequestFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the permission request dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        private string _permission;
        /// <summary>
        /// Set only by Show before the dialog is displayed; the button handlers call it without a
        /// null check.
        /// </summary>
        private ConnectFragment _callback;

        public BluetoothPermissionRequestFragment ()
        {
        }

        /// <summary>
        /// Builds the dialog from the fields that Show stored, so Show must have run on this
        /// instance before the fragment manager creates the dialog.
        /// </summary>
        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            builder.SetTitle (Resource.String.warning);
            builder.SetMessage (Resource.String.bluetoothPermissionRequirementLong);
            builder.SetPositiveButton (Resource.String.okay, (sender, args) => {
                Dialog.Hide();
                Dialog.Dismiss();
                // The stored permission goes back with the answer, so the callback can tell which
                // request was answered.
                _callback.BluetoothPermissionRequestFragmentCallback(_permission, true);
            });
            builder.SetNegativeButton (Resource.String.abort, (sender, args) => {
                // Refusal is reported before Cancel, so the callback runs before OnCancel clears
                // the shared flag.
                _callback.BluetoothPermissionRequestFragmentCallback(_permission, false);
                Dialog.Cancel();
            });
            return builder.Create ();
        }

        /// <summary>
        /// Clearing the static flag here, in OnCancel and in OnDetach means any way the dialog
        /// closes lets a later Show call through.
        /// </summary>
        public override void OnDismiss (IDialogInterface dialog)
        {
            base.OnDismiss (dialog);
            IS_SHOWING = false;
        }

        public override void OnCancel (IDialogInterface dialog)
        {
            base.OnCancel (dialog);
            IS_SHOWING = false;
        }

        public override void OnDetach ()
        {
            base.OnDetach ();
            IS_SHOWING = false;
        }

        /// <summary>
        /// Shows the bluetooth permission request fragment.
        /// </summary>
        /// <param name="permission">The permission string.</param>
        /// <param name="callback">The callback fragment.</param>
        public static void Show (FragmentManager fragmentManager, ConnectFragment callback, string permission)
        {
            // The flag is static, so one visible instance blocks every other request until it
            // closes.
            if (IS_SHOWING) {
                return;
            }
            BluetoothPermissionRequestFragment btPermissionRequestFragment = new BluetoothPermissionRequestFragment ();
            btPermissionRequestFragment._callback = callback;
            btPermissionRequestFragment._permission = permission;
            // When the manager is already destroyed, nothing is shown and the flag stays false, so
            // a later call can still try.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                btPermissionRequestFragment.Show (fragmentManager, "BluetoothPermissionRequestFragment");
            }
        }
    }
}
