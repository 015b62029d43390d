// Drives the app as a tester does: the web portal stand-in runs in-process on a free loopback port (one for
// the whole run, as the app's HTTP client is made once a process), the device program starts the app's
// launcher activity on the phone stand-in with a new data folder, and the text screen is fed one command at
// a time; each step returns what the screen printed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        static readonly Lazy<WebApplication> portal = new Lazy<WebApplication>(() =>
        {
            var app = PortalServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().Wait();
            Environment.SetEnvironmentVariable("PELNOTRA_API_URL", app.Urls.First() + "/");
            return app;
        });

        public static Portal Data => portal.Value.Services.GetRequiredService<Portal>();

        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "pelnotra-tests", Guid.NewGuid().ToString("N"));

        // The text of the last step.
        public string Screen { get; private set; }

        public Phone(bool mockData = false)
        {
            _ = portal.Value;
            Environment.SetEnvironmentVariable("PELNOTRA_DATA", DataFolder);
            NewPhone(mockData);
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

        // The login page, once the alert that the menu's refresh without a user brings at start is answered.
        public string LoginPage()
        {
            if (Screen.Contains("--- alert: Error 2: Token not provided"))
            {
                Do("1");
            }
            return Screen;
        }

        public string SignIn(string username = "sam@demo.example", string password = "SampleTech1")
        {
            LoginPage();
            Type("[Username]", username);
            // The start alert can come just after the login page first shows.
            LoginPage();
            return Type("[Password]", password);
        }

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
        }

        // What a new phone does not carry over from the last test in this process: the network state, the session
        // manager that Xamarin.Forms' DependencyService keeps, and the previous user's token on the shared HTTP client.
        static void NewPhone(bool mockData)
        {
            PelnoTra.App.UseMockDataStore = mockData;
            Xamarin.Essentials.Connectivity.SetOnline(true);
            var service = typeof(Xamarin.Forms.DependencyService);
            var types = (List<Type>)service.GetField("DependencyTypes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var implementations = (System.Collections.IDictionary)service.GetField("DependencyImplementations", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            types.Remove(typeof(PelnoTra.Managers.SessionManager));
            types.Remove(typeof(PelnoTra.Managers.MockSessionManager));
            implementations.Remove(typeof(PelnoTra.Managers.ISessionManager));
            PelnoTra.Managers.SessionManager.RefreshDefaultToken(PelnoTra.Managers.SessionManager.httpClient);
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
