using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.WindowsMobile.Status;
using Xunit;

namespace SenseSDKDemo.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void AutosyncQueuesUserAndFriendsAndTheBackgroundThreadDownloadsThem()
        {
            Driver.UseService();
            using (Driver app = new Driver())
            {
                // Settings turns each named tag from 0 to 1 in the copied settings.xml. The base
                // file written next has level 1, so the level 7 asserted below can only come from
                // the download.
                app.Settings("Alice", "CELLAUTOSYNCUSER", "CELLAUTOSYNCFRIENDS", "CELLDOWNLOADGAMETHUMBS");
                app.Base("Alice", "1", "0", "0", "0", "0", "0");
                File.WriteAllText(app.Data("Alice_friends.xml"), "<DATA><FRIEND>Bob</FRIEND><FRIEND>Nobody</FRIEND></DATA>");
                frmListDemo form = app.Start();

                string[,] queue = form.THREAD_SYSTEM_DOWNLOAD_XML;
                // Rows hold the user's base and game files, then each friend's in the friends
                // file's order, and column 2 holds the target path. Backslashes become slashes so
                // that Path.GetFileName also splits the path where backslash is no separator.
                Assert.Equal(new[] { "Alice_base.xml", "Alice_games.xml", "Bob_base.xml", "Bob_games.xml", "Nobody_base.xml", "Nobody_games.xml" },
                    Enumerable.Range(0, queue.GetLength(0)).Select(row => Path.GetFileName(queue[row, 2].Replace('\\', '/'))));
                Assert.Equal("http://trophydata.example/ttg_gamelist.php?id=Bob", queue[3, 1]);
                // A player the service does not know fails without ending the program.
                Driver.WaitFor(() => Enumerable.Range(0, 6).All(row => queue[row, 4] == (row < 4 ? "DONE" : "FAILED")));
                Driver.WaitFor(() => form.THREAD_SYSTEM_DOWNLOAD_THUMBS[0, 4] == "DONE");

                Assert.Equal("7", form.USER_LEVEL);
                // GameList writes rank###name###progress###bronze###silver###gold###platinum###id.
                // Deep Dive is Bob's second game, with one bronze and one silver earned and
                // progress 100, so every trophy it has is earned.
                Assert.Contains("<GAME>2###Deep Dive###100###1###1###0###0###deepdive</GAME>", File.ReadAllText(app.Data("Bob_games.xml")));
                Assert.True(File.Exists(app.Data("Alice_games.xml")) && File.Exists(app.Data("Bob_base.xml")));
                // The avatar file comes from the thumbs queue, whose row 0 the wait above covers.
                Assert.True(File.Exists(app.Data("AVATAR/Alice.png")));
            }
        }

        [Fact]
        public void ForceDataUpdateDownloadsAndShowsTheNewStats()
        {
            Driver.UseService();
            using (Driver app = new Driver())
            {
                app.Settings("Alice");
                app.Base("Alice", "1", "0", "0", "0", "0", "0");
                Directory.CreateDirectory(app.Data("AVATAR"));
                // A red avatar already on disk lets the asserts tell it from the service's
                // picture, which gets its colour from the ID.
                app.Picture("AVATAR/Alice.png", Color.Red);
                app.Start();
                Assert.Equal(Color.Red.ToArgb(), Driver.Colour(app.Item("PSNIDAlice")).ToArgb());
                app.Click("DataUpdate");

                // These figures come from the downloaded base file, since the written one has
                // level 1 and zeros.
                Assert.Equal("LVL 7  60%  3 B  1 S  2 G  0 P", app.Item("PSNIDAlice").SecondaryText);
                Assert.True(File.Exists(app.Data("Alice_games.xml")));
                // The refused avatar download must not keep its connection, or the next update waits on it.
                File.Delete(app.Data("Alice_games.xml"));
                app.Click("DataUpdate");
                Assert.True(File.Exists(app.Data("Alice_games.xml")));
                // Reading the bytes first keeps the Bitmap from holding the file open, which would
                // stop Dispose deleting the folder. The red pixel shows the existing avatar was
                // kept.
                using (Bitmap avatar = new Bitmap(new MemoryStream(File.ReadAllBytes(app.Data("AVATAR/Alice.png")))))
                {
                    Assert.Equal(Color.Red.ToArgb(), avatar.GetPixel(1, 1).ToArgb());
                }
            }
        }

        [Fact]
        public void ConnectionChangeSetsTypeAndRewritesTheUpdateRow()
        {
            using (Driver app = new Driver())
            {
                app.Start();
                // The live count of up interfaces is saved so that the finally block can restore
                // the shared static counts for later tests.
                int wlan = SystemState.ConnectionsNetworkCount;
                try
                {
                    // Each setter raises Changed on the form's watchers before it returns, so the
                    // asserts need no wait.
                    SystemState.ConnectionsDesktopCount = 1;

                    Assert.Equal("DESKTOP", app.Form.SYSTEM_CONNECTION_TYPE);
                    Assert.Equal("Current connection: DESKTOP", app.Item("DataUpdate").SecondaryText);

                    // WLAN drops while the cellular link is up: the type falls back to it.
                    SystemState.ConnectionsDesktopCount = 0;
                    SystemState.ConnectionsCellularCount = 1;
                    SystemState.ConnectionsNetworkCount = 1;
                    // With both the cellular and the network count at 1, the type is WLAN, so WLAN
                    // wins over the cellular link.
                    Assert.Equal("WLAN", app.Form.SYSTEM_CONNECTION_TYPE);
                    SystemState.ConnectionsNetworkCount = 0;
                    // Once the network count is back to 0, the row names the cellular link as
                    // GPRS.
                    Assert.Equal("Current connection: GPRS", app.Item("DataUpdate").SecondaryText);
                }
                finally
                {
                    SystemState.ConnectionsDesktopCount = 0;
                    SystemState.ConnectionsCellularCount = 0;
                    SystemState.ConnectionsNetworkCount = wlan;
                }
            }
        }
    }
}
