using DorraBex.enums;

namespace DorraBex.bluetooth
{
    /**
     * this subject is the only part of DorraBexCore that is accessed by
     * a view via subject / observer pattern
     */
    interface IHOMAppBluetoothSubject
    {

        void Notify ( BluetoothCommand decodedCommand );

        /// <summary>
        /// failure may be null and is then reported as UNKNOWN by the shown implementation;
        /// decodedCommand may be null.
        /// </summary>
        void NotifyWithFailure ( ServtoothFailure?   failure
                               , BluetoothCommand? decodedCommand
                               );
    } // EoI IHOMAppBluetoothSubject
} // EoN DorraBex.bluetooth
