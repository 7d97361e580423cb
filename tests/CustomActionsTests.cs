/*
 * Tests the two custom actions against a fresh temporary application folder, with the default
 * proxy set so that web requests either fail, which is the offline case, or reach a local
 * listener, which is the connected case. CountBoxes closes every message box an action shows and
 * counts them, so each test checks both how many boxes were shown and what was written to
 * IRONCAD.exe.config. Because xUnit builds a new instance for each test, the constructor and
 * Dispose run around every test.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

namespace IroncadConfigModifier.Tests
{
    // One class, so that its tests run one at a time: the proxy and the open forms are process-wide.
    public class CustomActionsTests : IDisposable
    {
        private const string Asm = "urn:schemas-microsoft-com:asm.v1";
        /// <summary>
        /// This is the privatePath text the action should write. Where a probing path such as 'bin'
        /// already exists, the folders are appended after a semicolon. Where the attribute already
        /// begins with them, here followed by 'x', the test expects the value to be left as it is.
        /// </summary>
        private const string AddIn = @"CalroniaAddIn;CalroniaAddIn\Common;CalroniaAddIn\ParaFlex;";

        /// <summary>
        /// Each instance gets a new random name, and Dispose deletes this folder with its contents.
        /// </summary>
        private readonly string appDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Session session = new Session();

        public CustomActionsTests()
        {
            Directory.CreateDirectory(appDir);
            session["APPDIR"] = appDir;
            // A closed local port: the connection probe fails at once, the offline case.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        }

        public void Dispose()
        {
            Directory.Delete(appDir, true);
        }

        private string ConfigPath
        {
            get { return Path.Combine(appDir, "IRONCAD.exe.config"); }
        }

        // Runs the action while a timer closes every message box it shows; returns how many it closed.
        private static int CountBoxes(Action action)
        {
            int boxes = 0;
            // The modal message box runs its own message loop on the test thread, so this timer
            // still ticks while the action is blocked in the box.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The open forms are copied to a list first, because closing a form removes it
                    // from Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        boxes++;
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return boxes;
        }

        [Theory]
        [InlineData("<configuration><runtime><assemblyBinding xmlns='" + Asm + "'><probing privatePath='bin' /></assemblyBinding></runtime></configuration>", "bin;" + AddIn)]
        [InlineData("<configuration><startup /></configuration>", AddIn)]
        [InlineData("<configuration><runtime><assemblyBinding xmlns='" + Asm + "'><probing privatePath='" + AddIn + "x' /></assemblyBinding></runtime></configuration>", AddIn + "x")]
        public void ConfigEditOfflineWarnsAndWritesTheThreeFolders(string config, string expected)
        {
            File.WriteAllText(ConfigPath, config);
            ActionResult? result = null;

            int boxes = CountBoxes(() => result = CustomActions.IroncadConfigModifier(session));

            Assert.Equal(ActionResult.Success, result);
            // The single box expected here is the offline warning.
            Assert.Equal(1, boxes);
            var doc = new XmlDocument();
            doc.Load(ConfigPath);
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("asm", Asm);
            XmlNode probing = doc.SelectSingleNode("/configuration/runtime/asm:assemblyBinding/asm:probing", nsmgr);
            Assert.Equal(expected, probing.Attributes["privatePath"].Value);
        }

        [Fact]
        public void ConfigEditWithoutConfigShowsErrorAndCreatesNoFile()
        {
            ActionResult? result = null;

            int boxes = CountBoxes(() => result = CustomActions.IroncadConfigModifier(session));

            Assert.Equal(ActionResult.Success, result);
            // Offline with no config file, two boxes are expected, and the missing-config error is
            // among them.
            Assert.Equal(2, boxes);
            Assert.False(File.Exists(ConfigPath));
        }

        [Fact]
        public void ConfigEditConnectedShowsNoBox()
        {
            File.WriteAllText(ConfigPath, "<configuration />");
            // Binding to port 0 lets the system pick a free port. The listener is then stopped so
            // that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://+:" + port + "/");
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Each request gets an empty response at once, so the action's
                            // connection probe succeeds.
                            listener.GetContext().Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                }) { IsBackground = true }.Start();
                // Routing requests through this local port makes the action see a working
                // connection instead of the closed port 9.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);

                Assert.Equal(0, CountBoxes(() => CustomActions.IroncadConfigModifier(session)));
            }
            Assert.Contains(AddIn, File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void GoToWebsiteOfflineWarnsThenHandsOffToTheShell()
        {
            ActionResult? result = null;
            Exception error = null;

            // The exception is caught inside the action so that the box count is still returned
            // and checked when the shell hand-off throws.
            int boxes = CountBoxes(() =>
            {
                try
                {
                    result = CustomActions.GoToWebsite(session);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });

            Assert.Equal(1, boxes);
            // Debian's Mono 6.8 cannot shell-open a URL; on Windows the browser opens.
            if (error == null)
            {
                Assert.Equal(ActionResult.Success, result);
            }
            else
            {
                Assert.IsType<Win32Exception>(error);
            }
        }
    }
}
