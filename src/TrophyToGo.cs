using System;
using System.Windows.Forms;

namespace SenseSDKDemo
{
    static class TrophyToGo
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Runs the single form on the UI thread; the form starts its own background download
            // thread from its Load handler.
            Application.Run(new frmListDemo());
        }
    }
}
