//EdgeConst.cs

namespace EgDDEsvr
{
    public class EDGECONST
    {
        /// <summary>
        /// Every name built in SET_EDGECONST starts with this prefix followed by SERVICENAME; a
        /// service named Svc gets "SERVICE.Svc.Status", for example.
        /// </summary>
        public const string TAG_PREFIX = "SERVICE.";

        /// <summary>
        /// MyTags.State takes these byte values, and UpdateIndicator publishes them on the Status
        /// tag.
        /// </summary>
        public const byte SERVICE_UP = 1;
        public const byte SERVICE_DOWN = 0;

        // The state before start-up, apart from SERVICE_UP and SERVICE_DOWN.
        public enum EG_PROC_STATUS
        {
            EG_PROC_INIT = 2
        }
        // The platform's stop message (101), which edgeCode.MsgHandler handles.
        public enum EG_SYSTEM_STATUS
        {
            EG_SYSTEM_SHUTDOWN = 0x65
        }
        // The DDE server could not start; in the ERR_EGDDESVR_ scheme below.
        public enum EG_DDE_RET_CD
        {
            /// <summary>
            /// Evaluates to 0x02000005, which fills the 0x0005 slot between
            /// ERR_EGDDESVR_TAG_NOEXIST and ERR_EGDDESVR_CLIENT_NOINFO.
            /// </summary>
            EG_DDE_RET_ERROR_OCCURED = (0x02 << 24) | 0x0005
        }


        public const string DEFAULT_TOPICNAME = "TagValue";
        /// <summary>
        /// GetProperty uses this when the Cycle tag is missing or its value is too small.
        /// </summary>
        public const int DEFAULT_CYCLE = 1000;
        /// <summary>
        /// Cycle values from 100 upward are kept; anything below is replaced by DEFAULT_CYCLE.
        /// </summary>
        public const int MIN_CYCLE = 100;

        public const int ERR_EGDDESVR_OK = 0x0;
        /// <summary>
        /// Error codes keep a group in the top byte and an index in the low 16 bits; (0x01 &lt;&lt;
        /// 24) | 0x0002 is 0x01000002, for example. Group 1 holds the start-up and cycle errors;
        /// group 2 holds the format, name, tag and client errors.
        /// </summary>
        public const int ERR_EGDDESVR_INIT = (0x01 << 24) | 0x0001;
        public const int ERR_EGDDESVR_CYCLE = (0x01 << 24) | 0x0002;
        public const int ERR_EGDDESVR_FORMAT = (0x02 << 24) | 0x0001;
        public const int ERR_EGDDESVR_TOPICNAME = (0x02 << 24) | 0x0002;
        public const int ERR_EGDDESVR_ITEMNAME = (0x02 << 24) | 0x0003;
        public const int ERR_EGDDESVR_TAG_NOEXIST = (0x02 << 24) | 0x0004;
        public const int ERR_EGDDESVR_CLIENT_NOINFO = (0x02 << 24) | 0x0006;

        //SERVICE_NAME               
        public string SERVICENAME;

        // Indicator
        public string IND_MYSERV_STATUS, IND_MYSERV_ERROR;
        public string IND_MYSERV_RUN, IND_MYSERV_LIVE;
        //Property
        public string PROP_MYSERV_APPNAME, PROP_MYSERV_TOPICNAME;
        public string PROP_MYSERV_CYCLE;

        //Tag
        public string TAG_MYSERV_DDE_CliNum;
        public string TAG_MYSERV_DDE_ConnectedOpen, TAG_MYSERV_DDE_ConnectedClose;
        public string TAG_MYSERV_DDE_WriteReqCount, TAG_MYSERV_DDE_ReadReqCount, TAG_MYSERV_DDE_MoniterReqCount;
        public string TAG_MYSERV_DDE_MoniterNum;
        public string TAG_MYSERV_DDE_LastErr;

        //Real-time interval statistics (1 update)
        public string TAG_MYSERV_READ_Live;
        public string TAG_MYSERV_READ_Delay;
        public string TAG_MYSERV_READ_DelayCount;
        public string TAG_MYSERV_READ_CycleTime;
        public string TAG_MYSERV_READ_CycleMin, TAG_MYSERV_READ_CycleMax;
        public string TAG_MYSERV_READ_AdviseCount;

