// Stand-in for the Android host: Android.App.Dialog and AlertDialog (title, message, buttons, single-choice list, custom view).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _canceled;

        public Dialog(Context context)
        {
            Context = context;
            Decor = new FrameLayout(context);
        }

        public Context Context { get; }
        public bool IsShowing { get; private set; }

        // stand-in: readable state of the window (title, whether back cancels it, its content root)
        public string Title { get; internal set; }
        public bool Cancelable { get; private set; } = true;
        public FrameLayout Decor { get; }
        internal bool Hidden { get; private set; }

        // the owner's (DialogFragment's) cancel and dismiss listeners
        internal Action CancelHook { get; set; }
        internal Action DismissHook { get; set; }

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// This has no effect here. The real dialog records whether a touch outside its window
        /// cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetContentView(View view)
        {
            Decor.RemoveAllViews();
            Decor.AddView(view);
        }

        public View FindViewById(int id) => Decor.FindViewById(id);

        public void Show()
        {
            Hidden = false;
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            _canceled = false;
            Decor.DispatchAttach(true);
            Host.DialogShown(this);
        }

        // still showing, only out of sight
        public void Hide() => Hidden = true;

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            Decor.DispatchAttach(false);
            Host.DialogDismissed(this);
            DismissHook?.Invoke();
        }

        public void Cancel()
        {
            if (!_canceled)
            {
                _canceled = true;
                CancelHook?.Invoke();
            }
            Dismiss();
        }

        // back: a cancelable dialog is canceled
        public virtual void OnBackPressed()
        {
            if (Cancelable)
            {
                Cancel();
            }
        }
    }

    // content: title (android:id/title), message (android:id/message), custom view, list (android:id/list), buttons (android:id/button1..3)
    public partial class AlertDialog : Dialog
    {
        private readonly Button[] _buttons = new Button[3];

        private AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }
        public ListView ListView { get; private set; }

        // stand-in: the custom view set with Builder.SetView, and the buttons shown (neutral, negative, positive, as on screen)
        public View CustomView { get; private set; }
        public IReadOnlyList<Button> Buttons => new[] { _buttons[2], _buttons[1], _buttons[0] }.Where(b => b.Visibility == ViewStates.Visible).ToList();

        public Button GetButton(int whichButton) => whichButton >= -3 && whichButton <= -1 ? _buttons[-1 - whichButton] : null;

        public partial class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly (string Text, EventHandler<DialogClickEventArgs> Handler)[] _buttons = new (string, EventHandler<DialogClickEventArgs>)[3];
            private string _title;
            private string _message;
            private View _view;
            private bool _cancelable = true;
            private IListAdapter _items;
            private int _checkedItem;
            private IDialogInterfaceOnClickListener _itemListener;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(int titleId) => SetTitle(_context.GetString(titleId));

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(int messageId) => SetMessage(_context.GetString(messageId));

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(0, textId, handler);

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(1, textId, handler);

            private Builder SetButton(int index, int textId, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons[index] = (_context.GetString(textId), handler);
                return this;
            }

            public Builder SetSingleChoiceItems(IListAdapter adapter, int checkedItem, IDialogInterfaceOnClickListener listener)
            {
                _items = adapter;
                _checkedItem = checkedItem;
                _itemListener = listener;
                return this;
            }

            public Builder SetView(View view)
            {
                _view = view;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _cancelable = cancelable;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context) { Title = _title, Message = _message, CustomView = _view };
                dialog.SetCancelable(_cancelable);
                var panel = new LinearLayout(_context);
                panel.AddView(new TextView(_context) { Id = 0x01020016, Text = _title, Visibility = _title == null ? ViewStates.Gone : ViewStates.Visible });
                panel.AddView(new TextView(_context) { Id = 0x0102000b, Text = _message, Visibility = _message == null ? ViewStates.Gone : ViewStates.Visible });
                if (_view != null)
                {
                    panel.AddView(_view);
                }
                if (_items != null)
                {
                    var list = new ListView(_context) { Id = 0x0102000a, ChoiceMode = ChoiceMode.Single, Adapter = _items };
                    list.SetItemChecked(_checkedItem, _checkedItem >= 0);
                    IDialogInterfaceOnClickListener listener = _itemListener;
                    list.ItemClick += (sender, e) => listener?.OnClick(dialog, e.Position);
                    dialog.ListView = list;
                    panel.AddView(list);
                }
                var bar = new LinearLayout(_context);
                for (int i = 2; i >= 0; i--)
                {
                    var (text, handler) = _buttons[i];
                    int which = -1 - i;
                    var button = new Button(_context) { Id = 0x01020019 + i, Text = text, Visibility = text == null ? ViewStates.Gone : ViewStates.Visible };
                    button.SetOnClickListener(new ButtonListener(() =>
                    {
                        handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    }));
                    dialog._buttons[i] = button;
                    bar.AddView(button);
                }
                panel.AddView(bar);
                dialog.SetContentView(panel);
                return dialog;
            }
        }

        // a button's own listener: the builder's handler, then the dialog goes; a Click handler the app adds replaces it
        private sealed partial class ButtonListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly Action _action;

            internal ButtonListener(Action action)
            {
                _action = action;
            }

            public void OnClick(View v) => _action();
        }
    }
}
