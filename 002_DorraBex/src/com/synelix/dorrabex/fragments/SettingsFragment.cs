/*
 * Shows and edits the app's stored settings. OnCreateView loads a settings object from
 * Core.DataHandler, and InitPage binds spinners and switches to that object. Each change handler
 * edits the in-memory object, and OnPause writes it back through UpdateSettings, ignoring any
 * exception. Every widget gets its own ConfigurationChangeListener, which carries the widget's
 * resource id and routes events to the matching handler. Listeners are attached before initial
 * values are set, so each handler first compares with the current value and returns when nothing
 * changed. A language change recreates the navigation activity, a logger change switches the
 * runtime logger at once, and the other handlers only touch the settings object.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using Android.Widget;

using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.uihandler;

using QualeVel.Internals;
using DorraBex.enums;
using DorraBex.objects;
using Android.Content;

namespace com.synelix.dorrabex.fragments
{

    public class SettingsFragment : ServtoothFragment
    {

        #region Nested types

        /// <summary>
        /// One listener type serves both spinners and switches. The element id given at
        /// construction decides which handler of the owning fragment gets the event, so an id not
        /// tested below is ignored.
        /// </summary>
        public class ConfigurationChangeListener : Java.Lang.Object, AdapterView.IOnItemSelectedListener, CompoundButton.IOnCheckedChangeListener
        {

            /// <summary>
            /// Resource id of the widget this instance is attached to. It is compared against the
            /// known ids on every event.
            /// </summary>
            private readonly int _elementId;
            /// <summary>
            /// Fragment whose handlers, and through them whose settings object, receive the change.
            /// </summary>
            private readonly SettingsFragment _callback;

            // constructor

            public ConfigurationChangeListener (int elementId, SettingsFragment callback)
            {
                _elementId = elementId;
                _callback = callback;
            }

            #region - IOnItemSelectedListener implementation

            public void OnItemSelected (AdapterView parent, View view, int position, long id)
            {
                // Spinner positions are passed on as they are; the fragment maps them to stored
                // values.
                if (_elementId == Resource.Id.fab_settings_sp_language) {
                    _callback.LanguageHasChanged (position);
                } else if (_elementId == Resource.Id.fab_settings_sp_autoSyncInterval) {
                    _callback.SyncIntervalHasChanged (position);
                }
            }

            /// <summary>
            /// Nothing to do, because a cleared selection changes no setting.
            /// </summary>
            public void OnNothingSelected (AdapterView parent)
            {
            }

            #endregion

            #region - IOnCheckedChangeListener implementation

            public void OnCheckedChanged (CompoundButton buttonView, bool isChecked)
            {
                // Switches forward their new state. The fragment handlers drop it when it equals
                // the stored value.
                if (_elementId == Resource.Id.fab_settings_sw_autoSyncWlanOnly) {
                    _callback.SyncWlanHasChanged (isChecked);
                } else if (_elementId == Resource.Id.fab_settings_sw_useInternalPdfViewer) {
                    _callback.UseInternalPdfViewerHasChanged (isChecked);
                } else if (_elementId == Resource.Id.fab_settings_sw_showErrorCodes) {
                    _callback.ShowErrorCodesHasChanged (isChecked);
                } else if (_elementId == Resource.Id.fab_settings_sw_useRuntimeLogger) {
                    _callback.UseRuntimeLoggerHasChanged (isChecked);
                }
            }

            #endregion

        }

        #endregion

        // variables

        ServtoothSettings _settings;

        /// <summary>
        /// Display names for the language spinner, built on first use. Index 0 is the German entry
        /// and index 1 the English one, matching InitPage and LanguageHasChanged.
        /// </summary>
        List<string> _languageNameList;
        /// <summary>
        /// Display names for the interval spinner. Indexes 0 to 4 stand for ON_EVERY_START, DAILY,
        /// WEEKLY, MONTHLY and NEVER, both in InitPage and in SyncIntervalHasChanged.
        /// </summary>
        List<string> _syncIntervalNameList;

        /// <summary>
        /// Last applied language position. It lets LanguageHasChanged ignore the event from the
        /// initial SetSelection and reselection of the same entry.
        /// </summary>
        int _currentLanguagePos;
        /// <summary>
        /// Last applied interval position, used by SyncIntervalHasChanged in the same way to ignore
        /// repeats.
        /// </summary>
        int _currentSyncIntervalPos;

        // constructor

        public SettingsFragment ()
            : base ()
        {
        }

        // create callbacks

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate (Resource.Layout.Fab_General_Structure_Settings, container, false);

            // Settings must be loaded before InitPage, which reads them for the initial widget
            // states and whose listeners edit them.
            _settings = Core.DataHandler.GetSettings ();
            InitPage (view);

            return view;
        }

        // overriden callbacks

        public override void OnPause ()
        {
            base.OnPause ();

            // Writes back whatever the handlers changed. An exception here is swallowed, so a
            // failed write is not reported.
            try {
                Core.DataHandler.UpdateSettings (_settings);
            } catch (System.Exception) {
                // Ignore!
            }
        }

        // init callbacks

        public void InitPage (View view)
        {

            // page elements
            Spinner sp_language = (Spinner)view.FindViewById (Resource.Id.fab_settings_sp_language);
            Switch sw_autoSyncWlanOnly = (Switch)view.FindViewById (Resource.Id.fab_settings_sw_autoSyncWlanOnly);
            Spinner sp_autoSyncInterval = (Spinner)view.FindViewById (Resource.Id.fab_settings_sp_autoSyncInterval);
            Switch sw_useInternalPdfViewer = (Switch)view.FindViewById (Resource.Id.fab_settings_sw_useInternalPdfViewer);
            Switch sw_showErrorCodes = (Switch)view.FindViewById (Resource.Id.fab_settings_sw_showErrorCodes);

            // init dropdowns
            sp_language.Adapter = new com.synelix.dorrabex.uihandler.SpinnerAdapter (this.Context, CreateLanguageNameList ());
            // Both adapters get the cached name lists, so their order defines the meaning of each
            // spinner position.
            sp_autoSyncInterval.Adapter = new com.synelix.dorrabex.uihandler.SpinnerAdapter (this.Context, CreateSyncIntervalNameList ());

            // init listeners
            sp_language.OnItemSelectedListener = new ConfigurationChangeListener (Resource.Id.fab_settings_sp_language, this);
            // Listeners are attached before the selections and checked states below are set, so
            // those assignments can reach the handlers; the equality guards in the handlers make
            // such calls no-ops.
            sw_autoSyncWlanOnly.SetOnCheckedChangeListener (new ConfigurationChangeListener (Resource.Id.fab_settings_sw_autoSyncWlanOnly, this));
            sp_autoSyncInterval.OnItemSelectedListener = new ConfigurationChangeListener (Resource.Id.fab_settings_sp_autoSyncInterval, this);
            sw_useInternalPdfViewer.SetOnCheckedChangeListener (new ConfigurationChangeListener (Resource.Id.fab_settings_sw_useInternalPdfViewer, this));
            sw_showErrorCodes.SetOnCheckedChangeListener (new ConfigurationChangeListener (Resource.Id.fab_settings_sw_showErrorCodes, this));

            // init selections from config
            string language = _settings.Language;
            // With no stored language, the first two characters of the localized localeLanguage
            // string are taken and stored, so the setting is filled in and saved on pause; a
            // resource value beginning "de" yields "de".
            if (String.IsNullOrWhiteSpace (language)) {
                language = GetString (Resource.String.localeLanguage).Substring (0, 2);
                _settings.Language = language;
            }
            // Only the prefixes "en" and "de" are recognised. Any other code leaves
            // _currentLanguagePos at its prior value, which is 0 (the German entry) on a fresh
            // fragment.
            if (language.StartsWith ("en")) {
                _currentLanguagePos = 1;
            } else if (language.StartsWith ("de")) {
                _currentLanguagePos = 0;
            }
            sp_language.SetSelection (_currentLanguagePos);
            sw_autoSyncWlanOnly.Checked = _settings.DataSetSyncOnlyWlan;
            // Maps the stored enum to a spinner index, the inverse of the switch in
            // SyncIntervalHasChanged. A value outside these five cases keeps the previous
            // position.
            switch (_settings.DataSetSyncInterval) {
                case SyncInterval.ON_EVERY_START:
                    _currentSyncIntervalPos = 0;
                    break;
                case SyncInterval.DAILY:
                    _currentSyncIntervalPos = 1;
                    break;
                case SyncInterval.WEEKLY:
                    _currentSyncIntervalPos = 2;
                    break;
                case SyncInterval.MONTHLY:
                    _currentSyncIntervalPos = 3;
                    break;
                case SyncInterval.NEVER:
                    _currentSyncIntervalPos = 4;
                    break;
            }
            sp_autoSyncInterval.SetSelection (_currentSyncIntervalPos);
            sw_useInternalPdfViewer.Checked = _settings.UseInternalPdfViewer;
            sw_showErrorCodes.Checked = _settings.AdvancedErrorReporting;

            // The internal test section is set up after the regular widgets and depends only on
            // the ShowInternalTestSite setting.
            InitInternalTestSettings (view);
        }

        void InitInternalTestSettings (View view)
        {

            // Only in this branch are the logger switch wired and the share button given a
            // handler; otherwise only the logger section is hidden.
            if (_settings.ShowInternalTestSite) {
                ShowElement (view, Resource.Id.fab_settings_sec_useRuntimeLogger);
                ShowElement (view, Resource.Id.fab_settings_div_logRMessages);
                ShowElement (view, Resource.Id.fab_settings_div_shareLogR);
                Switch sw_useRuntimeLogger = view.FindViewById<Switch> (Resource.Id.fab_settings_sw_useRuntimeLogger);
                Button btn_shareLogR = view.FindViewById<Button> (Resource.Id.fab_settings_div_shareLogR);
                sw_useRuntimeLogger.SetOnCheckedChangeListener (new ConfigurationChangeListener (Resource.Id.fab_settings_sw_useRuntimeLogger, this));
                // Set after the listener, so a value equal to the stored flag makes
                // UseRuntimeLoggerHasChanged return without touching the logger.
                sw_useRuntimeLogger.Checked = _settings.UseRuntimeLogger;
                btn_shareLogR.Click += delegate {

                    // Builds an ACTION_SEND plain-text intent holding the logger's current
                    // messages and hands it to the base class share helpers. Any exception is
                    // ignored, so the button then does nothing.
                    try {
                        Intent sendIntent = new Intent();
                        sendIntent.SetAction (Intent.ActionSend);
                        sendIntent.PutExtra (Intent.ExtraText, SynelixLoggerBase.R.GetCurrentMessages ());
                        sendIntent.SetType ("text/plain");
                        UpdateShareIntent (sendIntent);
                        StartShare ();
                    } catch (System.Exception) {
                        // Ignore
                    }
                };
            } else {
                HideElement (view, Resource.Id.fab_settings_sec_useRuntimeLogger);
            }

        }

        // language name handling

        List<string> CreateLanguageNameList ()
        {

            // Created on first call and reused afterwards, so repeated InitPage calls share one
            // list.
            if (_languageNameList == null) {
                _languageNameList = new List<string> {
                    GetString (Resource.String.language_de),
                    GetString (Resource.String.language_en)
                };
            }

            return _languageNameList;
        }

        // sync interval name handling

        List<string> CreateSyncIntervalNameList ()
        {

            // Created once per fragment instance, like the language list; its order must stay
            // aligned with both interval switches.
            if (_syncIntervalNameList == null) {
                _syncIntervalNameList = new List<string> {
                    GetString (Resource.String.dataSetSyncInterval_onEveryStart),
                    GetString (Resource.String.dataSetSyncInterval_daily),
                    GetString (Resource.String.dataSetSyncInterval_weekly),
                    GetString (Resource.String.dataSetSyncInterval_monthly),
                    GetString (Resource.String.dataSetSyncInterval_never)
                };
            }

            return _syncIntervalNameList;
        }

        internal override string GetTitleForPage (Context c)
        {
            // Page title, taken from the settings navigation button's string.
            return c.GetString (Resource.String.navButtonSettings);
        }

        internal override int GetNavRuleOfPage ()
        {
            // Tells the navigation logic that this page is the settings page.
            return ServtoothCore.NAV_SETTINGS;
        }

        void LanguageHasChanged (int position)
        {

            // Skips the event from the initial SetSelection and reselection of the same entry, so
            // the activity is not recreated needlessly.
            if (position == _currentLanguagePos) {
                return;
            }

            _currentLanguagePos = position;
            // Any position other than 0 stores "en"; for example, position 1 gives "en".
            if (position == 0) {
                _settings.Language = "de";
            } else {
                _settings.Language = "en";
            }

            // Recreation rebuilds the UI with the new language; it also pauses this fragment, and
            // OnPause is where the new value is written back.
            Core.NavigationActivity.Recreate ();
        }

        void SyncWlanHasChanged (bool isChecked)
        {

            // Compares against the stored flag directly, since switches keep no cached position.
            if (isChecked == _settings.DataSetSyncOnlyWlan) {
                return;
            }

            _settings.DataSetSyncOnlyWlan = isChecked;
            // The warning appears only when WLAN-only sync is turned off. The IsAdded check
            // matters because GetString and ParentFragmentManager need the fragment to be
            // attached.
            if (!_settings.DataSetSyncOnlyWlan) {
                if (this.IsAdded) {
                    CommonAlertDialog.Show (ParentFragmentManager, Resource.String.alert_warning, GetString (Resource.String.alert_sync_wlan_off));
                }
            }
        }

        void SyncIntervalHasChanged (int position)
        {

            // The position is recorded before mapping, so it is kept even when the default case
            // leaves the setting unchanged.
            if (position == _currentSyncIntervalPos) {
                return;
            }
            _currentSyncIntervalPos = position;

            // Inverse of the switch in InitPage; for example, position 2 stores WEEKLY.
            switch (position) {
                case 0:
                    _settings.DataSetSyncInterval = SyncInterval.ON_EVERY_START;
                    break;
                case 1:
                    _settings.DataSetSyncInterval = SyncInterval.DAILY;
                    break;
                case 2:
                    _settings.DataSetSyncInterval = SyncInterval.WEEKLY;
                    break;
                case 3:
                    _settings.DataSetSyncInterval = SyncInterval.MONTHLY;
                    break;
                case 4:
                    _settings.DataSetSyncInterval = SyncInterval.NEVER;
                    break;
                default:
                    return;
            }
        }

        void UseInternalPdfViewerHasChanged (bool isChecked)
        {

            // Same guard as the other switch handlers; only the stored flag changes, and it is
            // saved on pause.
            if (isChecked == _settings.UseInternalPdfViewer) {
                return;
            }

            _settings.UseInternalPdfViewer = isChecked;
        }

        void ShowErrorCodesHasChanged (bool isChecked)
        {

            // Only the stored flag changes here; it takes effect wherever AdvancedErrorReporting
            // is read.
            if (isChecked == _settings.AdvancedErrorReporting) {
                return;
            }

            _settings.AdvancedErrorReporting = isChecked;
        }

        void UseRuntimeLoggerHasChanged (bool isChecked)
        {

            if (isChecked == _settings.UseRuntimeLogger) {
                return;
            }

            // Unlike the other handlers, this one acts on the logger at once, activating it and
            // writing a first message, or deactivating it. The flag itself is saved with the other
            // settings on pause.
            if (isChecked) {
                SynelixLoggerBase.R.ActivateLogR (35);
                SynelixLoggerBase.R.LogR (65535u, "LogR activated");
            } else {
                SynelixLoggerBase.R.DeactivateLogR ();
            }
            _settings.UseRuntimeLogger = isChecked;
        }
    }
}
