/*
 * Hands out a fixed list of Bluetooth commands in order from a queue, and can repeat the last one
 * forever. The queue is filled once in the constructor. GetNextCommand dequeues until one command
 * is left; with repeatLast set, that last one is only peeked, so it stays. GetTimeout reads the
 * current count, so its answer depends on how many commands have already been taken.
 */
using System.Collections.Generic;
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.bluetooth.commandwrapper
{
    class QueuedCommandWrapper : BluetoothCommandWrapper
    {
        private Queue<BluetoothCommand> _commandQueue;
        private readonly bool _repeatLast;

        internal QueuedCommandWrapper(bool repeatLast, bool stopOnFailure, params BluetoothCommand[] commands) : base(stopOnFailure)
        {
            InitQueue(commands);
            _repeatLast = repeatLast;
        }

        private void InitQueue(BluetoothCommand[] commands)
        {
            // Null or empty input yields an empty queue, so the field is never null after
            // construction.
            if (commands == null || commands.Length <= 0)
            {
                _commandQueue = new Queue<BluetoothCommand>();
            }
            else
            {
                _commandQueue = new Queue<BluetoothCommand>(commands);
            }
        }

        internal override bool HasNextCommand()
        {
            return _repeatLast || (_commandQueue?.Count > 0);
        }

        internal override BluetoothCommand GetNextCommand()
        {
            // Example: A, B, C with repeatLast set give A, then B, then C on every later call.
            if (_commandQueue.Count == 1 && _repeatLast)
            {
                return _commandQueue.Peek();
            }

            if (_commandQueue.Count > 0)
            {
                return _commandQueue.Dequeue();
            }

            throw ServtoothException.CreateAndLogR(ServtoothFailure.NO_COMMAND_PRESENT);
        }

        internal override int GetTimeout()
        {
            if (_commandQueue.Count == 1 && _repeatLast)
            {
                return REPEATED_COMMAND_PAUSE;
            }
            else
            {
                return SEQUENTIAL_COMMAND_PAUSE;
            }
        }

        public override string ToString()
        {
            return "RepeatededCommandWrapper [commands (" + string.Join(',', _commandQueue) + "), repeatLast: " + _repeatLast + "]";
        }
    }
}
