/*
 * Offers uploading, and saving locally when allowed, as single-choice items, and reports the pick
 * as a Choice through ICallback. _canSaveLocal, set by Show, decides whether the second entry
 * exists. A pick dismisses the dialog first, then calls back if a callback was given. A static
 * IS_SHOWING flag blocks a second copy while one is showing.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using com.synelix.dorrabex.uihandler;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class ChooseUploadOrSaveFragment : DialogFragment, IDialogInterfaceOnClickListener
    {
        public enum Choice
        {
            UPLOAD,
            SAVE
        }

        public interface ICallback
        {
            void HandleChooseUploadOrSaveCallback(Choice choice);
        }


        private static bool IS_SHOWING = false;
        private ICallback _callback;
        private string[] _choices;
        /// <summary>
        /// Fixed when Show is called; the list is not rebuilt if local saving becomes possible
        /// later.
        /// </summary>
        private bool _canSaveLocal;

        public ChooseUploadOrSaveFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(Resource.String.choose_action);

            // Position 0 is always upload. The save entry is added at position 1 only when local
            // saving is allowed.
            if (_canSaveLocal)
            {
                _choices = new string[2];
                _choices[0] = GetString(Resource.String.uploader_to_store);
                _choices[1] = GetString(Resource.String.save_local);
            } else
            {
                _choices = new string[1];
                _choices[0] = GetString(Resource.String.uploader_to_store);
            }
            // -1 leaves nothing preselected, so the first tap counts as the choice.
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

        public void OnClick(IDialogInterface dialog, int which)
        {
            Dismiss();
            if (_callback != null)
            {
                Choice c;
                // Every position other than 0 maps to SAVE. With the one-item list, only position
                // 0 can be tapped, so the result is UPLOAD.
                if (which == 0)
                {
                    c = Choice.UPLOAD;
                }
                else
                {
                    c = Choice.SAVE;
                }

                _callback.HandleChooseUploadOrSaveCallback(c);
            }
        }

        internal static void Show(FragmentManager fragmentManager, ICallback callback, bool canSaveLocal)
        {
            // A call while a copy is up is ignored along with its callback and flag.
            if (IS_SHOWING) { return; }
            ChooseUploadOrSaveFragment fragment = new ChooseUploadOrSaveFragment();
            fragment._callback = callback;
            fragment._canSaveLocal = canSaveLocal;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "ChooseUploadOrSaveFragment");
            }
        }
    }

}
