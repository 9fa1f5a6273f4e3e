// Stand-in for the DDE host (NDde.Server), written for EgDDEsvr from its callers; it is not the
// NDde library, and there is no Windows DDE here. Register listens on 127.0.0.1 at the port in
// DDE_PORT (default 5101); each TCP connection is one DDE client, with one text command a line
// and one reply line each (OK ... or NO), and advised data pushed as DATA <item> <text>:
//   CONNECT <service> <topic> | REQUEST <item> | POKE <item> <text> | ADVISE <item>
//   UNADVISE <item> | EXECUTE <command>
// The format given to the hooks is always 1 (CF_TEXT); the hooks run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NDde.Server
{
    /// <summary>
    /// Processed is the only result in this stub, so EXECUTE always gets OK here; NDde's
    /// ExecuteResult also offers NotProcessed, among others.
    /// </summary>
    public enum ExecuteResult { Processed }

    public enum PokeResult { NotProcessed, Processed }

    public class RequestResult
    {
        public static readonly RequestResult NotProcessed = new RequestResult(null);

        public readonly byte[] Data;

        public RequestResult(byte[] data)
        {
            Data = data;
        }
    }

    public class DdeConversation
    {
        public string Service { get; internal set; }
        public string Topic { get; internal set; }
        public IntPtr Handle { get; internal set; }

        internal TextWriter Writer;
        internal HashSet<string> Links = new HashSet<string>();
    }

    public abstract class DdeServer
    {
        private const int CF_TEXT = 1;

        private readonly string m_service;
        private readonly object m_lock = new object();
        private readonly List<DdeConversation> m_conversations = new List<DdeConversation>();
        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private TcpListener m_listener;
        private int m_lastHandle;

        protected DdeServer(string service)
        {
            m_service = service;
        }

        public bool IsRegistered
        {
            get { return m_listener != null; }
        }

        public virtual void Register()
        {
            string port = Environment.GetEnvironmentVariable("DDE_PORT");
            TcpListener listener = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? 5101 : int.Parse(port));
            listener.Start();
            m_listener = listener;
            StartThread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (m_lock)
                            m_clients.Add(client);
                        StartThread(() => Serve(client));
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped by Unregister.
                }
            });
        }

        public virtual void Unregister()
        {
            lock (m_lock)
            {
                if (m_listener != null)
                    m_listener.Stop();
                m_listener = null;
                // Each conversation's own thread then sees its connection end and disconnects it.
                foreach (TcpClient client in m_clients)
                    client.Close();
            }
        }

        /// <summary>
        /// Pushes OnAdvise's data to every conversation on this topic that advises the item.
        /// </summary>
        public void Advise(string topic, string item)
        {
            lock (m_lock)
            {
                foreach (DdeConversation conversation in m_conversations)
                {
                    if (conversation.Topic != topic || false == conversation.Links.Contains(item))
                        continue;
                    byte[] data = OnAdvise(topic, item, CF_TEXT);
                    if (data != null)
                        Send(conversation.Writer, "DATA " + item + " " + Text(data));
                }
            }
        }

        protected virtual bool OnBeforeConnect(string topic)
        {
            return true;
        }

        protected virtual void OnAfterConnect(DdeConversation conversation)
        {
        }

        protected virtual void OnDisconnect(DdeConversation conversation)
        {
        }

        protected virtual bool OnStartAdvise(DdeConversation conversation, string item, int format)
        {
            return false;
        }

        protected virtual void OnStopAdvise(DdeConversation conversation, string item)
        {
        }

        protected virtual ExecuteResult OnExecute(DdeConversation conversation, string command)
        {
            return ExecuteResult.Processed;
        }

        protected virtual PokeResult OnPoke(DdeConversation conversation, string item, byte[] data, int format)
        {
            return PokeResult.NotProcessed;
        }

        protected virtual RequestResult OnRequest(DdeConversation conversation, string item, int format)
        {
            return RequestResult.NotProcessed;
        }

        protected virtual byte[] OnAdvise(string topic, string item, int format)
        {
            return null;
        }

        private static void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        private static string Text(byte[] data)
        {
            return Encoding.Default.GetString(data).TrimEnd('\0');
        }

        private static void Send(TextWriter writer, string line)
        {
            try
            {
                writer.Write(line + "\n");
                writer.Flush();
            }
            catch (Exception)
            {
                // The client has gone; its own thread disconnects it.
            }
        }

        private void Serve(TcpClient client)
        {
            DdeConversation conversation = null;
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (m_lock)
                        Send(writer, Command(ref conversation, writer, line.TrimEnd('\r')));
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
            lock (m_lock)
            {
                client.Close();
                m_clients.Remove(client);
                if (conversation != null)
                {
                    m_conversations.Remove(conversation);
                    OnDisconnect(conversation);
                }
            }
        }

        private string Command(ref DdeConversation conversation, TextWriter writer, string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string argument = (words.Length > 1) ? words[1] : "";
            string[] parts = argument.Split(new[] { ' ' }, 2);
            string rest = (parts.Length > 1) ? parts[1] : "";

            if (words[0] == "CONNECT")
            {
                if (conversation != null || parts[0] != m_service || false == OnBeforeConnect(rest))
                    return "NO";
                conversation = new DdeConversation { Service = m_service, Topic = rest, Handle = new IntPtr(++m_lastHandle), Writer = writer };
                m_conversations.Add(conversation);
                OnAfterConnect(conversation);
                return "OK";
            }
            if (conversation == null)
                return "NO";
            switch (words[0])
            {
                case "REQUEST":
                    RequestResult result = OnRequest(conversation, argument, CF_TEXT);
                    return (result.Data == null) ? "NO" : "OK " + Text(result.Data);
                case "POKE":
                    return (OnPoke(conversation, parts[0], Encoding.Default.GetBytes(rest), CF_TEXT) == PokeResult.Processed) ? "OK" : "NO";
                case "ADVISE":
                    if (false == OnStartAdvise(conversation, argument, CF_TEXT))
                        return "NO";
                    conversation.Links.Add(argument);
                    return "OK";
                case "UNADVISE":
                    OnStopAdvise(conversation, argument);
                    conversation.Links.Remove(argument);
                    return "OK";
                case "EXECUTE":
                    return (OnExecute(conversation, argument) == ExecuteResult.Processed) ? "OK" : "NO";
                default:
                    return "NO";
            }
        }
    }
}
