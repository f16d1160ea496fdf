using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using QualeVel;

using DorraBex.core;
using DorraBex.enums;
using DorraBex.objects;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.helper;

namespace DorraBex.bluetooth
{
    // This class handles the bluetooth communication with the bluetooth pump
    // Implements IDisposable and should be disposed in order to clean up used resources 
    public class DorraBexBluetoothHandler : IDisposable
    {
        private static readonly SynelixLogger LOGGER = new(typeof(DorraBexBluetoothHandler));

        private readonly BluetoothCommandHelper _bluetoothCommandHelper = new BluetoothCommandHelper();
        private readonly IHOMAppBluetoothSubject _iDorraBexBluetoothSubject;
        private readonly IHOMAppLECommunicationHandler _iDorraBexLECommunicationHandler;

        private BluetoothCommand? _activeCommand;
        private volatile BluetoothCommandWrapper _commandWrapper = new DummyCommandWrapper();
        private volatile bool _isBusy;
        private volatile bool _isStopped;
        private readonly object _syncLock = new object();

        private CancellationTokenSource? _delayCancellationTokenSource;

        internal IHOMAppBluetoothSubject IHOMAppBluetoothSubject => _iDorraBexBluetoothSubject;

        internal BluetoothCommandWrapper CommandWrapper => _commandWrapper;

        internal bool IsBusy => _isBusy;

        internal bool IsStopped => _isStopped;

        // Creates instance of bluetooth handler
        // @param iDorraBexBluetoothSubject the subject, that should be called, when communication has
        // ended
        // @param iDorraBexLECommunicationHandler the object, that handles the low level communication
        // with the pump
        internal DorraBexBluetoothHandler(
                IHOMAppBluetoothSubject iDorraBexBluetoothSubject,
                IHOMAppLECommunicationHandler iDorraBexLECommunicationHandler)
        {
            _iDorraBexBluetoothSubject = iDorraBexBluetoothSubject;
            _iDorraBexLECommunicationHandler = iDorraBexLECommunicationHandler;
            // Registering here lets the low level handler call back the finished and failed
            // methods on this instance.
            _iDorraBexLECommunicationHandler.RegisterBluetoothHandler(this);
        }

        // Tells DorraBexBluetoothHandler, that it should assume the next communication to be done to
        // pump using given command wrapper
        // @param commandWrapper the next commandwrapper to be used in communication
        internal void SetNext(BluetoothCommandWrapper commandWrapper)
        {
            // Replacing the wrapper also clears a previous stop. If a command is still running,
            // StartCommunication returns and the new wrapper is used once that command completes.
            lock (_syncLock)
            {
                this._commandWrapper = commandWrapper;
                this._isStopped = false;
            }
            StartCommunication();
        }

        // Tells DorraBexBluetoothHandler to stop communication, i.e. disables communication as of
        // the next time, that StartCommunication is called
        internal void StopCommunication()
        {
            // A command already sent is not cancelled; only the pending delayed restart is.
            if (_isStopped)
            {
                return;
            }
            lock (_syncLock)
            {
                // The dummy wrapper is also the starting value, so nothing is sent until SetNext
                // gives a real one.
                _commandWrapper = new DummyCommandWrapper();
                _isStopped = true;
                if (_delayCancellationTokenSource != null)
                {
                    _delayCancellationTokenSource.Cancel();
                }
            }
        }


        private void StartCommunication()
        {
            lock (_syncLock)
            {
                LOGGER.LogVar("commandWrapper", _commandWrapper?.ToString());
                LOGGER.LogVar("isBusy", IsBusy);

                if (_isStopped || _isBusy)
                {
                    return;
                }

                if (_commandWrapper != null && _commandWrapper.HasNextCommand())
                {
                    _activeCommand = _commandWrapper.GetNextCommand();
                }
                else
                {
                    return;
                }

                // Busy is set inside the lock so only one command is in flight; the send itself
                // runs outside the lock.
                _isBusy = true;
            }
            try
            {
                LOGGER.Log("Starting communication for command " + _activeCommand.ToString());
                _iDorraBexLECommunicationHandler.SendCommand(_activeCommand.Value);
            }
            catch (Exception e)
            {
                // A send that throws is handled like a failed command, which also clears busy so
                // later commands are not blocked.
                ServtoothFailure notNullfailure;
                if (e is ServtoothException)
                {
                    notNullfailure = ((ServtoothException)e).Failure;
                }
                else
                {
                    notNullfailure = ServtoothFailure.INTERNAL;
                }
                CommunicationHasFailed(notNullfailure);
                LOGGER.Log(e);
            }
        }

