/*
 * holds one snapshot of readings for two units: current, temperature, start count, on-time and
 * hand-off-auto mode for each, plus level, float flags, maintenance, battery voltage, LED flags
 * and optional incident and event lists. Every property is a plain get/set over its field. Clone
 * builds a new instance, copies each scalar through the setters, and rebuilds each non-null list
 * from cloned Incivent items. SiteData.Clone and HistoricData.Create rely on it, so they get lists
 * and records that can change without touching the source.
 */
using DorraBex.enums;
using System.Collections.Generic;

namespace DorraBex.objects
{
    public class RealTimeData : ServtoothObject
    {
        /// <summary>
        /// readings are kept as raw integers, with no scaling or range checks here.
        /// </summary>
        private int _currentValueOne;

        private int _currentValueTwo;

        private int _temperatureOne;

        private int _temperatureTwo;

        private int _level;

        private bool _floatOneActive;

        private bool _floatTwoActive;

        private bool _floatThreeActive;

        private bool _floatAlarmActive;

        /// <summary>
        /// start counts are long, while the on-times below are int.
        /// </summary>
        private long _startCountOne;

        private long _startCountTwo;

        private int _onTimeOne;

        private int _onTimeTwo;

        private int _maintenance;

        /// <summary>
        /// both modes start at AUTO explicitly, so a new instance reports AUTO until someone sets
        /// it.
        /// </summary>
        private HandOffAuto _handOffAutoOne = HandOffAuto.AUTO;

        private HandOffAuto _handOffAutoTwo = HandOffAuto.AUTO;

        private int _batteryVoltage;

        private bool _ledOperational;

        private bool _ledBluetooth;

        private bool _ledAlarm;

        private bool _ledMalfunctioningOne;

        private bool _ledHandOffOne;

        private bool _ledRunningOne;

        private bool _ledMalfunctioningTwo;

        private bool _ledHandOffTwo;

        private bool _ledRunningTwo;

        private bool _ledDryRunningProtection;

        private bool _ledRemoteLock;

        private bool _ledLeackageMonitoringOne;

        private bool _ledLeackageMonitoringTwo;

        /// <summary>
        /// both lists are null until assigned. Clone keeps that difference: null stays null, and an
        /// empty list becomes a new empty list.
        /// </summary>
        private List<Incivent>? _incidentList;

        private List<Incivent>? _eventList;

        /// <summary>
        /// the properties are internal, so only this assembly reads or writes them, while the
        /// class, its constructor and Clone are public.
        /// </summary>
        internal int CurrentValueOne { get => _currentValueOne; set => _currentValueOne = value; }

        internal int CurrentValueTwo { get => _currentValueTwo; set => _currentValueTwo = value; }

        internal int TemperatureOne { get => _temperatureOne; set => _temperatureOne = value; }

        internal int TemperatureTwo { get => _temperatureTwo; set => _temperatureTwo = value; }

        internal int Level { get => _level; set => _level = value; }

        internal bool FloatOneActive { get => _floatOneActive; set => _floatOneActive = value; }

        internal bool FloatTwoActive { get => _floatTwoActive; set => _floatTwoActive = value; }

        internal bool FloatThreeActive { get => _floatThreeActive; set => _floatThreeActive = value; }

        internal bool FloatAlarmActive { get => _floatAlarmActive; set => _floatAlarmActive = value; }

        internal long StartCountOne { get => _startCountOne; set => _startCountOne = value; }

        internal long StartCountTwo { get => _startCountTwo; set => _startCountTwo = value; }

        internal int OnTimeOne { get => _onTimeOne; set => _onTimeOne = value; }

        internal int OnTimeTwo { get => _onTimeTwo; set => _onTimeTwo = value; }

        internal int Maintenance { get => _maintenance; set => _maintenance = value; }

        internal HandOffAuto HandOffAutoOne { get => _handOffAutoOne; set => _handOffAutoOne = value; }

        internal HandOffAuto HandOffAutoTwo { get => _handOffAutoTwo; set => _handOffAutoTwo = value; }

        internal int BatteryVoltage { get => _batteryVoltage; set => _batteryVoltage = value; }

        internal bool LedOperational { get => _ledOperational; set => _ledOperational = value; }

        internal bool LedBluetooth { get => _ledBluetooth; set => _ledBluetooth = value; }

        internal bool LedAlarm { get => _ledAlarm; set => _ledAlarm = value; }

        internal bool LedMalfunctioningOne { get => _ledMalfunctioningOne; set => _ledMalfunctioningOne = value; }

        internal bool LedHandOffOne { get => _ledHandOffOne; set => _ledHandOffOne = value; }

