using System;
using System.Net;
using System.Net.Sockets;
using Clients.SailPlay.Models;

namespace Plugin.Tests
{
    /// <summary>The SailPlay stand-in, started once on a free loopback port, and the settings that reach it.</summary>
    public static class Stands
    {
        public static readonly string Server = Start();

        public static SailPlayConfig Config(string key = "7f3c2a9e") => new SailPlayConfig
        {
            Server = Server, StoreDepartmentId = "1001", StoreDepartmentKey = key, PinCode = "4321"
        };

        static string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new SailPlay.Server(port, "data.txt").Start();
            return $"http://127.0.0.1:{port}/";
        }
    }
}
