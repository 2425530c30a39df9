/*
 * Removes registry and folder leftovers after an uninstall. OnAfterUninstall first calls
 * IsRegeditItemExist, a read-only check for an "EDGT" subkey under HKCU\SOFTWARE\EasyDrive, and
 * deletes that subkey tree only when it is found; otherwise it shows a message box. It then
 * deletes a folder whose path is built from the TargetDir parameter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace SetupControl
{
    [RunInstaller(true)]
    public partial class MyInstaller : System.Configuration.Install.Installer
    {
        public MyInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 判断注册表项是否已经存在
        /// </summary>
        /// <returns></returns>
        public bool IsRegeditItemExist()
        {
            RegistryKey hkcu = Registry.CurrentUser;
            if (null == hkcu)
            {
                return false;
            }
            RegistryKey software = hkcu.OpenSubKey("SOFTWARE");
            if (null == software)
            {
                hkcu.Close();
                return false;
            }
            RegistryKey aimdir = software.OpenSubKey("EasyDrive");
            if (null == aimdir)
            {
                software.Close();
                hkcu.Close();
                return false;
            }
            // The name match ignores case, so "edgt" also counts; every return path closes the
            // keys that were opened.
            foreach (string tmpName in aimdir.GetSubKeyNames())
            {
                if (string.Equals("EDGT", tmpName, StringComparison.OrdinalIgnoreCase))
                {
                    aimdir.Close();
                    software.Close();
                    hkcu.Close();
                    return true;
                }
            }
            aimdir.Close();
            software.Close();
            hkcu.Close();
            return false;
        }

        //删除创建的注册表项
        protected override void OnAfterUninstall(System.Collections.IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
            try
            {
                if (IsRegeditItemExist())
                {
                    RegistryKey hkcu = Registry.CurrentUser;
                    // Write access (true) is needed for DeleteSubKeyTree; the existence check just
                    // above is why these opens are not checked for null.
                    RegistryKey software = hkcu.OpenSubKey("SOFTWARE", true);
                    RegistryKey aimdir = software.OpenSubKey("EasyDrive", true);
                    aimdir.DeleteSubKeyTree("EDGT");
                    aimdir.Close();
                    software.Close();
                    hkcu.Close();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("注册表相关信息无法删除！");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            string targetdir = this.Context.Parameters["TargetDir"];
            if (Directory.Exists(targetdir))
            {
                // The last character, expected to be a trailing separator, is dropped before
                // "Project" is appended: "C:\App\" becomes "C:\AppProject", a folder beside the
                // install directory.
                string dir = targetdir.Remove(targetdir.Length - 1, 1);
                dir += "Project";
                // The attributes must equal Directory exactly, so a folder that also has a flag
                // such as Hidden or ReadOnly is left in place.
                if (Directory.Exists(dir) && (File.GetAttributes(dir) == FileAttributes.Directory))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
