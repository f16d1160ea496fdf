/*
 * Hands out exactly one command: HasNextCommand is true until GetNextCommand takes the command,
 * after which the wrapper is empty.
 */
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.bluetooth.commandwrapper
{
    // wrapper for single command not needing executeCommand
    internal class SingleCommandWrapper : BluetoothCommandWrapper
    {
        private BluetoothCommand? _command;


        internal SingleCommandWrapper(BluetoothCommand command) : base(true)
        {
            this._command = command;
        }

        internal override bool HasNextCommand() => _command != null;

        internal override BluetoothCommand GetNextCommand()
        {
            if (_command != null)
            {
                BluetoothCommand nextCommand = _command.Value;
                // Clearing the field makes HasNextCommand false, so a second call throws
                // NO_COMMAND_PRESENT and ToString then shows <null>.
                _command = null;
                return nextCommand;
            }
            else
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.NO_COMMAND_PRESENT);
            }
        }

        internal override int GetTimeout()
        {
            return 0;
        }

        override public string ToString()
        {
            return "SingleCommandWrapper [command: " + (_command?.ToString() ?? "<null>") + "]";
        }
    }
}
