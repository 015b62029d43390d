// Drives the app as a tester does: the web portal stand-in runs in-process on a free loopback port, the
// device program starts the app's launcher activity on the phone stand-in, and the text screen is fed one
// command at a time; each step returns what the screen printed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PelnoTra.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelnoTra.Tests
{
    public sealed class Phone : IDisposable
    {
        readonly Lines input = new Lines();
        readonly StringBuilder printed = new StringBuilder();
        readonly TextWriter output;
        readonly Thread device;
        int seen;

        public WebApplication Portal { get; }

        public Portal Data => Portal.Services.GetRequiredService<Portal>();

        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "pelnotra-tests", Guid.NewGuid().ToString("N"));

        // The text of the last step.
        public string Screen { get; private set; }

        public Phone(bool mockData = false, Action<Portal> seed = null)
        {
            Portal = PortalServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            seed?.Invoke(Data);
            Portal.StartAsync().Wait();
            Environment.SetEnvironmentVariable("PELNOTRA_API_URL", Portal.Urls.First() + "/");
            Environment.SetEnvironmentVariable("PELNOTRA_DATA", DataFolder);
            PelnoTra.App.UseMockDataStore = mockData;
            Console.SetIn(input);
            output = TextWriter.Synchronized(new StringWriter(printed));
            Console.SetOut(output);
            device = new Thread(() => global::Device.Program.Main()) { IsBackground = true };
            device.Start();
            Wait();
        }

        // Sends one command line and returns what the screen printed until it asked for the next one.
        public string Do(string command)
        {
            input.Send(command);
            Wait();
            return Screen;
        }

        public string Tap(string text) => Do(Item(text).ToString());

        public string Type(string text, string value) => Do(Item(text) + " " + value);

        public bool Shows(string text) => Screen.Contains(text);

        // The number of the last item on the screen whose line holds text.
        public int Item(string text)
        {
            var match = Regex.Matches(Screen, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline)
                .LastOrDefault(m => m.Groups[2].Value.Contains(text));
            Assert.True(match != null, "no item \"" + text + "\" on the screen:\n" + Screen);
            return int.Parse(match.Groups[1].Value);
        }

        void Wait()
        {
            Assert.True(input.Asked.Wait(TimeSpan.FromSeconds(60)), "the screen did not answer:\n" + Printed());
            var all = Printed();
            Screen = all.Substring(seen);
            seen = all.Length;
        }

        string Printed()
        {
            // The synchronized writer locks itself while it writes.
            lock (output)
            {
                return printed.ToString();
            }
        }

        public void Dispose()
        {
            input.Send("quit");
            device.Join(TimeSpan.FromSeconds(30));
            Portal.StopAsync().Wait();
        }

        // Standard input of the screen: each ReadLine tells the test that the screen waits for a command.
        sealed class Lines : TextReader
        {
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            public SemaphoreSlim Asked { get; } = new SemaphoreSlim(0);

            public void Send(string line) => lines.Add(line);

            public override string ReadLine()
            {
                Asked.Release();
                return lines.Take();
            }
        }
    }
}
