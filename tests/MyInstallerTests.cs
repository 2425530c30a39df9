/*
 * Tests run MyInstaller's uninstall step against real current-user registry keys and a fresh
 * random temp folder per test instance. RunStep points TargetDir at a folder under that root and
 * invokes the protected OnAfterUninstall by reflection. While the step runs, a WinForms timer
 * closes any open form and captures its message text. Dispose then removes the temp tree and the
 * registry keys the test created.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SetupControl.Tests
{
    public class MyInstallerTests : IDisposable
    {
        private const string KeyPath = @"SOFTWARE\EasyDrive\EDGT";
        /// <summary>
        /// Read at construction, before any test creates keys, so Dispose deletes the whole
        /// EasyDrive key only when it did not already exist.
        /// </summary>
        private readonly bool hadEasyDrive = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\EasyDrive") != null;
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            // Passing false means no exception when the key was never created or the step already
            // deleted it.
            Registry.CurrentUser.DeleteSubKeyTree(hadEasyDrive ? KeyPath : @"SOFTWARE\EasyDrive", false);
            Directory.Delete(root, true);
        }

        private string MakeFolders(string name, bool withTarget)
        {
            // With withTarget false, the target folder itself is absent.
            if (withTarget)
            {
                Directory.CreateDirectory(Path.Combine(root, name));
            }
            // For name "app", this creates root/appProject/sub and returns root/appProject, which
            // is left non-empty by the file below.
            string project = Directory.CreateDirectory(Path.Combine(root, name + "Project", "sub")).Parent.FullName;
            File.WriteAllText(Path.Combine(project, "sub", "a.txt"), "a");
            return project;
        }

        // 像 InstallUtil 一样执行卸载步骤，返回消息框的文字
        private string RunStep(string name)
        {
            MyInstaller installer = new MyInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["TargetDir"] = Path.Combine(root, name) + "/";
            // Stays null when no form opens during the step.
            string shown = null;
            // This timer ticks only while a message loop runs on this thread, such as the one a
            // modal message box pumps during the blocking step.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // The list is copied first because closing a form changes OpenForms during
                // enumeration.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    form.Close();
                }
            };
            timer.Start();
            typeof(Installer).GetMethod("OnAfterUninstall", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(installer, new object[] { new Hashtable() });
            // Disposing stops the timer so it cannot fire in later tests.
            timer.Dispose();
            return shown;
        }

        [Fact]
        public void StepDeletesTheKeyThatIsRegeditItemExistFinds()
        {
            // The Settings subkey and value make the key non-empty, so the step must remove a
            // whole tree.
            Registry.CurrentUser.CreateSubKey(KeyPath + @"\Settings").SetValue("Path", "x");
            Assert.True(new MyInstaller().IsRegeditItemExist());
            Assert.Null(RunStep("app"));
            Assert.False(new MyInstaller().IsRegeditItemExist());
            Assert.Null(Registry.CurrentUser.OpenSubKey(KeyPath));
        }

        [Fact]
        public void StepDeletesTheSiblingProjectFolder()
        {
            // The key is created so the step takes its normal path, and only the folder deletion
            // is checked.
            Registry.CurrentUser.CreateSubKey(KeyPath);
            string project = MakeFolders("app", true);
            RunStep("app");
            Assert.False(Directory.Exists(project));
        }

        [Fact]
        public void WithoutTheKeyStepShowsTheMessageAndGoesOn()
        {
            // With no registry key, the step reports the message yet still deletes the project
            // folder.
            string project = MakeFolders("app", true);
            Assert.Equal("注册表相关信息无法删除！", RunStep("app"));
            Assert.False(Directory.Exists(project));
        }

        /// <summary>
        /// In both cases the project folder exists and must survive: "missing" has no target
        /// folder, while ".app" has one whose name starts with a dot.
        /// </summary>
        [Theory]
        [InlineData("missing", false)]
        [InlineData(".app", true)] // Mono 下 "." 开头的文件夹带 Hidden 属性
        public void StepLeavesTheFolderAlone(string name, bool withTarget)
        {
            string project = MakeFolders(name, withTarget);
            RunStep(name);
            Assert.True(Directory.Exists(project));
        }
    }
}
