/*
 * Builds an in-memory set of five fake ServtoothDevice objects. Each one is a TestDataDevice
 * wrapping a SiteData, which combines a DataSet of configuration values with a RealTimeData
 * snapshot and generated event and incident lists. GetTestDevices calls the five
 * CreateTestDataObject methods in order, caches the resulting list in a static field and returns
 * that same list on later calls. Devices one and two take their DataSet from lazily created,
 * cached instances, while devices three to five build a fresh DataSet inside each call.
 * GetFakeList and GetFakeIncivent supply the timestamped lists, stamped relative to the clock at
 * the moment they run.
 */
using System;
using System.Collections.Generic;
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.helper
{
    /// <summary>
    /// Holds all state in static fields and exposes only internal factories, so every caller in the
    /// assembly sees the same cached list and data sets for the life of the process.
    /// </summary>
    public static class TestDataCreator
    {
        /// <summary>
        /// Filled lazily by CreateTestDataSetOne and CreateTestDataSetTwo and never replaced once
        /// set, so repeated calls and devices one and two built at different times each share one
        /// DataSet instance.
        /// </summary>
        private static DataSet _testDataSetOne, _testDataSetTwo;
        /// <summary>
        /// Null until the first GetTestDevices call completes, then holds the list returned on
        /// every later call, so changes a caller makes to the list or its devices are seen by every
        /// later caller.
        /// </summary>
        private static List<ServtoothDevice> _testDevices;

        /// <summary>
        /// Returns the five test devices in fixed order: single float, double pressure, then three
        /// version 2 data sets with float, pressure and 4-20 mA measuring systems. The first call
        /// builds them and later calls skip building entirely.
        /// </summary>
        internal static List<ServtoothDevice> GetTestDevices()
        {
            // This early return keeps device identity stable; without it each call would create
            // new TestDataDevice objects and new fake lists with fresh timestamps.
            if (_testDevices != null)
            {
                return _testDevices;
            }
            // The order of the Add calls fixes the list indexes: index 0 is the TSingle device and
            // index 4 is the TV2420mA device.
            List<ServtoothDevice> devices = new List<ServtoothDevice>();
            devices.Add(CreateTestDataObjectOne());
            devices.Add(CreateTestDataObjectTwo());
            devices.Add(CreateTestDataObjectThree());
            devices.Add(CreateTestDataObjectFour());
            devices.Add(CreateTestDataObjectFive());
            // The cache is stored only after all five devices are built, so an exception in any
            // factory leaves it null and the next call starts over.
            _testDevices = devices;
            return devices;
        }

        /// <summary>
        /// Fixed at 5 rather than counted from the list, so it must be changed together with the
        /// Add calls in GetTestDevices; calling it does not build the devices.
        /// </summary>
        internal static int GetNumberOfTestDevices() => 5;

        /// <summary>
        /// Returns the single-pump float data set, creating it on first use. Callers receive the
        /// shared instance, so edits to its properties carry over into device one and into any
        /// later caller.
        /// </summary>
        internal static DataSet CreateTestDataSetOne()
        {
            if(_testDataSetOne == null)
            {
                // A DataSetVersion 1 configuration that leaves version 2 fields such as FloatType,
                // Outlet230Volt and the leakage flags unset. All level thresholds are 0 and only
                // NominalCurrentOne is non-zero, alongside SinglePump = true.
                _testDataSetOne = new DataSet
                {
                    Id = -200,
                    DataSetName = "TSetSingle",
                    DataSetVersion = 1,
                    OnlineDataSet = true,
                    SinglePump = true,
                    MeasuringSystem = MeasuringSystem.FLOAT,
                    EngineProtection = false,
                    AtexMode = true,
                    PeakLoad = false,
                    SwitchOver = SwitchOver.NONE,
                    MeasuringRange = 0,
                    NominalCurrentOne = 10,
                    NominalCurrentTwo = 0,
                    OffLevelBase = 0,
                    OnLevelBase = 0,
                    OffLevelPeak = 0,
                    OnLevelPeak = 0,
                    AlarmLevel = 0,
                    StoppingTime = 20,
                    MaxOnTime = 100,
                    StartDelay = 10,
                    AlarmDelay = 10,
                    ForcedStartInterval = 20,
                    ForcedStartDuration = 10,
                    HasCompressor = false,
                    AlarmHandling = AlarmHandling.BLINKING,
                    MaintenanceInterval = 365
                };
            }
            // After the first call this is the same object every time.
            return _testDataSetOne;
        }

        /// <summary>
        /// Builds the TSingle device from the shared data set one; its RealTimeData and lists are
        /// new on every call, so only the DataSet is shared between calls.
        /// </summary>
        internal static TestDataDevice CreateTestDataObjectOne()
        {
            // One local feeds both BluetoothName and the device Name, keeping the two equal.
            string name = "TSingle";
            DataSet dataSetOne = CreateTestDataSetOne();
            // Snapshot with every LED off and both pumps in AUTO; second-pump readings are 0
            // except StartCountTwo = 3, even though the data set is single pump.
            RealTimeData realTimeData = new RealTimeData
            {
                CurrentValueOne = 22,
                CurrentValueTwo = 0,
                TemperatureOne = 15,
                TemperatureTwo = 0,
                Level = 5,
                StartCountOne = 22,
                StartCountTwo = 3,
                OnTimeOne = 12,
                OnTimeTwo = 0,
                Maintenance = 0,
                HandOffAutoOne = HandOffAuto.AUTO,
                HandOffAutoTwo = HandOffAuto.AUTO,
                BatteryVoltage = 20,
                LedOperational = false,
                LedAlarm = false,
                LedMalfunctioningOne = false,
                LedHandOffOne = false,
                LedRunningOne = false,
                LedMalfunctioningTwo = false,
                LedHandOffTwo = false,
                LedRunningTwo = false,
                EventList = GetFakeList(false),
                IncidentList = GetFakeList(true)
            };
            // SiteData joins configuration, live values and the hardware and software version
            // numbers into the single object passed to TestDataDevice.
            SiteData siteData = new SiteData
            {
                BluetoothName = name,
                Password = "4662",
                VersionPCMHardware = 30,
                VersionPCMSoftware = 47,
                DataSet = dataSetOne,
                RealTimeData = realTimeData
            };
            // Uuid and Name are assigned after construction, so the constructor receives only
            // siteData.
            TestDataDevice device = new TestDataDevice(siteData);
            // The Uuid joins a numbered prefix with DataSetName, giving
            // TEST_DEVICE_0001_TSetSingle here.
            device.Uuid = "TEST_DEVICE_0001_" + dataSetOne.DataSetName;
            device.Name = name;
            return device;
        }

        /// <summary>
        /// Uses the same lazy pattern as CreateTestDataSetOne for the double-pump pressure data
        /// set, again returning one shared instance.
        /// </summary>
        internal static DataSet CreateTestDataSetTwo()
        {
            if (_testDataSetTwo == null)
            {
                // Here the thresholds rise in order: OffLevelBase 5 < OffLevelPeak 10 <
                // OnLevelBase 25 < OnLevelPeak 30 < AlarmLevel 100. With SinglePump false, both
                // nominal currents are set (100 and 120).
                _testDataSetTwo = new DataSet
                {
                    Id = -300,
                    DataSetName = "TSetDouble",
                    DataSetVersion = 1,
                    OnlineDataSet = false,
                    SinglePump = false,
                    MeasuringSystem = MeasuringSystem.PRESSURE,
                    EngineProtection = true,
                    AtexMode = false,
                    PeakLoad = true,
                    SwitchOver = SwitchOver.BY_START,
                    MeasuringRange = 250,
                    NominalCurrentOne = 100,
                    NominalCurrentTwo = 120,
                    OffLevelBase = 5,
                    OnLevelBase = 25,
                    OffLevelPeak = 10,
                    OnLevelPeak = 30,
                    AlarmLevel = 100,
                    StoppingTime = 10,
                    MaxOnTime = 200,
                    StartDelay = 0,
                    AlarmDelay = 0,
                    ForcedStartInterval = 100,
                    ForcedStartDuration = 10,
                    HasCompressor = false,
                    AlarmHandling = AlarmHandling.CONTINUOUS,
                    MaintenanceInterval = 365
                };
            }
            return _testDataSetTwo;
        }

        /// <summary>
        /// Builds the TDouble device, the counterpart of device one, where every LED flag is true
        /// and both pumps show non-zero readings.
        /// </summary>
        internal static TestDataDevice CreateTestDataObjectTwo()
        {
            string name = "TDouble";
            DataSet dataSetTwo = CreateTestDataSetTwo();
            // Level 87 lies between OnLevelPeak 30 and AlarmLevel 100 of data set two, and
            // CurrentValueOne 100 equals NominalCurrentOne.
            RealTimeData realTimeData = new RealTimeData
            {
                CurrentValueOne = 100,
                CurrentValueTwo = 100,
                TemperatureOne = 44,
                TemperatureTwo = 43,
                Level = 87,
                StartCountOne = 34,
                StartCountTwo = 31,
                OnTimeOne = 12,
                OnTimeTwo = 21,
                Maintenance = 125,
                HandOffAutoOne = HandOffAuto.AUTO,
                HandOffAutoTwo = HandOffAuto.AUTO,
                BatteryVoltage = 34,
                LedOperational = true,
                LedAlarm = true,
                LedMalfunctioningOne = true,
                LedHandOffOne = true,
                LedRunningOne = true,
                LedMalfunctioningTwo = true,
                LedHandOffTwo = true,
                LedRunningTwo = true,
                EventList = GetFakeList(false),
                IncidentList = GetFakeList(true)
            };
            // Device two is the only one with VersionPCMHardware 20; the others use 30, and
            // devices three to five share software version 513.
            SiteData siteData = new SiteData
            {
                BluetoothName = name,
                Password = "4662",
                VersionPCMHardware = 20,
                VersionPCMSoftware = 87,
                DataSet = dataSetTwo,
                RealTimeData = realTimeData
            };
            TestDataDevice device = new TestDataDevice(siteData);
            // Prefix 0002 plus DataSetName gives TEST_DEVICE_0002_TSetDouble.
            device.Uuid = "TEST_DEVICE_0002_" + dataSetTwo.DataSetName;
            device.Name = name;
            return device;
        }

        /// <summary>
        /// Unlike devices one and two, this builds its DataSet inline, so each call yields a new
        /// DataSet that nothing else shares. Its real-time values match device one, plus the
        /// version 2 LED flags LedDryRunningProtection and LedRemoteLock.
        /// </summary>
        internal static TestDataDevice CreateTestDataObjectThree()
        {
            // A version 2 data set that adds DataSetDescription, FloatType,
            // ExternalEngineProtection, Outlet230Volt and the dry-running and leakage flags, while
            // leaving EngineProtection and HasCompressor unset, although devices one and two
            // assign both.
            SiteData siteData = new SiteData
            {
                BluetoothName = "TV2Float",
                Password = "4662",
                VersionPCMHardware = 30,
                VersionPCMSoftware = 513,
                DataSet = new DataSet
                {
                    Id = -400,
                    DataSetName = "V2Float",
                    DataSetDescription = "Lorem ipsum dolor sit amet consetet",
                    DataSetVersion = 2,
                    OnlineDataSet = false,
                    SinglePump = true,
                    MeasuringSystem = MeasuringSystem.FLOAT,
                    FloatType = FloatType.TWO,
                    ExternalEngineProtection = true,
                    AtexMode = true,
                    PeakLoad = false,
                    SwitchOver = SwitchOver.NONE,
                    MeasuringRange = 0,
                    NominalCurrentOne = 10,
                    NominalCurrentTwo = 0,
                    OffLevelBase = 0,
                    OnLevelBase = 0,
                    OffLevelPeak = 0,
                    OnLevelPeak = 0,
                    AlarmLevel = 0,
                    StoppingTime = 20,
                    MaxOnTime = 100,
                    StartDelay = 10,
                    AlarmDelay = 10,
                    ForcedStartInterval = 20,
                    ForcedStartDuration = 10,
                    Outlet230Volt = Outlet230Volt.POWER_OUTLET,
                    DryRunningProtection = false,
                    LeakageMonitoring = false,
                    StopOnLeakage = false,
                    AlarmHandling = AlarmHandling.BLINKING,
                    MaintenanceInterval = 365
                },
                RealTimeData = new RealTimeData
                {
                    CurrentValueOne = 22,
                    CurrentValueTwo = 0,
                    TemperatureOne = 15,
                    TemperatureTwo = 0,
                    Level = 5,
                    StartCountOne = 22,
                    StartCountTwo = 3,
                    OnTimeOne = 12,
                    OnTimeTwo = 0,
                    Maintenance = 0,
                    HandOffAutoOne = HandOffAuto.AUTO,
                    HandOffAutoTwo = HandOffAuto.AUTO,
                    BatteryVoltage = 20,
                    LedOperational = false,
                    LedAlarm = false,
                    LedMalfunctioningOne = false,
                    LedHandOffOne = false,
                    LedRunningOne = false,
                    LedMalfunctioningTwo = false,
                    LedHandOffTwo = false,
                    LedRunningTwo = false,
                    LedDryRunningProtection = true,
                    LedRemoteLock = false,
                    EventList = GetFakeList(false),
                    IncidentList = GetFakeList(true)
                }
            };
            TestDataDevice device = new TestDataDevice(siteData);
            // Uses the 0001 prefix like device one, so this Uuid, TEST_DEVICE_0001_V2Float,
            // differs from device one's only through DataSetName.
            device.Uuid = "TEST_DEVICE_0001_" + siteData.DataSet.DataSetName;
            // Name is read back from siteData.BluetoothName, which keeps it equal to the Bluetooth
            // name without a separate local.
            device.Name = siteData.BluetoothName;
            return device;
        }

        /// <summary>
        /// Pressure variant of the version 2 layout with leakage monitoring, stop on leakage and
        /// dry-running protection all enabled and the outlet set to COMPRESSOR. It is the only
        /// device that sets LedLeackageMonitoringOne and LedLeackageMonitoringTwo.
        /// </summary>
        internal static TestDataDevice CreateTestDataObjectFour()
        {
            // Thresholds ascend 10, 20, 30, 40, 50 from OffLevelBase through AlarmLevel. The
            // initializer lists OffLevelPeak before OnLevelBase, which has no effect because each
            // property is assigned by name.
            SiteData siteData = new SiteData
            {
                BluetoothName = "TV2Press",
                Password = "4662",
                VersionPCMHardware = 30,
                VersionPCMSoftware = 513,
                DataSet = new DataSet
                {
                    Id = -400,
                    DataSetName = "V2Press",
                    DataSetDescription = "Lorem ipsum dolor",
                    DataSetVersion = 2,
                    OnlineDataSet = false,
                    SinglePump = false,
                    MeasuringSystem = MeasuringSystem.PRESSURE,
                    ExternalEngineProtection = true,
                    AtexMode = true,
                    PeakLoad = false,
                    SwitchOver = SwitchOver.NONE,
                    MeasuringRange = 0,
                    NominalCurrentOne = 10,
                    NominalCurrentTwo = 20,
                    OffLevelBase = 10,
                    OffLevelPeak = 20,
                    OnLevelBase = 30,
                    OnLevelPeak = 40,
                    AlarmLevel = 50,
                    StoppingTime = 20,
                    MaxOnTime = 100,
                    StartDelay = 10,
                    AlarmDelay = 10,
                    ForcedStartInterval = 20,
                    ForcedStartDuration = 10,
                    Outlet230Volt = Outlet230Volt.COMPRESSOR,
                    DryRunningProtection = true,
                    LeakageMonitoring = true,
                    StopOnLeakage = true,
                    AlarmHandling = AlarmHandling.BLINKING,
                    MaintenanceInterval = 365
                },
                RealTimeData = new RealTimeData
                {
                    CurrentValueOne = 22,
                    CurrentValueTwo = 0,
                    TemperatureOne = 15,
                    TemperatureTwo = 0,
                    Level = 5,
                    StartCountOne = 22,
                    StartCountTwo = 3,
                    OnTimeOne = 12,
                    OnTimeTwo = 0,
                    Maintenance = 0,
                    HandOffAutoOne = HandOffAuto.AUTO,
                    HandOffAutoTwo = HandOffAuto.AUTO,
                    BatteryVoltage = 20,
                    LedOperational = false,
                    LedAlarm = false,
                    LedMalfunctioningOne = false,
                    LedHandOffOne = false,
                    LedRunningOne = false,
                    LedMalfunctioningTwo = false,
                    LedHandOffTwo = false,
                    LedRunningTwo = false,
                    LedDryRunningProtection = true,
                    LedRemoteLock = true,
                    LedLeackageMonitoringOne = true,
                    LedLeackageMonitoringTwo = true,
                    EventList = GetFakeList(false),
                    IncidentList = GetFakeList(true)
                }
            };
            TestDataDevice device = new TestDataDevice(siteData);
            // Again the 0001 prefix, giving TEST_DEVICE_0001_V2Press. Devices three, four and five
            // also share Id -400, so only DataSetName separates their Uuids.
            device.Uuid = "TEST_DEVICE_0001_" + siteData.DataSet.DataSetName;
            device.Name = siteData.BluetoothName;
            return device;
        }

        /// <summary>
        /// The 4-20 mA variant, and the only device whose pumps are not both in AUTO: pump one is
        /// HAND and pump two is OFF, with LedMalfunctioningTwo set and BatteryVoltage 26.
        /// </summary>
        internal static TestDataDevice CreateTestDataObjectFive()
        {
            // Combines PeakLoad with SwitchOver BY_START and MeasuringRange 100, using the same
            // ascending thresholds as device four; Outlet230Volt is ALARM and the leakage options
            // are off.
            SiteData siteData = new SiteData
            {
                BluetoothName = "TV2420mA",
                Password = "4662",
                VersionPCMHardware = 30,
                VersionPCMSoftware = 513,
                DataSet = new DataSet
                {
                    Id = -400,
                    DataSetName = "V2420mA",
                    DataSetDescription = "",
                    DataSetVersion = 2,
                    OnlineDataSet = false,
                    SinglePump = false,
                    MeasuringSystem = MeasuringSystem.FOUR_TWENTY_MA,
                    ExternalEngineProtection = true,
                    AtexMode = false,
                    PeakLoad = true,
                    SwitchOver = SwitchOver.BY_START,
                    MeasuringRange = 100,
                    NominalCurrentOne = 10,
                    NominalCurrentTwo = 20,
                    OffLevelBase = 10,
                    OffLevelPeak = 20,
                    OnLevelBase = 30,
                    OnLevelPeak = 40,
                    AlarmLevel = 50,
                    StoppingTime = 20,
                    MaxOnTime = 100,
                    StartDelay = 10,
                    AlarmDelay = 10,
                    ForcedStartInterval = 20,
                    ForcedStartDuration = 10,
                    Outlet230Volt = Outlet230Volt.ALARM,
                    DryRunningProtection = true,
                    LeakageMonitoring = false,
                    StopOnLeakage = false,
                    AlarmHandling = AlarmHandling.BLINKING,
                    MaintenanceInterval = 365
                },
                RealTimeData = new RealTimeData
                {
                    CurrentValueOne = 22,
                    CurrentValueTwo = 0,
                    TemperatureOne = 15,
                    TemperatureTwo = 0,
                    Level = 5,
                    StartCountOne = 22,
                    StartCountTwo = 3,
                    OnTimeOne = 12,
                    OnTimeTwo = 0,
                    Maintenance = 0,
                    HandOffAutoOne = HandOffAuto.HAND,
                    HandOffAutoTwo = HandOffAuto.OFF,
                    BatteryVoltage = 26,
                    LedOperational = true,
                    LedAlarm = false,
                    LedMalfunctioningOne = false,
                    LedHandOffOne = false,
                    LedRunningOne = false,
                    LedMalfunctioningTwo = true,
                    LedHandOffTwo = false,
                    LedRunningTwo = false,
                    LedDryRunningProtection = false,
                    LedRemoteLock = true,
                    EventList = GetFakeList(false),
                    IncidentList = GetFakeList(true)
                }
            };
            // The Uuid becomes TEST_DEVICE_0001_V2420mA and the Name becomes TV2420mA.
            TestDataDevice device = new TestDataDevice(siteData);
            device.Uuid = "TEST_DEVICE_0001_" + siteData.DataSet.DataSetName;
            device.Name = siteData.BluetoothName;
            return device;
        }

        /// <summary>
        /// Builds 21 entries: 20 stamped one second apart, starting one day before now plus one
        /// second, and then one with default(DateTime). The incident flag picks the Code and
        /// decides which entries are acknowledged.
        /// </summary>
        private static List<Incivent> GetFakeList(bool incident)
        {
            // DateTime.Now is read once per call, so a device's EventList and IncidentList, built
            // by separate calls, can start at slightly different times, and cached devices keep
            // the times of their first build.
            DateTime testTimeOne = DateTime.Now.AddDays(-1);
            List<Incivent> eventsIncidents = new List<Incivent>();
            // Each step adds one second before the Add, so the first entry sits at now minus one
            // day plus 1 s and the twentieth at plus 20 s, in ascending order.
            testTimeOne = testTimeOne.AddSeconds(1);
            // The first seven entries are acknowledged for both events and incidents.
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, true));
            testTimeOne = testTimeOne.AddSeconds(1);
            // Entries eight to eleven are acknowledged only when incident is false. As a result,
            // event lists hold 11 acknowledged entries out of 21 and incident lists hold 7.
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, !incident));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, !incident));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, !incident));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, !incident));
            testTimeOne = testTimeOne.AddSeconds(1);
            // Entries twelve to twenty are never acknowledged.
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            testTimeOne = testTimeOne.AddSeconds(1);
            eventsIncidents.Add(GetFakeIncivent(testTimeOne, incident, false));
            // The last entry keeps DateTime's default value, DateTime.MinValue, and is
            // unacknowledged, so every list ends with an entry dated far earlier than the rest.
            eventsIncidents.Add(GetFakeIncivent(default(DateTime), incident, false));
            return eventsIncidents;
        }

        /// <summary>
        /// Creates one entry. incident is passed to the Incivent constructor and also picks Code
        /// (12 for incidents, 21 for events), while signed becomes Acknowledged.
        /// </summary>
        private static Incivent GetFakeIncivent(DateTime dateTime, bool incident, bool signed)
        {
            return new Incivent(incident)
            {
                Acknowledged = signed,
                Date = dateTime,
                Code = incident ? 12 : 21
            };
        }
    }
}
