/*
 * Registers the process with Windows for automatic restart and crash recovery, then unregisters
 * both when the Windows Forms application or the current WPF application exits. Registering and
 * unregistering do nothing unless CoreHelpers.RunningOnVista is true.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using MS.WindowsAPICodePack.Internal;
using Microsoft.WindowsAPICodePack.ApplicationServices;

namespace Jam
{
    public static class RestartManager
    {
        public static void RegisterApplicationRecoveryAndRestart()
        {
            if (!CoreHelpers.RunningOnVista) return;
            // The restarted process gets an empty command line, and no restart conditions are
            // excluded.
            ApplicationRestartRecoveryManager.RegisterForApplicationRestart(
                new RestartSettings(String.Empty, RestartRestrictions.None));

            // The second argument, 5000, is the recovery ping interval in milliseconds.
            ApplicationRestartRecoveryManager.RegisterForApplicationRecovery(
                new RecoverySettings(new RecoveryData(new RecoveryCallback(StateRecoveryCallback), null), 5000));

            System.Windows.Forms.Application.ApplicationExit += new EventHandler(DoWork);

            // Application.Current is null when no WPF application exists, so only the Windows
            // Forms exit hook is attached in that case.
            if (null != System.Windows.Application.Current)
            {
                System.Windows.Application.Current.Exit += new ExitEventHandler(DoWork);
            }
        }

        private static void DoWork(object sender, EventArgs e)
        {
            UnregisterApplicationRestartRecovery();
        }

        /// <summary>
        /// Reports recovery as finished successfully, or as failed if either call throws.
        /// </summary>
        private static int StateRecoveryCallback(object state)
        {
            try
            {
                ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();
                ApplicationRestartRecoveryManager.ApplicationRecoveryFinished(true);
            }
            catch
            {
                ApplicationRestartRecoveryManager.ApplicationRecoveryFinished(false);
            }
            return 0;
        }

        private static void UnregisterApplicationRestartRecovery()
        {
            if (!CoreHelpers.RunningOnVista) return;
            ApplicationRestartRecoveryManager.UnregisterApplicationRestart();
            ApplicationRestartRecoveryManager.UnregisterApplicationRecovery();
        }
    }
}
