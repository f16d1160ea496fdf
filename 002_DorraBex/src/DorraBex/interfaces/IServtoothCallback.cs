namespace DorraBex.interfaces
{
    /// <summary>
    /// A single method with no arguments and no result, so callers are only signalled.
    /// </summary>
    internal interface IServtoothCallback
    {
        // the once needed method in a callback
        void Callback ( );
    } // EoI IServtoothCallback
} // EoN DorraBex.interfaces
