/*
 * Lists the data sets held by ServtoothCore's data handler as single-choice items and reports the
 * picked one through ICallback. The entry whose name matches the name passed to Show is
 * preselected. The list is read when the dialog is created and kept in _dataSets, so OnClick can
 * map the clicked position back to an object. A static IS_SHOWING flag keeps one copy on screen.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using System.Collections.Generic;
using com.synelix.dorrabex.core;
using DorraBex.objects;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class ChooseDataSetFragment : DialogFragment, IDialogInterfaceOnClickListener
    {

        internal interface ICallback
        {
            void HandleChooseDataSetCallback(DataSet dataSet);
        }


        private static bool IS_SHOWING = false;
        private ICallback _callback;

        private List<DataSet> _dataSets;
        private string _activeDataSetName;

        public ChooseDataSetFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            // Null becomes empty, so the match below needs no null check on this side.
            if (_activeDataSetName == null)
            {
                _activeDataSetName = "";
            }

            _dataSets = ServtoothCore.GetInstance().DataHandler.GetDataSetList();

            // If the handler returns null, no items are set and the dialog opens empty.
            if (_dataSets != null)
            {
                // FindIndex gives -1 when nothing matches, which leaves no item checked, and a
                // data set with a null name never matches. With names "A" and "B" and active name
                // "B", index 1 is preselected.
                int selectedIndex = _dataSets.FindIndex(x => x.DataSetName?.Equals(_activeDataSetName) == true);
                builder.SetSingleChoiceItems(new uihandler.DataSetArrayAdapter(Context, Resource.Layout.selectable_list_item, _dataSets), selectedIndex, this);
            }
            
            return builder.Create();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            IS_SHOWING = false;
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            IS_SHOWING = false;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            IS_SHOWING = false;
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            Dismiss();

            // The dialog is dismissed first in every case; only positions 0 to Count-1 reach the
            // callback.
            if (which.CompareTo(-1) > 0 && _dataSets != null && which.CompareTo(_dataSets.Count) < 0)
            {
                _callback?.HandleChooseDataSetCallback(_dataSets[which]);
            }
        }

        internal static void Show(FragmentManager fragmentManager, ICallback callback, string activeDataSetName)
        {
            if (IS_SHOWING) { return; }
            ChooseDataSetFragment fragment = new ChooseDataSetFragment();
            fragment._callback = callback;
            fragment._activeDataSetName = activeDataSetName;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                // The tag is shared with ChooseUploadOrSaveFragment's dialog.
                fragment.Show(fragmentManager, "ChooseUploadOrSaveFragment");
            }
        }
    }

}
