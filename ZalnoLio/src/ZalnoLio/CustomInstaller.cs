using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using OPCToolKitWrapper;
using System.Diagnostics;

using System.ServiceProcess;

namespace ZalnoLio
{
    [RunInstaller(true)]
    public class CustomInstaller : Installer
    {
        
        /// <summary>
        /// The file name is joined to the install directory, so it has to match the built
        /// executable's name.
        /// </summary>
        private const String EXECUTABLE_FILE = "RalreTo OPC Server.exe";
        private const string OPC_CORE_COMPONENTS = "Setup\\OPC Core Components.msi";

        private const string registryPath = @"HKEY_LOCAL_MACHINE\Software\BelveVik\OPC\";


        // KEY constants

        private const string SERVICE_LABEL = "service";
        private const string NAME_LABEL = "name";
        private const string DESCRIPTION_LABEL = "description";
        private const string DIRECTORY_LABEL = "directory";
        private const string INSTALL_LABEL = "components";

        /// <summary>
        /// Milliseconds. Uninstall waits up to 20 seconds for the service to stop.
        /// </summary>
        private const double TRY_DISCONNECT_PERIOD = 20000;

        private System.ComponentModel.IContainer components;

        private Guid ID;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        components = new System.ComponentModel.Container();
        }

        #endregion
        /// <summary>
        /// The fixed ID is written to the registry and given to the toolkit on both install and
        /// uninstall, so both must use the same value.
        /// </summary>
        public CustomInstaller()
        {
            InitializeComponent();

            //
            //  NOTE: 
            //      If a developer decides to rename the project or the library for this application, this ID needs to be
            //      changed to prevent clashes with the original registered application.
            //

            ID = new Guid(new byte[] { 0xe0, 0xe6, 0x54, 0x94, 0xa8, 0x2a, 0x45, 0xe1, 0x8f, 0x66, 0x60, 0x7c, 0xc3, 0xc2, 0x03, 0xf9 });
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            //
            //  Register the server and Install MSI (Unpackage embedded resource to executable directory, then
            //  issue MSI Install command)
            //
            
            int shouldInstall = 1;

            // what values to search for
            string serviceName = null;
            string description = null;
            string directory = null;
            
            // Parameters come from the installer's command line. Unknown keys are ignored, and
            // "components" defaults to 1, which means install.
            foreach(DictionaryEntry e in this.Context.Parameters)
            {
                switch (e.Key.ToString())
                {
                    case NAME_LABEL:
                        serviceName = e.Value.ToString();
                        break;
                    case DESCRIPTION_LABEL:
                        description = e.Value.ToString();
                        break;
                    case DIRECTORY_LABEL:
                        directory = e.Value.ToString();
                        break;
                    case INSTALL_LABEL:
                        // A value that does not convert to int throws and stops the install before
                        // anything is written.
                        shouldInstall = Convert.ToInt32(e.Value);
                        break;

                }
            }

            // Check for parameters
            if (serviceName == null || description == null || directory == null)
                throw new Exception("Invalid parameter to RegisterServer install object!");

            // The registry value is written before anything is registered, and it stays even if
            // the later registration fails.
            Registry.SetValue(registryPath, "GUID", ID.ToString(), RegistryValueKind.String);
            Registry.SetValue(registryPath, "ChannelInfoPath", directory + "\\Configuration Files\\Channels.xml", RegistryValueKind.String);
            Registry.SetValue(registryPath, "ConfigPath", directory + "\\Configuration Files\\Configuration.xml", RegistryValueKind.String);

            // Launch the install of the core components.
            if (shouldInstall == 1)
            {
                string msiLocation = directory + '\\' + OPC_CORE_COMPONENTS;

                // Process.Start opens the MSI through its file association without waiting, so
                // registration carries on while that setup may still be running.
                Process.Start(msiLocation);
            }

            // Create the toolkit object and indicate our ID that we made in the constructor

            OPCWrapper tk = new OPCWrapper(ID);


            // create the executable path
            string executablePath = directory + '\\' + EXECUTABLE_FILE;
            Registry.SetValue(registryPath, "ExePath", executablePath, RegistryValueKind.String);

            // Register the server executable
            if (!tk.DoUpdateRegistry(serviceName, description, executablePath) || !tk.DoAddLocalServiceKeysToRegistry(serviceName))
                throw new Exception("Failed to register server in RegisterServer install object.");

            try
            {
                base.Install(stateSaver);
            }
            catch (Exception exc)
            {
                // The inner exception is passed on, or the original failure when it has none.
                throw new Exception("INSTALL FAIL", exc.InnerException ?? exc);
            }

        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            string serviceName = null;
            string service = null;

            // search for the parameters for name and service.
            foreach (DictionaryEntry e in this.Context.Parameters)
            {
                switch (e.Key.ToString())
                {
                    case NAME_LABEL:
                        serviceName = e.Value.ToString();
                        break;
                    case SERVICE_LABEL:
                        service = e.Value.ToString();
                        break;
                }
            }

            // Check for parameter errors
            if (serviceName == null)
                throw new Exception("Invalid parameter to RegisterServer install object!");

            // Try to stop the service before unregistering it.
            if (service != null)
            {
                // A failure to stop is ignored, for example when the service is not running or not
                // installed, so that unregistering still goes ahead.
                try
                {
                    using (ServiceController sc = new ServiceController(service))
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(TRY_DISCONNECT_PERIOD));
                    }
                }
                catch (Exception)
                { }
            }

            OPCWrapper tk = new OPCWrapper(ID);

            tk.DoUnregisterServer(serviceName);
            base.Uninstall(savedState);
        }
    }


}
