using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace OPCUninstaller
{
    public partial class UninstallScreen : Form
    {
        public UninstallScreen()
        {
            InitializeComponent();
        }
        
        //Reference to the Service key in the registry
        private const string SERVICE_REG_PATH = "SYSTEM/CurrentControlSet/services/ZalnoLio/";

        //The default installation directory of the service
        public string installDir = "C:/RalreTo OPC Server";

        private void UninstallScreen_Load(object sender, EventArgs e)
        {
        }

        private void btnUninstall_Click(object sender, EventArgs e)
        {
            // The step increments add up to 25 when every step runs. The final Increment(20) is
            // clamped at Maximum, so the bar fills even when steps were skipped.
            opcProgressBar.Maximum = 25;
            // The monitor and configuration tools are ended first so they don't hold files in the
            // install folder open.
            closePrograms();
            // Files are deleted only when the service step returns true, because a running service
            // executable keeps its files locked.
            if (uninstallService())
            {
                clearFolder();
            }
            else
            {
                m_close.Enabled = true;
                return;
            }
            lbOPCLog.Items.Add(" - - - UNINSTALL COMPLETED - - - ");
            btnUninstall.Enabled = false;
            m_close.Text = "Next";
            opcProgressBar.Increment(20);
            m_close.Enabled = true;
        }

        /// <summary>
        /// This method recursively removes all the files on the current directory 
        /// and sub-directories files.
        /// </summary>
        private void removeLocalFiles(string folderName, string skipFolder)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folderName);

            //Checks all the files
            foreach (FileInfo fInfo in dInfo.GetFiles())
            {
                // A file that cannot be deleted is logged and skipped so the remaining files are
                // still tried.
                try
                {
                    fInfo.Delete();
                }
                catch (Exception)
                {
                    lbOPCLog.Items.Add("INFO: " + fInfo.Name + " was not able to be deleted");
                }
            }

            //Delete all the directories and sub-directories
            foreach (DirectoryInfo dirInfo in dInfo.GetDirectories())
            {
                removeLocalFiles(dirInfo.FullName, skipFolder);
                
                // The subfolder has been emptied by the recursive call, unless a file in it could
                // not be deleted; then Delete() without recursion throws, and the folder is logged
                // and skipped like such a file. The root folder itself is kept.
                try
                {
                    dirInfo.Delete();
                }
                catch (Exception)
                {
                    lbOPCLog.Items.Add("INFO: " + dirInfo.Name + " was not able to be deleted");
                }
            } 
        }

        /// <summary>
        /// Stops and Un-installs the service.
        /// </summary>
        private bool uninstallService()
        {
            TimeSpan timeout = TimeSpan.FromSeconds(15);
            System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("ZalnoLio");

            if (ServiceTools.ServiceManager.GetServiceStatus("ZalnoLio") != (ServiceTools.ServiceState.Stopped))
            {
                try
                {
                    ServiceTools.ServiceManager.StopService("ZalnoLio");
                    // After 15 seconds this throws, and the catch treats that as a failed stop.
                    sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, timeout);
                    lbOPCLog.Items.Add("INFO: Server was stopped.");
                    opcProgressBar.Increment(5);
                }
                catch (Exception ex)
                {
                    lbOPCLog.Items.Add("WARNING: Server was NOT stopped.");
                    lbOPCLog.Items.Add("SYSTEM MSG: " + ex.Message);

                    DialogResult result = MessageBox.Show("Service ZalnoLio was not Stopped.  It is reccomended to re-attempt to stop the service. \r\n\r\nDo you want to retry stopping the service?", "Stop Service", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    if (result == DialogResult.Yes)
                    {
                        // The retry stops and uninstalls the service itself, and its result is
                        // this call's result.
                        return uninstallService();
                    }
                    else {
                        MessageBox.Show("You have choosen to cancel the OPC Unstallation.  Rerun OPC Uninstaller to remove the ZalnoLio", "Uninstall Cancelled", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        return false;
                    }
                }
            }

            // Uninstall is attempted only once the service reports Stopped.
            if (ServiceTools.ServiceManager.GetServiceStatus("ZalnoLio") == (ServiceTools.ServiceState.Stopped))
            {
                try
                {
                    ServiceTools.ServiceManager.Uninstall("ZalnoLio");
                    lbOPCLog.Items.Add("SERVICE SUCCESSFULLY UN-INSTALLED.");
                    btnUninstall.Enabled = false;
                    m_close.Text = "Next";
                    opcProgressBar.Increment(5);
                }
                catch (Exception)
                {
                    lbOPCLog.Items.Add("WARNING: Server was NOT uninstalled.");
                    return false;
                }
            }
            return true;
        }

        //This method deletes the content of the specified installation root directory.
        private void clearFolder()
        {
            if (Directory.Exists(installDir))
            {
                this.removeLocalFiles(installDir, "");
                lbOPCLog.Items.Add("INFO: '" + installDir + "' was removed.");
                opcProgressBar.Increment(5);
            }
            else
            {
                lbOPCLog.Items.Add("WARNING: Directory - '" + installDir + "' does not exist.");
            }
        }


        //Closes applications that could potentially cause the removal process to be interrupted.
        private bool closePrograms()
        {
            try
            {
                // The process name is given without ".exe", and only the first matching instance
                // is ended.
                Process[] pMon = Process.GetProcessesByName("RalreTo OPC Monitor");
                if (pMon.Length > 0)
                {
                    pMon[0].Kill();
                    lbOPCLog.Items.Add("INFO: RalreTo OPC Monitor process was ended");
                }
                else
                {
                    lbOPCLog.Items.Add("INFO: RalreTo OPC Monitor process was not running");
                }
            }
            catch (Exception ex)
            {
                lbOPCLog.Items.Add("INFO: Attempted close of RalreTo OPC Monitor was unsuccessful");
                lbOPCLog.Items.Add("SYSTEM MSG: " + ex.Message);
                return false;
            }
            opcProgressBar.Increment(5);

            try
            {
                Process[] pConfig = Process.GetProcessesByName("RalreTo OPC Configuration Tool");

                if (pConfig.Length > 0)
                {
                    pConfig[0].Kill();
                    lbOPCLog.Items.Add("INFO: RalreTo OPC Configuration Tool process was ended.");
                }
                else
                {
                    lbOPCLog.Items.Add("INFO: RalreTo OPC Configuration Tool process was not running.");
                }
            }
            catch (Exception ex)
            {
                lbOPCLog.Items.Add("INFO: Attempted close of RalreTo OPC Configuration Tool was unsuccessful");
                lbOPCLog.Items.Add("SYSTEM MSG: " + ex.Message);
                return false;
            }
            opcProgressBar.Increment(5);
            
            return true;
        }


        private void m_close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The folder is read from the service key when the form is shown, before Uninstall removes
        /// that key; until then the default installDir is used.
        /// </summary>
        private void UninstallScreen_Shown(object sender, EventArgs e)
        {
            //Reads the registry to find the server path.
            RegistryKey serviceRep= Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\ZalnoLio");

            if (serviceRep != null)
            {
                string servPath = serviceRep.GetValue("ImagePath").ToString();
                serviceRep.Close();
                string serviceName = ("RalreTo OPC Server.exe");
                // ImagePath is expected to be the quoted full path of "RalreTo OPC Server.exe"
                // directly inside the install folder. The 3 covers both quotes and the backslash
                // before the file name. For "C:\Dir\RalreTo OPC Server.exe" in quotes, the
                // length is 33, so index = 33 - 24 - 3 = 6.
                int index = (servPath.Length - serviceName.Length) - 3;

                // Skips the opening quote and keeps 6 characters, giving "C:\Dir" with no trailing
                // backslash.
                installDir = servPath.Substring(1, index);
            }
        }
    }
}
