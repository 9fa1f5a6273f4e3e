/*
 * Keeps the latest value of one advised tag together with the conversation handles that watch it,
 * and decides when that value has to be reported again. The constructor stores an initial value
 * under a numeric type code and registers the first handle. UpdateData then compares each new
 * value with the stored one, refreshes the text form and reports whether anything changed. The
 * Force flag is set at construction, so the first UpdateData after it always reports a change,
 * even for an identical value.
 */
using System;
using System.Collections.Generic;

namespace EgDDEsvr
{
    public class AdviseTagInfo
    {
        private string m_srTag;
        private ushort m_usTagType;
        /// <summary>
        /// Only the member that matches m_usTagType is written or read; this class never touches
        /// the other members.
        /// </summary>
        private TagVar m_unData;
        /// <summary>
        /// Text form of the current value, made with ToString under the current culture, so a float
        /// of 1.5 may read "1,5" in some locales. After construction with a type code outside 1 to
        /// 11 it stays null unless it is set through StrData.
        /// </summary>
        private string m_srData;
        /// <summary>
        /// While true, the next UpdateData returns true whatever the value is; UpdateData clears it
        /// after one use.
        /// </summary>
        private bool m_boForce;

        /// <summary>
        /// Conversation handles that watch this tag; duplicates are possible because AddClient does
        /// not check for them.
        /// </summary>
        private List<System.IntPtr> m_pCli;

        public string TagName
        {
            get { return m_srTag; }
            set { m_srTag = value; }
        }

        public ushort TagType
        {
            get { return m_usTagType; }
            set { m_usTagType = value; }
        }

        public TagVar Data
        {
            get { return m_unData; }
            set
            {
                m_unData = value;
            }
        }

        public string StrData
        {
            get { return m_srData; }
            set
            {
                m_srData = value;
            }
        }

        /// <summary>
        /// Setting this to true makes the next UpdateData report one change even if the value is
        /// the same.
        /// </summary>
        public bool Force
        {
            get { return m_boForce; }
            set { m_boForce = value; }
        }
        //Conversation handle list

        public List<System.IntPtr> Client
        {
            get { return m_pCli; }
            set { m_pCli = value; }
        }

        //constructor
        public AdviseTagInfo(string srTagName, ushort usTagType, object val, System.IntPtr pCli)
        {
            // Forcing here means the first UpdateData reports the starting value again, even when
            // it has not changed.
            m_boForce = true;
            this.m_srTag = srTagName;
            this.m_usTagType = usTagType;
            // Each case unboxes val to the exact type of its code, so a boxed value of another
            // type throws InvalidCastException instead of converting. For example, a boxed int
            // passed with code 8 throws. A code outside 1 to 11 matches no case, which leaves Data
            // untouched and StrData null.
            switch (m_usTagType)
            {
                case 1: //bool
                    m_unData.boVal = (bool)val;
                    m_srData = m_unData.boVal.ToString();
                    break;
                case 2: //sbyte
                    m_unData.sbVal = (sbyte)val;
                    m_srData = m_unData.sbVal.ToString();
                    break;
                case 3: //byte
                    m_unData.byVal = (byte)val;
                    m_srData = m_unData.byVal.ToString();
                    break;
                case 4: //short
                    m_unData.shVal = (short)val;
                    m_srData = m_unData.shVal.ToString();
                    break;
                case 5: //ushort
                    m_unData.usVal = (ushort)val;
                    m_srData = m_unData.usVal.ToString();
                    break;
                case 6: //int
                    m_unData.inVal = (int)val;
                    m_srData = m_unData.inVal.ToString();
                    break;
                case 7: //uint
                    m_unData.uiVal = (uint)val;
                    m_srData = m_unData.uiVal.ToString();
                    break;
                case 8: //long
                    m_unData.loVal = (long)val;
                    m_srData = m_unData.loVal.ToString();
                    break;
                case 9: //ulong
                    m_unData.ulVal = (ulong)val;
                    m_srData = m_unData.ulVal.ToString();
                    break;
                case 10: //float
                    m_unData.flVal = (float)val;
                    m_srData = m_unData.flVal.ToString();
                    break;
                case 11: //double
                    m_unData.doVal = (double)val;
                    m_srData = m_unData.doVal.ToString();
                    break;
            }
            // The list always starts with the handle of the creating conversation, so Client holds
            // one entry after construction.
            Client = new List<IntPtr>();
            Client.Add(pCli);
        }
        /// <summary>
        /// Appends the handle; the list is only recreated if Client was set to null from outside.
        /// </summary>
        public void AddClient(System.IntPtr hCli)
        {
            if (Client == null)
                Client = new List<IntPtr>();
            Client.Add(hCli);
        }

