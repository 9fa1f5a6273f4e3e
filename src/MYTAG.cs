/*
 * Holds the server's settings and run-time counters as public fields and mirrors selected ones
 * into edge tags through the API given to the constructor. Callers raise most counters directly
 * and write their tags themselves, while SetLastError and Update_OnAdviseTime update the field and
 * its tag together.
 */
using System;

namespace EgDDEsvr
{
    public class MYTAG
    {
        private RTedge.edge_API _egAPI;
        private EDGECONST _egConst;

        public Byte State;
        public bool Run;
        public bool Error;
        public UInt32 Live;
        public UInt32 Cycle;
        public String AppName;
        public String TopicName;
        public UInt32 DdeClientNum;
        public UInt32 DdeCliOpen;
        public UInt32 DdeCliClose;
        public UInt32 DdeWriteReqCount;
        public UInt32 DdeReadReqCount;
        public UInt32 DdeMoniterReqCount;
        public UInt32 DdeMoniterNum;
        public Int32 DdeLastErr;
        public UInt32 ReadLive;
        public bool ReadDelay;
        public UInt32 ReadDelayCount;
        public UInt32 AdviseCount;
        public float ReadCycleTime;
        public float ReadCycleMin;
        public float ReadCycleMax;

        public UInt32 MsgRUN;
        public UInt32 MsgSTOP;
        public UInt32 MsgUnknown;


        //タグ登録
        public MYTAG(RTedge.edge_API egAPI, EDGECONST egConst)
        {
            _egAPI = egAPI;
            _egConst = egConst;

            State = (Byte)EDGECONST.EG_PROC_STATUS.EG_PROC_INIT;
            Run = false;
            Error = false;
            Live = 0;
            // EgDDEServer uses Cycle as the advise timer interval in milliseconds, and
            // Update_OnAdviseTime uses it as the delay limit.
            Cycle = EDGECONST.DEFAULT_CYCLE;
            AppName = "";
            TopicName = "";
            DdeClientNum = 0;
            DdeCliOpen = 0;
            DdeCliClose = 0;
            DdeWriteReqCount = 0;
            DdeReadReqCount = 0;
            DdeMoniterReqCount = 0;
            DdeMoniterNum = 0;
            DdeLastErr = 0;
            ReadLive = 0;
            ReadDelay = false;
            ReadDelayCount = 0;
            AdviseCount = 0;
            ReadCycleTime = 0;
            ReadCycleMin = 0;
            ReadCycleMax = 0;

            MsgRUN = 0;
            MsgSTOP = 0;
            MsgUnknown = 0;
        }

        /// <summary>
        /// Writes the tag only on a change, so repeated failures of one kind cause one write; a
        /// different code in between makes the next one write again.
        /// </summary>
        public void SetLastError(int errCode)
        { 
            if (DdeLastErr != errCode)
            {
                DdeLastErr = errCode;
                _egAPI.EgTagWrite(_egConst.TAG_MYSERV_DDE_LastErr, DdeLastErr);
            }
        }

        /// <summary>
        /// time is one polling pass in milliseconds. Min treats 0 as unset: from 0, a pass of 5
        /// sets it to 5, a later 3 lowers it to 3, and a later 0 is ignored. With Cycle 100, a pass
        /// of 120 sets Delay and counts one delay, a later 80 clears Delay, and exactly 100 changes
        /// neither.
        /// </summary>
        public void Update_OnAdviseTime(float time)
        {
            ReadCycleTime = time;
            _egAPI.EgTagWrite(_egConst.TAG_MYSERV_READ_CycleTime, ReadCycleTime);
            if (ReadCycleMin == 0 || (ReadCycleMin > time && time != 0)) 
            {
                ReadCycleMin = time;
                _egAPI.EgTagWrite(_egConst.TAG_MYSERV_READ_CycleMin, ReadCycleMin);
            }
            if (ReadCycleMax < time)
            {
                ReadCycleMax = time;
                _egAPI.EgTagWrite(_egConst.TAG_MYSERV_READ_CycleMax, ReadCycleMax);
            }
            if (Cycle < time)
            {
                ReadDelay = true;
                _egAPI.EgTagWrite(_egConst.TAG_MYSERV_READ_Delay, true);
                ReadDelayCount++;
                _egAPI.EgTagWrite(_egConst.TAG_MYSERV_READ_DelayCount, ReadDelayCount);
            }
            else if (Cycle > time && ReadDelay == true)
            {
                ReadDelay = false;
                _egAPI.EgTagWrite(_egConst.TAG_MYSERV_READ_Delay, false);
            }
        }
    }
}
