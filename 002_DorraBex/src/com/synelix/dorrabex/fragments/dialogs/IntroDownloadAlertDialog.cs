/*
 * Reports that data failed to load and asks whether to retry or use defaults. The answer goes to
 * ICallback, together with the download task id given to Show. A second line with an error code
 * from ServtoothCore is added to the message when a failure was supplied and either DEBUG_OVERRIDE
 * is on or the settings enable advanced error reporting. Back and outside touches cannot close the
 * dialog, so one of the two buttons must be pressed. A static IS_SHOWING flag keeps one copy up.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using com.synelix.dorrabex.core;
using DorraBex.enums;
using DorraBex.objects;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class IntroDownloadAlertDialog : DialogFragment
    {

        public interface ICallback
        {
            void HandleDownloadAlertDialogCallback(bool retry, int downloadTaskId);
        }


        private static bool IS_SHOWING = false;
        private string _message;
        /// <summary>
        /// Passed back unchanged, so the caller can tell which download the answer belongs to.
        /// </summary>
        private int _downloadTaskId;
        private ServtoothFailure? _failure;
        private ICallback _callback;


        public IntroDownloadAlertDialog()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            ServtoothCore core = ServtoothCore.GetInstance();
            ServtoothSettings settings = core.DataHandler.GetSettings();
            // Either switch alone is enough to show the code; the code is added only when a
            // failure was also supplied.
            bool showErrorNumber = DorraBex.core.DorraBexCore.DEBUG_OVERRIDE || settings.AdvancedErrorReporting;

            builder.SetTitle(Resource.String.updater_error_failed_to_load_data);

            string message;
            if (showErrorNumber && _failure.HasValue)
            {
                string extendedMessage = GetString(Resource.String.message_error_data_failed_to_load);
                // The %%ERROR_NUMBER%% placeholder in the resource text is replaced with the code
                // for this failure. The result goes on its own line after the message passed to
                // Show.
                extendedMessage = extendedMessage.Replace("%%ERROR_NUMBER%%", core.GetErrorCodeForFailure(_failure));
                message = _message + "\n" + extendedMessage;
            } else
            {
                message = _message;
            }
            builder.SetMessage(message);

            builder.SetPositiveButton(Resource.String.retry, (sender, args) => { DialogButtonPressed(true); });
            builder.SetNegativeButton(Resource.String.use_default, (sender, args) => { DialogButtonPressed(false); });
            AlertDialog dialog = builder.Create();
            // Both flags are set on the created dialog, so neither the back key nor a touch
            // outside closes it.
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);

            return dialog;
        }

        private void DialogButtonPressed(bool retry)
        {
            // Cleared before dismissing, so the flag is already false when the callback runs, even
            // before OnDismiss has been delivered.
            IS_SHOWING = false;
            Dialog.Hide();
            Dialog.Dismiss();
            if (_callback != null)
            {
                _callback.HandleDownloadAlertDialogCallback(retry, _downloadTaskId);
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

        /// <summary>
        /// Returns null when a copy is up. Otherwise it returns the new fragment, even when the
        /// manager was destroyed and the dialog was not shown.
        /// </summary>
        internal static IntroDownloadAlertDialog Show(FragmentManager fragmentManager, string message, ServtoothFailure? failure, int downloadTaskId, ICallback callback)
        {
            if (IS_SHOWING) { return null; }
            IntroDownloadAlertDialog fragment = new IntroDownloadAlertDialog();
            fragment._message = message;
            fragment._downloadTaskId = downloadTaskId;
            fragment._failure = failure;
            fragment._callback = callback;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "IntroDownloadAlertDialog");
            }

            return fragment;
        }

    }

}