        internal bool LedRunningOne { get => _ledRunningOne; set => _ledRunningOne = value; }

        internal bool LedMalfunctioningTwo { get => _ledMalfunctioningTwo; set => _ledMalfunctioningTwo = value; }

        internal bool LedHandOffTwo { get => _ledHandOffTwo; set => _ledHandOffTwo = value; }

        internal bool LedRunningTwo { get => _ledRunningTwo; set => _ledRunningTwo = value; }

        internal bool LedDryRunningProtection { get => _ledDryRunningProtection; set => _ledDryRunningProtection = value; }

        internal bool LedRemoteLock { get => _ledRemoteLock; set => _ledRemoteLock = value; }

        internal bool LedLeackageMonitoringOne { get => _ledLeackageMonitoringOne; set => _ledLeackageMonitoringOne = value; }

        internal bool LedLeackageMonitoringTwo { get => _ledLeackageMonitoringTwo; set => _ledLeackageMonitoringTwo = value; }

        internal List<Incivent>? IncidentList { get => _incidentList; set => _incidentList = value; }

        internal List<Incivent>? EventList { get => _eventList; set => _eventList = value; }

        /// <summary>
        /// Id keeps its default 0, and Clone does not copy it. By ServtoothObject.Equals, a clone
        /// therefore equals any other object whose Id is 0.
        /// </summary>
        public RealTimeData() : base()
        {

        }

        /// <summary>
        /// for example, a source with three incidents and a null event list gives a copy with a new
        /// list of three cloned Incivent items and a null EventList. Acknowledging an item in the
        /// copy leaves the source item unchanged.
        /// </summary>
        public RealTimeData Clone()
        {
            RealTimeData realTimeData = new RealTimeData();

            // scalars are copied one by one. A field added to this class also needs a line here,
            // or clones and HistoricData snapshots will carry its default.
            realTimeData.BatteryVoltage = _batteryVoltage;
            realTimeData.CurrentValueOne = _currentValueOne;
            realTimeData.CurrentValueTwo = _currentValueTwo;
            realTimeData.FloatAlarmActive = _floatAlarmActive;
            realTimeData.FloatOneActive = _floatOneActive;
            realTimeData.FloatThreeActive = _floatThreeActive;
            realTimeData.FloatTwoActive = _floatTwoActive;
            realTimeData.HandOffAutoOne = _handOffAutoOne;
            realTimeData.HandOffAutoTwo = _handOffAutoTwo;
            realTimeData.LedAlarm = _ledAlarm;
            realTimeData.LedBluetooth = _ledBluetooth;
            realTimeData.LedHandOffOne = _ledHandOffOne;
            realTimeData.LedHandOffTwo = _ledHandOffTwo;
            realTimeData.LedMalfunctioningOne = _ledMalfunctioningOne;
            realTimeData.LedMalfunctioningTwo = _ledMalfunctioningTwo;
            realTimeData.LedOperational = _ledOperational;
            realTimeData.LedRunningOne = _ledRunningOne;
            realTimeData.LedRunningTwo = _ledRunningTwo;
            realTimeData.LedAlarm = _ledAlarm;
            realTimeData.LedDryRunningProtection = _ledDryRunningProtection;
            realTimeData.LedRemoteLock = _ledRemoteLock;
            realTimeData.LedLeackageMonitoringOne = _ledLeackageMonitoringOne;
            realTimeData.LedLeackageMonitoringTwo = _ledLeackageMonitoringTwo;
            realTimeData.Level = _level;
            realTimeData.Maintenance = _maintenance;
            realTimeData.OnTimeOne = _onTimeOne;
            realTimeData.OnTimeTwo = _onTimeTwo;
            realTimeData.StartCountOne = _startCountOne;
            realTimeData.StartCountTwo = _startCountTwo;
            realTimeData.TemperatureOne = _temperatureOne;
            realTimeData.TemperatureTwo = _temperatureTwo;

            // each item goes through Incivent.Clone, so the copy gets new objects, not references
            // into the source list; a null item in the list would throw here.
            if (_incidentList != null)
            {
                List<Incivent> incidentList = new List<Incivent>();
                foreach (var incident in _incidentList)
                {
                    incidentList.Add(incident.Clone());
                }
                realTimeData.IncidentList = incidentList;
            }

            // event items are cloned the same way, independently of the incident list, so one list
            // may be null while the other is copied.
            if (_eventList != null)
            {
                List<Incivent> eventList = new List<Incivent>();
                foreach (var incident in _eventList)
                {
                    eventList.Add(incident.Clone());
                }
                realTimeData.EventList = eventList;
            }

            return realTimeData;
        }
    }
}
