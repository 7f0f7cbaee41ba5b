/*
 * Entry point: sets visual styles and GDI text rendering, then runs MainForm as the main window
 * until it closes.
 */
using System;
using System.Windows.Forms;
using ZilSistemi.UI;
using ZilSistemi.Core.Services;



namespace ZilSistemi.UI
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
}


namespace ZilSistemi.UI
{
    static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            // Both calls must happen before any window is created, so Initialize runs before
            // MainForm is constructed.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
