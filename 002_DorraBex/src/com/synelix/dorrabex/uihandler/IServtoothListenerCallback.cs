namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// a combination of IServtoothCallback and IServtoothStringCallback
    /// </summary>
    public interface IServtoothListenerCallback
    {
        /// <summary>
        /// elementId identifies the changed element, so one listener can serve several of them.
        /// </summary>
        void SpinnerValueHasChanged ( int elementId, int position );
        void SwitchValueHasChanged  ( int elementId, bool      isChecked );
        void TextFieldHasChanged    ( int elementId, string      newValue );
    } // EoI IServtoothListenerCallback
} // EoN com.synelix.dorrabex.uihandler
