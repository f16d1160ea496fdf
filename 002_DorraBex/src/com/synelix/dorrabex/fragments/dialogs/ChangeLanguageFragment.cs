/*
 * Tells the user that the language was changed, with a single OK button that closes the dialog. No
 * result is passed back to any caller. A static IS_SHOWING flag is raised in Show and lowered on
 * dismiss, cancel or detach. It keeps a second copy from opening while one is visible.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class ChangeLanguageFragment : DialogFragment
    {
        private static bool IS_SHOWING = false;

        public ChangeLanguageFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(Resource.String.language);
            builder.SetMessage(Resource.String.language_changed);
            builder.SetPositiveButton(Resource.String.ok, (sender, args) => { Dialog.Hide(); Dialog.Dismiss(); });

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

        public static void Show(FragmentManager fragmentManager)
        {
            // A call made while a copy is up is dropped, not queued.
            if (IS_SHOWING) { return; }
            ChangeLanguageFragment fragment = new ChangeLanguageFragment();
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                // The fragment manager knows this instance by the tag "changeLanguageFragment",
                // which differs in case from the class name.
                fragment.Show(fragmentManager, "changeLanguageFragment");
            }
        }
    }

}
