/*
 * Checks single rules of the form directly, without going through its screens: how game records
 * sort, which targets DownloadFile accepts, that a cut-off download leaves the old file, and how
 * the avatar queue grows. The private sort_array is reached by reflection. The cut-off download
 * test points the process-wide DefaultWebProxy at its own listener and restores it afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace SenseSDKDemo.Tests
{
    public class RuleTests
    {
        [Fact]
        public void SortOrdersByProgressDescendingOrByNameIgnoringCase()
        {
            using (frmListDemo form = new frmListDemo())
            {
                MethodInfo sort = typeof(frmListDemo).GetMethod("sort_array", BindingFlags.Instance | BindingFlags.NonPublic);
                string[] games = { "1###gamma###5###x", "2###Beta###100###x", "3###alpha###40###x" };
                // Each call gets a copy of games, so a sort in place cannot reorder the array the
                // expected values come from.
                Func<string, string[]> sorted = how => (string[])sort.Invoke(form, new object[] { games.ToArray(), how });

                // Field 3 is the progress, and 100, 40, 5 gives Beta, alpha, gamma.
                Assert.Equal(new[] { games[1], games[2], games[0] }, sorted("PROGRESS"));
                // An ordinal compare would put Beta first, since capital B sorts before lower-case
                // a. Ignoring case gives alpha, Beta, gamma.
                Assert.Equal(new[] { games[2], games[1], games[0] }, sorted("ALPHA"));
                // Any other order name leaves the records as given.
                Assert.Equal(games, sorted("NONE"));
            }
        }

        [Fact]
        public void DownloadFileRefusesTargetsOutsideTheDataFolderBeforeConnecting()
        {
            using (frmListDemo form = new frmListDemo())
            {
                form.APP_PATH = Path.Combine(Path.GetTempPath(), "ttg-none");
                string app = form.APP_PATH;
                string url = "http://127.0.0.1:1/none";
                // The targets are a sibling folder whose name only starts with the app path, DATA
                // in other case, a step out of DATA with "..", a segment of dot, space, dot, and
                // null.
                foreach (string target in new[] { app + "x\\DATA\\x.xml", app + "\\data\\x.xml", app + "\\DATA\\..\\settings.xml", app + "\\DATA\\GAME\\. .\\x.png", null })
                {
                    Assert.Throws<ArgumentException>(() => form.DownloadFile(target, url));
                }
                // A target inside DATA passes the check and fails only at the request, which shows
                // the ArgumentExceptions above came before any connection.
                Assert.Throws<WebException>(() => form.DownloadFile(form.APP_PATH + "\\DATA\\GAME\\x.png", url));
            }
        }

        [Fact]
        public void DownloadFileKeepsTheOldFileWhenTheConnectionDrops()
        {
            // A one-shot listener on a free port plays a server that drops the connection partway
            // through the body.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Thread answer = new Thread(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader request = new StreamReader(stream);
                    while (!string.IsNullOrEmpty(request.ReadLine()))
                    {
                    }
                    // The body is cut short of its announced length, as when the connection drops.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\n<DATA>");
                    // The using block closes the connection after six of the hundred announced
                    // bytes.
                    stream.Write(head, 0, head.Length);
                }
            });
            answer.IsBackground = true;
            answer.Start();
            // DefaultWebProxy is shared by the whole process, so it is saved here and restored in
            // finally for the other tests.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                using (Driver app = new Driver())
                using (frmListDemo form = new frmListDemo())
                {
                    form.APP_PATH = app.AppPath;
                    // This file comes from the shipped DATA folder that Driver copies, so there is
                    // an old file to keep.
                    string games = File.ReadAllText(app.Data("-_games.xml"));

                    // The short body surfaces as an IOException, and the file on disk keeps its
                    // old text.
                    Assert.Throws<IOException>(() => form.DownloadFile(app.AppPath + "\\DATA\\-_games.xml", "http://trophydata.example/ttg_gamelist.php?id=-"));
                    Assert.Equal(games, File.ReadAllText(app.Data("-_games.xml")));
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                server.Stop();
            }
        }

        [Fact]
        public void ThumbQueueGrowsByOneRowPerMissingAvatarWhenAllowed()
        {
            Driver.UseService();
            using (Driver app = Driver.Alice("CELLDOWNLOADGAMETHUMBS"))
            {
                Directory.CreateDirectory(app.Data("AVATAR"));
                app.Picture("AVATAR/Alice.png", Color.Red);
                // Bob and bob count as two names and so give two rows. The service answers both
                // because it matches PSNIDs without regard to case.
                File.WriteAllText(app.Data("Alice_friends.xml"), "<DATA><FRIEND>Bob</FRIEND><FRIEND>bob</FRIEND></DATA>");
                app.Start();
                // The thumbs queue stays null until the friends screen is opened.
                Assert.Null(app.Form.THREAD_SYSTEM_DOWNLOAD_THUMBS);
                app.Click("Friends");

                string[,] queue = app.Form.THREAD_SYSTEM_DOWNLOAD_THUMBS;
                // Alice's avatar is already on disk, so only the two friends get rows.
                Assert.Equal(2, queue.GetLength(0));
                Assert.Equal("http://trophydata.example/ttg_provideimage.php?what=avatar&id=Bob", queue[0, 1]);
                Assert.Equal("http://trophydata.example/ttg_provideimage.php?what=avatar&id=bob", queue[1, 1]);
                Driver.WaitFor(() => queue[0, 4] == "DONE" && queue[1, 4] == "DONE");
            }
        }
    }
}
