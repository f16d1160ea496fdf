/*
 * Collects the old service password and a new one typed twice, checks all three, and hands the new
 * and old passwords to the ServiceFragment given to Show. The change_password_layout view supplies
 * three EditText fields, each with a message TextView. OnResume puts its own click handler on the
 * positive button, so a failed check leaves the dialog open. The dialog closes only when every
 * check passes. A static IS_SHOWING flag keeps one copy at a time.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using Android.Views;
using DorraBex.helper;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.service;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace com.synelix.dorrabex.fragments.dialogs
{
    public class ChangePasswordFragment : DialogFragment
    {
        private static bool IS_SHOWING = false;
        private ServiceFragment _callback;
        /// <summary>
        /// Created in OnCreateDialog, so PerformOkButtonAction needs the dialog to have been built
        /// first.
        /// </summary>
        private StringHelper _stringHelper;

        public ChangePasswordFragment()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            View view = Activity.LayoutInflater.Inflate(Resource.Layout.change_password_layout, null);
            builder.SetView(view);

            builder.SetTitle(Resource.String.change_service_password);
            // This listener is replaced in OnResume. AlertDialog would otherwise close the form
            // after the press, even on invalid input.
            builder.SetPositiveButton(Resource.String.ok, (sender, args) => { PerformOkButtonAction(); });
            // Cancel ends in OnCancel, which clears IS_SHOWING; the ServiceFragment is not called.
            builder.SetNegativeButton(Resource.String.cancel, (sender, args) => { Dialog.Hide(); Dialog.Cancel(); });

            _stringHelper = new StringHelper();

            return builder.Create();
        }

        public override void OnResume()
        {
            base.OnResume();
            // GetButton returns the button only after the dialog is shown, so this runs in
            // OnResume and not in OnCreateDialog. Setting Click on the view replaces AlertDialog's
            // own listener, which dismisses after every press.
            Button okayButton = ((AlertDialog)Dialog).GetButton((int)DialogButtonType.Positive);
            // Removing before adding keeps exactly one handler when OnResume runs again after a
            // pause, so one press runs the checks once.
            okayButton.Click -= OkayButtonClicked;
            okayButton.Click += OkayButtonClicked;
        }

        private void OkayButtonClicked(object sender, System.EventArgs args)
        {
            PerformOkButtonAction();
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
        /// Every field is first reset to black text with its message hidden, then checked. All
        /// three are checked even after an earlier failure, so all errors appear together. Example:
        /// the old password is right, CheckString rejects the new one, and the repeat differs. The
        /// new field then shows the requirement message, the repeat field shows the not-identical
        /// message, and no callback is made.
        /// </summary>
        private void PerformOkButtonAction()
        {
            ServtoothCore core = ServtoothCore.GetInstance();
            bool error = false;
            EditText etOldPassword = (EditText)Dialog.FindViewById(Resource.Id.et_old_password);
            EditText etNewPassword = (EditText)Dialog.FindViewById(Resource.Id.et_new_password);
            EditText etNewPassword2 = (EditText)Dialog.FindViewById(Resource.Id.et_new_password2);

            string oldPassword = etOldPassword.Text;
            string newPassword = etNewPassword.Text;
            string newPassword2 = etNewPassword2.Text;
         
            // clean up form
            CleanUpField(etOldPassword, Resource.Id.tv_message_old);
            CleanUpField(etNewPassword, Resource.Id.tv_message_new);
            CleanUpField(etNewPassword2, Resource.Id.tv_message_new2);

            // Whitespace-only input counts as empty and gets the empty message; CheckPassword is
            // consulted only for non-blank input.
            if (string.IsNullOrWhiteSpace(oldPassword))
            {
                ShowErrorForField(etOldPassword, Resource.Id.tv_message_old, Resource.String.error_password_empty);
                error = true;
            } else if (!core.CheckPassword(oldPassword)) 
            {
                ShowErrorForField(etOldPassword, Resource.Id.tv_message_old, Resource.String.error_old_password_wrong);
                error = true;
            }

            if (string.IsNullOrWhiteSpace(newPassword))
            {
                ShowErrorForField(etNewPassword, Resource.Id.tv_message_new, Resource.String.error_password_empty);
                error = true;
            } else if (!_stringHelper.CheckString(newPassword))
            {
                ShowErrorForField(etNewPassword, Resource.Id.tv_message_new, Resource.String.error_password_does_not_meet_the_requirement);
                error = true;
            }

            if (string.IsNullOrWhiteSpace(newPassword2))
            {
                ShowErrorForField(etNewPassword2, Resource.Id.tv_message_new2, Resource.String.error_password_empty);
                error = true;
            } else if (!newPassword2.Equals(newPassword))
            {
                ShowErrorForField(etNewPassword2, Resource.Id.tv_message_new2, Resource.String.error_new_password_not_identical);
                error = true;
            }
            

            if (!error)
            {
                // The callback takes the new password first and the old one second. The dialog
                // closes only after the callback returns.
                _callback.ChangePasswordCallback(newPassword, oldPassword);
                Dialog.Hide();
                Dialog.Dismiss();
            }
        }

        /// <summary>
        /// If the message view is missing, only the input colours are reset.
        /// </summary>
        private void CleanUpField(EditText input, int errorTextId)
        {
            TextView errorText = (TextView)Dialog.FindViewById(errorTextId);
            input.SetTextColor(Android.Graphics.Color.Black);
            input.SetHintTextColor(Android.Graphics.Color.Black);
            if (errorText != null)
            {
                errorText.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// GetText looks up the string resource through the fragment, so the fragment must still be
        /// attached.
        /// </summary>
        private void ShowErrorForField(EditText input, int errorTextId, int textId)
        {
            TextView errorText = (TextView)Dialog.FindViewById(errorTextId);
            input.SetTextColor(Android.Graphics.Color.Red);
            input.SetHintTextColor(Android.Graphics.Color.Red);
            if (errorText != null)
            {
                errorText.Text = GetText(textId);
                errorText.Visibility = ViewStates.Visible;
            }
        }


        public static void Show(FragmentManager fragmentManager, ServiceFragment callback)
        {
            if (IS_SHOWING) { return; }
            ChangePasswordFragment fragment = new ChangePasswordFragment();
            fragment._callback = callback;
            if (!fragmentManager.IsDestroyed)
            {
                IS_SHOWING = true;
                fragment.Show(fragmentManager, "ChangePasswordFragment");
            }
        }
    }

}
