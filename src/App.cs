/*
 * Builds a fix with FixFactory, then checks it with FixValidator and checks the OS version. If
 * both pass, it shows the main window bound to a MainWindowVM holding the fix. Otherwise it shows
 * an error box and shuts down, returning at once so no window is created.
 */
#pragma warning disable 1591

namespace BaseFilterEngineFix {
    using System;
    using System.Windows;
    using System.Threading;
    using BaseFilterEngineFix.Telemetry;
    using BaseFilterEngineFix.Views;
    using BaseFilterEngineFix.ViewModels;
    
    
    /// <summary>
    /// App
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class App : System.Windows.Application {
        
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            var fix = FixFactory.CreateFix();
            try
            {
                // An unsupported fix and a thrown InvalidOperationException both end startup, but
                // only the exception's own message reaches the user.
                if (!FixValidator.IsFixValid(fix.ShortName))
                {
                    this.ExitWithErrorMessage(ResourceManager.GetResourceStringById("ToolNotSupported", true));
                    return;
                }
            } catch (InvalidOperationException ex) {
                this.ExitWithErrorMessage(ex.Message);
                return;
            }

            if (!IsOsSupported()) {
                // Telemetry is sent on a pool thread so the error box is not delayed, and any
                // failure while sending is swallowed.
                ThreadPool.QueueUserWorkItem(state => {
                    try {
                        Telemetry.Telemetry.Ping(fix.ShortName, false, false, false, ResourceManager.GetResourceStringById("ValidationFailed", false));
                    } catch { }
                });

                this.ExitWithErrorMessage(ResourceManager.GetResourceStringById("ValidationFailed", true));

                return;
            }

            var model = new MainWindowVM { Fix = fix };
            var mainWindow = new MainWindow{ DataContext = model };
            mainWindow.Show();
        }

        private void ExitWithErrorMessage(string message) {
            MessageBox.Show(message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
            // Shutdown is requested only after the modal box is dismissed.
            Application.Current.Shutdown();
        }

        private static bool IsOsSupported() {
            // Major version 6 and above passes; version 5.1 has major 5 and fails.
            return Environment.OSVersion.Version.Major > 5;
        }
    }
}

#pragma warning restore 1591
