using System;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Java.Lang;
using com.synelix.dorrabex.fragments.dialogs;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using DorraBex;
using com.synelix.dorrabex.uihandler;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using com.synelix.dorrabex.core.helper;

namespace com.synelix.dorrabex.core
{
    /// <summary>
    /// Base class for the app's fragments. It keeps at most one progress dialog at a time: creating
    /// a new one first dismisses the old one. A dialog is only created while the fragment is added,
    /// otherwise the field stays null. Showing the dialog and changing its message are posted
    /// through Activity.RunOnUiThread, so Activity must not be null when they are called.
    /// Dismissing runs on the calling thread. All command bar methods forward to
    /// Core.NavigationActivity. Subclasses must supply the navigation rule and the page title.
    /// </summary>
    public abstract class ServtoothFragment : AndroidX.Fragment.App.Fragment
    {
        #region Variables

        /// <summary>
        /// Core of servtooth
        /// </summary>
        private ServtoothCore _core;

        /// <summary>
        /// The progress dialog
        /// </summary>
        private ServtoothProgressDialog _progressDialog;

        /// <summary>
        /// update last focus
        /// </summary>
        private View _lastFocus;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the core.
        /// </summary>
        /// <value>
        /// The core.
        /// </value>
        internal ServtoothCore Core
        {
            // The core is fetched lazily, so helpers that use Core also work before OnCreate has
            // assigned the field. Later calls reuse the cached instance.
            get
            {
                // If core is null
                if (this._core == null)
                {
                    // Get core instance
                    this._core = ServtoothCore.GetInstance();
                }
                // The same instance is returned on every call once the field is set. OnCreate
                // overwrites it with a fresh GetInstance result.
                return this._core;
            }
        }

