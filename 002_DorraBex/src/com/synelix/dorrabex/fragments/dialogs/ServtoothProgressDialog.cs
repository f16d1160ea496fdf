/*
 * Provides a loading dialog with a progress layout and a changeable text line below it, plus
 * optional cancelling. Callers get an instance from a static Create overload, which returns null
 * while the shared static flag is set and otherwise stores the message, the cancel options and the
 * fragment manager. A later parameterless Show uses that stored manager, sets the flag and
 * displays the dialog. UpdateMessage changes the text while the dialog is visible. Cancelling runs
 * the optional callback only when cancelling is allowed, and dismiss, cancel and detach each clear
 * the flag.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using QualeVel;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    /// <summary>
    ///ServtoothProgressDialog.cs is an implementation of an AlertDialog that supports custom messages that are displayed below the ProgressBar.
    /// </summary>
    public class ServtoothProgressDialog : DialogFragment
    {
        static readonly SynelixLogger LOGGER = new SynelixLogger (typeof(ServtoothProgressDialog));
        /// <summary>
        /// Intended to only show the progress dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        /// <summary>
        /// Set only through Create; the parameterless Show needs it to be non-null and not
        /// destroyed.
        /// </summary>
        private FragmentManager _fragmentManager;
        private string _message;
        /// <summary>
        /// Setting this directly changes only the stored text; the visible text changes through
        /// UpdateMessage or when the dialog is created.
        /// </summary>
        public string Message {
            get {
                return _message;
            }
            set {
                _message = value;
            }
        }

        /// <summary>
        /// Determines whether this instance can be cancelled.
        /// </summary>
        private bool _allowCancel;

        internal bool AllowCancel {
            get {
                return _allowCancel;
            }
            set {
                _allowCancel = value;
            }
        }

        /// <summary>
        /// Determines whether a cancel-button is shown or not.
        /// </summary>
        private bool _showCancelBtn;

        internal bool ShowCancelBtn {
            get {
                return _showCancelBtn;
            }
            set {
                _showCancelBtn = value;
            }
        }

        /// <summary>
        /// Run from OnCancel, and only when AllowCancel is true.
        /// </summary>
        private Action _onCancelCallback;

        internal Action OnCancelCallback {
            get {
                return _onCancelCallback;
            }
            set {
                _onCancelCallback = value;
            }
        }

        /// <summary>
        /// False before the dialog has been created or after it has gone; it reflects the Android
        /// dialog, not the static flag.
        /// </summary>
        internal bool IsShowing {
            get {
                return Dialog?.IsShowing ?? false;
            }
        }

        public ServtoothProgressDialog ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);

            View view = Activity.LayoutInflater.Inflate (Resource.Layout.fragment_progress_dialog, null);
            builder.SetView (view);

            builder.SetTitle (Resource.String.loading);

            // When false, the back button does not cancel the dialog, although the optional Abort
            // button still calls Cancel directly.
            builder.SetCancelable (_allowCancel);

            // Fills the text line at creation, so a message set before Show appears at once.
            UpdateMessage (view, _message);

            if (_showCancelBtn) {
                builder.SetNegativeButton (Resource.String.abort, (sender, args) => {
                    Dialog.Cancel();
                });
            }

            return builder.Create ();
        }

        internal void UpdateMessage (string newMessage)
        {
            // Null before the dialog exists, so calls made too early or after teardown change
            // nothing, not even the stored message.
            View messageView = Dialog?.FindViewById (Resource.Id.message);
            if (messageView != null && !IsHidden && !IsDetached) {
                UpdateMessage (messageView, newMessage);
            }
        }

        private void UpdateMessage (View view, string newMessage)
        {
            _message = newMessage;
            TextView message = view.FindViewById<TextView> (Resource.Id.message);

            if (string.IsNullOrWhiteSpace (_message)) {
                // A null or blank message falls back to the loading string, which is also what
                // gets stored in _message.
                _message = GetString (Resource.String.loading);
            }

            message.Text = _message;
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
            // The callback runs only when cancelling is allowed; otherwise cancelling just closes
            // the dialog.
            if (_allowCancel) {
                _onCancelCallback?.Invoke ();
            }
        }

        public override void OnDetach ()
        {
            base.OnDetach ();
            IS_SHOWING = false;
        }

        /// <summary>
        /// Shows the ProgressDialog.
        /// </summary>
        internal void Show ()
        {
            // Uses the manager captured by Create; with no usable manager, it only logs and the
            // flag stays false.
            if (_fragmentManager != null && !_fragmentManager.IsDestroyed) {
                Show (_fragmentManager);
            } else {
                LOGGER.Log ("Could not show progress dialog because there was no valid fragment manager instance.");
            }
        }

        /// <summary>
        /// Shows the ProgressDialog.
        /// </summary>
        /// <param name="fragmentManager">The manager.</param>
        internal void Show (FragmentManager fragmentManager)
        {
            // A second instance cannot be shown while any progress dialog holds the flag.
            if (IS_SHOWING) {
                return;
            }

            IS_SHOWING = true;
            Show (fragmentManager, "ServtoothProgressDialog");
        }

        /// <summary>
        /// Creates the ProgressDialog.
        /// </summary>
        /// <returns>The ProgressDialog.</returns>
        /// <param name="message">message to display</param>
        internal static ServtoothProgressDialog Create (FragmentManager fragmentManager, string message, bool allowCancel)
        {
            // Returns null while a progress dialog is up, so callers must handle a null result
            // before calling Show.
            if (IS_SHOWING) {
                return null;
            }
            // No cancel button and no cancel callback.
            return Create (fragmentManager, message, allowCancel, false);
        }

        /// <summary>
        /// Creates the ProgressDialog.
        /// </summary>
        /// <returns>The ProgressDialog.</returns>
        /// <param name="message">message to display</param>
        internal static ServtoothProgressDialog Create (FragmentManager fragmentManager, string message, bool allowCancel, bool showCancelBtn)
        {
            if (IS_SHOWING) {
                return null;
            }
            return Create (fragmentManager, message, allowCancel, showCancelBtn, null);
        }

        /// <summary>
        /// Creates the ProgressDialog.
        /// </summary>
        /// <returns>The ProgressDialog.</returns>
        /// <param name="message">message to display</param>
        internal static ServtoothProgressDialog Create (
            FragmentManager fragmentManager,
            string message,
            bool allowCancel,
            bool showCancelBtn,
            Action onCancelAction)
        {
            if (IS_SHOWING) {
                return null;
            }

            // Creating the instance does not set the flag; it is set only when Show runs, so two
            // Create calls made before either Show can both succeed, but only the first Show
            // displays.
            return new ServtoothProgressDialog () { 
                Message = message,
                AllowCancel = allowCancel,
                ShowCancelBtn = showCancelBtn,
                OnCancelCallback = onCancelAction,
                _fragmentManager = fragmentManager
            };
        }
    }
}
