// Stand-in for the edge platform's API (namespace RTedge), written for EgDDEsvr from its callers;
// it is not the platform's library. It holds the platform's tag database in memory, loaded at
// EgInit from the text file named by EDGE_TAGS (one tag a line: name type [value [address]]),
// delivers messages to the service's own mailbox on a thread of its own, and logs to the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RTedge
{
    public class edge_FW
    {
        public const int EG_LOG_ERR = 3;
        public const int EG_LOG_WRN = 4;
        public const int EG_LOG_DBG = 7;

        public string ServiceName;
        public string ServiceRealName;
        public string ServiceMboxName;

        public static void _PrintSysLog(string name, int level, string message)
        {
            _C_EgFW_PrintLog(name, level, message);
        }

        public static void _C_EgFW_PrintLog(string name, int level, string message)
        {
            string levelName = (level == EG_LOG_ERR) ? "ERR" : (level == EG_LOG_WRN) ? "WRN" : "DBG";
            Console.WriteLine("{0} [{1}] {2}", name, levelName, message);
        }
    }

    public class edge_API
    {
        public delegate int InstanceMessageHandler(string senderName, int messNo, byte[] paramArray);

        public struct EDGECONFIG
        {
            public InstanceMessageHandler mInstMessFunc;
        }

        private class Tag
        {
            public ushort Type;
            public object Value;
            public string Address;
        }

        // The CLR type of each tag type code, 1 bool to 11 double.
        private static readonly Type[] m_types = { null, typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double) };

        public EDGECONFIG EDGE_CONFIG_DEFAULT;
        public edge_FW EGFW = new edge_FW();

        private readonly Dictionary<string, Tag> m_tags = new Dictionary<string, Tag>();
        private BlockingCollection<Tuple<string, int>> m_mbox;

        /// <summary>
        /// The service is named after the running program, or after the program's assembly that
        /// calls this where the host (a test runner) has no entry assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int EgInit(EDGECONFIG config)
        {
            EGFW.ServiceName = Path.GetFileNameWithoutExtension((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location);
            EGFW.ServiceRealName = EGFW.ServiceName;
            EGFW.ServiceMboxName = EGFW.ServiceName;
            try
            {
                string file = Environment.GetEnvironmentVariable("EDGE_TAGS");
                foreach (string line in string.IsNullOrEmpty(file) ? new string[0] : File.ReadAllLines(file))
                {
                    string[] field = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                    if (field.Length < 2 || field[0].StartsWith("#"))
                        continue;
                    if (0 != EgTagCreateEx(field[0], ushort.Parse(field[1]), (field.Length > 3) ? field[3].Trim() : "", "")
                        || (field.Length > 2 && 0 != EgTagWrite(field[0], field[2])))
                        throw new FormatException(line);
                }
            }
            catch (Exception e)
            {
                edge_FW._C_EgFW_PrintLog(EGFW.ServiceName, edge_FW.EG_LOG_ERR, "EDGE_TAGS: " + e.Message);
                return 1;
            }

            // The service's indicator tags belong to the platform.
            string prefix = "SERVICE." + EGFW.ServiceName;
            EgTagCreateEx(prefix + ".Status", 3, "", "");
            EgTagCreateEx(prefix + ".Run", 1, "", "");
            EgTagCreateEx(prefix + ".Live", 7, "", "");
            EgTagCreateEx(prefix + ".Error", 1, "", "");

            InstanceMessageHandler handler = config.mInstMessFunc;
            BlockingCollection<Tuple<string, int>> mbox = new BlockingCollection<Tuple<string, int>>();
            m_mbox = mbox;
            Thread thread = new Thread(() =>
            {
                foreach (Tuple<string, int> mess in mbox.GetConsumingEnumerable())
                {
                    if (handler != null)
                        handler(mess.Item1, mess.Item2, new byte[0]);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return 0;
        }

        public int EgFinalize()
        {
            if (m_mbox != null)
                m_mbox.CompleteAdding();
            return 0;
        }

        public int EgMailboxSend(string from, string to, int messNo)
        {
            if (m_mbox == null || to != EGFW.ServiceMboxName)
                return 1;
            try
            {
                m_mbox.Add(Tuple.Create(from, messNo));
                return 0;
            }
            catch (InvalidOperationException)
            {
                return 1;
            }
        }

        /// <summary>
        /// A tag that exists already is kept as it is.
        /// </summary>
        public int EgTagCreateEx(string name, ushort type, string address, string comment)
        {
            if (type < 1 || type >= m_types.Length)
                return 1;
            lock (m_tags)
            {
                if (false == m_tags.ContainsKey(name))
                    m_tags.Add(name, new Tag { Type = type, Value = Activator.CreateInstance(m_types[type]), Address = address });
            }
            return 0;
        }

        public int EgTagWrite(string name, object value)
        {
            lock (m_tags)
            {
                Tag tag;
                if (false == m_tags.TryGetValue(name, out tag))
                    return 1;
                try
                {
                    tag.Value = Convert.ChangeType(value, m_types[tag.Type], CultureInfo.InvariantCulture);
                    return 0;
                }
                catch (Exception)
                {
                    return 1;
                }
            }
        }

        public int EgTagRead(string name, ref object value, bool wait)
        {
            lock (m_tags)
            {
                Tag tag;
                if (false == m_tags.TryGetValue(name, out tag))
                    return 1;
                value = tag.Value;
                return 0;
            }
        }

        public int EgTagGetProperty(string name, string property, ref object value)
        {
            lock (m_tags)
            {
                Tag tag;
                if (false == m_tags.TryGetValue(name, out tag))
                    return 1;
                if (property == "Type")
                    value = tag.Type;
                else if (property == "Address")
                    value = tag.Address;
                else
                    return 1;
                return 0;
            }
        }
    }
}