        /// <summary>
        /// update last focused element of the activity
        /// </summary>
        public View LastFocus
        {
            // Write-only. The value is read only by HideKeyboard, which uses the window token of
            // this view to close the soft keyboard. ResetFocus also stores the EditText it takes
            // focus from. HideKeyboard does nothing while this is null and swallows any exception
            // it hits.
            set { _lastFocus = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Raises the create event.
        /// </summary>
        /// <param name="savedInstanceState">The saved instance state.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            // Do default created
            base.OnCreate(savedInstanceState);

            // Get core instance
            this._core = ServtoothCore.GetInstance();
        }

        /// <summary>
        /// Call by system if fragment is resumed.
        /// </summary>
        public override void OnResume()
        {
            // Do default resume
            base.OnResume();
        }

        /// <summary>
        /// Raises the attach event.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void OnAttach(Context context)
        {
            // Do default attach
            base.OnAttach(context);
        }

        /// <summary>
        /// Raises the detach event.
        /// </summary>
        public override void OnDetach()
        {
            // Do default on detach
            base.OnDetach();
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// On options selected.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>Flag that method was computed</returns>
        public virtual bool OnOptionsItemSelected(int itemId)
        {
            // Method was not computed
            return false;
        }

        #endregion

        #region Progress dialogs

        /// <summary>Creates a progress dialog.</summary>
        /// <param name="resourceId">The resource identifier.</param>
        /// <returns>Progress dialog</returns>
        internal ServtoothProgressDialog CreateProgressDialog(int resourceId)
        {
            // call create progress dialog(with null listener)
            return CreateProgressDialog(resourceId, null);
        }

        /// <summary>Creates a progress dialog.</summary>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="onCancelListener">Call back for close of dialog</param>
        /// <returns>Progress dialog</returns>
        internal ServtoothProgressDialog CreateProgressDialog(int resourceId, Action onCancelListener)
        {
            // if progress dialog not null
            if (this._progressDialog != null)
            {
                // Dismiss dialog
                this._progressDialog.Dismiss();

                // Empty progress dialog
                this._progressDialog = null;
            }

            // Get message for progress dialog
            var message = this.GetText(resourceId);

            // have listener
            var withListener = onCancelListener != null;

            // is fragment attached
            if (this.IsAdded)
            {
                // Create new progress dialog
                this._progressDialog = ServtoothProgressDialog.Create(this.ParentFragmentManager, message, withListener, false, onCancelListener);
            }

            // Return created progress dialog
            return this._progressDialog;
        }

        /// <summary>
        /// Shows the progress dialog.
        /// </summary>
        internal void ShowProgressDialog()
        {
            // Show progress dialog with default message
            this.ShowProgressDialog(Resource.String.loading);
        }

        /// <summary>
        /// Shows the progress dialog.
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        internal void ShowProgressDialog(int resourceId)
        {
            // Run on ui thread of activity
            this.Activity.RunOnUiThread(() =>
            {
                // if no progress dialog was created
                if (this._progressDialog == null)
                {
                    // Create new progress dialog
                    CreateProgressDialog(resourceId);

                    // if progress dialig != null and is attached to activity
                    if ((this._progressDialog != null) && this.IsAdded)
                    {
                        // Show progress dialog and let activity manage state
                        this._progressDialog.Show(this.ParentFragmentManager);
                    }
                }
                else
                {
                    // Change message
                    this.ChangeMessageOfProgressDialogInner(resourceId);
                }
            });
        }

        /// <summary>Dismisses the progress dialog.</summary>
        internal void DismissProgressDialog()
        {
            // if progress dialog was created
            if (this._progressDialog != null)
            {
                // Dismiss progress dialog
                this._progressDialog.Dismiss();

                // Empty progress dialog
                this._progressDialog = null;
            }
        }

        /// <summary>
        /// Changes the message of progress dialog.
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        internal void ChangeMessageOfProgressDialog(int resourceId)
        {
            // if progress dialog was created
            if (_progressDialog != null)
            {
                // Run on ui thread of activity
                this.Activity.RunOnUiThread(() =>
                {
                    // Change message of progress dialog
                    this.ChangeMessageOfProgressDialogInner(resourceId);
                });
            }
        }

        /// <summary>
        /// Changes the message of progress dialog inner.
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        private void ChangeMessageOfProgressDialogInner(int resourceId)
        {
            // If progress dialog exist and is allready attached to activity
            if ((this._progressDialog != null) && this.IsAdded)
            {
                // Update message of progress dialog
                this._progressDialog.UpdateMessage(this.GetString(resourceId));
            }
        }

        #endregion

        #region Ui helpers

        /// <summary>
        /// Removes the focus from element
        /// </summary>
        internal void InitFocusWorkAround(View view, int tableId)
        {
            // declare table element
            var table = view.FindViewById<ViewGroup>(tableId);

            // build event for click in background of table
            table.Click += (sender, e) =>
            {
                // Reset focus
                this.ResetFocus();
            };

            // Build event for change focus from edittext to table
            table.FocusChange += (sender, e) =>
            {
                // If the table is in focus
                if (e.HasFocus)
                {
                    // Hide keyboard
                    this.HideKeyboard();
                }
            };
        }

        /// <summary>
        /// Inits the row backgrounds.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="tableID">The table identifier.</param>
        internal void InitRowBackgrounds(View view, int tableID)
        {
            // Fetch table
            var table = view.FindViewById<ViewGroup>(tableID);

            // Get child count
            var childCount = table.ChildCount;

            // Declare a current type with 0 (even)
            var type = 0;
            // Rows are colored in alternating pairs from the two-entry color array, so the array
            // must hold at least two colors. A row with exactly one child is treated as a header
            // row: it is not colored and restarts the pattern, so the next visible row gets
            // colors[0]. This happens even when that header row is hidden. Hidden multi-child rows
            // are skipped without advancing the counter, so visible rows still alternate. Children
            // that are neither TableRow nor LinearLayout are ignored. Example: header, A visible,
            // B gone, C visible, header, D visible gives A colors[0], C colors[1], D colors[0].
            var colors = Core.GetBackgroundColorArray(this.Context);

            // Run trough all childs
            for (var i = 0; i < childCount; i++)
            {
                // Get child
                var child = table.GetChildAt(i);

                // If child is table row or linear layout
                if (child is TableRow || child is LinearLayout)
                {
                    // Determind if has one child because first row has different background
                    if (((ViewGroup)child).ChildCount == 1)
                    {
                        // Set next child to even
                        type = 0;
                    }
                    // If visible -> first inital row can never be visible
                    else if (child.Visibility == ViewStates.Visible)
                    {
                        // Set background
                        child.SetBackgroundColor(new Color(colors[type % 2]));

                        // Next type
                        type++;
                    }
                }
            }
        }

        /// <summary>
        /// Inits the spinner.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="update">if set to <c>true</c> [update].</param>
        internal Spinner InitSpinner(View view, int elementId, List<string> items, IServtoothListenerCallback callback, bool update)
        {
            // call init spinner with add and update as equal
            return this.InitSpinner(view, elementId, items, callback, update, update);
        }

        /// <summary>
        /// Inits the spinner.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="updateItems">if set to <c>true</c> [update items].</param>
        /// <param name="updateListener">if set to <c>true</c> [update listener].</param>
        /// <returns></returns>
        internal Spinner InitSpinner(View view, int elementId, List<string> items, IServtoothListenerCallback callback, bool updateItems, bool updateListener)
        {
            // call init spinner with default resource id
            return this.InitSpinner(view, elementId, items, callback, updateItems, updateListener, Resource.Layout.app_spinner_item);
        }

        /// <summary>
        /// Inits the spinner.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="update">if set to <c>true</c> [update].</param>
        internal Spinner InitInlineSpinner(View view, int elementId, List<string> items, IServtoothListenerCallback callback, bool update)
        {
            // call init spinner with add and update as equal
            return this.InitInlineSpinner(view, elementId, items, callback, update, update);
        }

        /// <summary>
        /// Inits the spinner.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="updateItems">if set to <c>true</c> [update items].</param>
        /// <param name="updateListener">if set to <c>true</c> [update listener].</param>
        /// <returns></returns>
        internal Spinner InitInlineSpinner(View view, int elementId, List<string> items, IServtoothListenerCallback callback, bool updateItems, bool updateListener)
        {
            // call init spinner with inline spinner
            return this.InitSpinner(view, elementId, items, callback, updateItems, updateListener, Resource.Layout.app_inline_spinner_item);
        }

        /// <summary>
        /// Inits the spinner.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="updateItems">if set to <c>true</c> [update items].</param>
        /// <param name="updateListener">if set to <c>true</c> [update listener].</param>
        /// <param name="resource">The resource.</param>
        /// <returns></returns>
        private Spinner InitSpinner(View view, int elementId, List<string> items, IServtoothListenerCallback callback, bool updateItems, bool updateListener, int resource)
        {
            // Select spinner
            var spinner = (Spinner)view.FindViewById(elementId);

            // if update item elements
            if (updateItems)
            {
                // Set items
                spinner.Adapter = new SpinnerAdapter(this.Context, resource, items);
            }

            // if update of listener
            if (updateListener)
            {
                // Build special listener
                spinner.OnItemSelectedListener = new ServtoothListener(elementId, callback);
            }
            // With updateItems false, the existing adapter and its items are kept. With
            // updateListener false, the existing selection listener is kept. With both false, the
            // spinner is only looked up and returned. The element id must name a Spinner inside
            // the given view. The layout used for the items decides between the normal and the
            // inline look.
            return spinner;
        }

        /// <summary>
        /// Inits the edit text.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="updateListener">if set to <c>true</c> [update listener].</param>
        /// <returns></returns>
        internal EditText InitEditText(View view, int elementId, int value, IServtoothListenerCallback callback, bool updateListener)
        {
            // call init edit text with value as string
            return this.InitEditText(view, elementId, value + "", callback, updateListener);
        }

        /// <summary>
        /// Inits the edit text.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="updateListener">if set to <c>true</c> [update listener].</param>
        /// <returns></returns>
        internal EditText InitEditText(View view, int elementId, string value, IServtoothListenerCallback callback, bool updateListener)
        {
            // Select edittext
            var editText = (EditText)view.FindViewById(elementId);

            // Set text
            editText.Text = value;

            // if update of listener
            if (updateListener)
            {
                // Build special listener
                editText.OnFocusChangeListener = new ServtoothListener(elementId, callback);
            }

            // The text is written on every call, whether or not the listener is replaced. The
            // listener installed here reacts to focus changes, not to this assignment. The element
            // id must name an EditText inside the given view. The int overload turns the number
            // into plain text first, e.g. 42 becomes "42".
            return editText;
        }

        /// <summary>
        /// Inits the switch.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <param name="callback">The callback.</param>
        /// <param name="updateListener">if set to <c>true</c> [update listener].</param>
        /// <returns></returns>
        internal Switch InitSwitch(View view, int elementId, bool value, IServtoothListenerCallback callback, bool updateListener)
        {
            // Select switch
            var toggle = (Switch)view.FindViewById(elementId);

            // Set checked state
            toggle.Checked = value;

            // if update of listener
            if (updateListener)
            {
                // Build special listener
                toggle.SetOnCheckedChangeListener(new ServtoothListener(elementId, callback));
            }

            // Checked is assigned before any listener is replaced, so the initial value never
            // reaches a listener attached in this call. When updateListener is false, a listener
            // attached earlier stays in place and is told about the change if the state actually
            // flips. The element id must name a Switch inside the given view.
            return toggle;
        }

        /// <summary>
        /// Sets the value for field yes no.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        internal void SetValueForFieldYesNo(View view, int resourceId, bool value)
        {
            // If value = true
            if (value)
            {
                // Update value with yes
                this.SetValueForField(view, resourceId, this.GetString(Resource.String.yes));
            }
            else
            {
                // Update value with no
                this.SetValueForField(view, resourceId, this.GetString(Resource.String.no));
            }
        }

        /// <summary>
        /// Sets the value for field on off.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        internal void SetValueForFieldOnOff(View view, int resourceId, bool value)
        {
            // If value = true
            if (value)
            {
                // Update value with on
                this.SetValueForField(view, resourceId, this.GetString(Resource.String.word_ON));
            }
            else
            {
                // Update value with off
                this.SetValueForField(view, resourceId, this.GetString(Resource.String.word_OFF));
            }
        }

        /// <summary>
        /// Sets the value for field.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">The value.</param>
        internal void SetValueForField(View view, int resourceId, long value)
        {
            // Call set value for field with set off value
            this.SetValueForField(view, resourceId, value, false, null);
        }

        /// <summary>
        /// Sets the value for field.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="unitId">The unit identifier.</param>
        internal void SetValueForField(View view, int resourceId, long value, int? unitId)
        {
            // Call set value for field with unit stuff
            this.SetValueForField(view, resourceId, value, false, unitId);
        }

        /// <summary>Sets the value for field.</summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="zeroIsOff">indicates of 0 shows  off</param>
        /// <param name="unitId">The unit identifier.</param>
        internal void SetValueForField(View view, int resourceId, long value, bool zeroIsOff, int? unitId)
        {
            // call set value for field with number as string
            this.SetValueForField(view, resourceId, value, zeroIsOff, unitId, false);
        }

        /// <summary>
        /// Sets the value for field.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="unitId">The unit identifier.</param>
        /// <param name="numberAsDecString">indicates of number should be formatted with 2 decimals</param>
        internal void SetValueForField(View view, int resourceId, long value, int? unitId, bool numberAsDecString)
        {
            // call set value for field with number as string
            this.SetValueForField(view, resourceId, value, false, unitId, numberAsDecString);
        }

        /// <summary>Sets the value for field.</summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="zeroIsOff">indicates of 0 shows  off</param>
        /// <param name="unitId">The unit identifier.</param>
        /// <param name="numberAsDecString">indicates of number should be formatted with 2 decimals</param>
        internal void SetValueForField(View view, int resourceId, long value, bool zeroIsOff, int? unitId, bool numberAsDecString)
        {
            // declare number helper
            var numberHelper = new NumberHelper();

            //Build value pattern
            string valuePattern = GetString(Resource.String.value_pattern);

            // Declare off string
            string offString;

            // Check off stuff if value == 0
            if (zeroIsOff && value == 0)
            {
                // Get "off" text and add brackets
                offString = "(" + GetString(Resource.String.HandOffAutoOff) + ")";
                // The brackets are added before lowercasing, which leaves them unchanged. Only the
                // resource text ends up in lower case, e.g. "Off" becomes "(off)". This branch is
                // taken only when zeroIsOff is set and value is exactly 0. Negative values never
                // produce the off text.
                offString = offString.ToLower();
            }
            else
            {
                // An empty string makes the ##off## placeholder vanish. Any whitespace this leaves
                // at either end of the pattern is removed by the Trim before the text is set.
                offString = "";
            }

            // Declare unit
            string unit;

            // Check of unit is filled
            if (unitId != null)
            {
                // Try to load unit from resource
                unit = this.GetString((int)unitId);
            }
            else
            {
                // Without a unit id the ##unit## placeholder is removed. A unit id that is present
                // must be a valid string resource, because GetString is called with it directly.
                unit = "";
            }

            // Fill variables in documentation
            valuePattern = valuePattern.Replace("##off##", offString);

            // check if the number should be as a decimal string
            if (numberAsDecString)
            {
                // The language_code resource is passed to the helper, so the decimal text follows
                // the language resources the app currently resolves rather than a fixed format.
                // Per the parameter description, the value is formatted with 2 decimals.
                valuePattern = valuePattern.Replace("##value##", numberHelper.ConvertLongToDecimalString(value, GetString(Resource.String.language_code)));
            }
            else
            {
                // Plain integer text without grouping separators, e.g. 1500 becomes "1500" and -3
                // becomes "-3". String.Replace swaps every occurrence of the placeholder. A
                // pattern without the placeholder is left as it is.
                valuePattern = valuePattern.Replace("##value##", value + "");
            }

            // Fill unit
            valuePattern = valuePattern.Replace("##unit##", unit);

            // Call set value for field with value as string
            this.SetValueForField(view, resourceId, valuePattern.Trim());
        }

        /// <summary>
        /// Sets the value for field.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="value">The value.</param>
        internal void SetValueForField(View view, int resourceId, string value)
        {
            // If value == null
            if (value == null)
            {
                // A null value is shown as an empty field.
                value = "";
            }

            // Declare text view
            var textView = (TextView)view.FindViewById(resourceId);

            // Set text value
            textView.Text = value;
        }

        /// <summary>
        /// Hides the element.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        internal void HideElement(View view, int resourceId)
        {
            // Toogle element visibility 
            this.ToggleElementVisibility(view, resourceId, false);
        }

        /// <summary>
        /// Shows the element.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        internal void ShowElement(View view, int resourceId)
        {
            // Toogle element visibility 
            this.ToggleElementVisibility(view, resourceId, true);
        }

        /// <summary>
        /// Toggles the element visibility.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="visible">if set to TRUE [visible].</param>
        internal void ToggleElementVisibility(View view, int resourceId, bool visible)
        {
            // Declare visiblity 
            ViewStates visibility;

            // If we should show element
            if (visible)
            {
                // Visilbe
                visibility = ViewStates.Visible;
            }
            else
            {
                // Gone
                visibility = ViewStates.Gone;
            }

            // Select element
            var element = view.FindViewById(resourceId);

            // if element exist
            if (element != null)
            {
                // Set element visibility
                element.Visibility = visibility;
            }

        }

        #endregion

        #region Commandbar actions

        /// <summary>
        /// Toggles the visibility of actions.
        /// </summary>
        internal void ToggleVisibilityOfActions()
        {
            // Toogle visibility of the actions in navigation activity
            this.Core.NavigationActivity.ToogleVisibilityOfActions();
        }

        /// <summary>
        /// Hides all actions.
        /// </summary>
        internal void HideAllActions()
        {
            // Hide the actions in navigation activity
            this.Core.NavigationActivity.HideAllActions();
        }

        /// <summary>
        /// Shows the edit action.
        /// </summary>
        internal void ShowEditAction()
        {
            // Show the edit action
            this.Core.NavigationActivity.ShowEditAction();
        }

        /// <summary>
        /// Shows the pause action.
        /// </summary>
        internal void ShowPauseAction()
        {
            // Show the pause action
            this.Core.NavigationActivity.ShowPauseAction();
        }

        /// <summary>
        /// Shows the resume action.
        /// </summary>
        internal void ShowResumeAction()
        {
            // Show the resume action
            this.Core.NavigationActivity.ShowResumeAction();
        }

        /// <summary>
        /// Shows the open PDF externally action.
        /// </summary>
        internal void ShowOpenPdfExternally()
        {
            // Show the open PDF externally
            this.Core.NavigationActivity.ShowOpenPdfExternally();
        }

        /// <summary>
        /// Hides the edit action.
        /// </summary>
        internal void HideEditAction()
        {
            // Hide the edit action
            this.Core.NavigationActivity.HideEditAction();
        }

        /// <summary>
        /// Hides the pause action.
        /// </summary>
        internal void HidePauseAction()
        {
            // Hide the pause action
            this.Core.NavigationActivity.HidePauseAction();
        }

        /// <summary>
        /// Hides the resume action.
        /// </summary>
        internal void HideResumeAction()
        {
            // Hide the resume action
            this.Core.NavigationActivity.HideResumeAction();
        }

        /// <summary>
        /// Starts the share.
        /// </summary>
        internal void StartShare()
        {
            // Start the share
            this.Core.NavigationActivity.StartShare();
        }

        /// <summary>
        /// Updates the share intent.
        /// </summary>
        /// <param name="shareIntent">The share intent.</param>
        internal void UpdateShareIntent(Intent shareIntent)
        {
            // Update the share intent
            this.Core.NavigationActivity.SetShareIntent(shareIntent);
        }

        /// <summary>
        /// Sets the site data as share intent.
        /// </summary>
        /// <param name="siteData">The siteData.</param>
        internal void SetSiteDataAsShareIntent(SiteData siteData)
        {
            // If site data is null
            if (siteData == null)
            {
                // Do nothing
                return;
            }

            // Declare sharing helper
            var sharingHelper = new SharingHelper();

            // Declare intent
            var intent = new Intent();

            // Set action to send
            intent.SetAction(Intent.ActionSend);

            // Put site data as a string
            intent.PutExtra(Intent.ExtraText, sharingHelper.GetStringForSharing(this.Context, siteData));

            // Set a type
            intent.SetType("text/plain");

            // Use this share intent
            this.UpdateShareIntent(intent);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Resets the focus.
        /// </summary>
        internal void ResetFocus()
        {
            // Select view
            var view = this.View;

            // if view exist
            if (view != null)
            {
                // Get current focus
                var currentFocus = view.FindFocus();

                // if focus exist and focus is not a layout
                if (currentFocus != null && !(currentFocus is GridLayout) && !(currentFocus is ScrollView) && !(currentFocus is TableLayout))
                {
                    // Remember the focused edittext
                    if (currentFocus is EditText)
                    {
                        // update last focus variable
                        this._lastFocus = currentFocus;

                        // Hide keyboard
                        this.HideKeyboard();
                    }

                    // Clear current focus
                    currentFocus.ClearFocus();
                }
            }
        }

        /// <summary>
        /// Hides the keyboard.
        /// </summary>
        internal void HideKeyboard()
        {
            // Try it
            try
            {
                // Load inputmanger from system
                var inputManger = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);

                // if edittext exist
                if (this._lastFocus != null)
                {
                    // Hide keyboard
                    inputManger.HideSoftInputFromWindow(this._lastFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                }
            }
            catch (System.Exception)
            {
                // nothing
            }
        }

        #endregion

        #region abstract methods

        /// <summary>Gets the navigation rule of page.</summary>
        /// <returns>Nav rule of page</returns>
        internal abstract int GetNavRuleOfPage();

        /// <summary>Gets the title for page.</summary>
        /// <param name="c">The c.</param>
        /// <returns>Title for page</returns>
        internal abstract string GetTitleForPage(Context c);

        #endregion

        #region virtual

        /// <summary>Called when [back pressed].</summary>
        internal virtual int OnBackPressed()
        {
            // Default method to handle back present nothing
            return -1;
        }

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        internal virtual void RefreshView()
        {
        }

        /// <summary>
        /// Gets the required actions.
        /// </summary>
        /// <returns></returns>
        internal virtual CommandBarAction[] RequiredActions()
        {
            // return default nothing
            return new CommandBarAction[0];
        }

        #region Dialogs

        /// <summary>Called when [choose share or save and how fragment call back].</summary>
        internal virtual async void ChooseShareOrSaveAndHowFragmentCallBack(int actionId, ChooseShareOrSaveAndHowFragment.Choice choice)
        {
        }

        #endregion

        #endregion
    }
}
