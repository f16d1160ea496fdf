/*
 * Lets the user pick one of the Choice values for the menu action that opened the dialog, then
 * reports it to the ServtoothFragment. Each of the three public Show methods fixes a private Mode.
 * That Mode decides which labels InitChoice builds, and OnClick uses the same Mode to turn the
 * clicked position back into a Choice. The menu action id given to Show picks the title and is
 * passed back unchanged with the Choice. A static IS_SHOWING flag keeps one copy open.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class ChooseShareOrSaveAndHowFragment : DialogFragment, IDialogInterfaceOnClickListener
    {
        /// <summary>
        /// These are the values sent to the callback; which ones appear depends on Mode.
        /// </summary>
        public enum Choice
        {
            DS_FREE,
            DS_TO_NORNEMEX,
            SITE_STATUS,
        }

        /// <summary>
        /// SHARE_FROM_STATUS offers all three choices, SAVE_FROM_STATUS offers the free data set
        /// and the site status, and SHARE_FROM_DS offers the two data-set choices.
        /// </summary>
        private enum Mode
        {
            SAVE_FROM_STATUS,
            SHARE_FROM_STATUS,
            SHARE_FROM_DS,
        }

        private static bool IS_SHOWING = false;
        private ServtoothFragment _callback;
        /// <summary>
        /// Menu item id that opened the dialog; it is returned unchanged to the callback.
        /// </summary>
        private int _actionId;
        private Mode _mode;
        private string[] _choices;

        public ChooseShareOrSaveAndHowFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            // Only action_share gets the share title; any other id gets the generic action title.
            if (_actionId == Resource.Id.action_share)
            {
                builder.SetTitle(Resource.String.choose_share);
            } else
            {
                builder.SetTitle(Resource.String.choose_action);
            }

            InitChoice();
            builder.SetSingleChoiceItems(new ChoiceDialogArrayAdapter(Context, Resource.Layout.selectable_list_item, _choices), -1, this);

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

        /// <summary>
        /// Each Mode value fills _choices in exactly one branch. The label order here must match
        /// the position mapping in OnClick.
        /// </summary>
        private void InitChoice()
        {
            if (_mode == Mode.SHARE_FROM_STATUS)
            {
                _choices = new string[3];
                _choices[0] = GetString(Resource.String.share_data_set_free);
                _choices[1] = GetString(Resource.String.share_data_set_for_nornemex);
                _choices[2] = GetString(Resource.String.share_as_sitestatus);
            }

            if (_mode == Mode.SAVE_FROM_STATUS)
            {
                _choices = new string[2];
                _choices[0] = GetString(Resource.String.share_data_set_free);
                _choices[1] = GetString(Resource.String.share_as_sitestatus);
            }

            if (_mode == Mode.SHARE_FROM_DS)
            {
                _choices = new string[2];
                _choices[0] = GetString(Resource.String.share_data_set_free);
                _choices[1] = GetString(Resource.String.share_data_set_for_nornemex);
            }
        }
        public void OnClick(IDialogInterface dialog, int which)
        {
            Dismiss();
            if (_callback != null)
            {
                // Position 0 is always the free data set. Position 1 means site status only in
                // save mode, where site status is the second label; in both share modes it is the
                // second data-set choice. Position 2 exists only in SHARE_FROM_STATUS. Example: in
                // SAVE_FROM_STATUS, tapping 1 gives SITE_STATUS. Any other position leaves c null,
                // and no callback is made.
                Choice? c = null;
                if (which == 0)
                {
                    c = Choice.DS_FREE;
                } else if (which == 1 && _mode == Mode.SAVE_FROM_STATUS)
                {
                    c = Choice.SITE_STATUS;
                } else if (which == 1)
                {
                    c = Choice.DS_TO_NORNEMEX;
                } else if (which == 2)
                {
                    c = Choice.SITE_STATUS;
                }

                if (c.HasValue)
                {
                    _callback.ChooseShareOrSaveAndHowFragmentCallBack(_actionId, c.Value);
                }
            }
        }


        /// <summary>
        /// Private, so callers choose a Mode only through the three wrappers below.
        /// </summary>
        private static void Show(FragmentManager fragmentManager, ServtoothFragment callback, int actionId, Mode mode)
        {
            if (IS_SHOWING) { return; }
            ChooseShareOrSaveAndHowFragment fragment = new ChooseShareOrSaveAndHowFragment();
            fragment._callback = callback;
            fragment._actionId = actionId;
            fragment._mode = mode;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "ChooseShareOrSaveAndHowFragment");
            }
        }

        public static void ShowAsShareStatusOrDataSet(FragmentManager fragmentManager, ServtoothFragment callback, int actionId)
        {
            Show(fragmentManager, callback, actionId, Mode.SHARE_FROM_STATUS);
        }

        public static void ShowAsSaveStatusOrDataSet(FragmentManager fragmentManager, ServtoothFragment callback, int actionId)
        {
            Show(fragmentManager, callback, actionId, Mode.SAVE_FROM_STATUS);
        }

        public static void ShowAsDataSetPageShare(FragmentManager fragmentManager, ServtoothFragment callback, int actionId)
        {
            Show(fragmentManager, callback, actionId, Mode.SHARE_FROM_DS);
        }
    }

}
