/*
 * Starts the WPF application either normally with a main window or, when the arguments contain the
 * silent-update flag, with no window, running the update on a worker thread and exiting with code
 * 0 on success or 1 after showing the error message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CyneRen
{
    public class App : Application
    {
        // Code-only Application without App.xaml, so no Main is generated for it.
        [STAThread]
        public static void Main() => new App().Run();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Silent mode: this exe is started for a self-update.
            if (e.Args.Contains("--silent-update"))
            {
                // No window is shown, so explicit shutdown keeps the process alive until RunSilent
                // calls Shutdown.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                RunSilent(e.Args);
                return;
            }

            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private async void RunSilent(string[] args)
        {
            try
            {
                // The update runs on a thread-pool thread, and any exception it throws resurfaces
                // at this await.
                await Task.Run(() => SilentUpdate.Run(args));
                Shutdown(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ALRIREN Finance Control Pro – Update",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
            }
        }
    }
}
