/*
 * Shows a one-button alert with a title, a message and an optional error number, then either
 * navigates or notifies a callback when OK is pressed. Every Show overload fills in defaults and
 * funnels into one private Show, which refuses to create a dialog while the shared static flag is
 * set, stores the arguments on a new instance and displays it. OnCreateDialog reads the app
 * settings to decide whether the error code for a failure is appended to the message. Dismiss,
 * cancel, detach and the OK button all clear the flag.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using com.synelix.dorrabex.core;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.objects;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    /// <summary>
    /// Simple alert dialog implementation with title, message and default OK button.
    /// </summary>
    public class CommonAlertDialog : DialogFragment
    {
        /// <summary>
        /// Intended to only show the alert dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        private int _titleId;
        private string _message;
        /// <summary>
        /// Optional failure; the error number line appears only when this has a value and error
        /// reporting is turned on.
        /// </summary>
        private ServtoothFailure? _failure;
        /// <summary>
        /// Optional navigation target; when set, it takes precedence over the callback on OK.
        /// </summary>
        private int? _navCase;
        /// <summary>
        /// Applied both to back-button cancelling and to touches outside the dialog; true unless an
        /// overload passes false.
        /// </summary>
        private bool _cancelable = true;
        private int _okayButtonTextId;
        private ICallback _callback;

        public CommonAlertDialog ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            ServtoothCore core = ServtoothCore.GetInstance ();
            ServtoothSettings settings = core.DataHandler.GetSettings ();
            // The error number appears when the debug override is on or when the user has enabled
            // advanced error reporting in the settings.
            bool showErrorNumber = DorraBexCore.DEBUG_OVERRIDE || settings.AdvancedErrorReporting;

            builder.SetTitle (_titleId);
            String dialogMessage;
            if (showErrorNumber && _failure.HasValue) {
                String errorIndicator = GetString (Resource.String.errorNumber);
                // The localized template holds the placeholder %%ERROR_NUMBER%%, which is replaced
                // with the code that the core maps from the failure. With message "Upload failed",
                // the result is that message, a newline, then the filled template.
                errorIndicator = errorIndicator.Replace ("%%ERROR_NUMBER%%", core.GetErrorCodeForFailure (_failure));
                dialogMessage = _message + "\n" + errorIndicator;
            } else {
                dialogMessage = _message;
            }
            builder.SetMessage (dialogMessage);

            builder.SetPositiveButton (_okayButtonTextId, (sender, args) => {
                // Cleared here as well as in OnDismiss, so the flag is already false when
                // NavigateTo or the callback runs and could open another alert.
                IS_SHOWING = false;
                Dialog.Hide();
                Dialog.Dismiss();
                // Only one follow-up runs: navigation wins when both a target and a callback are
                // set, and neither runs when both are null.
                if (_navCase != null) {
                    core.NavigateTo ((int) _navCase);
                } else if (_callback != null) {
                    _callback.HandleAlertDialogCallback();
                }
            });

            AlertDialog alert = builder.Create ();
            // A non-cancelable alert can be closed only with its button, so the OK action cannot
            // be skipped.
            alert.SetCancelable (_cancelable);
            alert.SetCanceledOnTouchOutside (_cancelable);

            return alert;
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
        /// Write-only setter that lets a caller attach the OK callback after Show has returned the
        /// instance.
        /// </summary>
        public ICallback Callback {
            set {
                _callback = value;
            }
        }

        /// <summary>
        /// Plain alert: no failure, no navigation, cancelable, with the default okay text.
        /// </summary>
        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message)
        {
            return Show (fragmentManager, titleId, message, null, null);
        }

        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, int navCase)
        {
            return Show (fragmentManager, titleId, message, null, navCase);
        }

        /// <summary>
        /// Navigates on OK and lets the caller decide whether the alert can be cancelled.
        /// </summary>
        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, int navCase, bool cancelable)
        {
            return Show (fragmentManager, titleId, message, null, navCase, cancelable);
        }

        /// <summary>
        /// Adds an error number when reporting is on; with no navigation target the OK button only
        /// closes the alert.
        /// </summary>
        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, ServtoothFailure? failure)
        {
            return Show (fragmentManager, titleId, message, failure, null);
        }

        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, ServtoothFailure? failure, int? navCase)
        {
            return Show (fragmentManager, titleId, message, failure, navCase, true);
        }

        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, ServtoothFailure? failure, int? navCase, bool cancelable)
        {
            return Show (fragmentManager, titleId, message, failure, navCase, null, cancelable, Resource.String.okay);
        }

        /// <summary>
        /// The non-nullable navCase keeps this overload apart from the callback overload below, so
        /// a call with a navigation target and custom button text resolves here.
        /// </summary>
        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, ServtoothFailure? failure, int navCase, bool cancelable, int okayButtonTextId)
        {
            return Show (fragmentManager, titleId, message, failure, navCase, null, cancelable, okayButtonTextId);
        }

        /// <summary>
        /// Callback variant with no navigation target, since a target would take precedence over
        /// the callback.
        /// </summary>
        internal static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, ServtoothFailure? failure, ICallback callback, bool cancelable, int okayButtonTextId)
        {
            return Show (fragmentManager, titleId, message, failure, null, callback, cancelable, okayButtonTextId);
        }

        private static CommonAlertDialog Show (FragmentManager fragmentManager, int titleId, String message, ServtoothFailure? failure, int? navCase, ICallback callback, bool cancelable, int okayButtonTextId)
        {
            // Returns null when an alert is already up, so callers that use the result must check
            // for null.
            if (IS_SHOWING) {
                return null;
            }
            CommonAlertDialog alertDialog = new CommonAlertDialog ();
            alertDialog._titleId = titleId;
            alertDialog._message = message;
            alertDialog._failure = failure;
            alertDialog._navCase = navCase;
            alertDialog._cancelable = cancelable;
            alertDialog._okayButtonTextId = okayButtonTextId;
            alertDialog._callback = callback;
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                alertDialog.Show (fragmentManager, "CommonAlertDialog");
            }
            // Returned even when the fragment manager was destroyed and nothing was shown; the
            // flag is then still false.
            return alertDialog;
        }

        /// <summary>
        /// Implemented by callers that want to act after OK when no navigation target is given.
        /// </summary>
        public interface ICallback
        {
            void HandleAlertDialogCallback ();
        }
    }
}
