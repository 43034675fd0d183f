/*
 * Starts the WPF application. The constructor sets up the MvvmLight dispatcher helper and a
 * handler that logs any unhandled UI-thread exception and then shuts down. OnStartup runs the
 * signature check first, then takes a named mutex to detect an instance that is already running. A
 * second instance brings the first one's window to the front and exits. The first instance opens
 * MainWindow, passing the first command-line argument if there is one. Any exception during
 * startup is logged and shuts the application down.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace VelneVo
{
    public partial class App : Application
    {
        /// <summary>
        /// Every copy of the app opens a mutex with this same name, so a later copy can see that an
        /// earlier one exists.
        /// </summary>
        private const string MUTEX_NAME = "VelneVo_{27FCE51D-29A4-4A83-89AA-6E05368C0A2D}";

        /// <summary>
        /// Held in a field so the mutex object stays referenced while the application runs.
        /// </summary>
        private Mutex mInstanceMutex;
        private MainWindow _mainWindow;
        string homePath = System.Windows.Forms.Application.StartupPath;

       
        private App()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();

            DispatcherUnhandledException += this.App_DispatcherUnhandledException;
        }


        // Check the dlls signature.
        private bool  CheckAppSignature()
        {
            CheckSignature cs = new CheckSignature();
            bool ret = cs.CheckAllSignature();

            if (!ret)
            {
                // Shutdown does not end OnStartup early, so the caller returns as soon as this
                // method returns false.
                Shutdown();
                ret = false;
            }
            return ret;
        }


        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.WriteLog(LogType.Error, e.Exception.ToString());
            this.Shutdown();
            // Marking the exception handled stops WPF's default crash handling, since shutdown has
            // already been requested.
            e.Handled = true;
        }

        private bool CheckForSingleInstance()
        {
            bool isNewInstance = false;
            // With initiallyOwned set to true, the first creator owns the mutex. isNewInstance is
            // false when the name already exists, which means another instance holds it.
            mInstanceMutex = new Mutex(true, MUTEX_NAME, out isNewInstance);
            return isNewInstance;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool isAppStart = false;

            try
            {

                if (!CheckAppSignature())
                {
                    // 签名不正确 log
                    Log.WriteLog(LogType.Error, "check dll signature error");
                    return;
                }

                // for single instance
                if (CheckForSingleInstance())
                {
                    isAppStart = true;
                }
                else
                {
                    isAppStart = false;
                }

                if (!isAppStart)
                {
                    ActivateOtherWindow();
                    Shutdown();
                }
                else
                {
                    // 判断传递的参数
                    if (e.Args.Length > 0)
                    {
                        // Only the first argument is used and any others are ignored. It is also
                        // stored as LanchWay and written to the log.
                        _mainWindow = new MainWindow(e.Args[0]);
                        _mainWindow.LanchWay = e.Args[0];
                        _mainWindow.Show();
                        Log.WriteLog(LogType.Error, e.Args[0]);
                    }
                    else
                    {
                        _mainWindow = new MainWindow();
                        // "normalRun" is recorded when the app is started without arguments.
                        _mainWindow.LanchWay = "normalRun";
                        _mainWindow.Show();

                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog(LogType.Error, ex.ToString());
                Shutdown();
            }

        }

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string cls, string win);
        [DllImport("user32")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32")]
        private static extern bool OpenIcon(IntPtr hWnd);

        private static void ActivateOtherWindow()
        {
            // Find the other window
            IntPtr other = FindWindow(null, "VelneVoMainWindow");
            if (other != IntPtr.Zero)
            {
                // Make it the foreground window
                SetForegroundWindow(other);

                // If the window is iconic (shrunk down), restore it
                if (IsIconic(other))
                    OpenIcon(other);
            }
        }

    }
}
