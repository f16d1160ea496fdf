/*
 * Stands in when there is nothing to send: the bluetooth handler installs it on stop, so
 * HasNextCommand is false and StartCommunication and ResetAndRestart find no further command.
 */
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.bluetooth.commandwrapper
{

    internal class DummyCommandWrapper : BluetoothCommandWrapper
    {

        internal DummyCommandWrapper() : base(true)
        {

        }

        internal override bool HasNextCommand()
        {
            return false;
        }

        internal override BluetoothCommand GetNextCommand()
        {
            // Callers are expected to check HasNextCommand first; reaching this always throws
            // NO_COMMAND_PRESENT.
            throw ServtoothException.CreateAndLogR(ServtoothFailure.NO_COMMAND_PRESENT);
        }

        internal override int GetTimeout()
        {
            return 0;
        }

        override public string ToString()
        {
            return "DummyCommandWrapper";
        }
    }
}