        /// <summary>
        /// List.Remove drops only the first matching handle, so a handle added twice stays
        /// registered once. A handle that is not in the list is ignored.
        /// </summary>
        public void DelClient(System.IntPtr hCli)
        {
            Client.Remove(hCli);
        }

        /// <summary>
        /// Returns true when val differs from the stored value of the tag's type, or when Force is
        /// set. Example with type 6: after construction with 5, UpdateData(5) returns true because
        /// of Force and clears Force. A second UpdateData(5) then returns false, and UpdateData(7)
        /// returns true and sets StrData to "7".
        /// </summary>
        public bool UpdateData(object val)
        {
            //data check
            bool boChg = false;
            // The same exact-type unboxing as in the constructor applies here. With an unknown
            // type code nothing is compared, so only Force can make the result true.
            switch (m_usTagType)
            {
                case 1: //bool
                    if (this.m_unData.boVal != (bool)val)
                    {
                        m_unData.boVal = (bool)val;
                        m_srData = m_unData.boVal.ToString();
                        boChg = true;
                    }
                    break;
                case 2: //sbyte
                    if (this.m_unData.sbVal != (sbyte)val)
                    {
                        m_unData.sbVal = (sbyte)val;
                        m_srData = m_unData.sbVal.ToString();
                        boChg = true;
                    }
                    break;
                case 3: //byte
                    if (this.m_unData.byVal != (byte)val)
                    {
                        m_unData.byVal = (byte)val;
                        m_srData = m_unData.byVal.ToString();
                        boChg = true;
                    }
                    break;
                case 4: //short
                    if (this.m_unData.shVal != (short)val)
                    {
                        m_unData.shVal = (short)val;
                        m_srData = m_unData.shVal.ToString();
                        boChg = true;
                    }
                    break;
                case 5: //ushort
                    if (this.m_unData.usVal != (ushort)val)
                    {
                        m_unData.usVal = (ushort)val;
                        m_srData = m_unData.usVal.ToString();
                        boChg = true;
                    }
                    break;
                case 6: //int
                    if (this.m_unData.inVal != (int)val)
                    {
                        m_unData.inVal = (int)val;
                        m_srData = m_unData.inVal.ToString();
                        boChg = true;
                    }
                    break;
                case 7: //uint
                    if (this.m_unData.uiVal != (uint)val)
                    {
                        m_unData.uiVal = (uint)val;
                        m_srData = m_unData.uiVal.ToString();
                        boChg = true;
                    }
                    break;
                case 8: //long
                    if (this.m_unData.loVal != (long)val)
                    {
                        m_unData.loVal = (long)val;
                        m_srData = m_unData.loVal.ToString();
                        boChg = true;
                    }
                    break;
                case 9: //ulong
                    if (this.m_unData.ulVal != (ulong)val)
                    {
                        m_unData.ulVal = (ulong)val;
                        m_srData = m_unData.ulVal.ToString();
                        boChg = true;
                    }
                    break;
                // For float and double, NaN != NaN is true, so a NaN value is reported as changed
                // on every call.
                case 10: //float
                    if (this.m_unData.flVal != (float)val)
                    {
                        m_unData.flVal = (float)val;
                        m_srData = m_unData.flVal.ToString();
                        boChg = true;
                    }
                    break;
                case 11: //double
                    if (this.m_unData.doVal != (double)val)
                    {
                        m_unData.doVal = (double)val;
                        m_srData = m_unData.doVal.ToString();
                        boChg = true;
                    }
                    break;
            }
            // This check comes after the comparison, so the stored value and its text are still
            // refreshed on a forced call.
            if (m_boForce == true)
            {
                boChg = true;
                m_boForce = false; //reset forced flag
            }
            return boChg;
        }
    }
}
