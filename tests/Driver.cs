using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using TrophyDataService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SenseSDKDemo.Tests
{
    /// <summary>Starts the program's form on a copy of the shipped DATA folder and drives it as a user does.</summary>
    internal sealed class Driver : IDisposable
    {
        private static readonly Lazy<int> s_servicePort = new Lazy<int>(() =>
        {
            int port = new TrophyDataServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample")).Start(0);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            return port;
        });

        public readonly string AppPath = Path.Combine(Path.GetTempPath(), "ttg-test-" + Guid.NewGuid().ToString("N"));
        public frmListDemo Form;

        public Driver()
        {
            Directory.CreateDirectory(Data(""));
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DATA")))
            {
                File.Copy(file, Data(Path.GetFileName(file)));
            }
        }

        /// <summary>A driver for the sample player Alice, with a base file and the given switches on.</summary>
        public static Driver Alice(params string[] switches)
        {
            Driver app = new Driver();
            app.Settings("Alice", switches);
            app.Base("Alice", "7", "60", "3", "1", "2", "0");
            return app;
        }

        public string Data(string name)
        {
            return Path.Combine(AppPath, "DATA", name);
        }

        /// <summary>Writes settings.xml for the user with the switches given as "TAG=1" pairs.</summary>
        public void Settings(string psnid, params string[] switches)
        {
            string xml = File.ReadAllText(Data("settings.xml")).Replace("<PSNID>-</PSNID>", "<PSNID>" + psnid + "</PSNID>");
            foreach (string tag in switches)
            {
                xml = xml.Replace("<" + tag + ">0<", "<" + tag + ">1<");
            }
            File.WriteAllText(Data("settings.xml"), xml);
        }

        public void Base(string psnid, string level, string progress, string b, string s, string g, string p)
        {
            File.WriteAllText(Data(psnid + "_base.xml"), "<DATA><PSNID>" + psnid + "</PSNID><LEVEL>" + level + "</LEVEL><PROGRESS>" + progress
                + "</PROGRESS><BRONZE>" + b + "</BRONZE><SILVER>" + s + "</SILVER><GOLD>" + g + "</GOLD><PLATINUM>" + p + "</PLATINUM></DATA>");
        }

        /// <summary>Sends the program's downloads to the trophy-data stand-in serving the sample players.</summary>
        public static void UseService()
        {
            Assert.True(s_servicePort.Value > 0);
        }

        /// <summary>Lets the form's background thread work until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        public void Games(string psnid, params string[] records)
        {
            File.WriteAllText(Data(psnid + "_games.xml"), "<DATA><GAME>" + string.Join("</GAME><GAME>", records) + "</GAME></DATA>");
        }

        /// <summary>Writes a one-colour PNG into DATA, so that a test can tell which image a row shows.</summary>
        public void Picture(string name, Color color)
        {
            using (Bitmap bitmap = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(Data(name), System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        public static Color Colour(SensePanelItem item)
        {
            return ((Bitmap)item.Thumbnail).GetPixel(1, 1);
        }

        public frmListDemo Start()
        {
            Form = new frmListDemo();
            Form.APP_PATH = AppPath;
            Form.Show();
            Application.DoEvents();
            return Form;
        }

        public SenseListControl List
        {
            get { return Form.Controls.OfType<SenseListControl>().Single(); }
        }

        public SensePanelItem Item(string name)
        {
            return List[name] as SensePanelItem;
        }

        /// <summary>Presses and releases the mouse near the right end of the named row.</summary>
        public void Click(string name)
        {
            Rectangle row = Item(name).ClientRectangle;
            MouseEventArgs at = new MouseEventArgs(MouseButtons.Left, 1, row.Right - 20, row.Top + row.Height / 2, 0);
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
            {
                typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(List, new object[] { at });
            }
            Application.DoEvents();
        }

        /// <summary>Types the text into the screen's text box.</summary>
        public void Type(string text)
        {
            List.Controls.OfType<TextBox>().Single().Text = text;
        }

        public void Back()
        {
            Form.Menu.MenuItems[0].PerformClick();
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
            {
                Form.Dispose();
            }
            Directory.Delete(AppPath, true);
        }
    }
}
