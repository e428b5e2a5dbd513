using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RENRELOR.MultiCompany.Utils
{
    /// <summary>
    /// Win32 helpers for window placement, plus the application restart.
    /// </summary>
    public class WindowManager
    {
        // Define a structure to emulate a RECT from win32
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }


        // Define the Win32 API methods we are going to use
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam,
            ref RECT pvParam, int fWinIni);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);


        // Define the Win32 API constants we are going to use
        private const int SPI_GETWORKAREA = 48;
        private const int SWP_NOZORDER = 0x4;
        private const int SWP_FRAMECHANGED = 0x20;

        /// <summary>
        /// Seta tela maximizada respeitando barra de tarefas
        /// </summary>
        /// <param name="window"></param>
        public static void SetMaximizedWindow(Window window)
        {
            // The handle is IntPtr.Zero until the window's source has been created, so call this
            // after the window is shown.
            IntPtr hWnd = new WindowInteropHelper(window).Handle;

            // Get the work area (WPF one is unreliable)
            RECT workArea = new RECT();
            SystemParametersInfo(SPI_GETWORKAREA, 0, ref workArea, 0);


            // Get the window size
            RECT windowRect = new RECT();
            GetWindowRect(hWnd, ref windowRect);


            // Get the window client size
            RECT windowClient = new RECT();
            GetClientRect(hWnd, ref windowClient);


            // Calculate the non client width & height (chrome, border, etc.)
            int nonClientWidth = windowRect.Right - windowRect.Left - windowClient.Right;
            int nonClientHeight = windowRect.Bottom - windowRect.Top - windowClient.Bottom;


            // Apply the calculation to the work area
            SetWindowPos(hWnd, IntPtr.Zero, workArea.Left, workArea.Top,

                // Width
                workArea.Right - workArea.Left + nonClientWidth,

                // Height
                workArea.Bottom - workArea.Top + nonClientHeight,

                // Show it now
                SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// The process name has no ".exe". The list can include this running process, so its own
        /// main window is also asked to close.
        /// </summary>
        public static void RestartApplication()
        {
            string appName = "XD.MultiCompany"; // Nome do seu aplicativo

            // Verificar se há instâncias abertas do aplicativo e fechá-las
            Process[] processes = Process.GetProcessesByName(appName);
            if (processes.Length > 0)
            {
                foreach (var process in processes)
                {
                    try
                    {
                        // CloseMainWindow only posts a close request and returns without waiting
                        // for the process to exit.
                        process.CloseMainWindow(); // Tente fechar a janela principal
                    }
                    catch (Exception ex)
                    {
                        // Aqui você pode tratar erros ao fechar o aplicativo, se necessário
                        Console.WriteLine("Erro ao finalizar processo: " + ex.Message);
                    }
                }
            }

            // Iniciar a nova instância do aplicativo
            Process process1 = Process.Start(new ProcessStartInfo
            {
                FileName = appName + ".exe",
                UseShellExecute = false,
                CreateNoWindow = true
            });

            // Monitorar quando o processo termina
            if (process1 != null)
            {
                // Without EnableRaisingEvents, Exited is never raised. Shutdown here runs when the
                // started instance ends.
                process1.EnableRaisingEvents = true; // Ativa o evento para monitorar quando o processo termina
                process1.Exited += (sender, e) =>
                {
                    // Fecha a aplicação atual quando a nova instância terminar
                    Application.Current.Shutdown();
                };
            }
        }
    }
}
