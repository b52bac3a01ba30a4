using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Clients.SailPlay.Models;
using Plugin.App;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Resto.Front.Api;

namespace Plugin.Tests
{
    /// <summary>The SailPlay stand-in, started once on a free loopback port, and the plugin loaded by the stand-in host
    /// with settings that reach it.</summary>
    public static class Stands
    {
        public static readonly string Server = Start();
        public static readonly FrontHost Host = new FrontHost(NewFolder(), "7", new Employee("1111", true), new Employee("2222", false));
        public static readonly SailPlayPlugin Plugin = Load(Host);
        /// <summary>
        /// Shared by all tests; Interlocked keeps the numbers unique when xUnit runs test classes
        /// in parallel.
        /// </summary>
        static int _guests;

        static Stands() => Plugin.ConfigurationService.Save(new SailPlayPluginConfig { FirstSailPlayAccount = Config() });

        public static OrderService Orders => Plugin.Orders;
        public static SailPlayUserService Users => Plugin.Users;
        public static LoyaltySailPlayService Loyalty => Plugin.Loyalty;

        public static string NewFolder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public static SailPlayPlugin Load(FrontHost host) => (SailPlayPlugin)host.Load(typeof(SailPlayPlugin).Assembly.Location);

        /// <summary>A phone and a card that no guest has yet.</summary>
        public static (string Phone, string Card) NewGuest()
        {
            var number = Interlocked.Increment(ref _guests);
            // Number 1 gives +79990000001 and 5000000001.
            return ($"+7999{number:D7}", $"5000{number:D6}");
        }

        public static SailPlayConfig Config(string key = "7f3c2a9e") => new SailPlayConfig
        {
            Server = Server, StoreDepartmentId = "1001", StoreDepartmentKey = key, PinCode = "4321"
        };

        static string Start()
        {
            // Port 0 lets the system pick a free loopback port, and the probe is stopped so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The relative path means data.txt is read from the working directory.
            new SailPlay.Server(port, "data.txt").Start();
            return $"http://127.0.0.1:{port}/";
        }
    }
}
