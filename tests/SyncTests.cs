/*
 * Runs the example with dotnet as child processes, one server and one client on a free loopback
 * port, and checks their printed output to see that the client's setting follows the server's
 * while connected. ExampleProcess collects a child's standard output from an event on another
 * thread, lets a test wait until a text has appeared a given number of times, and stops the child
 * by closing its standard input and expecting it to exit within 20 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace GuildPack.Tests
{
    // The example in a child process: a second running copy of the plug-in.
    internal sealed class ExampleProcess
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new();
        public readonly string ConfigFile;

        public ExampleProcess(string? forceServerConfig, params string[] network)
        {
            string folder = Directory.CreateTempSubdirectory("guildpack").FullName;
            ConfigFile = Path.Combine(folder, "quaririx.GuildPack.cfg");
            // With null no file is written, so the child starts with its default.
            if (forceServerConfig != null) WriteConfig(ConfigFile, forceServerConfig);
            ProcessStartInfo start = new("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The arguments become example.dll, the config folder, then the network arguments.
            foreach (string argument in network.Prepend(folder).Prepend(Path.Combine(AppContext.BaseDirectory, "example.dll")))
            {
                start.ArgumentList.Add(argument);
            }
            _process = Process.Start(start)!;
            _process.OutputDataReceived += (_, e) =>
            {
                // The event fires on another thread, hence the lock that Output shares.
                lock (_output) _output.AppendLine(e.Data);
            };
            _process.BeginOutputReadLine();
        }

        public string Output
        {
            get
            {
                lock (_output) return _output.ToString();
            }
        }

        public static void WriteConfig(string file, string forceServerConfig) =>
            File.WriteAllText(file, $"[General]\nForce Server Config = {forceServerConfig}\n");

        public static string FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so that the
            // child can bind it.
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        /// <summary>
        /// Regex.Escape matches the text literally; times counts its occurrences anywhere in the
        /// output so far.
        /// </summary>
        public void WaitFor(string text, int times = 1) =>
            PluginTests.WaitFor(() => Regex.Matches(Output, Regex.Escape(text)).Count >= times);

        public void Stop()
        {
            _process.StandardInput.Close();
            Assert.True(_process.WaitForExit(20000), "the example did not stop");
        }
    }

    public class SyncTests
    {
        [Fact]
        public void AClientTakesALockedServersValuesWhileConnectedAndItsOwnOtherwise()
        {
            string port = ExampleProcess.FreePort();
            ExampleProcess server = new(null, "server", port);
            try
            {
                server.WaitFor("Listening on port");
                // The client's own file says false, but it first prints True, taken from the
                // server, which has no file of its own.
                ExampleProcess client = new("false", "client", "127.0.0.1", port);
                client.WaitFor("Force Server Config = True");
                ExampleProcess.WriteConfig(server.ConfigFile, "false");
                client.WaitFor("Force Server Config = False");
                ExampleProcess.WriteConfig(server.ConfigFile, "true");
                client.WaitFor("Force Server Config = True", 2);
                client.Stop();

                string[] changes = Regex.Matches(client.Output, "Force Server Config = (\\w+)").Select(m => m.Groups[1].Value).ToArray();
                // The fourth change, False, comes after Stop, when the disconnected client goes
                // back to its own value.
                Assert.Equal(new[] { "True", "False", "True", "False" }, changes);
                // The server's values never reach the client's file.
                Assert.Contains("Force Server Config = false", File.ReadAllText(client.ConfigFile));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
