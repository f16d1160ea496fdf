/*
 * Shows a one-button error dialog whose title names the faulty field and whose body carries a
 * caller-supplied message. Show stores both strings and displays the dialog unless the shared
 * static flag says one is already up; dismiss, cancel and detach clear the flag again.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    /// <summary>
    /// Dialog for showing an error message where a field and message can be specified.
    /// </summary>
    public class InputErrorFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the input error dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        /// <summary>
        /// Optional; when null, empty or whitespace, the title is only the generic mismatch text.
        /// </summary>
        private string _field;
        private string _message;

        public InputErrorFragment ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            string title = GetString (Resource.String.errorTitleMismatch);
            // A field such as "Name" gives the title "<mismatch text>: Name".
            if (!string.IsNullOrWhiteSpace (_field)) {
                title += ": " + _field;
            }
            builder.SetTitle (title);
            builder.SetMessage (_message);
            // The only button just closes the dialog; no callback is made.
            builder.SetPositiveButton (Resource.String.okay, (sender, args) => {
                Dialog.Hide();
                Dialog.Dismiss();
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
        public static void Show (FragmentManager fragmentManager, string field, string message)
        {
            // While an input error is shown, further errors are dropped rather than queued.
            if (IS_SHOWING) {
                return;
            }
            InputErrorFragment inputErrorFragment = new InputErrorFragment ();
            inputErrorFragment._field = field;
            inputErrorFragment._message = message;
            // When the manager is destroyed, nothing is shown and the flag stays false.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                inputErrorFragment.Show (fragmentManager, "InputErrorFragment");
            }
        }
    }
}
