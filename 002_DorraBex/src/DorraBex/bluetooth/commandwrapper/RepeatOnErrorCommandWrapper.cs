/*
 * Wraps another command wrapper and resends the last command it handed out when that command
 * fails, up to a maximum number of repeats (three by default). The handler calls GetNextCommand,
 * and on failure calls CommandHasFailed and then reads StopOnFailure and HasNextCommand, so a
 * pending repeat takes priority over the inner wrapper's next command.
 */
using System;

using DorraBex.enums;

namespace DorraBex.bluetooth.commandwrapper
{

    // BluetoothCommandWrapper, that sends commands only once, but repeats it on error
    internal class RepeatOnErrorCommandWrapper : BluetoothCommandWrapper
    {
        private const int DEFAULT_MAX_REPEATS = 3;
        private BluetoothCommandWrapper _commandWrapper;
        private bool _repeatCommand;
        private BluetoothCommand? _lastCommand;
        private readonly int _maxRepeats;
        private int _repeatCount;

        override public bool StopOnFailure
        {
            get
            {
                // While a repeat is pending this reports false, so the handler does not stop
                // communication and the retry can run.
                if (_lastCommand.HasValue && _repeatCommand)
                {
                    return false;
                }
                else
                {
                    return _commandWrapper.StopOnFailure;
                }
            }
        }

        internal RepeatOnErrorCommandWrapper(BluetoothCommand command) : this(command, DEFAULT_MAX_REPEATS)
        {
        }

        internal RepeatOnErrorCommandWrapper(BluetoothCommand command, int maxRepeats) :
                this(new SingleCommandWrapper(command), maxRepeats)
        {
        }

        internal RepeatOnErrorCommandWrapper(BluetoothCommandWrapper commandWrapper) :
                this(commandWrapper, DEFAULT_MAX_REPEATS)
        {

        }

        internal RepeatOnErrorCommandWrapper(BluetoothCommandWrapper commandWrapper,
                int maxRepeats) : base(false)
        {
            _commandWrapper = commandWrapper;
            _maxRepeats = maxRepeats;
            _repeatCount = 0;
            _repeatCommand = false;
        }


        internal override void CommandHasFailed()
        {
            // With the default of 3: the first send leaves the count at 0, and each repeat raises
            // it by one. After the third repeat the count is 3, so a further failure sets no
            // repeat: four sends in all.
            _repeatCommand = _lastCommand.HasValue && _repeatCount < _maxRepeats;
        }

        internal override bool HasNextCommand()
        {
            return (_lastCommand.HasValue && _repeatCommand) || _commandWrapper.HasNextCommand();
        }

        internal override BluetoothCommand GetNextCommand()
        {
            BluetoothCommand nextCommand;
            if (_repeatCommand)
            {
                nextCommand = _lastCommand.Value;
                _repeatCount++;
            }
            else
            {
                nextCommand = _commandWrapper.GetNextCommand();
                // A fresh command from the inner wrapper gets its own full set of repeats.
                _repeatCount = 0;
            }

            // Cleared on every hand-out, so a repeat happens only if CommandHasFailed is called
            // again.
            _repeatCommand = false;
            _lastCommand = nextCommand;
            return nextCommand;
        }

        internal override int GetTimeout()
        {
            // The handler waits this many milliseconds before the next command, so repeats are
            // spaced by at least 100 ms.
            return Math.Max(_commandWrapper.GetTimeout(), 100);
        }

        override public string ToString()
        {
            var innerString = _commandWrapper.ToString();
            return "RepeatOnErrorCommandWrapper [Inner Wrapper: " + innerString + "]";
        }


    }
}
