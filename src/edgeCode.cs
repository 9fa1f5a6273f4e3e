/*
 * Runs the service's life cycle on the edge platform API. InitService does these steps in order:
 * it initialises the API with MsgHandler as the message callback, rebuilds every tag name from the
 * platform's service name, reads the cycle, application and topic settings, creates the statistics
 * tags, marks the service up and starts a one-second live counter. MsgHandler reacts to the
 * platform's stop and run messages. KillService marks the service down, finalises the API and
 * stops the timer. MyTags holds the shared state; its Run flag, checked under WMLOCK, decides
 * whether the live timer rearms itself. InitService must run before KillService, because it
 * creates the timer that KillService stops.
 */
using System;
using System.Timers;

using RTedge;

namespace EgDDEsvr
{
    public class edgeCode
    {
        public delegate void CallbackMainClose();

        public edge_API EGAPI;
        public MYTAG MyTags;
        public EDGECONST EGCONST;

        private System.Timers.Timer ServiceIndLiveTimer;
        /// <summary>
        /// When this is assigned, MsgHandler calls it on a shutdown message instead of calling
        /// KillService.
        /// </summary>
        public CallbackMainClose mInstMainClose;
        /// <summary>
        /// Orders the timer handler's restart check against KillService stopping the timer, so the
        /// two cannot interleave.
        /// </summary>
        private object WMLOCK = new object();
        /// <summary>
        /// Tag names built here use the given name; InitService later rebuilds them from the
        /// platform's real service name.
        /// </summary>
        public edgeCode(string Name)
        {
            EGAPI = new edge_API();
            EGCONST = new EDGECONST(Name);
            MyTags = new MYTAG(EGAPI, EGCONST);
        }

        //service_command_function
        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            // InitService registers this as the message callback. Message 101 counts the stop,
            // publishes it, and then calls mInstMainClose or, if none is set, KillService. Message
            // 102 counts the run, publishes it and calls StartService. Any other number is ignored
            // and returns 0; an exception is logged and returns -1.
            try
            {
                switch (messNo)
                {
                    case (int)EDGECONST.EG_SYSTEM_STATUS.EG_SYSTEM_SHUTDOWN:  // 101 Service kills by itself(SIGTERM) 
                        // The counter is written before shutdown starts, so the STOP tag already
                        // includes this message.
                        MyTags.MsgSTOP++;
                        EGAPI.EgTagWrite(EGCONST.TAG_MYSERV_MSG_STOP, MyTags.MsgSTOP);
                        if (mInstMainClose != null)
                            mInstMainClose();
                        else
                            KillService();

                        break;
                    case 0x66:	// 102 Service runs by itself
                        MyTags.MsgRUN++;
                        EGAPI.EgTagWrite(EGCONST.TAG_MYSERV_MSG_RUN, MyTags.MsgRUN);
                        StartService();
                        break;
                    default:
                        break;
                }
                return 0;
            }
            catch (Exception e)
            {
                LOG(System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /******************************************************************/
        //live indicator update timer fuction
        /******************************************************************/
        private void OnTimedLiveIndicaterEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            // Stopping the timer first keeps Elapsed calls from overlapping while the tag write
            // runs, because System.Timers.Timer raises Elapsed on pool threads. The finally block
            // restarts the timer only while Run is true, and it checks under WMLOCK. If
            // KillService has cleared Run, the timer stays stopped. If the restart gets there
            // first, KillService's Stop under the same lock comes after it and stops the timer.
            try
            {
                ((System.Timers.Timer)source).Stop();
                // Live rises by one per tick; each tick is one second plus the time the write
                // takes, because the interval restarts only after the write.
                MyTags.Live++;
                EGAPI.EgTagWrite(EGCONST.IND_MYSERV_LIVE, MyTags.Live);
            }
            finally
            {
                lock (WMLOCK)
                    if (MyTags.Run)
                        ((System.Timers.Timer)source).Start();
            }
        }

        /******************************************************************/
        // SERVICE TAG CHECK AND GENERATE
        /******************************************************************/
        //CreateIndicator
        public int CreateServiceTags()
        {
            // Each EgTagCreateEx result is ORed in, so the total is non-zero if any call failed,
            // but it does not say which one. For example, 0 | 0x10 | 0 gives 0x10. An exception is
            // logged with its HResult in hex, and the codes gathered before it are returned.
            int iRet = 0;

            try
            {
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_CliNum, 3, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_ConnectedOpen, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_ConnectedClose, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_WriteReqCount, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_ReadReqCount, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_MoniterReqCount, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_MoniterNum, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_DDE_LastErr, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_Live, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_Delay, 1, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_DelayCount, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_CycleTime, 10, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_CycleMin, 10, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_CycleMax, 10, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_READ_AdviseCount, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_MSG_RUN, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_MSG_STOP, 7, "", "");
                iRet |= EGAPI.EgTagCreateEx(EGCONST.TAG_MYSERV_MSG_Unknown, 7, "", "");
            }
            catch (Exception e)
            {
                edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: CreateServiceTags 0x" + e.HResult.ToString("X8"));
            }
            return iRet;
        }

