using System;

using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace SenseSDKDemo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Blocks until this form closes, then the application exits.
            Application.Run(new frmListDemo());

        }

    }
}
