/*
 * Base page for the incident and event lists on the service screens. _asIncidentList chooses which
 * read command is sent. The list is polled with a repeated command while auto-refresh is on, or
 * read once when it is off. The toolbar toggles auto-refresh and allows manual refresh only when
 * polling is off. Results for the page's own command refresh the list. Failures are counted, and
 * past a limit they switch auto-refresh off with an alert. A multi-select action mode lets the
 * user mark checked rows as acknowledged.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.uihandler;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DorraBex.objects;
using Java.Interop;

using static Android.Widget.AbsListView;
using static AndroidX.AppCompat.Widget.Toolbar;
using static Android.Views.ActionMode;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace com.synelix.dorrabex.fragments.service {
    public abstract  class ServiceListsFragment : ServtoothBtEnabledFragment {

        private List<Incivent> _inciventList;
        /// <summary>
        /// Write-only property. Subclasses set the list before InitView reads it.
        /// </summary>
        public List<Incivent> InciventList {
            set {
                _inciventList = value;
            }
        }

        /// <summary>
        /// Starts true, so the first refresh polls repeatedly.
        /// </summary>
        private bool _autoRefreshActive = true;

        private Toolbar _myToolbar;
        private InciventListAdapter _inciventListAdapter;
        /// <summary>
        /// Counts failures of the page's command since the last auto-refresh toggle. It is not
        /// reset by successful reads.
        /// </summary>
        private int _failureCount;
        private readonly bool _asIncidentList;

        protected ServiceListsFragment(bool asIncidentList)
        {
            _asIncidentList = asIncidentList;
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate (Resource.Layout.fragment_service_list_page,container,false);
            // The list, first refresh and toolbar are only set up when connected. Otherwise
            // OnResume shows the no-connection dialog.
            if (BtService.IsConnected) {
                InitView (view);
                DoRefresh ();
                InitSiteStatusToolbar (view);
            }
            return view;
        }

        public override void OnResume ()
        {
            base.OnResume ();
            if (!BtService.IsConnected)
            {
                ShowNoDataOrConDialog();
            }
        }

        private void InitView (View view)
        {
            // A null or empty list shows the no-data element instead of the list.
            if (_inciventList == null || _inciventList.Count == 0) {
                HideElement (view, Resource.Id.operation_overview_itemlist);
                ShowElement (view, Resource.Id.operation_overview_nodata);
            } else {
                ShowElement (view, Resource.Id.operation_overview_itemlist);
                HideElement (view, Resource.Id.operation_overview_nodata);
                InitItemList (view);
            }
        }

        private void InitItemList (View view)
        {
            ListView list = view.FindViewById<ListView> (Resource.Id.operation_overview_itemlist);
            // The adapter and multi-choice listener are created once. Later calls refill the same
            // adapter, so the ListView keeps its adapter and selection mode.
            if (_inciventListAdapter == null) {
                _inciventListAdapter = new InciventListAdapter (view.Context, Resource.Layout.list_row_incivent_item, _inciventList);
                list.Adapter = _inciventListAdapter;
                list.ChoiceMode = ChoiceMode.MultipleModal;
                list.SetMultiChoiceModeListener(new InciventMultiChoiceListener(this));
            }
            else
            {
                _inciventListAdapter.Clear();
                _inciventListAdapter.AddAll(_inciventList);
                _inciventListAdapter.NotifyDataSetChanged();
            }
        }

        private void AcknowledgeIncivents()
        {
            ListView listView = View.FindViewById<ListView>(Resource.Id.operation_overview_itemlist);
            // Each entry's key is a row position used as an index into _inciventList, and its
            // value is the checked state. For example, checked rows 0 and 2 give entries (0,true)
            // and (2,true), and those two items become acknowledged.
            SparseBooleanArray checkedItems = listView.CheckedItemPositions;
            for (int i = 0; i < checkedItems.Size(); i++)
            {
                _inciventList[checkedItems.KeyAt(i)].Acknowledged = checkedItems.ValueAt(i);
            }
        }

        private void InitSiteStatusToolbar(View view)
        {
            // The menu, title and click handler are set up only once. Every call still updates the
            // icon and the enabled state below.
            if (_myToolbar == null)
            {
                _myToolbar = view.FindViewById<Toolbar>(Resource.Id.service_operation_overview_toolbar);
                _myToolbar.InflateMenu(Resource.Menu.menu_service_toolbar);
                _myToolbar.SetTitle(Resource.String.global_toolbar_title_list);
                _myToolbar.MenuItemClick += (sender, e) =>
                {
                    int id = e.Item.ItemId;
                    if (id == Resource.Id.service_operation_autorefresh)
                    {
                        // Turning auto-refresh on starts polling again, and turning it off stops
                        // the running communication. Either way the failure count starts over.
                        _autoRefreshActive = !_autoRefreshActive;
                        InitSiteStatusToolbar(View);
                        if (_autoRefreshActive)
                        {
                            DoRefresh();
                        }
                        else
                        {
                            BtService.StopCommunication();
                        }
                        _failureCount = 0;
                        e.Handled = true;
                    }
                    else if (id == Resource.Id.service_operation_refresh)
                    {
                        DoRefresh();
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                };
            }
            IMenu menu = _myToolbar.Menu;

            if (menu != null)
            {
                int imageId;
                if (_autoRefreshActive)
                {
                    imageId = Resource.Drawable.ic_sync_black_36dp;
                }
                else
                {
                    imageId = Resource.Drawable.ic_sync_disabled_black_36dp;
                }
                menu.FindItem(Resource.Id.service_operation_autorefresh).SetIcon(imageId);
                // Manual refresh is only enabled while auto-refresh is off.
                menu.FindItem(Resource.Id.service_operation_refresh).SetEnabled(!_autoRefreshActive);
            }
        }

        private void DoRefresh()
        {
            BluetoothCommand command;
            if (_asIncidentList)
            {
                command = BluetoothCommand.READ_INCIDENTS_COMMAND;
            }
            else
            {
                command = BluetoothCommand.READ_EVENTS_COMMAND;
            }
            if (BtService.IsConnected)
            {
                // With auto-refresh on, a repeated command keeps polling. Otherwise the command is
                // sent once.
                StartCommunication(_autoRefreshActive ? new RepeatedCommandWrapper(command, false) : new SingleCommandWrapper(command), true);
            }
        }

        internal override void RefreshView()
        {
            InitView(View);
        }

        #region Implementation of callbacks called by Bluetooth connection

        protected override void OnDataUpdated(BluetoothCommand command)
        {
            // Any successful update marks the page online, but only results for this page's own
            // command refresh the list.
            UpdateOnlineIndicator(View, Resource.Id.view_online_indicator, true);
            if (command == BluetoothCommand.READ_INCIDENTS_COMMAND && _asIncidentList ||
                command == BluetoothCommand.READ_EVENTS_COMMAND && !_asIncidentList)
            {
                RefreshView();
            }
        }

        protected override void OnDataUpdateFailed(ServtoothFailure failure, BluetoothCommand? command)
        {
            UpdateOnlineIndicator(View, Resource.Id.view_online_indicator, false);
            if ((command.Equals(BluetoothCommand.READ_INCIDENTS_COMMAND) && _asIncidentList) || (command.Equals(BluetoothCommand.READ_EVENTS_COMMAND) && !_asIncidentList))
            {
                // With auto-refresh on, failures are only counted while the count is 0 to 3. The
                // fifth failure finds the count at 4, turns polling off, updates the toolbar icon
                // and shows the alert. With auto-refresh off, every failure alerts at once.
                if (!_autoRefreshActive || _failureCount >= 4)
                {
                    _autoRefreshActive = false;
                    Activity.RunOnUiThread(() => {
                        InitSiteStatusToolbar(View);
                    });
                    string message = GetString(Resource.String.site_status_communication_problem);
                    if (IsAdded)
                    {
                        CommonAlertDialog.Show(ParentFragmentManager, Resource.String.global_warning, message, failure);
                    }
                }
                else
                {
                    _failureCount++;
                }
            }
        }
        #endregion

        #region Multi choice handling for incidentLists

        protected override bool ShouldDismissProgressDialog(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            // The progress dialog is kept after every result.
            return false;
        }

        /// <summary>
        /// Counts the checked rows for the action mode title and sends the acknowledge action back
        /// to the fragment.
        /// </summary>
        private class InciventMultiChoiceListener : Java.Lang.Object, IMultiChoiceModeListener
        {

            readonly ServiceListsFragment _callback;

            private int _selectCount;

            public InciventMultiChoiceListener(ServiceListsFragment callback)
            {
                _callback = callback;
            }

            public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool isChecked)
            {
                if (isChecked)
                {
                    _selectCount++;
                }
                else
                {
                    _selectCount--;
                }
                // The title shows the selection count, for example "3" after three rows are
                // checked.
                mode.Title = "" + _selectCount;
            }

            public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                mode.MenuInflater.Inflate(Resource.Menu.menu_service_incidents_multi_context, menu);
                return true;
            }

            public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                // Returns false because the menu is not changed here.
                return false;
            }

            public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
            {
                int id = item.ItemId;
                if (id == Resource.Id.service_incident_acknowledge)
                {
                    // Acknowledging reads the checked positions before Finish ends the action
                    // mode.
                    _callback.AcknowledgeIncivents();
                    mode.Finish();
                }
                else if (id == Resource.Id.service_incident_cancel)
                {
                    mode.Finish();
                }
                return false;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
                // The count is reset when the mode ends, so the next selection starts from zero.
                _selectCount = 0;
            }
        }

        #endregion
    }
}
