/*
 * Tests the JaltaTo updater against a local HTTP server that serves a generated update manifest
 * and its files. Before each test, the registry key and the shared upload folder are reset and a
 * new product folder is made. Each test then calls Form1 directly or runs the whole AppliContext
 * message loop on an STA thread. While the loop runs, a timer clicks the first button of every
 * open message box and counts them, so a test can assert how many were shown. Results are read
 * back from the registry version value, from the product and upload folders, and from private
 * Form1 members reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using JaltaTo;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // Serveur HTTP statique sur l'adresse localhost des url*_upate
    public class UpdateServer : IDisposable
    {
        /// <summary>
        /// Maps a request's absolute path, such as /Webcontact/Full/update.xml, to the UTF-8 text
        /// sent back; tests fill it before the code under test makes its request.
        /// </summary>
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        /// <summary>
        /// Paths listed here are sent chunked, so the response carries no Content-Length.
        /// </summary>
        public readonly HashSet<string> WithoutLength = new HashSet<string>();
        private readonly HttpListener listener = new HttpListener();

        public UpdateServer()
        {
            // Every request to port 8000 on localhost reaches this listener, so only one server
            // may exist at a time; IClassFixture shares this one across the class.
            listener.Prefixes.Add("http://localhost:8000/");
            listener.Start();
            // Background thread, so a blocked GetContext never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request arrives; once Dispose closes the listener it throws,
                    // which the catch below turns into the end of the loop.
                    HttpListenerContext context = listener.GetContext();
                    string body;
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        // Chunked and fixed-length responses are exclusive: a chunked response
                        // gets no ContentLength64.
                        if (WithoutLength.Contains(context.Request.Url.AbsolutePath))
                            context.Response.SendChunked = true;
                        else
                            context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    // Closing sends the response, including a 404 with an empty body for any path
                    // missing from Files.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // arrêté par Dispose
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// xUnit builds one UpdateServer for the whole class and a new JaltaToTests instance for every
    /// test.
    /// </summary>
    public class JaltaToTests : IClassFixture<UpdateServer>
    {
        const string Cle = "Software\\Pelrolix\\Webcontact";
        const string Manifeste = "/Webcontact/Full/update.xml";
        private readonly UpdateServer server;
        /// <summary>
        /// A new GUID-named temp folder per test, so files moved in by an earlier test never show
        /// up in a later one.
        /// </summary>
        private readonly string produit = Path.Combine(Path.GetTempPath(), "Webcontact" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The updater's download folder under the common application data folder; unlike the
        /// product folder, it is shared by every test and so is deleted in the constructor.
        /// </summary>
        private readonly string upload = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ewaycom", "Webcontact", "Upload");

        public JaltaToTests(UpdateServer server)
        {
            this.server = server;
            // The server outlives each test, so files and chunked paths from the previous test are
            // cleared here.
            server.Files.Clear();
            server.WithoutLength.Clear();
            // Passing false means no exception when the key is absent, as on a first run.
            Registry.CurrentUser.DeleteSubKeyTree(Cle, false);
            if (Directory.Exists(upload))
                Directory.Delete(upload, true);
            Directory.CreateDirectory(produit);
        }

        static string Manifest(string version, params string[] files)
        {
            return "<update_file><produit><nom>Webcontact.exe</nom><version>" + version + "</version><date>18/12/2026</date></produit>"
                + string.Concat(files.Select(f => "<fichier><nom>" + f + "</nom></fichier>")) + "</update_file>";
        }

        Form1 NewForm(string xml, string product)
        {
            // Gives Form1 the same five values RunUpdater passes on the command line, with an
            // empty fifth value.
            return new Form1("Webcontact", produit, xml, product, "");
        }

        static string Version()
        {
            // Returns null when the Version subkey is missing, so a test can tell "never recorded"
            // apart from any version string.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Cle + "\\Version"))
                return key == null ? null : Convert.ToString(key.GetValue("regNumvers"));
        }

        // Fait tourner une boucle de messages sur son propre thread, comme Program.Main
        static void RunUi(ThreadStart loop)
        {
            Thread ui = new Thread(loop);
            // WinForms needs a single-threaded apartment for its message loop.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // A run that hangs fails the test after 60 seconds instead of blocking the whole test
            // run.
            Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "JaltaTo ne s'est pas terminé");
        }

        // Lance JaltaTo et répond Oui / OK à chaque message ; rend le nombre de messages
        static int RunUpdater(params string[] args)
        {
            // Written by the timer on the UI thread and read only after RunUi's Join has returned.
            int boxes = 0;
            RunUi(() =>
            {
                // A WinForms timer ticks on the UI thread, every 100 ms, while the message loop
                // below is running.
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // Message boxes are matched by their runtime type name; ToList takes a
                        // snapshot because clicking may close a form and change OpenForms.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            boxes++;
                            box.Controls.OfType<Button>().First().PerformClick();
                        }
                    };
                    timer.Start();
                    // Returns only when AppliContext ends its loop, which is why the updater has
                    // to finish on its own.
                    Application.Run(new AppliContext(args));
                }
            });
            return boxes;
        }

        [Fact]
        public void SecondInstanceByTheSameNameIsToldOneIsRunning()
        {
            using (InstanceApp first = new InstanceApp("JaltaTo-test"))
            {
                // The first holder of a name sees no other instance; the second, created while the
                // first is still alive, does.
                Assert.False(first.Isrunning());
                using (InstanceApp second = new InstanceApp("JaltaTo-test"))
                    Assert.True(second.Isrunning());
            }
        }

        [Fact]
        public void WithoutItsArgumentsTheUpdaterEndsByItself()
        {
            // un processus à part : sous Mono, une boucle sans fenêtre ne se termine que sur le premier thread WinForms
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(AppliContext).Assembly.Location + "\" Webcontact") { UseShellExecute = false };
            using (Process jaltaTo = Process.Start(start))
            {
                // With only the product name as argument, the process must exit within 30 seconds
                // and with exit code 0.
                Assert.True(jaltaTo.WaitForExit(30000), "JaltaTo ne s'est pas terminé");
                Assert.Equal(0, jaltaTo.ExitCode);
            }
        }

        [Fact]
        public void UpdateCheckFetchesTheManifestAndRecordsTheVersionKey()
        {
            server.Files[Manifeste] = Manifest("1.0.0.0");
            using (Form1 form = NewForm("update.xml", "COMM"))
            {
                // After a successful check, the manifest sits in the upload folder and its version
                // is stored under the Version key.
                Assert.True(form.EffectuerMsJ());
                Assert.True(File.Exists(Path.Combine(upload, "update.xml")));
                Assert.Equal("1.0.0.0", Version());
                Assert.False(form.lireXML());
            }
        }

        [Fact]
        public void ManifestSentWithoutItsLengthIsRead()
        {
            server.Files[Manifeste] = Manifest("1.0.0.0");
            // The manifest is sent chunked, so the client has to read it to the end of the stream,
            // not up to a Content-Length.
            server.WithoutLength.Add(Manifeste);
            using (Form1 form = NewForm("update.xml", "COMM"))
                Assert.True(form.EffectuerMsJ());
        }

        [Fact]
        public void OlderVersionIsNotOfferedWhateverItsDigitCount()
        {
            server.Files[Manifeste] = Manifest("1.0.10.0");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Cle + "\\Version"))
                key.SetValue("regNumvers", "2.0.0.0");

            // Zero message boxes means nothing was offered, and the recorded version stays
            // 2.0.0.0.
            Assert.Equal(0, RunUpdater("Webcontact", produit, "update.xml", "COMM", ""));
            Assert.Equal("2.0.0.0", Version());
        }

        [Fact]
        public void NoManifestOnTheServerGivesFalse()
        {
            // Only the Full manifest path is served; with product code EVAL, the check is expected
            // to return false.
            server.Files[Manifeste] = Manifest("2.0.0.0");
            using (Form1 form = NewForm("update.xml", "EVAL"))
                Assert.False(form.EffectuerMsJ());
        }

        [Fact]
        public void AcceptedUpdateIsMovedIntoTheProductAndNotOfferedAgain()
        {
            server.Files[Manifeste] = Manifest("1.0.1.0", "lisezmoi.txt");
            // Files named in the manifest are fetched from the same folder as the manifest.
            server.Files["/Webcontact/Full/lisezmoi.txt"] = "version 1.0.1.0";

            RunUpdater("Webcontact", produit, "update.xml", "COMM", "");

            // After an accepted update, the file is in the product folder, no copy is left in the
            // upload folder, and the new version is recorded.
            Assert.Equal("version 1.0.1.0", File.ReadAllText(Path.Combine(produit, "lisezmoi.txt")));
            Assert.False(File.Exists(Path.Combine(upload, "lisezmoi.txt")));
            Assert.Equal("1.0.1.0", Version());
            // relancé avec SHOW : un seul message, « à jour »
            Assert.Equal(1, RunUpdater("Webcontact", produit, "update.xml", "COMM", "SHOW"));
        }

        [Fact]
        public void FileNameLeavingTheUploadFolderStopsTheUpdate()
        {
            // Resolved against the Full folder, ../evade.txt points to /Webcontact/evade.txt,
            // which is why that path is served too.
            server.Files[Manifeste] = Manifest("1.0.1.0", "../evade.txt");
            server.Files["/Webcontact/evade.txt"] = "hors du dossier";

            RunUpdater("Webcontact", produit, "update.xml", "COMM", "");

            Assert.False(File.Exists(Path.Combine(upload, "..", "evade.txt")));
            Assert.Equal("1.0.0.0", Version());
        }

        [Fact]
        public void WarrantyCheckWithARegisteredSerialIsRefused()
        {
            server.Files[Manifeste] = Manifest("1.0.0.0");
            // A serial under the Serial subkey leads verifierGarantie to contact the licence
            // server.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Cle + "\\Serial"))
                key.SetValue("Serial", "WBC-1234-5678-9012");
            // DefaultWebProxy is global to the process, so the previous value is saved here and
            // put back in finally, whatever verifierGarantie throws.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            using (Form1 form = NewForm("update.xml", "COMM"))
            {
                Assert.True(form.EffectuerMsJ());
                try
                {
                    // le serveur de licence n'existe pas : la requête reste sur cette machine
                    WebRequest.DefaultWebProxy = new WebProxy("http://localhost:9/");
                    form.verifierGarantie();
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
                // boolgarantie is private, so it is read by reflection; a warranty that could not
                // be confirmed leaves it false.
                Assert.False((bool)typeof(Form1).GetField("boolgarantie", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
            }
        }

        [Fact]
        public void AnnulerClosesTheWindow()
        {
            Form1 form = null;
            RunUi(() =>
            {
                // The form is created on the UI thread so that it belongs to the loop that runs
                // it.
                form = NewForm("update.xml", "COMM");
                // Clicking Cancel only after Shown means the loop is running and the button is
                // live.
                form.Shown += (s, e) => ((Button)form.Controls["BtAnnuler"]).PerformClick();
                Application.Run(form);
            });
            // Read after Join; a closed form that was passed to Application.Run is disposed.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void TrayIconClickShowsTheMinimisedWindowThenMinimisesIt()
        {
            using (Form1 form = NewForm("update.xml", "COMM"))
            {
                // notifyIcon1 is private and OnClick is protected, so both are reached by
                // reflection to simulate a click on the tray icon.
                NotifyIcon icon = (NotifyIcon)typeof(Form1).GetField("notifyIcon1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                MethodInfo click = typeof(NotifyIcon).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // A new Form1 starts minimised; each click toggles between Normal and Minimized.
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
                click.Invoke(icon, new object[] { EventArgs.Empty });
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                click.Invoke(icon, new object[] { EventArgs.Empty });
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
            }
        }
    }
}
