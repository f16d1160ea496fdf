using System;
using com.synelix.dorrabex.uihandler;
using DorraBex.bluetooth;
using DorraBex.enums;

namespace com.synelix.dorrabex.core.bluetooth.internals
{
    /**
     * this subject is the only part of DorraBexCore that is accessed by
     * a view via subject / observer pattern
     */
    [Obsolete]
    class ServtoothBluetoothSubject : IHOMAppBluetoothSubject
    {
        /// <summary>
        /// Weak, so the subject does not keep a closed fragment alive; at most one observer is
        /// held.
        /// </summary>
        private WeakReference _observer;

        /// <summary>
        /// A new observer replaces the previous one; null is ignored and leaves the old one
        /// registered.
        /// </summary>
        internal void Register ( ServtoothBtEnabledFragment newObserver )
        {
            if(newObserver != null)
            {
                _observer = new WeakReference(newObserver);
            }
        } // EoM Register

        internal void Unregister ( ServtoothBtEnabledFragment observer )
        {
            // if there is someone registered, remove him.
            if( _observer != null && _observer.IsAlive)
            {
                var fragmentObserverRef = _observer.Target as ServtoothBtEnabledFragment;
                if (observer == fragmentObserverRef)
                {
                    _observer = null;
                }
            }
            else
            {
                _observer = null; // be sure to remove the possible remaining WeakReference object
            }
        } // EoM Unregister

        public void Notify(BluetoothCommand decodedCommand)
        {
            // Does nothing when no live observer is registered.
            ServtoothBtEnabledFragment observer = GetObserverFragmentRef();
            observer?.LeCommunicationSucceeded(decodedCommand);
        } // EoM Notify

        public void NotifyWithFailure(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            ServtoothBtEnabledFragment observer = GetObserverFragmentRef();
            if (observer != null)
            {
                // A null failure becomes UNKNOWN, so the observer always gets a value.
                if (failure == null)
                {
                    failure = ServtoothFailure.UNKNOWN;
                }
                observer.LeCommunicationFailed((ServtoothFailure) failure, decodedCommand);
            }
        } // EoM NotifyWithFailure

        private ServtoothBtEnabledFragment GetObserverFragmentRef()
        {
            return HasObserver() ? _observer.Target as ServtoothBtEnabledFragment : null;
        } // EoM GetObserverFragmentRef

        private bool HasObserver() => _observer != null && _observer.IsAlive;
    } // EoC ServtoothBluetoothSubject
} // EoN com.synelix.dorrabex.core.bluetooth.internals
