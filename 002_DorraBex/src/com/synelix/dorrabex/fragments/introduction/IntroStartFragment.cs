/*
 * Drives the first-run introduction from one page with one action button. The current step comes
 * from IntroHelper and is recomputed after each step. It decides which step hints are shown or
 * dimmed, what the button says, and what a click does. Clicks on the privacy step navigate away,
 * and clicks on the done step also navigate away. The download step runs a chain of async
 * downloads. Each task reports back through DownloadTaskDone or DownloadTaskFailed by its id. A
 * failure opens a dialog whose answer returns through HandleDownloadAlertDialogCallback to
 * continue the chain.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Graphics;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.helper;
using com.synelix.dorrabex.helper.AsyncTask;
using DorraBex.enums;
using QualeVel;

namespace com.synelix.dorrabex.fragments.introduction {
    public class IntroStartFragment : ServtoothFragment, AbstractDownloadTask.IDownloadTaskCallback, IntroDownloadAlertDialog.ICallback {

        private readonly static SynelixLogger LOGGER = new SynelixLogger(typeof(IntroStartFragment));

        /// <summary>
        /// These ids are given to each task and come back in the done and failed callbacks, which
        /// is how the callbacks tell the data set download from the manuals download.
        /// </summary>
        private const int DOWNLOAD_DATA_SET_TASK = 101;
        private const int DOWNLOAD_MANUALS_TASK = 202;

        private Button _actionButton;
        /// <summary>
        /// The step is compared with &lt; and &gt;, so the hint logic relies on the declaration
        /// order of IntroStep: START before PRIVACY before DOWNLOAD.
        /// </summary>
        private IntroStep _currentStep;

        public IntroStartFragment() { }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            View view = inflater.Inflate (Resource.Layout.fragment_intro_main,container,false);
            _actionButton = view.FindViewById<Button>(Resource.Id.intro_action);
            // Unsubscribing first means the handler is attached once, even if this runs twice for
            // the same button.
            _actionButton.Click -= ActionButtonClicked;
            _actionButton.Click += ActionButtonClicked;
            // Starting from NONE lets the helper pick the first step that applies to the current
            // state.
            _currentStep = IntroHelper.GetNextIntroPage (IntroStep.NONE, Core, Context);
            ToggleVisibility (view);
            ChangeButtonLabel ();
            // The hint is visible on any connection state other than WIFI.
            if (Core.CheckConnectionState (Context).Equals (ConnectionState.WIFI))
            {
                view.FindViewById(Resource.Id.intro_hint).Visibility = ViewStates.Gone;
            }
            else
            {
                view.FindViewById(Resource.Id.intro_hint).Visibility = ViewStates.Visible;
            }
            return view;
        } 

        private void ToggleVisibility (View view) {
            ToggleVisibility (view, Resource.Id.intro_hint_start, IntroStep.START);
            ToggleVisibility (view, Resource.Id.intro_hint_privacy, IntroStep.PRIVACY);
            ToggleVisibility (view, Resource.Id.intro_hint_download, IntroStep.DOWNLOAD);
        }

        /// <summary>
        /// A step after the current one is hidden, and the current step is fully shown. A step
        /// already passed is shown dimmed. For example, with the current step at DOWNLOAD, the
        /// start and privacy hints get alpha 0.2 and the download hint is visible without any
        /// change to its alpha.
        /// </summary>
        private void ToggleVisibility (View view, int id, IntroStep step) {
            if (_currentStep < step) {
                view.FindViewById(id).Visibility = ViewStates.Gone;
            } else if (_currentStep >= step) {
                view.FindViewById(id).Visibility = ViewStates.Visible;
                if (_currentStep > step) {
                    view.FindViewById(id).Alpha = 0.2f;
                }
            }
        }

        internal void ChangeButtonLabel () {
            if (_currentStep == IntroStep.DOWNLOAD) {
                _actionButton.SetText(Resource.String.intro_action_button_store_updates);
            } else {
                _actionButton.SetText(Resource.String.intro_action_button_continue);
            }
        }

        /// <summary>
        /// The privacy and done steps leave this page, and the download step starts the download
        /// chain. Any other step, such as START, only advances locally.
        /// </summary>
        internal void ActionButtonClicked (Object sender, EventArgs e) {
            if (_currentStep == IntroStep.PRIVACY) {
                Core.NavigateTo (ServtoothCore.NAV_INTRO_PRIVACY);
            } else if (_currentStep == IntroStep.DONE) {
                Core.NavigateTo (ServtoothCore.NAV_START);
            } else if (_currentStep == IntroStep.DOWNLOAD) {
                DoDownloadStep(true, true);
            } else {
                ContinueToNextStep ();
            }
        }

        private void ContinueToNextStep () {
            _currentStep = IntroHelper.GetNextIntroPage (_currentStep, Core, Context);
            ToggleVisibility (View);
            ChangeButtonLabel ();
        }

        /// <summary>
        /// Starts the first download that is both still needed and allowed, or advances when none
        /// is left. Each finished task calls back with its own option switched off. With both
        /// downloads missing, the calls run (true,true) to data sets, then (false,true) to manuals,
        /// then (false,false) to ContinueToNextStep.
        /// </summary>
        private void DoDownloadStep(bool tryDataSets, bool tryManuals)
        {
            if (!Core.DataHandler.HasOnlineDataSets() & tryDataSets)
            {
                new DownloadAndParseDataSetsTask (this, "https://downloads.example/app2.0/appData.xml", Context, CreateProgressDialog (Resource.String.global_update_progress), DOWNLOAD_DATA_SET_TASK, true).Execute ();
            }
            else if (!Core.HasDownloadedManuals(Context) & tryManuals)
            {
                new UpdateManualsTask(DOWNLOAD_MANUALS_TASK, Context, CreateProgressDialog(Resource.String.global_update_progress), this, true).Execute();
            }
            else
            {
                ContinueToNextStep();
            }
        }

        public void DownloadTaskDone(int downloadTaskId)
        {
            if (downloadTaskId == DOWNLOAD_DATA_SET_TASK)
            {
                DoDownloadStep(false, true);
            }
            else if (downloadTaskId == DOWNLOAD_MANUALS_TASK)
            {
                DoDownloadStep (false, false);
            }
            else
            {
                // An unknown id still advances the intro so the page does not stay on the download
                // step.
                LOGGER.Log("Recieved unknown download task id");
                ContinueToNextStep();
            }
        }

        public void DownloadTaskFailed(int downloadTaskId, ServtoothFailure failure)
        {

            // The failure message is chosen per task. Unknown ids skip the dialog and advance.
            LOGGER.LogVar("failure", failure);

            string failureMessage;
            if (downloadTaskId == DOWNLOAD_DATA_SET_TASK)
            {
                failureMessage = GetString(Resource.String.intro_get_site_description_fail);
            }
            else if (downloadTaskId == DOWNLOAD_MANUALS_TASK)
            {
                failureMessage = GetString(Resource.String.intro_get_manuals_fail);
            }
            else
            {
                LOGGER.Log("Recieved unknown download task id");
                ContinueToNextStep();
                return;
            }
            // The dialog needs ParentFragmentManager, which is only usable while the fragment is
            // attached.
            if (IsAdded)
            {
                IntroDownloadAlertDialog.Show(ParentFragmentManager, failureMessage, failure, downloadTaskId, this);
            }
        }

        /// <summary>
        /// Data set failure, retry gives (true,true) and no retry gives (false,true), which skips
        /// to manuals. Manuals failure, retry gives (false,true) and no retry gives (false,false),
        /// which advances.
        /// </summary>
        public void HandleDownloadAlertDialogCallback(bool retry, int downloadTaskId)
        {
            bool tryDataSets = retry && downloadTaskId == DOWNLOAD_DATA_SET_TASK;
            bool tryManuals = downloadTaskId == DOWNLOAD_DATA_SET_TASK || (retry && downloadTaskId == DOWNLOAD_MANUALS_TASK);
            DoDownloadStep(tryDataSets, tryManuals);
        }

        #region Overriding methods from ancestors

        internal override int GetNavRuleOfPage () {
            return ServtoothCore.NAV_INTRO_START;
        }

        internal override string GetTitleForPage (Context c) {
            return c.GetString (Resource.String.page_label_intro);
        }

        #endregion


    }
}
