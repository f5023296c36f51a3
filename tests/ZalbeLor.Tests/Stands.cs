using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Ninject;
using Xunit;
using ZalbeLor.Properties;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalbeLor.Tests
{
    /// <summary>
    /// Runs the stand-ins of stubs/ for one test: the network server (as the program's proxy) on a
    /// copy of its data, the Wi-Fi state file, the log of the browser and mail-client stand-ins,
    /// and the program's classes as its Ninject module joins them.
    /// </summary>
    public class Stands : IDisposable
    {
        public static readonly string Top = FindTop(Path.GetDirectoryName(new Uri(typeof (Stands).Assembly.CodeBase).LocalPath));
        public readonly string DataDir;
        public readonly string WifiStateFile;
        public readonly string StandInLog;
        public readonly IKernel Kernel;
        private Process _server;

        static Stands()
        {
            // Windows Forms starts on the tests' thread, as in the program's start: started first
            // by a dialog on a worker thread, it was seen to fail now and then under Mono.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public Stands(string wifiState = "connected=ZalbeLor Free WiFi\n")
        {
            // The program's calls run with no synchronization context, as in its start. Under
            // xunit's, a test would wait at its end for every WebClient operation started in it,
            // and Mono never completes the one a busy WebClient refuses (UpdateManager's "An
            // update check is already occuring.").
            SynchronizationContext.SetSynchronizationContext(null);
            string dir = Path.Combine(Path.GetTempPath(), "zalbelor-test-" + Guid.NewGuid().ToString("N"));
            DataDir = Path.Combine(dir, "data");
            Directory.CreateDirectory(DataDir);
            foreach (string file in Directory.GetFiles(Path.Combine(Top, "stubs", "network", "data")))
            {
                File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
            }
            WifiStateFile = Path.Combine(dir, "wifi-state.txt");
            File.WriteAllText(WifiStateFile, wifiState);
            StandInLog = Path.Combine(dir, "stand-ins.log");
            Environment.SetEnvironmentVariable("ZALBELOR_WIFI_STATE", WifiStateFile);
            Environment.SetEnvironmentVariable("ZALBELOR_STAND_IN_LOG", StandInLog);
            Settings.Default.ValidSSIDList = new StringCollection();
            Settings.Default.LastIdentifiedLoginUrl = null;
            Settings.Default.LastIdentifiedLogoutUrl = null;
            Settings.Default.LastAppUpdateDecline = DateTime.MinValue;
            StartServer();
            Kernel = new StandardKernel(new ZalbeLorModule());
        }

        private void StartServer()
        {
            int port = FreePort();
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                                                         Path.Combine(Top, "stubs", "network", "server.py") + " " + port + " " + DataDir)
                                        {UseShellExecute = false, RedirectStandardError = true});
            _server.ErrorDataReceived += (sender, e) => { };
            _server.BeginErrorReadLine();
            WaitForPort(port);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        public void StopServer()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit(10000);
            }
        }

        /// <summary>
        /// What the browser and mail-client stand-ins were asked to open, waiting for the first.
        /// </summary>
        public string[] Opened()
        {
            for (int i = 0; i < 100 && !(File.Exists(StandInLog) && new FileInfo(StandInLog).Length > 0); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(StandInLog) ? File.ReadAllLines(StandInLog) : new string[0];
        }

        /// <summary>
        /// Answers the dialog with this title as a person would: keys go to its default button
        /// (Return: Yes or OK), or to the next one first (Tab Return: No), until it is gone.
        /// </summary>
        public static Background Answer(string title, string keys = "Return")
        {
            return new Background("an answer to the dialog " + title, () =>
            {
                bool answered = false;
                for (int i = 0; i < 100; i++)
                {
                    string window = Run("xdotool", "search --onlyvisible --name \"" + title + "\"").Split('\n')
                                       .FirstOrDefault(line => line.Length > 0);
                    if (window == null && answered)
                    {
                        return;
                    }
                    if (window != null)
                    {
                        Thread.Sleep(300);
                        Run("xdotool", "key --window " + window + " " + keys);
                        answered = true;
                    }
                    Thread.Sleep(200);
                }
                throw new TimeoutException("No dialog " + title);
            });
        }

        public void Dispose()
        {
            Kernel.Dispose();
            StopServer();
            // The Wi-Fi state file stays: a change to it would start a status check in a
            // ConnectionManager whose events nobody handles any more.
            Directory.Delete(DataDir, true);
        }

        private static string Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments)
                                                       {UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true}))
            {
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                if (!process.WaitForExit(10000))
                {
                    process.Kill();
                    throw new TimeoutException(program + " " + arguments + " did not end");
                }
                return process.StandardOutput.ReadToEnd();
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("The network stand-in did not start");
        }

        private static string FindTop(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    /// <summary>
    /// Work on a thread of its own, so that no busy thread pool can hold it up (the program's
    /// dialogs hold thread-pool threads), awaited for a bounded time.
    /// </summary>
    public class Background
    {
        private readonly string _awaited;
        private readonly Thread _thread;
        private Exception _fault;

        public Background(string awaited, Action work)
        {
            _awaited = awaited;
            _thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    _fault = ex;
                }
            }) {IsBackground = true};
            _thread.Start();
        }

        public void Wait()
        {
            Assert.True(_thread.Join(TimeSpan.FromSeconds(90)), "Still waiting for " + _awaited);
            if (_fault != null)
            {
                throw new InvalidOperationException("Waiting for " + _awaited + ": " + _fault.Message, _fault);
            }
        }
    }

    /// <summary>
    /// The events a test waits for, in the order they were raised, each under its event's name.
    /// </summary>
    public class Events : BlockingCollection<Tuple<string, object>>
    {
        public void Add(string name, object args)
        {
            Add(Tuple.Create(name, args));
        }

        public T Next<T>(string name)
        {
            Tuple<string, object> next;
            Assert.True(TryTake(out next, 20000), "No event: expected " + name);
            Assert.Equal(name, next.Item1);
            return (T) next.Item2;
        }
    }
}
