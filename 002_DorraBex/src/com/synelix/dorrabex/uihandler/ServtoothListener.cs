using System;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Listener forwarding changes of servtooth widgets to a callback
    /// </summary>
	public class ServtoothListener : Java.Lang.Object, IJavaObject, AdapterView.IOnItemSelectedListener, CompoundButton.IOnCheckedChangeListener, View.IOnFocusChangeListener
	{
		private readonly int _elementId;
		/// <summary>
		/// _elementId tells the shared callback which widget fired, so one callback can serve many
		/// widgets.
		/// </summary>
		private IServtoothListenerCallback _callback;

        public ServtoothListener(int elementId, IServtoothListenerCallback callback) {
			_elementId = elementId;
			_callback = callback;
		}

        /// <summary>
        /// Handler for selected item changes in spinners
        /// </summary>
        /// <param name="parent">The parend unsed</param>
        /// <param name="view">The view unused</param>
        /// <param name="position">The new position</param>
        /// <param name="id">The id unused</param>
		public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            _callback.SpinnerValueHasChanged(_elementId, position);
        }

        /// <summary>
        /// Handler for empty spinner selection, does nothing
        /// </summary>
        /// <param name="parent">The parent unused</param>
        public void OnNothingSelected(AdapterView parent)
        {
            // An empty selection is ignored, so the callback only ever receives real positions.
            return;
        }

        /// <summary>
        /// Handles changes of switch widgets
        /// </summary>
        /// <param name="buttonView">The swtich button unused</param>
        /// <param name="isChecked">The new checked value</param>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            _callback.SwitchValueHasChanged(_elementId, isChecked);
        }
        

        /// <summary>
        /// Handler for focus changes of a input field. Reports the text when the focus is lost and
        /// marks the entire text to be selected when the focus is gained to simplify editing
        /// </summary>
        /// <param name="view">The view calling the focus change</param>
        /// <param name="hasFocus">Indicaltes if the item has the fous</param>
        public void OnFocusChange(View view, bool hasFocus)
        {
            // The cast requires this listener to be registered for focus changes on EditText views
            // only; any other view throws InvalidCastException.
            var editText = (EditText)view;
            // Text is reported once, when focus leaves the field, not on every keystroke. Gaining
            // focus selects everything so typing replaces the old value.
            if (!hasFocus)
            {
                var currentText = editText.Text.ToString();
                _callback.TextFieldHasChanged(_elementId, currentText); 
            }
            else
            {
                editText.SelectAll();
            }
        }
	}

}
