/*
 * Describes one DDE conversation: its handle, its service and topic names, a reference count, and
 * the item names that are being advised on it.
 */
using System;
using System.Collections.Generic;

namespace EgDDEsvr
{
    public class DdeInfo
    {
        private System.IntPtr m_Handle;
        private string m_stService;
        private string m_sTopic;
        /// <summary>
        /// This value is only stored; nothing in this class increments or decrements it.
        /// </summary>
        private int m_inRefCount;

        private List<string> m_srAdviseItem;

        public System.IntPtr Handle
        {
            get { return m_Handle; }
            set { m_Handle = value; }
        }

        public string Service
        {
            get { return m_stService; }
            set { m_stService = value; }
        }

        public string Topic
        {
            get { return m_sTopic; }
            set { m_sTopic = value; }
        }

        public int RefCount
        {
            get { return m_inRefCount; }
            set { m_inRefCount = value; }
        }

        public List<string> AdviseItem
        {
            get { return m_srAdviseItem; }
            set { m_srAdviseItem = value; }
        }

        /// <summary>
        /// Creates the list on first use; a duplicate item name is appended again, not merged with
        /// the existing one.
        /// </summary>
        public void AddItem(string item)
        {
            if (AdviseItem == null)
                AdviseItem = new List<string>();
            AdviseItem.Add(item);
        }
        /// <summary>
        /// Needs AdviseItem to exist, as it does after any AddItem call; only the first matching
        /// name is removed.
        /// </summary>
        public void DelItem(string item)
        {
            AdviseItem.Remove(item);
        }
    }
}
