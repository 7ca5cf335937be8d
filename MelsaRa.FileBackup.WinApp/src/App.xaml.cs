/*
 * Starts the WPF app and decides whether it may run. It hooks a UI-thread error handler, lets only
 * the first instance go on, loads config, parses arguments, sets the UI language and checks the
 * EULA before it shows the main window. Every failed check ends in SafeShutdown, which releases
 * the single-instance state before the app stops. Restart reuses the arguments stored at startup.
 */
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.Messaging;
using MelsaRa.FileBackup.LibEngine.Windows;
using MelsaRa.FileBackup.LibUI;
using MelsaRa.FileBackup.LibUI.Command;
using MelsaRa.FileBackup.LibUI.Support;
using MelsaRa.FileBackup.WinApp.Dialogs;
using MelsaRa.FileBackup.WinApp.Properties;
using System;
using System.Linq;
using System.Windows;

namespace MelsaRa.FileBackup.WinApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        /// <summary>
        /// Set only when every startup check passes; on any shutdown path it stays null.
        /// </summary>
        public MainWindow wnd;
        /// <summary>
        /// Arguments of this run, kept so Restart can launch the new process with the same ones;
        /// null until startup gets past config loading.
        /// </summary>
        string[] Args;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Hooked before any other step, so UI-thread errors raised during the rest of startup
            // reach the message box too.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            // A second instance shuts down at once; only the first instance loads config and shows
            // UI.
            if (SingleInstance.IsFirstInstanceOfApplication())
            {
                // Set before AppConfig.Init, so the callback is in place for any config save from
                // then on.
                AppConfig.ErrorWhenSavingConfigCallback = ErrorWhenSavingConfigCallback;
                if (AppConfig.Init())
                {
                    AppStartUI appStartUI = new AppStartUI();
                    // The result is acted on only after the EULA check and the start log entry, so
                    // a run with invalid arguments is still logged as started.
                    bool parametersValid = appStartUI.ParseParameters(e.Args);
                    Args = e.Args;

                    // Set GUI language
                    UICulture.SetCurrentCultureAtStartup(!string.IsNullOrEmpty(appStartUI.Param.LangCode) ? appStartUI.Param.LangCode : AppConfig.LanguageCulture);

                    if (EULA_Init())
                    {
                        Globals.Log?.Info(WinApp.Properties.Resources.Log_AppStart, ProductVersion.ProductName, ProductVersion.VersionString);
                        if (parametersValid == false)
                        {
                            // With invalid arguments the error is logged, no main window is
                            // created and the app shuts down.
                            Globals.Log?.Error("Wrong or invalid parameters: " + string.Join(" ", e.Args));
                            SafeShutdown();
                        }
                        else
                        {
                            wnd = new MainWindow();
                            // In the background case the window is still created and Show is
                            // called, but it starts minimized and hidden, and AppConfig records
                            // that this run began in the background.
                            if (appStartUI.Param.StartInBackground)
                            {   // http://stackoverflow.com/questions/9313169/how-to-start-wpf-app-minimized-to-system-tray

                                // The app is started by autostart (windows login)
                                Globals.Log?.Debug("Autostart as minimized");
                                AppConfig.StartInBackground = true;
                                wnd.WindowState = WindowState.Minimized;
                                wnd.Visibility = Visibility.Hidden;
                            }
                            wnd.Show();
                        }
                    }
                    else
                    {   // EULA not accepted
                        SafeShutdown();
                    }
                }
                else
                {
                    SafeShutdown();
                }
            }
            else
            {
                SafeShutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                Globals.Log?.Info(WinApp.Properties.Resources.Log_AppExits, ProductVersion.ProductName, ProductVersion.VersionString);
                Globals.Log?.DeInitialize();
            }
            catch
            {
            }

            base.OnExit(e);
        }

        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the exception message and its HResult inside the localized text.
            MessageBox.Show(string.Format(WinApp.Properties.Resources.Application_UnhandledException, e.Exception.Message, e.Exception.HResult),
                WinApp.Properties.Resources.Application_UnhandledException_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ErrorWhenSavingConfigCallback(Exception ex)
        {
            MessageBoxEx.Show(WinApp.Properties.Resources.Application_ErrorWhenSavingConfigCallback,
                WinApp.Properties.Resources.Application_ErrorWhenSavingConfigCallback_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            // After a failed config save the app ends instead of running on.
            SafeShutdown();
        }

        bool EULA_Init()
        {
            if (AppConfig.Settings.EULAWasAcceptedByUser == false)
            {
                // While the EULA dialog is the only window, closing it must not end the app, so
                // shutdown becomes explicit. On acceptance the close-last-window mode returns
                // before the main window exists. On decline the mode stays explicit and the
                // caller's SafeShutdown ends the app.
                Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var eulaDlg = new EULADialog(false);
                if (eulaDlg.ShowDialog() == true)
                {
                    Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
                    AppConfig.Settings.EULAWasAcceptedByUser = true;
                    AppConfig.Save(true);  // silent save
                }
                else
                {
                    return false; // EULA not accepted -> no start
                }
            }

            return true;
        }

        public void Restart()
        {
            ProcessStart.StartApp(false, Args);
        }

        public void SafeShutdown()
        {
            // Releases the single-instance state before the app ends; each failing branch of
            // startup comes through here.
            SingleInstance.DeInitialize();
            Shutdown();
        }
    }
}