        //Message
        public string TAG_MYSERV_MSG_RUN;
        public string TAG_MYSERV_MSG_STOP;
        public string TAG_MYSERV_MSG_Unknown;

        /// <summary>
        /// Builds the names at once, so the fields can be used before InitService rebuilds them.
        /// </summary>
        public EDGECONST(string Name)
        {
            // SET EDGE CONST VARIABLE
            SET_EDGECONST(Name);
        }

        /// <summary>
        /// Overwrites SERVICENAME and every derived name, so calling it again, as InitService does
        /// with the platform's service name, changes all tag names. With Name "Svc", the
        /// client-count tag becomes "SERVICE.Svc.DDE.ClientNum" and the run message tag
        /// "SERVICE.Svc.MSG.RUN".
        /// </summary>
        public void SET_EDGECONST(string Name)
        {
            // SET EDGE CONST VARIABLE
            SERVICENAME = Name;
            IND_MYSERV_STATUS = TAG_PREFIX + SERVICENAME + ".Status";
            IND_MYSERV_ERROR = TAG_PREFIX + SERVICENAME + ".Error";
            IND_MYSERV_RUN = TAG_PREFIX + SERVICENAME + ".Run";
            IND_MYSERV_LIVE = TAG_PREFIX + SERVICENAME + ".Live";

            PROP_MYSERV_CYCLE = TAG_PREFIX + SERVICENAME + ".Cycle";
            PROP_MYSERV_APPNAME = TAG_PREFIX + SERVICENAME + ".AppName";
            PROP_MYSERV_TOPICNAME = TAG_PREFIX + SERVICENAME + ".TopicName";

            // DDE statistics tags sit under a ".DDE." segment, read statistics under ".READ." and
            // the message counters under ".MSG.".
            TAG_MYSERV_DDE_CliNum = TAG_PREFIX + SERVICENAME + ".DDE.ClientNum";
            TAG_MYSERV_DDE_ConnectedOpen = TAG_PREFIX + SERVICENAME + ".DDE.ConnectedOpen";
            TAG_MYSERV_DDE_ConnectedClose = TAG_PREFIX + SERVICENAME + ".DDE.ConnectedClose";
            TAG_MYSERV_DDE_WriteReqCount = TAG_PREFIX + SERVICENAME + ".DDE.WriteReqCount";
            TAG_MYSERV_DDE_ReadReqCount = TAG_PREFIX + SERVICENAME + ".DDE.ReadReqCount";
            TAG_MYSERV_DDE_MoniterReqCount = TAG_PREFIX + SERVICENAME + ".DDE.MoniterReqCount";
            TAG_MYSERV_DDE_MoniterNum = TAG_PREFIX + SERVICENAME + ".DDE.MoniterNum";
            TAG_MYSERV_DDE_LastErr = TAG_PREFIX + SERVICENAME + ".DDE.LastErr";

            TAG_MYSERV_READ_Live = TAG_PREFIX + SERVICENAME + ".READ.Live";
            TAG_MYSERV_READ_Delay = TAG_PREFIX + SERVICENAME + ".READ.Delay";
            TAG_MYSERV_READ_DelayCount = TAG_PREFIX + SERVICENAME + ".READ.DelayCount";
            TAG_MYSERV_READ_CycleTime = TAG_PREFIX + SERVICENAME + ".READ.CycleTime";
            TAG_MYSERV_READ_CycleMin = TAG_PREFIX + SERVICENAME + ".READ.CycleMin";
            TAG_MYSERV_READ_CycleMax = TAG_PREFIX + SERVICENAME + ".READ.CycleMax";
            TAG_MYSERV_READ_AdviseCount = TAG_PREFIX + SERVICENAME + ".READ.AdviseCount";

            TAG_MYSERV_MSG_RUN = TAG_PREFIX + SERVICENAME + ".MSG.RUN";
            TAG_MYSERV_MSG_STOP = TAG_PREFIX + SERVICENAME + ".MSG.STOP";
            TAG_MYSERV_MSG_Unknown = TAG_PREFIX + SERVICENAME + ".MSG.Unknown";
        }
    }
}
