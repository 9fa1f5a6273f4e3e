/*
 * Serves edge API tags to DDE clients through NDde. Each DDE callback checks format, topic and
 * item, then maps poke, request and advise traffic onto EgTagWrite and EgTagRead, updating status
 * counters in EgProc.MyTags. Connected conversations are tracked by handle in DdeCliInfo, and each
 * watched item is kept once in AdviseTags together with the handles watching it. Start registers
 * the service; the first accepted advise creates a timer that, every MyTags.Cycle milliseconds,
 * rereads every watched tag and calls Advise for changed ones, so NDde calls OnAdvise to fetch the
 * cached string. End unregisters, stops the timer and empties both maps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Timers;
using NDde.Server;

namespace EgDDEsvr
{
    /// <summary>
    /// Most overrides below refuse the request or do nothing when a check fails, and each check
    /// records its error code through MyTags.SetLastError.
    /// </summary>
    public class EgDDEServer : DdeServer
    {
        /// <summary>
        /// Stays null until InitAdviseLoopTimer runs on the first accepted advise, so IntervalState
        /// does nothing before that. It is also the lock object that IntervalState and
        /// OnTimerElapsed use around Enabled.
        /// </summary>
        private System.Timers.Timer _AdviseLoopTimer = null;
        private edgeCode EgProc;
        /// <summary>
        /// Keyed by conversation handle. Each entry counts how often that handle connected and
        /// lists the items it advises, which ClearCliInfo uses to drop its advise registrations on
        /// disconnect.
        /// </summary>
        public IDictionary<System.IntPtr, DdeInfo> DdeCliInfo;
        /// <summary>
        /// One entry per advised item name, however many clients watch it; the entry keeps the last
        /// value as a string plus the watching handles. The timer pass enumerates it while DDE
        /// callbacks add and remove entries, which a ConcurrentDictionary allows without throwing.
        /// </summary>
        public IDictionary<String, AdviseTagInfo> AdviseTags;

        /// <summary>
        /// service is the DDE service name clients connect to; nothing is registered until Start
        /// calls Register.
        /// </summary>
        public EgDDEServer(String service, edgeCode egProc) : base(service)  //NDDE
        {
            DdeCliInfo = new ConcurrentDictionary<System.IntPtr, DdeInfo>();
            AdviseTags = new ConcurrentDictionary<String, AdviseTagInfo>();
            EgProc = egProc;
        }

        public override void Register()  //NDDE
        {
            base.Register();
        }
        public override void Unregister()  //NDDE
        {
            base.Unregister();
        }

        /// <summary>
        /// Only conversations on the configured MyTags.TopicName topic are accepted.
        /// </summary>
        protected override bool OnBeforeConnect(string topic)
        {
            if (false == CheckTopicName(topic))
                return false;
            return true;
        }
        /// <summary>
        /// Exceptions are logged with the conversation's service, topic and handle rather than
        /// propagated into NDde.
        /// </summary>
        protected override void OnAfterConnect(DdeConversation conversation)
        {
            try
            {
                AddCliInfo(conversation);
                EgProc.MyTags.DdeCliOpen++;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_ConnectedOpen, EgProc.MyTags.DdeCliOpen);
            }
            catch (Exception exp)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnAfterConnect() error!! AppName:{0} Topic:{1} Handle:{2}", conversation.Service, conversation.Topic, conversation.Handle));
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnAfterConnect() error message:{0}", exp.Message));
            }
        }
        /// <summary>
        /// Releases the handle's advise registrations and lowers its connection count before the
        /// close is counted.
        /// </summary>
        protected override void OnDisconnect(DdeConversation conversation)
        {
            try
            {
                ClearCliInfo(conversation.Handle);
                EgProc.MyTags.DdeCliClose++;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_ConnectedClose, EgProc.MyTags.DdeCliClose);
            }
            catch (Exception exp)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnDisconnect() error!! AppName:{0} Topic:{1} Handle:{2}", conversation.Service, conversation.Topic, conversation.Handle));
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnDisconnect() error message:{0}", exp.Message));
            }
        }

        /// <summary>
        /// Accepts a hot link only for format 1, the configured topic, a non-empty item and a
        /// handle already recorded by OnAfterConnect. The item is added to the client's list only
        /// after AddAdviseTagInfo succeeds, so that list holds only registered items.
        /// </summary>
        protected override bool OnStartAdvise(DdeConversation conversation, string item, int format)
        {
            try
            {
                if (false == CheckFormat(format))
                    return false;
                if (false == CheckTopicName(conversation.Topic))
                    return false;
                if (false == CheckItemName(item))
                    return false;
                if (!DdeCliInfo.ContainsKey(conversation.Handle))
                {
                    EgProc.MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_CLIENT_NOINFO);
                    return false;
                }

                Boolean res = AddAdviseTagInfo(conversation, item);
                if (res)
                {
                    DdeCliInfo[conversation.Handle].AddItem(item);
                    // AdviseTags first becomes non-empty here, so this is where the polling timer
                    // can be created.
                    InitAdviseLoopTimer();
                }
                return res;
            }
            catch (Exception)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnStartAdvise() error!! item:{0} format:{1}", item, format));
                return false;
            }
        }
        /// <summary>
        /// Undoes OnStartAdvise: the item is taken off the client, then the client off the tag. A
        /// failed check just returns, since a stop has nothing to refuse.
        /// </summary>
        protected override void OnStopAdvise(DdeConversation conversation, string item)
        {
            try
            {
                if (false == CheckTopicName(conversation.Topic))
                    return;
                if (!DdeCliInfo.ContainsKey(conversation.Handle))
                    return;
                if (false == CheckItemName(item))
                    return;

                DdeCliInfo[conversation.Handle].DelItem(item);
                ClearAdviseTagInfo(conversation.Handle, item);
            }
            catch (Exception)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnStopAdvise() error!! item:{0}", item));
            }
        }

        /// <summary>
        /// Every execute command is acknowledged as processed without being acted on.
        /// </summary>
        protected override ExecuteResult OnExecute(DdeConversation conversation, string command)
        {
	        return ExecuteResult.Processed;
        }

        /// <summary>
        /// Writes a client's text value into the tag named by item. The tag's Type property selects
        /// which parser and which typed EgTagWrite overload are used.
        /// </summary>
        protected override PokeResult OnPoke(DdeConversation conversation, string item, byte[] data,int format)
        {
            try
            {
                if (false == CheckFormat(format))
                    return PokeResult.NotProcessed;
                if (false == CheckTopicName(conversation.Topic))
                    return PokeResult.NotProcessed;
                if (false == CheckItemName(item))
                    return PokeResult.NotProcessed;

                // The write request is counted before the tag is looked up, so requests for
                // unknown tags are counted too.
                EgProc.MyTags.DdeWriteReqCount++;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_WriteReqCount, EgProc.MyTags.DdeWriteReqCount);

                Object objDataType = new Object();
                if (0 != EgProc.EGAPI.EgTagGetProperty(item, "Type", ref objDataType))
                {
                    EgProc.MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_TAG_NOEXIST);
                    return PokeResult.NotProcessed;
                }

                String sData = Encoding.ASCII.GetString(data);
                // TagVar overlays all its members; only the member matching the type code is
                // filled and written.
                TagVar poke = new TagVar();
                // The unboxing cast needs the property to be a boxed UInt16; anything else throws
                // and ends in the catch as NotProcessed. Example: type 6 with data "42" parses to
                // Int32 42 and writes it. Data "4x" fails TryParse, so nothing is written, yet the
                // poke still returns Processed.
                switch ((UInt16)objDataType)
                {
                    case 1:
                        if (Boolean.TryParse(sData, out poke.boVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.boVal);//true or false
                        break;
                    case 2:
                        if (SByte.TryParse(sData, out poke.sbVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.sbVal);//-128～127
                        break;
                    case 3:
                        if (Byte.TryParse(sData, out poke.byVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.byVal);//0～255
                        break;
                    case 4:
                        if (Int16.TryParse(sData, out poke.shVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.shVal);
                        break;
                    case 5:
                        if (UInt16.TryParse(sData, out poke.usVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.usVal);
                        break;
                    case 6:
                        if (Int32.TryParse(sData, out poke.inVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.inVal);
                        break;
                    case 7:
                        if (UInt32.TryParse(sData, out poke.uiVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.uiVal);
                        break;
                    case 8:
                        if (Int64.TryParse(sData, out poke.loVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.loVal);
                        break;
                    case 9:
                        if (UInt64.TryParse(sData, out poke.ulVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.ulVal);
                        break;
                    case 10:
                        if (Single.TryParse(sData, out poke.flVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.flVal);
                        break;
                    case 11:
                        if (Double.TryParse(sData, out poke.doVal))
                            EgProc.EGAPI.EgTagWrite(item, poke.doVal);
                        break;
                    default: //この処理は到達しない筈
                        break;
                }
                return PokeResult.Processed;
            }
            catch (Exception)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnPoke() error!! item:{0}", item));
                return PokeResult.NotProcessed;
            }
        }

        /// <summary>
        /// Answers a one-shot read with the tag's current value as zero-terminated text. If the tag
        /// has no Type property or the code is outside 1 to 11, sData stays empty and the reply is
        /// just the terminating zero.
        /// </summary>
        protected override RequestResult OnRequest(DdeConversation conversation, string item,int format)
        {
            try
            {
                if (false == CheckFormat(format))
                    return RequestResult.NotProcessed;
                if (false == CheckTopicName(conversation.Topic))
                    return RequestResult.NotProcessed;
                if (false == CheckItemName(item))
                    return RequestResult.NotProcessed;

                EgProc.MyTags.DdeReadReqCount++;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_ReadReqCount, EgProc.MyTags.DdeReadReqCount);

                String sData = "";
                Object objDataType = new Object();
                Object objVal = new Object();
                if (0 == EgProc.EGAPI.EgTagGetProperty(item, "Type", ref objDataType))
                {
                    EgProc.EGAPI.EgTagRead(item, ref objVal, false);
                    // Each case's cast needs objVal to be boxed as the type for that code; a
                    // mismatch throws and the request returns NotProcessed.
                    switch ((UInt16)objDataType)
                    {
                        case 1:
                            sData = ((Boolean)objVal).ToString();
                            break;
                        case 2:
                            sData = ((SByte)objVal).ToString();
                            break;
                        case 3:
                            sData = ((Byte)objVal).ToString();
                            break;
                        case 4:
                            sData = ((Int16)objVal).ToString();
                            break;
                        case 5:
                            sData = ((UInt16)objVal).ToString();
                            break;
                        case 6:
                            sData = ((Int32)objVal).ToString();
                            break;
                        case 7:
                            sData = ((UInt32)objVal).ToString();
                            break;
                        case 8:
                            sData = ((Int64)objVal).ToString();
                            break;
                        case 9:
                            sData = ((UInt64)objVal).ToString();
                            break;
                        case 10:
                            sData = ((float)objVal).ToString();
                            break;
                        case 11:
                            sData = ((double)objVal).ToString();
                            break;
                        default:
                            break;
                    }
                }
                // Uses Encoding.Default, whereas OnPoke and OnAdvise use ASCII.
                return new RequestResult(Encoding.Default.GetBytes(sData + "\0"));
            }
            catch (Exception)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnRequest() error!! item:{0} format:{1}", item,format));
                return RequestResult.NotProcessed;
            }
        }

        /// <summary>
        /// NDde calls this after Advise to fetch a hot-link value. It returns the string cached in
        /// AdviseTags instead of reading the tag again, and null refuses the request. The topic
        /// arrives as a parameter because no conversation is passed.
        /// </summary>
        protected override byte[] OnAdvise(string topic, string item,int format)
        {
            byte[] result = null;
            try
            {
                if (false == CheckFormat(format))
                    return result;
                if (false == CheckTopicName(topic))
                    return result;
                if (false == CheckItemName(item))
                    return result;
                if (!AdviseTags.ContainsKey(item))
                    return result;

                // StrData holds the value from the entry's creation or its last UpdateData, sent
                // as ASCII plus a terminating zero.
                result = Encoding.ASCII.GetBytes(AdviseTags[item].StrData + "\0");
                return result;
            }
            catch (Exception)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, String.Format("OnAdvise() error!! item:{0} format:{1}", item, format));
                return result;
            }
        }

        /// <summary>
        /// Registration exceptions are reported as false. IntervalState acts only if an advise
        /// timer already exists, which it does not on a first start.
        /// </summary>
        public Boolean Start()
        {
            try
            {
                Register();
                IntervalState(true);
                return IsRegistered;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Unregisters first: OnTimerElapsed re-enables the timer only while IsRegistered, so a
        /// pass still running will not turn it back on, and IntervalState(false) stops an idle
        /// timer. The finally clears both maps even if Unregister threw.
        /// </summary>
        public void End()
        {
            try
            {
                Unregister();
            }
            catch (Exception)
            {
            }
            finally
            {
                IntervalState(false);
                DdeCliInfo.Clear();
                AdviseTags.Clear();
            }
        }


        /// <summary>
        /// Creates the single advise timer; later calls do nothing once it exists. Cycle is read
        /// only here, so a later change to it does not reach the running timer.
        /// </summary>
        private void InitAdviseLoopTimer()
        {
            if (_AdviseLoopTimer == null && AdviseTags.Count > 0)
            {
                _AdviseLoopTimer = new System.Timers.Timer();
                _AdviseLoopTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
                _AdviseLoopTimer.Interval = EgProc.MyTags.Cycle;
                _AdviseLoopTimer.Enabled = true;
            }
        }

        //　タイマのON/OFF
        private void IntervalState(Boolean state)
        {
            // Locks on the timer so this cannot interleave with the re-enable at the end of
            // OnTimerElapsed.
            if (_AdviseLoopTimer != null)
                lock (_AdviseLoopTimer)
                    _AdviseLoopTimer.Enabled = state;
        }

        /// <summary>
        /// One polling pass: reads every advised tag and calls Advise for each one whose UpdateData
        /// reports a change, so NDde asks OnAdvise for the new string. The pass time goes to
        /// MyTags.Update_OnAdviseTime, which flags passes longer than Cycle.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                // With no advised items the timer stays enabled and the pass returns early,
                // skipping the stopwatch and counters below.
                if (AdviseTags.Count == 0)
                    return;

                // Disabling the timer for the whole pass stops a slow pass from overlapping the
                // next Elapsed event; it is re-enabled after the catch while still registered.
                _AdviseLoopTimer.Enabled = false;
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                // ReadLive rises once per pass that has items, acting as a heartbeat tag.
                EgProc.MyTags.ReadLive++;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_READ_Live, EgProc.MyTags.ReadLive);

                Object objVal = new Object();
                foreach (var tag in AdviseTags)
                {
                    // One object slot is reused for every read, and UpdateData receives it right
                    // after each read.
                    EgProc.EGAPI.EgTagRead(tag.Key, ref objVal, false);
                    if (tag.Value.UpdateData(objVal))
                    {
                        // Advise uses the configured topic, the only one the server accepts.
                        Advise(EgProc.MyTags.TopicName, tag.Key);
                        EgProc.MyTags.AdviseCount++;
                    }
                }
                // AdviseCount is cumulative across passes and written once per pass, not once per
                // change.
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_READ_AdviseCount, EgProc.MyTags.AdviseCount);

                sw.Stop();
                EgProc.MyTags.Update_OnAdviseTime((float)sw.Elapsed.TotalMilliseconds);
            }
            catch (Exception exp)
            {
                RTedge.edge_FW._PrintSysLog(EgProc.EGCONST.SERVICENAME, RTedge.edge_FW.EG_LOG_ERR, "OnTimerElapsed() Error!!  " + exp.Message);
            }
            // Reached after success and after a logged error, so a failing pass does not stop
            // polling while the server stays registered.
            lock (_AdviseLoopTimer)
                if (IsRegistered)
                    _AdviseLoopTimer.Enabled = true;
        }

        /// <summary>
        /// A handle seen again gets its RefCount raised instead of a second entry. The client count
        /// and its tag change only on a handle's first connection.
        /// </summary>
        private void AddCliInfo(DdeConversation conversation)
        {
            if (!DdeCliInfo.ContainsKey(conversation.Handle))
            {
                DdeCliInfo.Add(conversation.Handle, new DdeInfo{Handle=conversation.Handle,Service=conversation.Service,Topic=conversation.Topic,RefCount=1});
                EgProc.MyTags.DdeClientNum++;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_CliNum, EgProc.MyTags.DdeClientNum);
            }
            else
            {
                DdeCliInfo[conversation.Handle].RefCount++;
            }
        }

        /// <summary>
        /// Handles a disconnect: drops the handle from every tag it advises, then lowers its
        /// RefCount or removes it. Example: tag A watched by two handles loses this one through
        /// DelClient, while tag B watched only by it is removed from AdviseTags, so later timer
        /// passes no longer read B.
        /// </summary>
        private void ClearCliInfo(System.IntPtr pCli)
        {
            if (!DdeCliInfo.ContainsKey(pCli))
                return;

            if (DdeCliInfo[pCli].AdviseItem != null && DdeCliInfo[pCli].AdviseItem.Count > 0)
            {
                foreach (var item in DdeCliInfo[pCli].AdviseItem)
                {
                    if (AdviseTags.ContainsKey(item))
                    {
                        if (AdviseTags[item].Client.Count == 1)
                        {
                            AdviseTags.Remove(item);
                        }
                        else
                        {
                            AdviseTags[item].DelClient(pCli);
                        }
                    }
                }

                // MoniterNum is set from the map's size instead of being decremented, so it
                // matches the items that remain.
                EgProc.MyTags.DdeMoniterNum = (UInt32)AdviseTags.Count;
                EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_MoniterNum, EgProc.MyTags.DdeMoniterNum);
            }

            // RefCount 2 becomes 1 and the entry stays; RefCount 1 removes the entry. The client
            // count is then taken from the map size.
            if (DdeCliInfo[pCli].RefCount > 1)
            {
                DdeCliInfo[pCli].RefCount--;
            }
            else
            {
                DdeCliInfo.Remove(pCli);
            }
            EgProc.MyTags.DdeClientNum = (UInt32)DdeCliInfo.Count;
            EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_CliNum, EgProc.MyTags.DdeClientNum);
        }
        /// <summary>
        /// Returns true when the item is now advised for this handle. A new item needs a Type
        /// property: its current value is read and stored, and Advise is called at once so the
        /// client gets an initial value. An existing item only gains the handle as another client.
        /// A missing tag sets ERR_EGDDESVR_TAG_NOEXIST and returns false.
        /// </summary>
        private Boolean AddAdviseTagInfo(DdeConversation conversation, string item)
        {
            Boolean res = false;
            if (!AdviseTags.ContainsKey(item))
            {
                Object objDataType = new Object();
                if (0 == EgProc.EGAPI.EgTagGetProperty(item, "Type", ref objDataType))
                {
                    Object objVal = new Object();
                    EgProc.EGAPI.EgTagRead(item, ref objVal, false);
                    AdviseTags.Add(item, new AdviseTagInfo(item, (UInt16)objDataType, objVal, conversation.Handle));
                    Advise(conversation.Topic, item);
                    EgProc.MyTags.DdeMoniterReqCount++;
                    EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_MoniterReqCount, EgProc.MyTags.DdeMoniterReqCount);
                    EgProc.MyTags.DdeMoniterNum = (UInt32)AdviseTags.Count;
                    EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_MoniterNum, EgProc.MyTags.DdeMoniterNum);
                    res = true;
                }
                else
                {
                    EgProc.MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_TAG_NOEXIST);
                }
            }
            else
            {
                AdviseTags[item].AddClient(conversation.Handle);
                res = true;
            }
            return res;
        }
        /// <summary>
        /// The per-item step of ClearCliInfo: with a single client the entry is removed and
        /// MoniterNum updated; otherwise only this handle is taken off.
        /// </summary>
        private void ClearAdviseTagInfo(System.IntPtr pCli, string item)
        {
            if (AdviseTags.ContainsKey(item))
            {
                if (AdviseTags[item].Client.Count == 1)
                {
                    AdviseTags.Remove(item);
                    EgProc.MyTags.DdeMoniterNum = (UInt32)AdviseTags.Count;
                    EgProc.EGAPI.EgTagWrite(EgProc.EGCONST.TAG_MYSERV_DDE_MoniterNum, EgProc.MyTags.DdeMoniterNum);
                }
                else
                {
                    AdviseTags[item].DelClient(pCli);
                }
            }
        }

        /// <summary>
        /// Only clipboard format 1 passes; every other format records ERR_EGDDESVR_FORMAT.
        /// </summary>
        private Boolean CheckFormat(int format)
        {
            if (1 != format)
            {
                EgProc.MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_FORMAT);
                return false;
            }
	        return true;
        }
        /// <summary>
        /// The string != compare is ordinal, so a topic differing only in letter case is refused.
        /// </summary>
        private Boolean CheckTopicName(String topic)
        {
            if (topic != EgProc.MyTags.TopicName)
            {
                EgProc.MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_TOPICNAME);
                return false;
            }
	        return true;
        }
        /// <summary>
        /// Null or empty item names are refused with ERR_EGDDESVR_ITEMNAME.
        /// </summary>
        private Boolean CheckItemName(String item)
        {
            if(string.IsNullOrEmpty(item))
            {
                EgProc.MyTags.SetLastError(EDGECONST.ERR_EGDDESVR_ITEMNAME);
                return false;
            }
	        return true;
        }
    }

    /// <summary>
    /// Explicit layout puts every member at offset 0, so the struct holds one value at a time;
    /// OnPoke uses it as the target of the TryParse out arguments.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct TagVar
    {
        [FieldOffset(0)]
        public bool boVal;
        [FieldOffset(0)]
        public SByte sbVal;
        [FieldOffset(0)]
        public Byte byVal;
        [FieldOffset(0)]
        public Int16 shVal;
        [FieldOffset(0)]
        public UInt16 usVal;
        [FieldOffset(0)]
        public Int32 inVal;
        [FieldOffset(0)]
        public UInt32 uiVal;
        [FieldOffset(0)]
        public Int64 loVal;
        [FieldOffset(0)]
        public UInt64 ulVal;
        [FieldOffset(0)]
        public float flVal;
        [FieldOffset(0)]
        public double doVal;
    }
}
