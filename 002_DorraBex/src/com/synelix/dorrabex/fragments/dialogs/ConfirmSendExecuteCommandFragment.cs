/*
 * Asks the user to confirm before a single execute command is sent over Bluetooth, and starts the
 * communication only on Yes. Show stores the calling fragment and the command, and displays the
 * dialog unless the shared static flag shows one is already up. OnCreateDialog picks a
 * command-specific message and always appends the general write-to-device warning. Dismiss, cancel
 * and detach each clear the flag.
 */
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
    /// <summary>
    /// Confirmation Dialog used for sending execute flash write command via BT to the device.
    /// </summary>
    public class ConfirmSendExecuteCommandFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the confirm-send dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        /// <summary>
        /// The fragment that sends the command; it is called only from the Yes handler.
        /// </summary>
        private ServtoothBtEnabledFragment _callback;
        /// <summary>
        /// Picks both the message text and the command that is wrapped and sent.
        /// </summary>
        private BluetoothCommand _executeCommand;

        public ConfirmSendExecuteCommandFragment ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);

            string confirmExecuteMessage;
            // Two commands have their own explanation. Any other command gets an empty lead-in, so
            // the message starts with the two line breaks before the warning.
            if (_executeCommand == BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS) {
                confirmExecuteMessage = GetString (Resource.String.confirmMaintResetMessage);
            } else if (_executeCommand == BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION) {
                confirmExecuteMessage = GetString (Resource.String.confirmSensorCalibMessage);
            } else {
                confirmExecuteMessage = "";
            }

            // Appended in every case, so the write warning is always shown after a blank line.
            confirmExecuteMessage += "\n\n" + GetString (Resource.String.warningConfirmationWriteToDevice);

            builder.SetTitle (Resource.String.warning);
            builder.SetMessage (confirmExecuteMessage);
            builder.SetPositiveButton (Resource.String.yes, (sender, args) => {
                Dialog.Hide();
                Dialog.Dismiss();
                // The command is wrapped on its own in a SingleCommandWrapper, so confirming sends
                // exactly this one command. The dialog is dismissed first, which clears the flag
                // before communication starts.
                _callback.StartCommunication(new SingleCommandWrapper(_executeCommand));
            });
            builder.SetNegativeButton (Resource.String.no, (sender, args) => {
                // No does nothing else: no callback is made and the command is not sent.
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
        /// Shows the dialog.
        /// </summary>
        /// <param name="fragmentManager">fragment manager</param>
        /// <param name="callback">callback fragment</param>
        /// <param name="executeCommand">command to execute</param>
        public static void Show (FragmentManager fragmentManager, ServtoothBtEnabledFragment callback, BluetoothCommand executeCommand)
        {
            // Static flag: a second request is ignored while a confirmation is on screen, so a
            // command cannot be queued twice this way.
            if (IS_SHOWING) {
                return;
            }
            ConfirmSendExecuteCommandFragment dialog = new ConfirmSendExecuteCommandFragment ();
            dialog._callback = callback;
            dialog._executeCommand = executeCommand;
            // Nothing is shown when the manager is destroyed, and the flag is left false.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                dialog.Show (fragmentManager, "ConfirmSendExecuteCommandFragment");
            }
        }
    }
}
