/*
 * The settings tests go through TestService and read the stored tags back; the last two tests
 * build AdviseTagInfo and MYTAG by themselves, with no service or server running.
 */
using System;
using Xunit;

namespace EgDDEsvr.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the settings' defaults and range, change detection for advise,
    /// and the advise pass statistics.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void GetProperty_CreatesMissingSettingsWithDefaults()
        {
            using (TestService s = new TestService())
            {
                Assert.Equal((uint)EDGECONST.DEFAULT_CYCLE, s.Eg.MyTags.Cycle);
                Assert.Equal((uint)EDGECONST.DEFAULT_CYCLE, s.Read(s.Eg.EGCONST.PROP_MYSERV_CYCLE));
                Assert.Equal("EgDDEsvr", s.Eg.MyTags.AppName);
                Assert.Equal(EDGECONST.DEFAULT_TOPICNAME, s.Eg.MyTags.TopicName);
                object address = null;
                Assert.Equal(0, s.Eg.EGAPI.EgTagGetProperty(s.Eg.EGCONST.PROP_MYSERV_TOPICNAME, "Address", ref address));
                Assert.Equal(EDGECONST.DEFAULT_TOPICNAME, address);
                // With no settings given, the test expects the service to record
                // ERR_EGDDESVR_CYCLE for them.
                Assert.Equal(EDGECONST.ERR_EGDDESVR_CYCLE, s.Eg.MyTags.DdeLastErr);
            }
        }

        /// <summary>
        /// 99 is one below the lowest value kept, so it is stored back as 1000 with
        /// ERR_EGDDESVR_CYCLE; 100 is kept and LastErr stays OK.
        /// </summary>
        [Theory]
        [InlineData(99u, 1000u)]
        [InlineData(100u, 100u)]
        public void GetProperty_ReplacesCycleBelowMinimum(uint stored, uint used)
        {
            using (TestService s = new TestService("SERVICE.EgDDEsvr.Cycle 7 " + stored, "SERVICE.EgDDEsvr.AppName 1 false EgDDEsvr"))
            {
                Assert.Equal(used, s.Eg.MyTags.Cycle);
                Assert.Equal(used, s.Read(s.Eg.EGCONST.PROP_MYSERV_CYCLE));
                Assert.Equal(stored == used ? EDGECONST.ERR_EGDDESVR_OK : EDGECONST.ERR_EGDDESVR_CYCLE, s.Eg.MyTags.DdeLastErr);
            }
        }

        [Fact]
        public void UpdateData_ReportsTheFirstCallThenChangesOnly()
        {
            AdviseTagInfo info = new AdviseTagInfo("PLANT.Count", 7, 42u, IntPtr.Zero);
            // The first call reports a change even though 42 equals the value given to the
            // constructor.
            Assert.True(info.UpdateData(42u));
            Assert.False(info.UpdateData(42u));
            Assert.True(info.UpdateData(43u));
            Assert.Equal("43", info.StrData);
            // The tag holds uint, and a boxed int is not unboxed to it, so callers must pass the
            // tag's own type.
            Assert.Throws<InvalidCastException>(() => info.UpdateData(44));
        }

        [Fact]
        public void Update_OnAdviseTime_KeepsMinMaxAndDelay()
        {
            MYTAG tags = new edgeCode("EgDDEsvr").MyTags;
            tags.Cycle = 100;
            tags.Update_OnAdviseTime(5);
            tags.Update_OnAdviseTime(3);
            // With passes of 5, 3 and 0, the minimum is 3, so a time of 0 does not count as the
            // new minimum.
            tags.Update_OnAdviseTime(0);
            Assert.Equal(3f, tags.ReadCycleMin);
            // 120 is over the 100 ms cycle, so the pass is marked delayed and becomes the maximum;
            // the next pass of 50 clears the delay, keeps a delay count of 1 and becomes the last
            // cycle time.
            tags.Update_OnAdviseTime(120);
            Assert.True(tags.ReadDelay);
            Assert.Equal(120f, tags.ReadCycleMax);
            tags.Update_OnAdviseTime(50);
            Assert.False(tags.ReadDelay);
            Assert.Equal(1u, tags.ReadDelayCount);
            Assert.Equal(50f, tags.ReadCycleTime);
        }
    }
}