        // internal helper method to reset the boolean isBusy and restart communication
        // again if necessary
        private void ResetAndRestart()
        {
            // Returns when not busy, so a second completion callback for the same command cannot
            // schedule another restart.
            if (!_isBusy)
            {
                return;
            }

            // Clearing the active command here means anything that compares against it, such as
            // the read validation, must run before this call.
            _activeCommand = null;
            _isBusy = false;

            // time delay
            int delay;


            lock (_syncLock)
            {
                if (_commandWrapper != null && _commandWrapper.HasNextCommand() )
                {
                    // The wrapper's timeout is the pause in milliseconds before its next command
                    // is sent.
                    delay = _commandWrapper.GetTimeout();
                }
                else
                {
                    return;
                }

                // Only one delayed restart may be pending, so an earlier one is cancelled and its
                // source disposed before a new one is made.
                if (_delayCancellationTokenSource != null)
                {
                    _delayCancellationTokenSource.Cancel();
                    _delayCancellationTokenSource.Dispose();
                }
                _delayCancellationTokenSource = new CancellationTokenSource();
            }

            // The token is passed to both the delay and the continuation, so a cancel from
            // StopCommunication or a newer restart skips StartCommunication; if it does run, it
            // still checks the stopped flag itself.
            Task.Delay(delay, _delayCancellationTokenSource.Token)
                .ContinueWith(_ => StartCommunication(), _delayCancellationTokenSource.Token);
        }

        // method to be called, if communication failed
        // @param failure description of the failure
        internal void CommunicationHasFailed(ServtoothFailure? failure)
        {
            CommunicationHasFailed(failure, null);
        }

        internal void CommunicationHasFailed(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            // The active command has to be captured here, before ResetAndRestart clears it.
            if (decodedCommand == null)
            {
                decodedCommand = _activeCommand;
            }

            LOGGER.Log($"Command {decodedCommand} has failed.");



            // The wrapper records the failure and, if it asks to stop, stopping happens before the
            // reset, so any restart scheduled after it returns without sending.
            _commandWrapper?.CommandHasFailed();
            if (_commandWrapper?.StopOnFailure ?? false)
            {
                StopCommunication();
            }
            // reset and prepare for next communication
            ResetAndRestart();

            // tell subscribers, that failure occured
            lock (_syncLock)
            {
                LOGGER.LogVar("failure", failure);
                _iDorraBexBluetoothSubject.NotifyWithFailure(failure, decodedCommand);
            }
        }

        // to inform bluetooth pump handler, that write has finished
        internal void WriteHasFinished(BluetoothCommand decodedCommand)
        {
            ResetAndRestart();
            // tell subscribers, that write has finished
            lock (_syncLock)
            {
                LOGGER.Log($"Command {decodedCommand} has finished.");
                _iDorraBexBluetoothSubject.Notify(decodedCommand);
            }
        }

        // to inform bluetooth handler, that read has finished using given received data
        // @param newData the data that was received in the communication for us to decode
        internal void ReadHasFinished(List<byte> newData, BluetoothCommand decodedCommand)
        {
            lock (_syncLock)
            {
                DorraBexCore core = DorraBexCore.GetInstance();

                SiteData? newSiteData = null;
                ServtoothFailure? servFailure = null;

                LOGGER.Log($"Command {decodedCommand} has finished.");
                LOGGER.LogEnumerable("Recieved Data", newData);

                try
                {
                    // try decoding and validating the data
                    newSiteData = ValidateAndDecodeRecievedData(core, newData, decodedCommand);
                }
                catch (Exception e)
                {

                    if (e is ServtoothException)
                    {
                        servFailure = ((ServtoothException)e).Failure;
                    }
                    else
                    {
                        servFailure = ServtoothFailure.INTERNAL;
                    }
                    LOGGER.Log(e);

                    _commandWrapper?.CommandHasFailed();
                    if (_commandWrapper?.StopOnFailure ?? false)
                    {
                        StopCommunication();
                    }
                }

                // reset boolean isBusy and restart communication if needed
                ResetAndRestart();

                if (newSiteData != null)
                {
                    // Current site data is only replaced after a successful decode; the decoder is
                    // given the previous data to build on.
                    core.CurrentSiteData = newSiteData;
                    _iDorraBexBluetoothSubject.Notify(decodedCommand);
                }
                else
                {
                    _iDorraBexBluetoothSubject.NotifyWithFailure(servFailure, decodedCommand);
                }
            }
        }

        // helper method to validate recieved data for read process and
        // decode it into the SiteData object
        private SiteData ValidateAndDecodeRecievedData(DorraBexCore core, List<byte> newData,
                BluetoothCommand decodedCommand)
        {
            // A reply for a command other than the one sent is rejected.
            if (!_bluetoothCommandHelper.AreSameOrEquivalentCommands(decodedCommand, _activeCommand))
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DID_RECIEVE_EXPECTED_COMMAND);
            }


            if (newData == null)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.RECEIVED_INVALID_OR_EMPTY_DATA);
            }

            // decode data, throw a Exception in case of checksum not matching or invalid data length
            return BluetoothDecoder.Decode(newData, decodedCommand, core.CurrentSiteData);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispose)
        {
            // Stopping first cancels any pending delayed restart before its token source is
            // disposed; errors in either step are swallowed so Dispose does not throw.
            try
            {
                StopCommunication();
            }
            catch (Exception)
            {
                // ignore
            }

            try
            {
                _delayCancellationTokenSource.Dispose();
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}
