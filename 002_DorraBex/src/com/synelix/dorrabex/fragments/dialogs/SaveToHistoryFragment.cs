/*
 * Saves the current site data as a named history entry, using an edit-text dialog that stays open
 * until saving succeeds. Show stores the site data and displays the dialog unless the shared
 * static flag says one is already up. OnCreateDialog prefills the name with the site data's
 * Bluetooth name. OnResume takes over the positive button so that PerformOkButtonAction decides
 * when to close. That method rejects blank names, builds a HistoricData from the name and the site
 * data, and adds it through the core's data handler, showing an inline error when this fails.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using com.synelix.dorrabex.core;
using DorraBex.core;
using DorraBex.objects;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class SaveToHistoryFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the save to history dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        /// <summary>
        /// Must be set through Show before the dialog is created, because OnCreateDialog reads its
        /// BluetoothName without a null check.
        /// </summary>
        private SiteData _currentSiteData;

        public SaveToHistoryFragment ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            View view = Activity.LayoutInflater.Inflate (Resource.Layout.fragment_set_title, null);
            builder.SetView (view);

            EditText editText = (EditText) view.FindViewById (Resource.Id.title_input);
            // The Bluetooth name is only a starting value; the user may replace it.
            editText.Text = _currentSiteData.BluetoothName;

            builder.SetTitle (Resource.String.saveEntry);
            builder.SetPositiveButton (Resource.String.saveEntry, (sender, args) => {
                PerformOkButtonAction();
            });
            builder.SetNegativeButton (Resource.String.abort, (sender, args) => {
                Dialog.Hide();
                Dialog.Cancel();
            });
            return builder.Create ();
        }

        public override void OnResume ()
        {
            base.OnResume ();
            //this overwrites the default click listeners for the positive button to allow custom behaviour, more info: https://stackoverflow.com/a/15619098
            Button okayButton = ((AlertDialog) Dialog).GetButton ((int) DialogButtonType.Positive);
            // Removing first keeps a single handler across repeated OnResume calls.
            okayButton.Click -= OkayButtonClicked;
            // Once this handler replaces the button's default listener, the dialog is no longer
            // closed automatically, so failed input leaves it open for correction.
            okayButton.Click += OkayButtonClicked;
        }

        private void OkayButtonClicked (object sender, EventArgs args)
        {
            PerformOkButtonAction();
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
        /// Performs the okay button action on the dialog, can be triggered either by clicking the default dialogOkayButton or the custom okayButton.
        /// </summary>
        private void PerformOkButtonAction ()
        {
            ServtoothCore core = ServtoothCore.GetInstance ();
            String historyEntryName = ((EditText) Dialog.FindViewById (Resource.Id.title_input)).Text;
            // Only blank or whitespace names are rejected here; there is no length bound as in the
            // data-set save dialog.
            if (!string.IsNullOrWhiteSpace (historyEntryName)) {
                // The entry is built from the typed name and the stored site data; AddHistoricData
                // then stores it.
                HistoricData newHistoricData = HistoricData.Create (historyEntryName, _currentSiteData);
                try {
                    core.DataHandler.AddHistoricData (newHistoricData);
                } catch (Exception) {
                    TextView description = (TextView) Dialog.FindViewById (Resource.Id.title_mismatch);
                    if (description != null) {
                        description.SetText (Resource.String.entrySaveError);
                        description.Visibility = ViewStates.Visible;
                    }
                    // On a failed save, the dialog stays open with the inline error so the user
                    // can retry.
                    return;
                }
                // Reached only after AddHistoricData returns without throwing.
                Dialog.Hide();
                Dialog.Dismiss();
            } else {
                // The title-mismatch text is reused for blank names; the null check covers a
                // layout without that view.
                TextView description = (TextView) Dialog.FindViewById (Resource.Id.title_mismatch);
                if (description != null) {
                    description.SetText (Resource.String.errorTitleMismatch);
                    description.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Shows the dialog to save an entry to history.
        /// </summary>
        /// <param name="fragmentManager">fragment manager</param>
        /// <param name="currentSiteData">current site data</param>
        internal static void Show (FragmentManager fragmentManager, SiteData currentSiteData)
        {
            // While a history save dialog is up, further calls are ignored.
            if (IS_SHOWING) {
                return;
            }
            SaveToHistoryFragment saveToHistoryFragment = new SaveToHistoryFragment ();
            saveToHistoryFragment._currentSiteData = currentSiteData;
            // When the manager is destroyed, nothing is shown and the flag stays false.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                saveToHistoryFragment.Show (fragmentManager, "SaveToHistoryFragment");
            }
        }
    }
}