        // Active Indicator update
        public int UpdateIndicator()
        {
            try
            {
                // Publishes State, Run, Live and Error from MyTags, ORing the results as
                // CreateServiceTags does; an exception gives -1.
                int iRet = 0;

                iRet |= EGAPI.EgTagWrite(EGCONST.IND_MYSERV_STATUS, MyTags.State);
                iRet |= EGAPI.EgTagWrite(EGCONST.IND_MYSERV_RUN, MyTags.Run);
                iRet |= EGAPI.EgTagWrite(EGCONST.IND_MYSERV_LIVE, MyTags.Live);
                iRet |= EGAPI.EgTagWrite(EGCONST.IND_MYSERV_ERROR, MyTags.Error);
                return iRet;
            }
            catch (Exception e)
            {
                LOG(System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        public int GetProperty()
        {
            try
            {
                // value is passed by ref to all three reads, and each read overwrites it.
                object value = new object();

                //Read Cycle Time Parameter
                if (EGAPI.EgTagRead(EGCONST.PROP_MYSERV_CYCLE, ref value, false) == 0)
                {
                    // Unboxing to uint needs the tag value to be a boxed uint. Any other type
                    // throws, and the catch then returns -1 without reading the app and topic
                    // names. A value below MIN_CYCLE (100) is replaced by the default 1000 and
                    // written back: a stored 50 becomes 1000, and the last error is set to
                    // ERR_EGDDESVR_CYCLE.
                    if ((uint)value < EDGECONST.MIN_CYCLE)
                    {
                        MyTags.Cycle = EDGECONST.DEFAULT_CYCLE;
                        EGAPI.EgTagWrite(EGCONST.PROP_MYSERV_CYCLE, MyTags.Cycle);
                        edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceRealName, edge_FW.EG_LOG_WRN, string.Format("{0} out of range value. Tag was generated by default. ", EGCONST.PROP_MYSERV_CYCLE));
                        MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_CYCLE);
                    }
                    else
                        MyTags.Cycle = (uint)value;
                }
                else
                {
                    // A failed read is treated as a missing tag: the tag is created, given the
                    // default 1000, and the cycle error is recorded.
                    MyTags.Cycle = EDGECONST.DEFAULT_CYCLE;
                    EGAPI.EgTagCreateEx(EGCONST.PROP_MYSERV_CYCLE, 7, "", "");
                    EGAPI.EgTagWrite(EGCONST.PROP_MYSERV_CYCLE, MyTags.Cycle);
                    edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceRealName, edge_FW.EG_LOG_WRN, string.Format("{0} tag not exist. Tag was generated by default. ", EGCONST.PROP_MYSERV_CYCLE));
                    MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_CYCLE);
                }

                //Read App name parameter
                if (EGAPI.EgTagGetProperty(EGCONST.PROP_MYSERV_APPNAME, "Address", ref value) == 0)
                {
                    // The name is taken from the tag's Address property, not from its value. An
                    // empty or null Address falls back to SERVICENAME without setting an error.
                    if (string.IsNullOrEmpty((string)value))
                    {
                        MyTags.AppName = EGCONST.SERVICENAME;
                        edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceName, edge_FW.EG_LOG_WRN, string.Format("Application name is not set. default:[{0}]", MyTags.AppName));
                    }
                    else
                        MyTags.AppName = (string)value;
                }
                else
                {
                    // The missing tag is created with the default name passed in the create call;
                    // no separate write follows.
                    MyTags.AppName = EGCONST.SERVICENAME;
                    EGAPI.EgTagCreateEx(EGCONST.PROP_MYSERV_APPNAME, 1, MyTags.AppName, "");
                    edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceName, edge_FW.EG_LOG_WRN, string.Format("{0} tag not exist. Tag was generated by default. ", EGCONST.PROP_MYSERV_APPNAME));
                }

