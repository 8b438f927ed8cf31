using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OPCUninstaller;
using Xunit;

namespace Tests
{
    public class UninstallerTests
    {
        [Fact]
        public void UninstallRemovesStoppedServiceAndEmptiesItsFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            string dir = Path.Combine(root, "install");
            Directory.CreateDirectory(Path.Combine(dir, "Configuration Files"));
            File.WriteAllText(Path.Combine(dir, "Configuration Files", "Channels.xml"), "");
            File.WriteAllText(Path.Combine(dir, "RalreTo OPC Server.exe"), "");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\ZalnoLio", "ImagePath", "\"" + Path.Combine(dir, "RalreTo OPC Server.exe") + "\"");

            UninstallScreen screen = new UninstallScreen();
            foreach (string handler in new[] { "UninstallScreen_Shown", "btnUninstall_Click" })
                typeof(UninstallScreen).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { screen, EventArgs.Empty });

            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\ZalnoLio"));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            ListBox log = (ListBox)typeof(UninstallScreen).GetField("lbOPCLog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            Assert.Contains("SERVICE SUCCESSFULLY UN-INSTALLED.", log.Items.Cast<string>());
            Directory.Delete(root, true);
        }
    }
}
