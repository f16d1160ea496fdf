/*
 * Asks the user to confirm writing to the device, then hands a command wrapper to the calling
 * fragment to start Bluetooth communication. Show either takes a ready wrapper or wraps a single
 * command, stores it with the callback, and displays the dialog unless the shared static flag says
 * one is already up. OK dismisses the dialog and then starts the communication, while Abort only
 * cancels. Dismiss, cancel and detach each clear the flag.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using com.synelix.dorrabex.core;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class StartUploadFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        /// <summary>
        /// The fragment that runs the communication; it is used only by the OK handler.
        /// </summary>
        private ServtoothBtEnabledFragment _callback;
        /// <summary>
        /// Can hold several commands; the single-command overload wraps one in a
        /// SingleCommandWrapper.
        /// </summary>
        private BluetoothCommandWrapper _commandWrapper;

        public StartUploadFragment ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            builder.SetTitle (Resource.String.warning);
            // A fixed write warning is shown whatever the wrapper holds, unlike the execute
            // confirmation dialog, which adds command-specific text.
            builder.SetMessage (Resource.String.warningConfirmationWriteToDevice);
            builder.SetPositiveButton (Resource.String.okay, (sender, args) => {
                Dialog.Hide();
                Dialog.Dismiss();
                // The dialog is dismissed first, which clears the flag before communication
                // starts.
                _callback.StartCommunication(_commandWrapper);
            });
            builder.SetNegativeButton (Resource.String.abort, (sender, args) => {
                // Cancelling sends nothing and makes no callback.
                Dialog.Cancel();
            });

            return builder.Create ();
        }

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
        /// Shows the upload dialog.
        /// </summary>
        /// <param name="fragmentManager">The fragment manager.</param>
        /// <param name="callback">The callback fragment, which implements the IServtoothBTEnabledFragment interface and holds a reference to the BluetoothHandler.</param>
        /// <param name="command">The command to be executed once the upload is confirmed.</param>
        internal static void Show (FragmentManager fragmentManager, ServtoothBtEnabledFragment callback, BluetoothCommand command)
        {
            // Convenience overload that wraps the command and then follows the same path as a
            // ready-made wrapper.
            Show (fragmentManager, callback, new SingleCommandWrapper (command));
        }

        internal static void Show (FragmentManager fragmentManager, ServtoothBtEnabledFragment callback, BluetoothCommandWrapper commandWrapper)
        {
            // While one upload confirmation is up, further requests are ignored.
            if (IS_SHOWING) {
                return;
            }
            StartUploadFragment uploadDialog = new StartUploadFragment ();
            uploadDialog._callback = callback;
            uploadDialog._commandWrapper = commandWrapper;
            // When the manager is destroyed, nothing is shown and the flag stays false.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                uploadDialog.Show (fragmentManager, "StartUploadFragment");
            }
        }
    }
}
