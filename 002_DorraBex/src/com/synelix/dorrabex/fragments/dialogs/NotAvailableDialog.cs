/*
 * Shows a warning built from a fixed string resource with a single OK button that only closes it.
 * Unlike the other dialogs here, it has no shared showing flag, so each Show call that finds a
 * live fragment manager adds another dialog. Both the class and its Show method are marked
 * Obsolete.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    /// <summary>Dialog that is shown if a feature is not available anymore.</summary>
    [Obsolete("for trade fare to be removed!")]
    public class NotAvailableDialog : DialogFragment
    {
        public NotAvailableDialog ()
        {
        }

        /// <summary>
        /// Uses only string resources and keeps no state, so creating it needs nothing set
        /// beforehand.
        /// </summary>
        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            builder.SetTitle (Resource.String.warning);
            builder.SetMessage (Resource.String.errorUpdateReminder);
            builder.SetPositiveButton (Resource.String.okay, (sender, args) => {
                Dialog.Hide();
                Dialog.Dismiss();
            });
            return builder.Create ();
        }

        /// <summary>
        /// Shows the not available dialog.
        /// </summary>
        /// <param name="fragmentManager">fragment manager</param>
        [Obsolete("for trade fare to be removed!")]
        public static void Show (FragmentManager fragmentManager)
        {
            NotAvailableDialog notAvailableDialog = new NotAvailableDialog ();
            // The only guard is that the manager is not destroyed; nothing stops repeated calls
            // from stacking.
            if (!fragmentManager.IsDestroyed) {
                notAvailableDialog.Show (fragmentManager, "NotAvailableDialog");
            }
        }
    }
}
