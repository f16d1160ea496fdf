/*
 * Supplies one Bluetooth command endlessly: there is always a next command, it is the same
 * instance each time, and the pause is always the repeated-command value.
 */
using DorraBex.enums;

namespace DorraBex.bluetooth.commandwrapper
{
    class RepeatedCommandWrapper : BluetoothCommandWrapper
    {
        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        private BluetoothCommand _command;

        internal RepeatedCommandWrapper(BluetoothCommand command, bool stopOnFailure) : base(stopOnFailure)
        {
            _command = command;
        }

        internal override bool HasNextCommand()
        {
            return true;
        }

        internal override BluetoothCommand GetNextCommand()
        {
            return _command;
        }

        internal override int GetTimeout()
        {
            return REPEATED_COMMAND_PAUSE;
        }

        public override string ToString()
        {
            return "RepeatededCommandWrapper [command: " + _command.ToString() + "]";
        }
    }
}
