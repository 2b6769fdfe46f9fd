/*
 * Hooks the installer lifecycle for the application's own assembly. Before install or uninstall,
 * it sets the named event given by Program.AppExitEventName, so a running copy can be told to exit
 * and let go of its files. After commit, it starts the installed executable again. SignalEvent
 * only logs a failure, such as when no running copy has created the event, so setup carries on
 * either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Obritix.MAXState;

namespace Obritix.MAXState
{
    /// <summary />
    [RunInstaller(true)]
    public class AppInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary />
        public AppInstaller()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            SignalEvent("Install");
            base.OnBeforeInstall(savedState);
        }

        /// <inheritdoc />
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            SignalEvent("Uninstall");
            base.OnBeforeUninstall(savedState);
        }

        /// <inheritdoc />
        protected override void OnCommitted(IDictionary savedState)
        {
            try
            {
                // The executing assembly is the installed program itself, so its Location is the
                // executable path. Any failure to start it is swallowed, so a commit that has
                // already succeeded is not reported as failed.
                var location = Assembly.GetExecutingAssembly().Location;
                System.Diagnostics.Process.Start(location);
            }
            catch(Exception) {}
            base.OnCommitted(savedState);
        }

        private void SignalEvent(string context)
        {
            try
            {
                Trace.WriteLine("MAXState Installer [" + context + "]: Signal " + Program.AppExitEventName);
                // OpenExisting throws when no process has created the event, which is the normal
                // case when the application is not running. The catch below only logs that case.
                var handle = EventWaitHandle.OpenExisting(Program.AppExitEventName);
                handle.Set();
            }
            catch(Exception err)
            {
                Trace.WriteLine("MAXState Installer: " + err.Message);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
