using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EgDDEsvr;
using Xunit;

// Each service listens on a port of its own, which it takes from DDE_PORT.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EgDDEsvr.Tests
{
    /// <summary>
    /// The service and its DDE server, joined as MainForm_Load joins them, on the platform tags
    /// given (one a line, as in EDGE_TAGS) and a free loopback port.
    /// </summary>
    internal sealed class TestService : IDisposable
    {
        public readonly edgeCode Eg = new edgeCode("EgDDEsvr");
        public EgDDEServer Server;
        public int Port;
        public int InitResult;

        public TestService(params string[] tags)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, tags);
            Environment.SetEnvironmentVariable("EDGE_TAGS", file);
            InitResult = Eg.InitService();
            File.Delete(file);
            if (InitResult != 0)
                return;

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Environment.SetEnvironmentVariable("DDE_PORT", Port.ToString());
            Server = new EgDDEServer(Eg.MyTags.AppName, Eg);
            Assert.True(Server.Start());
        }

        public object Read(string tag)
        {
            object value = null;
            Assert.Equal(0, Eg.EGAPI.EgTagRead(tag, ref value, false));
            return value;
        }

        public DdeClient Connect()
        {
            DdeClient client = new DdeClient(Port);
            Assert.Equal("OK", client.Call("CONNECT " + Eg.MyTags.AppName + " " + Eg.MyTags.TopicName));
            return client;
        }

        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && false == done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }

        public void Dispose()
        {
            if (Server != null)
                Server.End();
            Eg.KillService();
        }
    }

    /// <summary>
    /// A DDE client of the NDde stand-in: one command a line, one reply line each; DATA lines
    /// that come before a reply are kept in Data.
    /// </summary>
    internal sealed class DdeClient : IDisposable
    {
        private readonly TcpClient m_tcp;
        private readonly StreamReader m_reader;
        private readonly StreamWriter m_writer;
        public readonly List<string> Data = new List<string>();

        public DdeClient(int port)
        {
            m_tcp = new TcpClient("127.0.0.1", port);
            m_tcp.ReceiveTimeout = 5000;
            m_reader = new StreamReader(m_tcp.GetStream());
            m_writer = new StreamWriter(m_tcp.GetStream());
        }

        public string Call(string line)
        {
            m_writer.Write(line + "\n");
            m_writer.Flush();
            string reply;
            while ((reply = ReadLine()).StartsWith("DATA "))
                Data.Add(reply);
            return reply;
        }

        public string ReadLine()
        {
            return m_reader.ReadLine();
        }

        public void Dispose()
        {
            m_tcp.Close();
        }
    }
}
