/*
 * Exercises the core singleton and VisibilityHelper directly, without going through the screens.
 * Each test that uses the singleton first opens an AppSession without the intro, which gives it a
 * fresh data folder and host. FourTwentyDataSet provides a configured 4-20 mA two-pump set.
 * Authentication, the unconfigured check and encoded import are checked against it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.synelix.dorrabex.core;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using DorraBex.xml;
using Xunit;

namespace DorraBex.Tests
{
    // DorraBexCore and VisibilityHelper, the shared state and rules the pages rest on
    public class CoreTests
    {
        /// <summary>
        /// Nominal currents are set, so the set counts as configured, unlike an empty DataSet.
        /// </summary>
        private static DataSet FourTwentyDataSet() => new DataSet
        {
            DataSetName = "T-420", MeasuringSystem = MeasuringSystem.FOUR_TWENTY_MA, SinglePump = false, NominalCurrentOne = 50,
            NominalCurrentTwo = 50, MeasuringRange = 250, OffLevelBase = 20, OnLevelBase = 60, AlarmLevel = 120, DataSetVersion = DataSet.V2
        };

        [Fact]
        public void AuthenticateAcceptsOnlyThePasswordTheConnectedUnitReported()
        {
            using var app = new AppSession(throughIntro: false);
            ServtoothCore core = ServtoothCore.GetInstance();

            // With no site data loaded, any password is refused.
            Assert.False(core.Authenticate("1234", false));
            Assert.False(core.Authenticated);

            core.CurrentSiteData = new SiteData(FourTwentyDataSet()) { Password = "4711" };
            // Only the password stored in the current site data passes. The flag sets
            // IsInternalTestUser only when the password matches.
            Assert.False(core.Authenticate("1234", true));
            Assert.False(core.IsInternalTestUser);
            Assert.True(core.Authenticate("4711", true));
            Assert.True(core.Authenticated && core.IsInternalTestUser);

            // One reset clears both Authenticated and the internal-user flag.
            core.ResetAuthentication();
            Assert.False(core.Authenticated || core.IsInternalTestUser);
        }

        [Fact]
        public void AUnitWithoutNominalCurrentIsUnconfigured()
        {
            using var app = new AppSession(throughIntro: false);
            ServtoothCore core = ServtoothCore.GetInstance();

            // A DataSet with no values set has no nominal current, so the site counts as
            // unconfigured.
            core.CurrentSiteData = new SiteData(new DataSet());
            Assert.True(core.IsUnconfiguredSite());
            core.CurrentSiteData = new SiteData(FourTwentyDataSet());
            Assert.False(core.IsUnconfiguredSite());
        }

        [Fact]
        public async System.Threading.Tasks.Task AnEncodedDataSetFileIsDecodedAndImported()
        {
            using var app = new AppSession(throughIntro: false);
            ServtoothCore core = ServtoothCore.GetInstance();
            string path = Path.Combine(app.DataDir, "export.dorrabex");

            // With its last argument true, the writer produces a file without a plain "<dataSet>"
            // tag, which the parser reads back when its last argument is true.
            await new DorraBexXmlWriter("en-US").CreateXMLFile(new List<DataSet> { FourTwentyDataSet() }, path, true);
            Assert.DoesNotContain("<dataSet>", File.ReadAllText(path));
            new DorraBexXmlParser().ParseXML(path, core.DataHandler, false, true);

            // The overview list gives only headers; LoadCompleteDataSets fills in the values that
            // are compared below.
            DataSet imported = core.DataHandler.LoadCompleteDataSets(core.DataHandler.GetDataSetOverviewList()).Single(d => d.DataSetName == "T-420");
            Assert.Equal(MeasuringSystem.FOUR_TWENTY_MA, imported.MeasuringSystem);
            Assert.Equal(250, imported.MeasuringRange);
        }

        [Fact]
        public void VisibilityFollowsTheMeasuringSystem()
        {
            // No AppSession is opened here, because VisibilityHelper is built from a DataSet
            // alone.
            var fourTwenty = new VisibilityHelper(FourTwentyDataSet());
            var floats = new VisibilityHelper(new DataSet { MeasuringSystem = MeasuringSystem.FLOAT, SinglePump = true });

            Assert.True(fourTwenty.MeasuringRangeVisible && fourTwenty.VisibilityFourTwenty && fourTwenty.NominalCurrentTwoVisible);
            Assert.False(fourTwenty.FloatTypeVisible || fourTwenty.VisibilityPressure);
            Assert.True(floats.FloatTypeVisible);
            Assert.False(floats.MeasuringRangeVisible || floats.VisibilityFourTwenty || floats.NominalCurrentTwoVisible);
        }
    }
}
