/*
 * Offers fourteen help documents as single-choice items and passes the picked HelpDocument to the
 * DocumentsFragment given to Show. InitChoice builds the labels from string resources at fixed
 * positions. OnClick maps each position to a HelpDocument with a switch, so both must keep the
 * same order. Any pick dismisses the dialog and reports a document, while cancel closes it without
 * a callback. A static IS_SHOWING flag, shared by all instances, keeps one copy visible.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using DorraBex.enums;
using com.synelix.dorrabex.uihandler;
using com.synelix.dorrabex.fragments.help;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class ChooseServicePlanFragment : DialogFragment, IDialogInterfaceOnClickListener
    {
        private static bool IS_SHOWING = false;
        private DocumentsFragment _callback;
        /// <summary>
        /// Rebuilt on each OnCreateDialog call, so the labels follow the current language
        /// resources.
        /// </summary>
        private string[] _choices;

        public ChooseServicePlanFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            InitChoice();

            builder.SetTitle(GetString(Resource.String.choose_document));
            // -1 leaves no entry checked, so any tap is a real choice and fires OnClick at once.
            builder.SetSingleChoiceItems(new ChoiceDialogArrayAdapter(Context, Resource.Layout.selectable_list_item, _choices), -1, this);

            // Cancel goes through OnCancel, which clears IS_SHOWING; no document is reported.
            builder.SetNegativeButton(Resource.String.cancel, (sender, args) => { Dialog.Cancel(); });

            return builder.Create();
        }

        /// <summary>
        /// The array size of 14 matches cases 0 to 13 in OnClick. Most labels join a group string
        /// and a detail with a space: index 1 is the delimiter string, a space and the pump_one
        /// string. The three float-level entries append the literal digits 1, 2 and 3.
        /// </summary>
        private void InitChoice()
        {
            _choices = new string[14];
            _choices[0] = GetString(Resource.String.menubar_compressor);
            _choices[1] = GetString(Resource.String.delimiter) + " " + GetString(Resource.String.pump_one);
            _choices[2] = GetString(Resource.String.delimiter) + " " + GetString(Resource.String.pump_two);
            _choices[3] = GetString(Resource.String.homag) + " " + GetString(Resource.String.pump_one);
            _choices[4] = GetString(Resource.String.homag) + " " + GetString(Resource.String.pump_two);
            _choices[5] = GetString(Resource.String.menu_float) + " " + GetString(Resource.String.level_low) + " 1";
            _choices[6] = GetString(Resource.String.menu_float) + " " + GetString(Resource.String.level_low) + " 2";
            _choices[7] = GetString(Resource.String.menu_float) + " " + GetString(Resource.String.level_low) + " 3";
            _choices[8] = GetString(Resource.String.general_float_alarm);
            _choices[9] = GetString(Resource.String.menubar_4_20);
            _choices[10] = GetString(Resource.String.relay) + " " + GetString(Resource.String.alarms);
            _choices[11] = GetString(Resource.String.relay) + " " + GetString(Resource.String.pump_one); 
            _choices[12] = GetString(Resource.String.relay) + " " + GetString(Resource.String.pump_two);
            _choices[13] = GetString(Resource.String.menu_refueling);
            
        }
        public void OnClick(IDialogInterface dialog, int which)
        {
            // Dismissed before the callback, so the callback can open another dialog without this
            // one in the way.
            Dismiss();
            HelpDocument doc;
            // The position indexes into the order set in InitChoice. For example, positions 3 and
            // 4 give the engine-protection documents for pump one and pump two.
            switch (which)
            {
                case 0:
                    doc = HelpDocument.COMPRESSOR;
                    break;
                case 1:
                    doc = HelpDocument.CONTROLLER_DELIMITER_PUMP_ONE;
                    break;
                case 2:
                    doc = HelpDocument.CONTROLLER_DELIMITER_PUMP_TWO;
                    break;
                case 3:
                    doc = HelpDocument.ENGINE_PROTECTION_PUMP_ONE;
                    break;
                case 4:
                    doc = HelpDocument.ENGINE_PROTECTION_PUMP_TWO;
                    break;
                case 5:
                    doc = HelpDocument.FLOAT_LEVEL_ONE;
                    break;
                case 6:
                    doc = HelpDocument.FLOAT_LEVEL_TWO;
                    break;
                case 7:
                    doc = HelpDocument.FLOAT_LEVEL_THREE;
                    break;
                case 8:
                    doc = HelpDocument.FLOAT_ALARM;
                    break;
                case 9:
                    doc = HelpDocument.FOUR_TWENTY_MA;
                    break;
                case 10:
                    doc = HelpDocument.RELAY_ALARM;
                    break;
                case 11:
                    doc = HelpDocument.RELAY_PUMP_ONE;
                    break;
                case 12:
                    doc = HelpDocument.RELAY_PUMP_TWO;
                    break;
                case 13:
                    doc = HelpDocument.REMOTE_INPUT;
                    break;
                // Any position outside 0 to 13 yields HelpDocument.NONE, which is still passed to
                // the callback.
                default:
                    doc = HelpDocument.NONE;
                    break;
            }
            // _callback is used without a null check, so Show must receive a DocumentsFragment.
            _callback.ChooseServicePlanFragmentCallBack(doc);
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

        public static void Show(FragmentManager fragmentManager, DocumentsFragment callback)
        {
            // A second call while one copy is up is ignored and its callback is dropped.
            if (IS_SHOWING) { return; }
            ChooseServicePlanFragment fragment = new ChooseServicePlanFragment();
            fragment._callback = callback;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "ChooseServicePlanFragment");
            }
        }
    }

}
