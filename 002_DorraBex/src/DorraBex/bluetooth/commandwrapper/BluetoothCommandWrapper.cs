/*
 * Abstract source of Bluetooth commands: subclasses report whether another command exists, return
 * it and give a pause value, while the stop-on-failure flag is set once at construction.
 */
using DorraBex.enums;

namespace DorraBex.bluetooth.commandwrapper
{
    abstract class BluetoothCommandWrapper
    {
        readonly bool _stopOnFailure;
        protected const int SINGLE_COMMAND_PAUSE = 0;
        protected const int SEQUENTIAL_COMMAND_PAUSE = 100;
        protected const int REPEATED_COMMAND_PAUSE = 1000;

        internal BluetoothCommandWrapper(bool stopOnFailure)
        {
            _stopOnFailure = stopOnFailure;
        }

        abstract internal bool HasNextCommand();

        abstract internal BluetoothCommand GetNextCommand();

        abstract internal int GetTimeout();

        /// <summary>
        /// A no-op unless a subclass overrides it.
        /// </summary>
        virtual internal void CommandHasFailed()
        {
        }

        virtual public bool StopOnFailure
        {
            get
            {
                return _stopOnFailure;
            }
        }
    }
}
