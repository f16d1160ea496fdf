/*
 * Asks the user to confirm a deletion, then removes the object through the core's data handler and
 * navigates to a given target. Show stores the object and the navigation target and displays the
 * dialog unless the shared static flag says one is already up. If removal throws, the dialog stays
 * open and an error alert is opened on the parent fragment manager, with an error number when the
 * exception carries a failure. Dismiss, cancel and detach clear the flag.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using com.synelix.dorrabex.core;
using DorraBex.core;
using DorraBex.objects;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class DeleteFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the delete dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        private ServtoothObject _toBeDeleted;
        /// <summary>
        /// Case number passed to the core's NavigateTo after a successful removal.
        /// </summary>
        private int _navigationTarged;

        public DeleteFragment ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            builder.SetTitle (Resource.String.delete);
            builder.SetMessage (Resource.String.deleteDialogMessage);
            builder.SetPositiveButton (Resource.String.yes, (sender, args) => {
                ServtoothCore core = ServtoothCore.GetInstance ();
                try {
                    core.DataHandler.RemoveItem (_toBeDeleted);
                } catch (Exception e) {
                    // A non-ServtoothException yields a null failure, so the alert then shows no
                    // error number. The return keeps this dialog open and skips navigation.
                    CommonAlertDialog.Show (ParentFragmentManager, Resource.String.title_error, GetString (Resource.String.deleteError), (e as ServtoothException)?.Failure);
                    return;
                }
                // Reached only when RemoveItem did not throw, so navigation happens only after a
                // removal that succeeded.
                Dialog.Hide();
                Dialog.Dismiss();
                core.NavigateTo (_navigationTarged);
            });
            builder.SetNegativeButton (Resource.String.no, (sender, args) => {
                // No leaves the object untouched and does not navigate.
                Dialog.Hide();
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
        /// Shows the delete dialog, deletes item and navigates if yes is clicked.
        /// </summary>
        /// <param name="fragmentManager">parent fragment manager</param>
        /// <param name="toBeDeleted">object to be deleted</param>
        /// <param name="navigationTarged">navigation target case</param>
        public static void Show (FragmentManager fragmentManager, ServtoothObject toBeDeleted, int navigationTarged)
        {
            // While a delete dialog is up, further requests are ignored; CommonAlertDialog keeps
            // its own separate flag.
            if (IS_SHOWING) {
                return;
            }
            DeleteFragment deleteDialog = new DeleteFragment ();
            deleteDialog._toBeDeleted = toBeDeleted;
            deleteDialog._navigationTarged = navigationTarged;
            // When the manager is destroyed, nothing is shown and the flag stays false.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                deleteDialog.Show (fragmentManager, "DeleteFragment");
            }
        }
    }
}
