/*
 * Confirms that settings were transferred. Closing the dialog asks the ServtoothBtEnabledFragment
 * passed to Show to start a read of all values, using a SingleCommandWrapper around
 * READ_ALL_COMMAND. The dialog is not cancelable, so OK is the usual way out. If a cancel does
 * arrive, OnCancel issues the same read. A static IS_SHOWING flag blocks a second dialog while one
 * is up.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using com.synelix.dorrabex.core;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class BluetoothWriteSuccessDialog : DialogFragment
    {
        private static bool IS_SHOWING = false;
        private ServtoothBtEnabledFragment _callback;

        public BluetoothWriteSuccessDialog()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(Resource.String.transferred_settings_successfully);

            builder.SetMessage(Resource.String.transfer_of_set_is_successful);
            builder.SetPositiveButton(Resource.String.ok, (sender, args) => { 
                Dialog.Hide(); 
                Dialog.Dismiss();
                // The read-all request is sent after dismissal. _callback is not checked for null
                // here, so Show must be given a fragment.
                _callback.StartCommunication(new SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND));
            });

            // Back and outside touches do not close it, so the read is normally started from the
            // OK handler.
            builder.SetCancelable(false);

            return builder.Create();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            IS_SHOWING = false;
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            _callback.StartCommunication(new SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND));
            IS_SHOWING = false;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            IS_SHOWING = false;
        }


        /// <summary>
        /// Returns null when a dialog is already showing. Otherwise it returns the new fragment,
        /// even when the manager was destroyed and nothing was shown.
        /// </summary>
        internal static BluetoothWriteSuccessDialog Show(FragmentManager fragmentManager, ServtoothBtEnabledFragment callback)
        {
            if (IS_SHOWING) { return null; }

            BluetoothWriteSuccessDialog fragment = new BluetoothWriteSuccessDialog();
            fragment._callback = callback;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "BluetoothWriteSuccessDialog");
            }

            return fragment;
        }

    }

}
