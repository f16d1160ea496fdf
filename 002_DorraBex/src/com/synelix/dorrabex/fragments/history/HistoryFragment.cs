/*
 * Lists saved historic records and lets the user open one or act on several at once. InitView
 * loads an overview list from the data handler and binds it to the list view, or shows an empty
 * state instead. A tap loads the full record by Id into Core.CurrentHistoricData and navigates to
 * the detail page; a long press enters a multi-choice action mode whose menu shares the checked
 * records as plain text or deletes them. Both batch actions find the checked rows through
 * GetSelectedEntries, which maps list positions back into the cached _historicDataList, so that
 * list must stay in step with the adapter.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.core.objects.orm;
using com.synelix.dorrabex.uihandler;
using DorraBex.objects;
using System;
using System.Collections.Generic;
using System.Text;

namespace com.synelix.dorrabex.fragments.history
{
    public class HistoryFragment : ServtoothFragment
    {
        /// <summary>
        /// Overview entries in list order; row positions reported by the list view index into this
        /// list.
        /// </summary>
        private List<HistoricData> _historicDataList;

        public HistoryFragment() // default constructor for android runtime
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.page_history_view, container, false);

            InitView(view);

            return view;
        }

        public void InitView(View view)
        {
            // Called again after deletes, so each call reloads the list and builds a new adapter
            // and new listeners.
            _historicDataList = Core.DataHandler.GetHistoricDataOverviewList();

            ListView historyListView = (ListView)view.FindViewById(Resource.Id.history_list_view);

            // Null and empty are treated alike: the list view is hidden and the empty-state view
            // is shown.
            if (_historicDataList == null || _historicDataList.Count == 0)
            {
                HideElement(view, Resource.Id.history_list_view);
                ShowElement(view, Resource.Id.empty_state);
            }
            else
            {
                HideElement(view, Resource.Id.empty_state);

                historyListView.Adapter = new HistoryArrayAdapter(this.Context, Resource.Layout.view_history_row, _historicDataList);
                historyListView.OnItemClickListener = new ListViewClickListener(_historicDataList);
                // MultipleModal starts the contextual action mode on a long press and lets further
                // taps toggle rows while it is open.
                historyListView.ChoiceMode = ChoiceMode.MultipleModal;
                historyListView.SetMultiChoiceModeListener(new HistoryMultiChoiceListener(this));
            }
        }

        #region overridden methods

        /// <summary xml:lang="en">
        /// Fills the action bar title with name of the page.
        /// </summary>
        /// <param name="c">the context of the view</param>
        /// <returns xml:lang="en">title as string</returns>
        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.page_history_title);
        }

        /// <summary xml:lang="en">
        /// Returns flag for the navigation map, which defines which view should be active when user presses the back button.
        /// </summary>
        /// <returns xml:lang="en">flag</returns>
        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_HISTORY;
        }

        #endregion overridden methods

        /// <summary xml:lang="en">
        /// Retrieves a list of all selected list items 
        /// in the history fragment.
        /// </summary>
        /// <returns xml:lang="en">a list of the selected list items</returns>
        private List<HistoricData> GetSelectedEntries()
        {
            // Reads the fragment's current root view, so this only works while the view exists.
            ListView listView = (ListView)View.FindViewById(Resource.Id.history_list_view);

            List<HistoricData> selectedEntries = new List<HistoricData>();
            // Keys are row positions and values their checked state; a row that was checked and
            // then unchecked can remain in the array with false, which is why each value is
            // tested. Example: keys {0,2,5} with values {true,false,true} yield the entries at
            // positions 0 and 5.
            SparseBooleanArray selectedItems = listView.CheckedItemPositions;

            for (int i = 0; i < selectedItems.Size(); i++)
            {
                if (selectedItems.ValueAt(i))
                    selectedEntries.Add(_historicDataList[selectedItems.KeyAt(i)]);
            }

            return selectedEntries;
        }

        /// <summary xml:lang="en">
        /// Retrieves a list of all selected list items 
        /// and forwards its values to a share intent.
        /// </summary>
        public void ShareHistoricData()
        {
            List<HistoricData> selectedEntries = GetSelectedEntries();
            SharingHelper sharingHelper = new SharingHelper();

            if (selectedEntries == null)
            {
                return;
            }

            // Formatting uses the complete objects returned here, not the overview entries.
            selectedEntries = Core.DataHandler.LoadCompleteHistoricDataObjects(selectedEntries);

            // Text layout: two leading newlines, then for each record its name, the formatted
            // body, a dashed separator and three newlines. With records A and B the text reads
            // blank, blank, name A, body A, dashes, blanks, name B, body B, dashes, blanks.
            StringBuilder shareStringBuilder = new StringBuilder();
            shareStringBuilder.Append("\n");
            shareStringBuilder.Append("\n");

            foreach (HistoricData historicData in selectedEntries)
            {
                shareStringBuilder.Append(historicData.Name);
                shareStringBuilder.Append("\n");
                shareStringBuilder.Append(sharingHelper.GetStringForSharing(this.Context, historicData, true));
                shareStringBuilder.Append("------------------------------");
                shareStringBuilder.Append("\n");
                shareStringBuilder.Append("\n");
                shareStringBuilder.Append("\n");
            }

            Intent shareIntent = new Intent();
            shareIntent.SetAction(Intent.ActionSend);
            shareIntent.PutExtra(Intent.ExtraText, shareStringBuilder.ToString());
            shareIntent.SetType("text/plain");

            // Wrapped in a chooser so the user picks the target app each time.
            StartActivity(Intent.CreateChooser(shareIntent, GetString(Resource.String.share)));
        }

        /// <summary xml:lang="en">
        /// Retrieves a list of all selected list items 
        /// in the history fragment, removes them from the 
        /// database and refreshes the list view.
        /// </summary>
        public void DeleteHistoricData()
        {
            List<HistoricData> selectedEntries = GetSelectedEntries();
            DataHandler dataHandler = Core.DataHandler;

            try
            {
                dataHandler.RemoveHistoricData(selectedEntries);
            }
            catch (Exception exception)
            {
                // An exception that is not a ServtoothException reaches the dialog with a null
                // failure; the dialog is skipped when the fragment is detached, while the list is
                // still reloaded afterwards.
                if (IsAdded)
                {
                    dialogs.CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.deleteError), (exception as ServtoothException)?.Failure);
                }
            }

            // Update
            InitView(this.View);
        }

        #region ListViewClickListener class

        /// <summary>
        /// Nested without a reference to the fragment, so it reaches the core through
        /// ServtoothCore.GetInstance. It keeps the list it was built with; InitView builds a new
        /// listener whenever the list is reloaded.
        /// </summary>
        private class ListViewClickListener : Java.Lang.Object, AdapterView.IOnItemClickListener
        {
            private readonly List<HistoricData> _historicDataList;

            public ListViewClickListener(List<HistoricData> historicDataList)
            {
                this._historicDataList = historicDataList;
            }

            public void OnItemClick(AdapterView parent, View view, int position, long id)
            {
                if (_historicDataList != null)
                {
                    ServtoothCore core = ServtoothCore.GetInstance();

                    // The overview entry only supplies the Id; the full record is fetched again
                    // before it becomes current for the detail page.
                    HistoricData historicData = core.DataHandler.GetHistoricData(_historicDataList[position].Id);

                    core.CurrentHistoricData = historicData;
                    core.NavigateTo(ServtoothCore.NAV_HISTORY_DETAIL);
                }
            }
        }

        #endregion ListViewClickListener class

        #region HistoryActionBar class

        /// <summary>
        /// Drives the contextual action bar during multi-selection and forwards share and delete to
        /// the fragment passed in as callback.
        /// </summary>
        private class HistoryMultiChoiceListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener, ActionMode.ICallback
        {
            /// <summary>
            /// Counts checked rows for the action-mode title; it depends on one change event per
            /// toggle and is reset when the mode ends.
            /// </summary>
            private int _selectCount;

            private HistoryFragment _callback;

            public HistoryMultiChoiceListener(HistoryFragment callback)
            {
                this._callback = callback;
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

                // Example: checking three rows and then unchecking one shows "2".
                mode.Title = _selectCount + "";
            }

            public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                mode.MenuInflater.Inflate(Resource.Menu.view_action_mode_history_list, menu);

                // action mode menu should be created
                return true;
            }

            /// <summary>
            /// False tells the system the menu was not changed.
            /// </summary>
            public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                // action mode menu was updated
                // return true if the menu has been updated, false otherwise
                return false;
            }

            public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
            {
                int itemId = item.ItemId;

                if (itemId == Resource.Id.share)
                {
                    this._callback.ShareHistoricData();

                    // Finishing the mode clears the checks and leads to OnDestroyActionMode
                    // resetting the count.
                    mode.Finish();
                    return true;
                }
                else if (itemId == Resource.Id.delete)
                {
                    this._callback.DeleteHistoricData();

                    mode.Finish();
                    return true;
                }
                else if (itemId == Resource.Id.select_all)
                {
                    mode.Finish();
                    return true;
                }

                // Unknown items are left unhandled.
                return false;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
                // called when the user exits action mode
                this._selectCount = 0;
            }
        }

        #endregion HistoryActionBar class
    }
}
