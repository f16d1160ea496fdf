/*
 * Lets the user save a copy of a data set under a new name, using an edit-text dialog that stays
 * open until the input is accepted. Show works out a default name, stores a clone of the data set
 * and the optional callback, and displays the dialog unless the shared static flag says one is
 * already up. OnResume takes over the positive button so that PerformOkButtonAction decides when
 * to close. That method validates the name, adds the data set through the core's data handler, and
 * either closes and hands the new data set to the callback or shows an inline error message.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using DorraBex.helper;
using DorraBex.objects;
using com.synelix.dorrabex.core;
using DorraBex.core;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    /// <summary>
    /// Save dialog to save the current values as custom dataset.
    /// </summary>
    public class CommonSaveAsDataSetFragment : DialogFragment
    {
        /// <summary>
        /// Intended to only show the save dialog once. can be set back to false in fragment onDetach().
        /// </summary>
        static bool IS_SHOWING;

        /// <summary>
        /// Prefills the edit text when not null; Show derives it from the data set's name if the
        /// caller gives none.
        /// </summary>
        private string _defaultName;
        /// <summary>
        /// The object returned by Clone, so setting the name and the online flag here does not go
        /// through the caller's reference.
        /// </summary>
        private DataSet _toBeSaved;
        private ICallback _callback;
        private StringHelper _stringHelper;

        public CommonSaveAsDataSetFragment ()
        {
        }

        public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
            // Uses the same title-input layout as the history dialog; its title_input and
            // title_mismatch views are looked up later through Dialog.
            View view = Activity.LayoutInflater.Inflate (Resource.Layout.fragment_set_title, null);
            builder.SetView (view);

            if (_defaultName != null) {
                EditText editText = (EditText) view.FindViewById (Resource.Id.title_input);
                editText.Text = _defaultName;
            }

            builder.SetTitle (Resource.String.saveEntry);
            builder.SetPositiveButton (Resource.String.saveEntry, (sender, args) => {
                PerformOkButtonAction();
            });
            builder.SetNegativeButton (Resource.String.abort, (sender, args) => {
                Dialog.Hide ();
                Dialog.Cancel ();
            });

            // Created here, so PerformOkButtonAction depends on OnCreateDialog having run first.
            _stringHelper = new StringHelper ();

            return builder.Create ();
        }

        public override void OnResume ()
        {
            base.OnResume ();
            //this overwrites the default click listeners for the positive button to allow custom behaviour, more info: https://stackoverflow.com/a/15619098
            Button okayButton = ((AlertDialog) Dialog).GetButton ((int) DialogButtonType.Positive);
            // Removing before adding keeps exactly one handler when OnResume runs again, for
            // example after the app returns to the foreground.
            okayButton.Click -= OkayButtonClicked;
            // With its own Click handler in place, pressing the button no longer closes the dialog
            // by itself; it closes only when saving succeeds.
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
            String dataSetName = ((EditText) Dialog.FindViewById (Resource.Id.title_input)).Text;
            // The name is checked by StringHelper against the bounds 1 and 10; on failure the
            // inline hint asks the user to check the name and the dialog stays open.
            if (_stringHelper.CheckStringWithMinAndMax (dataSetName, 1, 10)) {
                _toBeSaved.DataSetName = dataSetName;
                // A copy saved from this dialog is always stored as a local, not online, data set.
                _toBeSaved.OnlineDataSet = false;
                DataSet newDataSet;
                try {
                    newDataSet = core.DataHandler.AddDataSet (_toBeSaved);
                } catch (Exception) {
                    // Any exception from AddDataSet is treated the same as a null result and leads
                    // to the inline title-mismatch message.
                    newDataSet = null;
                }
                if (newDataSet != null) {
                    Dialog.Hide ();
                    Dialog.Dismiss ();
                    // The callback is optional; without one, the save happens silently apart from
                    // the dialog closing.
                    if (_callback != null) {
                        _callback.HandleSaveDialogCallback (newDataSet);
                    }
                } else {
                    // The description view is checked for null because the inline error is shown
                    // only when the layout contains it.
                    TextView description = (TextView) Dialog.FindViewById (Resource.Id.title_mismatch);
                    if (description != null) {
                        description.SetText (Resource.String.errorTitleMismatch);
                        description.Visibility = ViewStates.Visible;
                    }
                }
            } else {
                TextView description = (TextView) Dialog.FindViewById (Resource.Id.title_mismatch);
                if (description != null) {
                    description.SetText (Resource.String.checkTarninName);
                    description.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Shows the save as dataset alert dialog.
        /// </summary>
        /// <param name="fragmentManager">The fragment manager.</param>
        public static void Show (FragmentManager fragmentManager, DataSet toBeSaved, ICallback callback = null)
        {
            Show (fragmentManager, toBeSaved, null, callback);
        }

        /// <summary>
        /// Shows the save as dataset alert dialog with a predefined name.
        /// </summary>
        /// <param name="fragmentManager">The fragment manager.</param>
        /// <param name="defaultName">Predefined name to appear in the edit text.</param>
        public static void Show (FragmentManager fragmentManager, DataSet toBeSaved, string defaultName, ICallback callback = null)
        {
            // While one save dialog is up, further calls are ignored.
            if (IS_SHOWING) {
                return;
            }
            CommonSaveAsDataSetFragment saveDialog = new CommonSaveAsDataSetFragment ();
            if (defaultName == null) {
                string dataSetName = toBeSaved.DataSetName;
                if (!string.IsNullOrWhiteSpace (dataSetName)) {
                    // With no name given, a non-blank existing name gets a suffix: "Pump" becomes
                    // "Pump_1". A blank name leaves the field empty.
                    defaultName = dataSetName + "_1";
                }
            }
            saveDialog._defaultName = defaultName;
            saveDialog._toBeSaved = toBeSaved.Clone ();
            saveDialog._callback = callback;
            // When the manager is destroyed, nothing is shown and the flag stays false.
            if (!fragmentManager.IsDestroyed) {
                IS_SHOWING = true;
                saveDialog.Show (fragmentManager, "CommonSaveAsDataSetFragment");
            }
        }

        /// <summary>
        /// Receives the data set returned by AddDataSet, not the clone that was passed in.
        /// </summary>
        public interface ICallback
        {
            void HandleSaveDialogCallback (DataSet newDataSet);
        }
    }
}
