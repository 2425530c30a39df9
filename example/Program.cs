// 代替 InstallUtil /u：创建 MyInstaller，传入 TargetDir，执行卸载步骤。
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using SetupControl;

namespace Example
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            MyInstaller installer = new MyInstaller();
            installer.Context = new InstallContext();
            // args[0] is required: with no argument the indexer throws before the installer runs.
            installer.Context.Parameters["TargetDir"] = args[0];
            Console.WriteLine(installer.IsRegeditItemExist());
            // OnAfterUninstall is protected on Installer, so it is looked up by reflection and
            // invoked with an empty saved-state dictionary; printing IsRegeditItemExist before and
            // after shows whether the step removed the registry entry.
            typeof(Installer).GetMethod("OnAfterUninstall", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(installer, new object[] { new Hashtable() });
            Console.WriteLine(installer.IsRegeditItemExist());
        }
    }
}
