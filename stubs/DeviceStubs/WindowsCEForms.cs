// Stand-in for Microsoft.WindowsCE.Forms, the phone's soft input panel (SIP) API. The phone has one
// soft keyboard: every InputPanel shows the same panel, and the desktop visible above it shrinks by the
// panel's height while it is shown.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private static bool s_enabled;
        private static event EventHandler s_enabledChanged;

        /// <summary>Height of the soft keyboard in pixels; a test may set it.</summary>
        public static int PanelHeight { get; set; } = 80;

        public InputPanel(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
            s_enabledChanged += RaiseEnabledChanged;
        }

        public event EventHandler EnabledChanged;

        /// <summary>Shows or hides the soft keyboard that all panels share.</summary>
        public bool Enabled
        {
            get { return s_enabled; }
            set { Show(value); }
        }

        /// <summary>Shows or hides the soft keyboard, telling every panel when that changes.</summary>
        internal static void Show(bool shown)
        {
            if (s_enabled == shown)
            {
                return;
            }
            s_enabled = shown;
            EventHandler handlers = s_enabledChanged;
            if (handlers != null)
            {
                handlers(null, EventArgs.Empty);
            }
        }

        /// <summary>The screen area not covered by the soft keyboard.</summary>
        public Rectangle VisibleDesktop
        {
            get
            {
                Rectangle area = Screen.PrimaryScreen.Bounds;
                if (s_enabled)
                {
                    area.Height = Math.Max(0, area.Height - PanelHeight);
                }
                return area;
            }
        }

        private void RaiseEnabledChanged(object sender, EventArgs e)
        {
            EventHandler handler = EnabledChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            s_enabledChanged -= RaiseEnabledChanged;
            base.Dispose(disposing);
        }
    }

    /// <summary>A window message; the program only names the type.</summary>
    public struct Message
    {
    }
}
