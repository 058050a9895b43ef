/*
 * Starts the desktop station. It shows a splash screen, applies the UI culture, writes the default
 * packing lists, builds the container and runs its start steps. It then opens the main window. A
 * start error is shown in a message box first, and the main window still opens afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using SimplePackingDesktop.Forms;

namespace SimplePackingDesktop
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            var splash = new SplashScreen();
            splash.Show();
            // Lets the splash paint before the blocking start work begins.
            Application.DoEvents();

            Utils.ApplyUiCulture();
            Utils.UploadDefaultPackingLists();
            using var services = new ServiceCollection().AddProgram().BuildServiceProvider();
            // Off the UI thread, so the start's async steps don't wait for a message loop.
            var error = Task.Run(() => services.StartAsync(default)).GetAwaiter().GetResult();
            splash.Close();
            if (error != null)
            {
                MessageBox.Show(error.Message, error.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            Application.Run(services.GetRequiredService<MainForm>());
        }
    }
}
