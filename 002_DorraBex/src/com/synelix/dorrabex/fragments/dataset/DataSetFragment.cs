/*
 * Lists the stored data sets, with online ones first and then by name, and opens a detail page on
 * tap. Long-press selection enters a contextual action mode for sharing or deleting several data
 * sets. A toolbar action downloads and parses data sets. If Core.TempXmlFile is set when the view
 * is created, that file is parsed instead. Both tasks report back through DownloadTaskDone or
 * DownloadTaskFailed into DownloadAndParseDataSetsTaskCallback, which clears TempXmlFile and
 * reloads the list. _selected carries the chosen entries from the action mode to the share dialog
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.helper;
using DorraBex.objects;
using com.synelix.dorrabex.uihandler;
using DorraBex.enums;
using com.synelix.dorrabex.helper.AsyncTask;
using Object = Java.Lang.Object;

namespace com.synelix.dorrabex.fragments.dataset
{
	public class DataSetFragment : ServtoothFragment, AbstractDownloadTask.IDownloadTaskCallback
	{
		/// <summary>
		/// Tracks how many rows are checked and shows that count as the action mode title. It also
		/// forwards menu actions to the owning fragment.
		/// </summary>
		private class DataSetMultiChoiceListener : Object, AbsListView.IMultiChoiceModeListener
		{
			private int _selectCount;
            private readonly DataSetFragment _dataSetFragment;

            internal DataSetMultiChoiceListener(DataSetFragment dataSetFragment)
            {
                _dataSetFragment = dataSetFragment;
            }

			public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
			{
                int id = item.ItemId;
                if (id == Resource.Id.action_share_list)
				{
					// The selection is stored before mode.Finish(), because ending a multi-choice
					// action mode clears the list's checked positions.
					_dataSetFragment._selected = _dataSetFragment.GetSelectedEntries();

                    if (_dataSetFragment.IsAdded)
                        ChooseShareOrSaveAndHowFragment.ShowAsDataSetPageShare(_dataSetFragment.ParentFragmentManager, _dataSetFragment, Resource.Id.action_share_list);

					mode.Finish();
					return true;
				}
				if (id == Resource.Id.action_delete_list)
				{
					// Delete likewise reads the checked positions before the mode is finished.
					_dataSetFragment.DeleteDataSets();
					mode.Finish();
					return true;
				}
				if (id == Resource.Id.action_cancel_list)
				{
					mode.Finish();
					return true;
				}
				return false;
			}

			public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
			{
				// Checking three rows and unchecking one gives a title of "2". The counter is
				// reset to 0 when the mode is destroyed.
				if ( @checked)
					_selectCount++;
				else
					_selectCount--;
				mode.Title = _selectCount.ToString() + "";
			}

			public bool OnCreateActionMode(ActionMode mode, IMenu menu)
			{
				mode.MenuInflater.Inflate(Resource.Menu.dataset_multi_choice, menu);
				return true;
			}

			public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
			{
				// Returning false tells the framework the menu was not changed.
				return false;
			}

			public void OnDestroyActionMode(ActionMode mode)
			{
				_selectCount = 0;
			}
		}

		/// <summary>
		/// Positions in this list match adapter positions, which GoToDataSetDetail and
		/// GetSelectedEntries rely on when indexing it.
		/// </summary>
		private List<DataSet> _dataSetList;
		private List<DataSet> _selected;
        private static readonly QualeVel.SynelixLogger LOGGER = new(typeof(DataSetFragment));

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_dataset_overview, container, false);

			Init(view);

			var file = Core.TempXmlFile;
			// The parse task runs with its own progress dialog. Its result arrives through the
			// download callbacks below.
			if (file != null)
				new ParseDataSetsTask(this, file, true, CreateProgressDialog(Resource.String.dataset_saving_progress)).Execute();

			return view;
		}

		private void Init(View view)
		{
			_dataSetList = Core.DataHandler.GetDataSetOverviewList();
			// A null result is replaced by an empty list so the adapter always gets a list.
			if (_dataSetList == null)
			{
				_dataSetList = new List<DataSet>();
			}
			else
			{
				// Sorting descending on the boolean puts online data sets first. For example,
				// local A, online B and online A end up as online A, online B, local A.
				_dataSetList = _dataSetList.OrderByDescending(ds => ds.OnlineDataSet).ThenBy(ds => ds.DataSetName).ToList();
			}

			var listView = view.FindViewById(Resource.Id.dataset_overview_listview) as ListView;
			listView.Adapter = new DataSetArrayAdapter(Context, Resource.Layout.listview_datasets, _dataSetList);
			// Init runs again after downloads and deletes on the same list view. Removing the
			// handler first keeps it from being attached twice.
			listView.ItemClick -= DataSetClicked;
			listView.ItemClick += DataSetClicked;
			listView.ChoiceMode = ChoiceMode.MultipleModal;
			listView.SetMultiChoiceModeListener(new DataSetMultiChoiceListener(this));
		}

		private void DataSetClicked(object sender, AdapterView.ItemClickEventArgs args)
		{
			GoToDataSetDetail(args.Position);
		}

		private void GoToDataSetDetail(int position)
		{
			Core.DataSetViewActiveId = _dataSetList[position].Id;
			Core.NavigateTo(ServtoothCore.NAV_DATA_SET_DETAIL);
		}

		#region Overrides: ServtoothFragment

		public override bool OnOptionsItemSelected(int itemId)
		{
			if (itemId == Resource.Id.action_download_data_sets)
			{
				// The result arrives through the IDownloadTaskCallback methods below, not here.
				new DownloadAndParseDataSetsTask(this, "https://datasets.vendor.example/app2.0/appData.xml", Context, CreateProgressDialog(Resource.String.dataset_saving_progress)).Execute();
				return true;
			}
            
            return base.OnOptionsItemSelected(itemId);
		}

		internal override string GetTitleForPage(Context c)
		{
			return c.GetString(Resource.String.drawer_datasets);
		}

		internal override int GetNavRuleOfPage()
		{
			return ServtoothCore.NAV_DATA_SET;
		}

		internal override CommandBarAction[] RequiredActions()
		{
			return new[] { CommandBarAction.DownloadDataSets };
		}

		public void DownloadTaskDone(int downloadTaskId)
		{
			// The task id is ignored. Success and failure both go to one callback, where null
			// means success.
			DownloadAndParseDataSetsTaskCallback(null);
		}

		public void DownloadTaskFailed(int downloadTaskId, ServtoothFailure failure)
		{
			DownloadAndParseDataSetsTaskCallback(failure);
		}

		internal void DownloadAndParseDataSetsTaskCallback(ServtoothFailure? failure)
		{
			// Success
			if (failure == null)
			{
				if (IsAdded)
					CommonAlertDialog.Show(ParentFragmentManager, Resource.String.success_dialog_success_title, GetString(Resource.String.dataset_done));

				// Reloads the list so newly parsed data sets appear.
				Init(View);

				// TempXmlFile is cleared on both paths, so a later view creation does not parse
				// the same file again.
				Core.TempXmlFile = null ;
				return;
			}
			
			// Failure
			Core.TempXmlFile = null;
			// All three connection failures share one message, and any unlisted failure falls back
			// to the generic parse error.
			var failureTextId = failure switch
			{
				ServtoothFailure.DOWNLOAD_CANCELED => Resource.String.dataset_download_connection_error,
				ServtoothFailure.DOWNLOAD_CONNECTION_FAILED => Resource.String.dataset_download_connection_error,
				ServtoothFailure.DOWNLOAD_NO_CONNECTION => Resource.String.dataset_download_connection_error,
				ServtoothFailure.DOWNLOAD_FILE_NOT_FOUND => Resource.String.dataset_download_error,
				ServtoothFailure.DOWNLOAD_NO_WLAN => Resource.String.dataset_parse_error_wlan,
				ServtoothFailure.DOWNLOAD_XML_INVALID => Resource.String.dataset_parse_error,
				_ => Resource.String.dataset_parse_error
			};

            if (IsAdded)
				CommonAlertDialog.Show(ParentFragmentManager, Resource.String.dataset_download_error_title, GetString(failureTextId), failure);
        }

		private List<DataSet> GetSelectedEntries()
		{
			var listView = View.FindViewById(Resource.Id.dataset_overview_listview) as ListView;
			var selected = new List<DataSet>();

			SparseBooleanArray checkedItemPositions = listView.CheckedItemPositions;
			// CheckedItemPositions can keep entries whose value is false after rows are unchecked,
			// so only true values are collected.
			for (int k = 0; k < checkedItemPositions.Size(); k++)
			{
				if (checkedItemPositions.ValueAt(k))
					selected.Add(_dataSetList[checkedItemPositions.KeyAt(k)]);
			}

			return selected;
		}

		private void DeleteDataSets()
		{
			var selected = GetSelectedEntries();
			// if one of the selected is a preloaded cannot delete
			foreach (var dataset in selected)
			{
				if (dataset.OnlineDataSet)
				{
					if (IsAdded)
						CommonAlertDialog.Show(ParentFragmentManager, Resource.String.alert_dialog_error_title, GetString(Resource.String.dataset_detail_onlineDataSet));
					return;
				}
			}

			try
			{
				// On failure the error is logged and shown, and the list is still reloaded below.
				Core.DataHandler.RemoveDataSet(selected);
			}
			catch (ServtoothException e)
			{
				LOGGER.Log(e);
				if (IsAdded)
					CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.deleteError), e.Failure);
			}

			Init(View);
		}

		internal override async void ChooseShareOrSaveAndHowFragmentCallBack(int actionId, ChooseShareOrSaveAndHowFragment.Choice choice)
		{
			if (actionId == Resource.Id.action_share_list)
			{
				// The list holds overview entries, so the complete data sets are loaded before
				// being written to XML.
				_selected = Core.DataHandler.LoadCompleteDataSets(_selected);
				var sendFile = await Core.GetAsXMLFile(_selected, Context);
				if (sendFile != null)
				{
					var uri = FileProvider.GetUriForFile(Context, "com.synelix.dorrabex.fileprovider", sendFile);
					var shareIntent = new Intent();
					shareIntent.SetAction(Intent.ActionSend);

					shareIntent.PutExtra(Intent.ExtraStream, uri);

					if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_TO_NORNEMEX)
					{
						shareIntent.SetType("message/rfc822");
						shareIntent.PutExtra(Intent.ExtraEmail, new[] {"datasets@vendor.example"});
						shareIntent.PutExtra(Intent.ExtraSubject, "DorraBex data set request");
					}
                    else if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_FREE)
					{
						shareIntent.SetType("text/plain");
                    }
                    
					UpdateShareIntent(shareIntent);
					StartShare();

					// _selected is cleared only when a file was produced. After a null file it
					// keeps the previous selection.
					_selected = null;
				}
			}
		}

		#endregion
	}
}
