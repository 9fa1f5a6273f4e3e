/*
 * Drives each job of the service end to end. TestService writes the tag lines to the EDGE_TAGS
 * file, starts the service and starts its DDE server on a free loopback port, and DdeClient speaks
 * the stub's line protocol to that server. Results are read back as tag values, reply lines and
 * pushed DATA lines. Where the service updates tags on threads other than the test's (the stub's
 * connection threads, its mailbox thread or the advise pass), the test polls with
 * TestService.WaitFor rather than asserting at once.
 */
using System;
using System.Threading;
using Xunit;

namespace EgDDEsvr.Tests
{
    /// <summary>
    /// One test a job of the program, through the service and its DDE server as the program joins
    /// them, on the platform and DDE stand-ins.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// An EDGE_TAGS line with name, type 7 (uint in the stub's type table) and value 100.
        /// RuleTests shows 100 is the lowest cycle kept, so the advise tests here see changes
        /// pushed after short waits.
        /// </summary>
        private const string SETTINGS_CYCLE = "SERVICE.EgDDEsvr.Cycle 7 100";

        [Fact]
        public void StartUp_RaisesTheIndicators()
        {
            using (TestService s = new TestService())
            {
                Assert.Equal(0, s.InitResult);
                Assert.Equal(EDGECONST.SERVICE_UP, s.Read(s.Eg.EGCONST.IND_MYSERV_STATUS));
                Assert.Equal(true, s.Read(s.Eg.EGCONST.IND_MYSERV_RUN));
                Assert.Equal(0u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_LastErr));
                // Live is read once and then awaited to grow, so the service must keep raising it
                // on its own after InitService; a value set only at start fails after WaitFor's
                // 100 tries of 50 ms.
                uint live = (uint)s.Read(s.Eg.EGCONST.IND_MYSERV_LIVE);
                TestService.WaitFor(() => (uint)s.Read(s.Eg.EGCONST.IND_MYSERV_LIVE) > live);
            }
        }

        [Fact]
        public void StartUp_FailsWhenThePlatformCannotInit()
        {
            // The line splits into only a name and the type text "x", and ushort.Parse("x") throws
            // inside the stub's EgInit, which logs and returns 1; TestService then returns before
            // it creates a server, so Dispose only kills the service.
            using (TestService s = new TestService("SERVICE.EgDDEsvr.Cycle x"))
            {
                Assert.NotEqual(0, s.InitResult);
            }
        }

        [Fact]
        public void Settings_AreReadFromThePlatform()
        {
            // Each line splits into at most four fields: the AppName line gives type 1 (bool),
            // value false and address Line1, and the test expects the service to take the string
            // setting from that address; Cycle 500 is above the lowest kept value, so no error is
            // recorded.
            using (TestService s = new TestService("SERVICE.EgDDEsvr.Cycle 7 500", "SERVICE.EgDDEsvr.AppName 1 false Line1", "SERVICE.EgDDEsvr.TopicName 1 false Plant"))
            {
                Assert.Equal(500u, s.Eg.MyTags.Cycle);
                Assert.Equal("Line1", s.Eg.MyTags.AppName);
                Assert.Equal("Plant", s.Eg.MyTags.TopicName);
                Assert.Equal(EDGECONST.ERR_EGDDESVR_OK, s.Eg.MyTags.DdeLastErr);
            }
        }

        [Fact]
        public void DdeServer_RegistersUnderAppNameOnce()
        {
            using (TestService s = new TestService("SERVICE.EgDDEsvr.AppName 1 false Line1"))
            using (DdeClient client = new DdeClient(s.Port))
            {
                // The stub compares the CONNECT service with the name the server was built with,
                // so after AppName is set to Line1 the program name no longer connects.
                Assert.Equal("NO", client.Call("CONNECT EgDDEsvr TagValue"));
                Assert.Equal("OK", client.Call("CONNECT Line1 TagValue"));
                // A second server would need the DDE_PORT that the first still holds, so the
                // stub's listener cannot start, and the test expects Start to report this as false
                // rather than throw.
                Assert.False(new EgDDEServer("Line1", s.Eg).Start());
            }
        }

        [Fact]
        public void Connect_FollowsTheClients()
        {
            using (TestService s = new TestService())
            {
                using (DdeClient wrong = new DdeClient(s.Port))
                {
                    Assert.Equal("NO", wrong.Call("CONNECT EgDDEsvr Other"));
                    // The rejected CONNECT left this connection with no conversation, so the stub
                    // answers NO to every other command on it.
                    Assert.Equal("NO", wrong.Call("REQUEST " + s.Eg.EGCONST.IND_MYSERV_LIVE));
                }
                using (DdeClient client = s.Connect())
                {
                    // The rejected connection above did not count: ConnectedOpen is 1 after one
                    // accepted CONNECT. The client count is uint in MyTags but byte in the CliNum
                    // tag.
                    Assert.Equal(1u, s.Eg.MyTags.DdeClientNum);
                    Assert.Equal((byte)1, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_CliNum));
                    Assert.Equal(1u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_ConnectedOpen));
                }
                // The stub runs OnDisconnect on the connection's own thread once it sees the
                // socket close, so the count drops some time after Dispose and has to be awaited.
                TestService.WaitFor(() => (byte)0 == (byte)s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_CliNum));
                Assert.Equal(1u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_ConnectedClose));
            }
        }

        [Fact]
        public void Request_GivesEachTypeAsText()
        {
            // values[type - 1] matches the stub's tag type codes 1 (bool) to 11 (double), one
            // value per type, including a ulong above long's range and two fractions.
            object[] values = { true, (sbyte)-5, (byte)200, (short)-300, (ushort)60000, -70000, 4000000000u, -5000000000L, 10000000000000000000UL, 1.5f, 2.25 };
            using (TestService s = new TestService())
            using (DdeClient client = s.Connect())
            {
                for (ushort type = 1; type <= 11; type++)
                {
                    Assert.Equal(0, s.Eg.EGAPI.EgTagCreateEx("PLANT.T" + type, type, "", ""));
                    Assert.Equal(0, s.Eg.EGAPI.EgTagWrite("PLANT.T" + type, values[type - 1]));
                    // The expected reply is "OK " plus the value's own ToString text, e.g. "OK
                    // True" for type 1 and "OK 2.25" for type 11.
                    Assert.Equal("OK " + values[type - 1], client.Call("REQUEST PLANT.T" + type));
                }
                // Each of the eleven REQUESTs counts once.
                Assert.Equal(11u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_ReadReqCount));
            }
        }

        [Fact]
        public void Poke_WritesTheParsedValue()
        {
            // Short -12, bool false and float 0 at start, so each successful POKE below visibly
            // changes its tag.
            using (TestService s = new TestService("PLANT.Level 4 -12", "PLANT.Running 1 false", "PLANT.Temp 10 0"))
            using (DdeClient client = s.Connect())
            {
                Assert.Equal("OK", client.Call("POKE PLANT.Level 123"));
                Assert.Equal("OK", client.Call("POKE PLANT.Running True"));
                Assert.Equal("OK", client.Call("POKE PLANT.Temp 2.5"));
                Assert.Equal((short)123, s.Read("PLANT.Level"));
                Assert.Equal(true, s.Read("PLANT.Running"));
                Assert.Equal("OK 2.5", client.Call("REQUEST PLANT.Temp"));
                // Text that does not parse for the type is dropped, yet Processed.
                Assert.Equal("OK", client.Call("POKE PLANT.Level abc"));
                Assert.Equal("OK 123", client.Call("REQUEST PLANT.Level"));
                Assert.Equal("NO", client.Call("POKE PLANT.None 1"));
                // All five POKEs count, the dropped "abc" and the one for a missing tag included.
                Assert.Equal(5u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_WriteReqCount));
            }
        }

        [Fact]
        public void Advise_PushesChangesUntilUnadvise()
        {
            using (TestService s = new TestService(SETTINGS_CYCLE, "PLANT.Count 7 42"))
            using (DdeClient client = s.Connect())
            {
                // The stub holds its lock while it writes the OK, so a push made from another
                // thread comes after it and is read by ReadLine here instead of being gathered
                // into Data by Call.
                Assert.Equal("OK", client.Call("ADVISE PLANT.Count"));
                Assert.Equal("DATA PLANT.Count 42", client.ReadLine());
                Assert.Equal(0, s.Eg.EGAPI.EgTagWrite("PLANT.Count", 43));
                Assert.Equal("DATA PLANT.Count 43", client.ReadLine());
                Assert.Equal(1u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_MoniterReqCount));
                Assert.Equal(1u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_MoniterNum));
                Assert.True((uint)s.Read(s.Eg.EGCONST.TAG_MYSERV_READ_Live) >= 2);
                // The pass writes its statistics after it has pushed the data.
                TestService.WaitFor(() => (uint)s.Read(s.Eg.EGCONST.TAG_MYSERV_READ_AdviseCount) >= 2 && (float)s.Read(s.Eg.EGCONST.TAG_MYSERV_READ_CycleMax) > 0);

                // After UNADVISE the MoniterNum count goes back to 0.
                Assert.Equal("OK", client.Call("UNADVISE PLANT.Count"));
                Assert.Equal(0u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_MoniterNum));
                s.Eg.EGAPI.EgTagWrite("PLANT.Count", 44);
                // 400 ms is four cycles of 100 ms; any DATA pushed in that time would arrive
                // before the REQUEST's reply and be kept in Data by Call, so the empty Data proves
                // the push stopped.
                Thread.Sleep(400);
                Assert.Equal("OK 44", client.Call("REQUEST PLANT.Count"));
                Assert.Empty(client.Data);

                // A server ended and started again pushes changes to its new subscribers too.
                s.Server.End();
                Assert.True(s.Server.Start());
                using (DdeClient again = s.Connect())
                {
                    Assert.Equal("OK", again.Call("ADVISE PLANT.Count"));
                    Assert.Equal("DATA PLANT.Count 44", again.ReadLine());
                    s.Eg.EGAPI.EgTagWrite("PLANT.Count", 45);
                    Assert.Equal("DATA PLANT.Count 45", again.ReadLine());
                }
            }
        }

        [Fact]
        public void Advise_SharedTagStaysWhileAClientAdvisesIt()
        {
            using (TestService s = new TestService(SETTINGS_CYCLE, "PLANT.Count 7 42"))
            using (DdeClient first = s.Connect())
            using (DdeClient second = s.Connect())
            {
                Assert.Equal("OK", first.Call("ADVISE PLANT.Count"));
                Assert.Equal("OK", second.Call("ADVISE PLANT.Count"));
                // Closing the first client disconnects it on the stub's connection thread, hence
                // the wait on the client count before MoniterNum is checked.
                first.Dispose();
                TestService.WaitFor(() => 1u == s.Eg.MyTags.DdeClientNum);
                Assert.Equal(1u, s.Read(s.Eg.EGCONST.TAG_MYSERV_DDE_MoniterNum));
                s.Eg.EGAPI.EgTagWrite("PLANT.Count", 43);
                string line;
                // The second client's own push of 42 from its ADVISE is still unread, and the
                // first ADVISE may have pushed to it as well, so any lines of 42 are skipped
                // before 43 is checked.
                while ((line = second.ReadLine()) == "DATA PLANT.Count 42")
                {
                }
                Assert.Equal("DATA PLANT.Count 43", line);
            }
        }

        [Fact]
        public void Execute_IsProcessed()
        {
            using (TestService s = new TestService())
            using (DdeClient client = s.Connect())
            {
                Assert.Equal("OK", client.Call("EXECUTE [Run]"));
            }
        }

        [Fact]
        public void Errors_AreKeptInLastErr()
        {
            using (TestService s = new TestService("PLANT.Count 7 42"))
            using (DdeClient client = s.Connect())
            {
                string lastErr = "REQUEST " + s.Eg.EGCONST.TAG_MYSERV_DDE_LastErr;
                // The rejected CONNECT on another connection still sets LastErr, which the
                // connected client then reads through a REQUEST.
                using (DdeClient wrong = new DdeClient(s.Port))
                    Assert.Equal("NO", wrong.Call("CONNECT EgDDEsvr Other"));
                Assert.Equal("OK " + 0x02000002, client.Call(lastErr));
                // "REQUEST " with a trailing space gives the stub an empty item, which the service
                // refuses.
                Assert.Equal("NO", client.Call("REQUEST "));
                Assert.Equal("OK " + 0x02000003, client.Call(lastErr));
                Assert.Equal("NO", client.Call("ADVISE PLANT.None"));
                Assert.Equal("OK " + EDGECONST.ERR_EGDDESVR_TAG_NOEXIST, client.Call(lastErr));
                // With its record of connected clients cleared, the server refuses even an ADVISE
                // of an existing tag, with CLIENT_NOINFO.
                s.Server.DdeCliInfo.Clear();
                Assert.Equal("NO", client.Call("ADVISE PLANT.Count"));
                Assert.Equal("OK " + EDGECONST.ERR_EGDDESVR_CLIENT_NOINFO, client.Call(lastErr));
                // The stub only ever passes format 1, so the probe calls OnRequest directly with
                // 2; the test expects the shared NotProcessed instance and ERR_EGDDESVR_FORMAT.
                Assert.Same(NDde.Server.RequestResult.NotProcessed, new FormatProbe(s.Eg).Request(2));
                Assert.Equal(EDGECONST.ERR_EGDDESVR_FORMAT, s.Eg.MyTags.DdeLastErr);
            }
        }

        [Fact]
        public void PlatformMessages_RunAndStopTheService()
        {
            using (TestService s = new TestService())
            {
                int closedOn = 0;
                // Records the thread that runs the close callback, so the test can check it is not
                // the test's own thread.
                s.Eg.mInstMainClose = () => closedOn = Thread.CurrentThread.ManagedThreadId;
                Assert.Equal(0, s.Eg.SendMyMbox(0x66));
                TestService.WaitFor(() => 1u == (uint)s.Read(s.Eg.EGCONST.TAG_MYSERV_MSG_RUN));
                Assert.Equal(0, s.Eg.SendMyMbox(0x65));
                TestService.WaitFor(() => closedOn != 0);
                // The stub delivers mailbox messages on a thread of its own, so the close callback
                // runs there.
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, closedOn);
                Assert.Equal(1u, s.Read(s.Eg.EGCONST.TAG_MYSERV_MSG_STOP));
                // The test expects the stop message to leave the Run indicator up; only the
                // shutdown message in the next test lowers it.
                Assert.Equal(true, s.Read(s.Eg.EGCONST.IND_MYSERV_RUN));
            }
        }

        [Fact]
        public void Exit_ShutdownMessageStopsTheServiceAndServer()
        {
            using (TestService s = new TestService())
            using (DdeClient client = s.Connect())
            {
                Assert.Equal(0, s.Eg.SendMyMbox((int)EDGECONST.EG_SYSTEM_STATUS.EG_SYSTEM_SHUTDOWN));
                TestService.WaitFor(() => false == (bool)s.Read(s.Eg.EGCONST.IND_MYSERV_RUN));
                Assert.Equal(EDGECONST.SERVICE_DOWN, s.Read(s.Eg.EGCONST.IND_MYSERV_STATUS));
                // The stub's EgMailboxSend gives 1 when its mailbox is missing or closed, so a
                // nonzero reply after shutdown shows the mailbox no longer takes messages.
                Assert.NotEqual(0, s.Eg.SendMyMbox(0x66));
                s.Server.End();
                Assert.False(s.Server.IsRegistered);
                // Unregister closed every client socket, so the client reads the end of the stream
                // as null instead of waiting out its 5000 ms timeout.
                Assert.Null(client.ReadLine());
            }
        }

        /// <summary>
        /// Asks OnRequest for another clipboard format than the stand-in's CF_TEXT.
        /// </summary>
        private sealed class FormatProbe : EgDDEServer
        {
            /// <summary>
            /// The probe is never started, so no listener is opened.
            /// </summary>
            public FormatProbe(edgeCode eg) : base("Probe", eg)
            {
            }

            /// <summary>
            /// Passes a null conversation.
            /// </summary>
            public NDde.Server.RequestResult Request(int format)
            {
                return OnRequest(null, "PLANT.Count", format);
            }
        }
    }
}
