/*
 * Drives the ArchiveSync program in-process: the sign-in, configuration, main and progress forms,
 * and Main with command-line arguments. Get and Call reach private fields and methods by
 * reflection. Answering runs UI code on its own STA thread and collects the message-box texts.
 * Start copies the sample installation, points the shared Config.Instance at it and starts a
 * ConnectServer.Server whose url becomes both hosts. Each test stops its server in a finally
 * block. Config.Instance is static, so every test resets its paths and hosts before use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Tools.Connect.ArchiveSync;
using ObdaLin.Tools.Connect.ArchiveSync.Controls;
using ObdaLin.Tools.Connect.ArchiveSync.Forms;
using Xunit;
using Company = ObdaLin.Library.DP.Connect.ArchiveSync.OM.Company;

namespace Tests
{
    /// <summary>
    /// The program's screens driven in-process: each runs on its own UI thread, and the message
    /// boxes it opens are closed by a timer that keeps their texts (Mono's message box form).
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// With these flags, members of any access level match, but Type.GetField and GetMethod do
        /// not return private members declared in base types; this is why Get and Call walk up the
        /// hierarchy.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The loop starts at the runtime type and moves to each base type. If no type declares the
        /// name, type becomes null after object, and the next lookup throws a
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(object o, string name)
        {
            for (var type = o.GetType(); ; type = type.BaseType)
                if (type.GetField(name, All) is FieldInfo field)
                    return (T)field.GetValue(o);
        }

        /// <summary>
        /// Call invokes the first method of that name found from the runtime type upward. GetMethod
        /// throws AmbiguousMatchException when one type declares overloads of that name.
        /// </summary>
        static void Call(object o, string name, params object[] args)
        {
            for (var type = o.GetType(); ; type = type.BaseType)
                if (type.GetMethod(name, All) is MethodInfo method)
                {
                    method.Invoke(o, args);
                    return;
                }
        }

        static List<string> Answering(Action action)
        {
            var texts = new List<string>();
            Exception error = null;
            var thread = new Thread(() =>
            {
                // A Windows Forms timer ticks only through the thread's message loop, so it fires
                // while the action pumps messages: inside a message box's modal loop,
                // Application.Run or Application.DoEvents.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // The matching forms are copied with ToList before any is closed, because
                    // closing a form changes Application.OpenForms during the enumeration.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add(Get<string>(box, "msgbox_text"));
                        box.Close();
                    }
                };
                timer.Start();
                // The exception is kept and rethrown on the test thread; an unhandled exception on
                // this thread would end the process instead of failing the test.
                try { action(); } catch (Exception e) { error = e; }
                timer.Dispose();
            });
            // Windows Forms controls and dialogs need a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("UI thread", error);
            return texts;
        }

        /// <summary>
        /// A copy of the sample installation as the configured paths, and a fresh stand-in server
        /// as both hosts.
        /// </summary>
        static ConnectServer.Server Start(out string root)
        {
            root = Sample.Copy();
            Config.Instance.PathObdalinIni = root + "/ini";
            Config.Instance.PathTemp = root + "/temp";
            var server = new ConnectServer.Server();
            // Port 0 is passed, so the url to use is read back from server.Url.
            server.Start(0, root + "/connect", null);
            Config.Instance.Dep.host = Config.Instance.Connect.host = server.Url;
            return server;
        }

        [Fact]
        public void SignInDialogNeedsAPasswordValidCredentialsAndTheRole()
        {
            var server = Start(out _);
            try
            {
                // ConnectionForm is an AuthForm. Get walks up to the base type to find the text
                // boxes and error label, and OnSignIn is called directly instead of through the
                // button.
                using var form = new ConnectionForm();
                string SignIn(string user, string password)
                {
                    Get<TextBox>(form, "tbxUserName").Text = user;
                    Get<TextBox>(form, "tbxPassword").Text = password;
                    form.OnSignIn();
                    return Get<Label>(form, "lblError").Text;
                }
                // The checks run in this order: an empty password first, then the credentials,
                // then the role of a valid user.
                Assert.Equal("Please enter a Password", SignIn("accountant", ""));
                Assert.Equal("Please enter valid credentials", SignIn("accountant", "wrong"));
                Assert.Equal("The user must have the role connect.accountant", SignIn("clerk", "secret"));
                // Connection stays null until a sign-in passes all the checks, and only then are
                // DialogResult and Config.Instance.UserName set.
                Assert.Null(form.Connection);
                SignIn("accountant", "secret");
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.NotNull(form.Connection);
                Assert.Equal("accountant", Config.Instance.UserName);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CommandLineSignsInAndSyncsOneFolderCode()
        {
            var server = Start(out _);
            try
            {
                // Program is reached by reflection. The args array is wrapped in an object array,
                // so Invoke passes it as Main's single argument.
                var main = typeof(Config).Assembly.GetType("ObdaLin.Tools.Connect.ArchiveSync.Program").GetMethod("Main", All);
                List<string> Run(params string[] args) => Answering(() => main.Invoke(null, new object[] { args }));
                Assert.Equal(new[] { "The user must have the role connect.accountant" }, Run("-u", "clerk", "-p", "secret"));
                Assert.Equal(new[] { "The folder or its informations cannot be found." }, Run("-u", "accountant", "-p", "secret", "-folderCode", "NOPE"));
                // Without the licence DEMO has no local folder: the run ends at once
                Assert.Equal(new[] { "The operation has been performed." }, Run("-U", "accountant", "-P", "secret", "-FOLDERCODE", "DEMO"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ConfigurationDialogRefusesAFolderWithoutTheIniAndKeepsThePaths()
        {
            var root = Sample.Copy();
            using var form = new ConfigurationForm();
            // The root folder of the copy has no Obdalin.ini, while root/ini does, so the first
            // save is refused with one message and DialogResult is not OK.
            Get<TextBox>(form, "tbxIni").Text = root;
            Get<TextBox>(form, "tbxTemp").Text = root + "/temp/new";
            Assert.Equal(new[] { "Obdalin.ini path is not valid." }, Answering(() => Call(form, "BtnSave_Click", null, EventArgs.Empty)));
            Assert.NotEqual(DialogResult.OK, form.DialogResult);

            Get<TextBox>(form, "tbxIni").Text = root + "/ini";
            Assert.Empty(Answering(() => Call(form, "BtnSave_Click", null, EventArgs.Empty)));
            Assert.Equal(DialogResult.OK, form.DialogResult);
            // Saving creates the temp folder when it does not exist yet.
            Assert.True(Directory.Exists(root + "/temp/new"));
            // The next start reads the saved user settings
            ((ApplicationSettingsBase)typeof(Config).Assembly.GetType("ObdaLin.Tools.Connect.ArchiveSync.Properties.Settings").GetProperty("Default").GetValue(null)).Reload();
            // Reload drops the settings held in memory, so this new Config reads the values that
            // the save stored.
            var config = new Config();
            Assert.Equal(root + "/ini", config.PathObdalinIni);
            Assert.Equal(root + "/temp/new", config.PathTemp);
        }

        [Fact]
        public void MainWindowListsTheCompaniesAndStartSyncsTheSelectedOnes()
        {
            var server = Start(out var root);
            try
            {
                var classic = Sample.OpenClassic(root, out var demo);
                var connection = ConnectionForm.GetConnection("accountant", "secret", out _);
                // The whole life of the main form runs inside Answering, so the form lives on the
                // STA thread with the timer that closes message boxes.
                var texts = Answering(() =>
                {
                    var form = new MainForm(connection);
                    form.Show();
                    var status = Get<ToolStripStatusLabel>(form, "lblStatus");
                    var start = Get<Button>(form, "btnRun");
                    // Companies load while messages are pumped; this loop waits for the status to
                    // read Ready and does not stop if it never does.
                    while (status.Text != "Ready")
                        Application.DoEvents();
                    var grid = Get<CompanyGrid>(form, "grvCompanies");
                    // Without the licence no company has a local folder, so none is listed
                    Assert.Empty(grid.Companies);

                    // The second company has no Informations, so it has no local folder.
                    var other = new Company { id = 2, name = "Other company", identifier = "OTHER" };
                    grid.Companies = new List<Company> { demo, other };
                    Assert.Equal(demo.Informations.Path, grid.Rows[0].Cells[3].Value);
                    // The form's classicWrapper field is replaced by the wrapper of the opened
                    // sample, so the run works on that copy.
                    form.GetType().GetField("classicWrapper", All).SetValue(form, classic);
                    // Column 0, row -1 is the header. x 8 falls inside the header check box, which
                    // starts at x 4 and is 13 pixels wide in MGridViewCheckBoxHeaderCell.
                    Call(grid, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(0, -1, 8, 12, new MouseEventArgs(MouseButtons.Left, 1, 8, 12, 0)));
                    // A company without a local folder is never selected
                    Assert.True(demo.IsSelected);
                    Assert.False(other.IsSelected);
                    // A click on the check-box cell of row 0 toggles demo off again.
                    Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(0, 0));
                    Assert.False(demo.IsSelected);
                    // With no company selected, Start leaves the status at Ready.
                    start.PerformClick();
                    Assert.Equal("Ready", status.Text);
                    Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(0, 0));
                    start.PerformClick();
                    Assert.True(start.Enabled);
                    Assert.Equal("Finish", status.Text);
                    // After the finished run, the server lists 5 documents.
                    Assert.Equal(5, Connect.Document.List(connection, null, null, null).Count);
                    form.Close();
                });
                // The whole session shows just one message box, the one at the end of the run.
                Assert.Equal(new[] { "The operation has been performed." }, texts);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CancelStopsTheRunOfOneCompany()
        {
            var server = Start(out var root);
            try
            {
                var classic = Sample.OpenClassic(root, out var demo);
                demo.IsSelected = true;
                var connection = ConnectionForm.GetConnection("accountant", "secret", out _);
                var form = new ProgressForm(connection, demo, classic);
                // The Load handler runs on the UI thread before the form is shown. It waits up to
                // 5 seconds for IsRunning, then clicks Cancel even if the wait timed out.
                form.Load += (s, e) =>
                {
                    SpinWait.SpinUntil(() => form.IsRunning, 5000);
                    Call(form, "BtnCancel_Click", null, EventArgs.Empty);
                };
                // Application.Run returns when the form closes after the cancel, and the only
                // message shown is the cancellation notice.
                Assert.Equal(new[] { "The operation has been canceled." }, Answering(() => Application.Run(form)));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