                //Read topic name parameter
                if (EGAPI.EgTagGetProperty(EGCONST.PROP_MYSERV_TOPICNAME, "Address", ref value) == 0)
                {
                    // The topic uses the same rules, falling back to "TagValue".
                    if (string.IsNullOrEmpty((string)value))
                    {
                        MyTags.TopicName = EDGECONST.DEFAULT_TOPICNAME;
                        edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceName, edge_FW.EG_LOG_WRN, string.Format("topic name is not set. default:[{0}]", MyTags.TopicName));
                    }
                    else
                        MyTags.TopicName = (string)value;
                }
                else
                {
                    // Unlike the app name branch, this branch also writes the default to the tag
                    // after creating it.
                    MyTags.TopicName = EDGECONST.DEFAULT_TOPICNAME;
                    EGAPI.EgTagCreateEx(EGCONST.PROP_MYSERV_TOPICNAME, 1, MyTags.TopicName, "");
                    EGAPI.EgTagWrite(EGCONST.PROP_MYSERV_TOPICNAME, MyTags.TopicName);
                    edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceName, edge_FW.EG_LOG_WRN, string.Format("{0} tag not exist. Tag was generated by default. ", EGCONST.PROP_MYSERV_TOPICNAME));
                }

                // Returns 0 even when defaults were applied; only an exception gives -1, so a bad
                // cycle shows up only through the recorded last error.
                return 0;
            }
            catch (Exception e)
            {
                LOG(System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /******************************************************************/
        // START SERVICE TASK
        /******************************************************************/
        public int StartService()
        {
            try
            {
                // Run is set before the indicator write, so the Run tag publishes true. The
                // UpdateIndicator result is not checked, and 0 is returned.
                MyTags.Run = true;

                UpdateIndicator();

                return 0;
            }
            catch (Exception e)
            {
                LOG(System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /******************************************************************/
        // INIT SERVICE TASK
        /******************************************************************/
        public int InitService()
        {
            try
            {
                int iRet = 0;

                LOG("[LOG] Start " + EGCONST.SERVICENAME + " Service");

                // MsgHandler goes into the configuration before EgInit. After that, the tag names
                // are rebuilt from EGAPI.EGFW.ServiceRealName. The rebuild has to come after
                // EgInit and before GetProperty and CreateServiceTags, because both use those
                // names.
                edge_API.EDGECONFIG edgeConfig = EGAPI.EDGE_CONFIG_DEFAULT;
                edgeConfig.mInstMessFunc = MsgHandler;
                iRet = EGAPI.EgInit(edgeConfig);
                // If EgInit fails, its code is returned at once and nothing else is set up,
                // including the live timer.
                if (iRet != 0)
                {
                    WARN(iRet);
                    return iRet;
                }


                /***********************************************************/
                EGCONST.SET_EDGECONST(EGAPI.EGFW.ServiceRealName);
                /***********************************************************/

                iRet = GetProperty();
                // A GetProperty failure is only printed; start-up continues with whatever settings
                // were applied.
                if (iRet != 0)
                {
                    WARN(iRet);


                }

                // This code overwrites GetProperty's code, so the value InitService returns
                // reflects only tag creation.
                iRet = CreateServiceTags(); //check service tag , generate
                if (iRet != 0)
                {
                    WARN(iRet);

                }

                //Service start
                MyTags.State = EDGECONST.SERVICE_UP;
                // State is set just before StartService, so the indicator write inside it
                // publishes SERVICE_UP (1).
                StartService();


                // Service live indicator(1/sec) increase and update
                ServiceIndLiveTimer = new System.Timers.Timer();
                // The interval is 1000 ms; the handler stops and restarts the timer on each tick.
                ServiceIndLiveTimer.Interval = 1000;
                ServiceIndLiveTimer.Elapsed += OnTimedLiveIndicaterEvent;
                ServiceIndLiveTimer.Enabled = true;

                return iRet;
            }
            catch (Exception e)
            {
                LOG(System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /******************************************************************/
        // STOP SERVICE TASK
        /******************************************************************/
        public int KillService()
        {
            try
            {
                // Run is cleared first so the timer handler stops rearming. The indicators then go
                // out with Run false and State SERVICE_DOWN (0) before the API is finalised.
                MyTags.Run = false;
                MyTags.State = EDGECONST.SERVICE_DOWN;

                UpdateIndicator();

                EGAPI.EgFinalize();
                //stop timer
                lock (WMLOCK)
                    ServiceIndLiveTimer.Stop();
                return 0;

            }
            catch (Exception e)
            {
                LOG(System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Sends inMsgNo with the service's own mailbox name as both name arguments, logs the
        /// number at debug level and returns the send result unchanged.
        /// </summary>
        public int SendMyMbox(int inMsgNo)
        {
            int iRet = EGAPI.EgMailboxSend(EGAPI.EGFW.ServiceMboxName, EGAPI.EGFW.ServiceMboxName, inMsgNo);
            edge_FW._C_EgFW_PrintLog(EGAPI.EGFW.ServiceRealName, edge_FW.EG_LOG_DBG, "EgMailboxSend " + inMsgNo.ToString());
            return iRet;
        }

        /// <summary>
        /// CallerFilePath and CallerLineNumber are filled in automatically with the caller's file
        /// and position, so callers pass only the reason. The reason prints as eight lowercase hex
        /// digits; ERR_EGDDESVR_CYCLE, for example, prints as 0x01000002. Any exception from the
        /// console write is swallowed.
        /// </summary>
        public void WARN(int reason,
        [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                Console.WriteLine(EGCONST.SERVICENAME + " service warning at file(" + filePath + ") ,line(" + lineNumber + ")  ,reason 0x" + reason.ToString("x8"));
            }
            catch { }
        }


        /// <summary>
        /// Writes to the console with SERVICENAME as prefix and ignores exceptions while writing,
        /// so a failed log never reaches the caller.
        /// </summary>
        public void LOG(string message)
        {
            try
            {
                Console.WriteLine(EGCONST.SERVICENAME + " : " + message);
            }
            catch { }
        }
    }
}
