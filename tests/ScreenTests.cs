/*
 * Tests drive the program's screens through the test driver: the recent-trophies, games and
 * game-detail lists, the friends list and its add/remove panel, a friend's games and trophies, and
 * the settings page. Each test writes data files and pictures into the driver's data folder, calls
 * Start, then clicks items by name and checks row texts, icon colours, saved files and fields on
 * the form. Tests that read fetched data call Driver.UseService before creating the driver.
 * FriendBobsGames sets up the shared path from Alice's friends list into Bob's games.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseSDKDemo.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// The assertions read the fields split on ### as number, name, progress percent, B, S, G
        /// and P counts, then the thumbnail id; this entry gives Alice 60% with B:1 S:1 G:1 P:0.
        /// </summary>
        private const string AliceRacer = "1###Rocket Racer###60###1###1###1###0###rocketracer";
        /// <summary>
        /// Bob's copy of the same game at 20% with only B:1, so the friend line and the own line
        /// for it differ.
        /// </summary>
        private const string BobRacer = "1###Rocket Racer###20###1###0###0###0###rocketracer";

        private static string TextboxText(Driver app, string name)
        {
            // The cast throws if the named item is not a textbox item, and a missing item gives a
            // null and then a NullReferenceException. The add/remove panel shows its error
            // messages in this text.
            return ((SensePanelTextboxItem)app.Item(name)).Text;
        }

        /// <summary>Alice, with Bob as her friend, opens Bob's games from the friends list.</summary>
        private static Driver FriendBobsGames(params string[] bobGames)
        {
            // The caller owns the returned driver and disposes it with using. Alice's own games
            // are fixed to AliceRacer so that every friend row can be compared with her 60% line.
            Driver app = Driver.Alice();
            File.WriteAllText(app.Data("Alice_friends.xml"), "<DATA><FRIEND>Bob</FRIEND></DATA>");
            app.Games("Alice", AliceRacer);
            app.Games("Bob", bobGames);
            app.Start();
            app.Click("Friends");
            app.Click("PSNIDBob");
            return app;
        }

        [Fact]
        public void RecentTrophiesShowsTheUserRowAloneAndBackGoesHome()
        {
            using (Driver app = Driver.Alice())
            {
                app.Start();
                app.Click("RecentTrophies");

                Assert.Equal("Alice", app.Item("PSNIDAlice").PrimaryText);
                // The list has no row at index 1, so the user's row is the only entry on this
                // screen.
                Assert.Null(app.List[1]);
                // Back leads to the home screen, which is recognised by its Games item.
                app.Back();
                Assert.NotNull(app.Item("Games"));
            }
        }

        [Fact]
        public void GamesAreSortedByProgressWithCachedQueuedOrNoThumbnail()
        {
            Driver.UseService();
            using (Driver app = Driver.Alice())
            {
                // Progress values 100, 60 and 33 are given out of order so that the sort is
                // visible.
                app.Games("Alice", AliceRacer, "2###Puzzle Quest###100###1###0###1###0###puzzlequest", "3###Star Fields###33###1###0###0###0###starfields");
                Directory.CreateDirectory(app.Data("GAME"));
                // Each picture has its own colour, so the colour of a row's icon shows which file
                // the row drew: a cached game thumbnail or one of the two .ttg pictures.
                app.Picture("GAME/puzzlequest.png", Color.Red);
                app.Picture("vno.ttg", Color.Blue);
                app.Picture("vdg.ttg", Color.Lime);
                app.Start();
                app.Click("Games");

                // The rows are in falling progress order: 100 (Puzzle Quest), then 60, then 33.
                Assert.Equal(new[] { "Puzzle Quest", "Rocket Racer", "Star Fields" }, new[] { "GAME0", "GAME1", "GAME2" }.Select(n => app.Item(n).PrimaryText));
                // Worked example: the fields 100, 1, 0, 1, 0 of the Puzzle Quest entry become this
                // secondary text.
                Assert.Equal("100%  B:1  S:0  G:1  P:0", app.Item("GAME0").SecondaryText);
                Assert.Equal(Color.Red.ToArgb(), Driver.Colour(app.Item("GAME0")).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), Driver.Colour(app.Item("GAME1")).ToArgb());
                // While thumbnail downloads are off, nothing is queued in row 1 of the download
                // table.
                Assert.Null(app.Form.THREAD_SYSTEM_DOWNLOAD_THUMBS[1, 4]);

                // After thumbnail downloads are switched on, the game list is left and opened
                // again so the rows are built once more.
                app.Form.USER_CELL_DOWNLOAD_GAME_THUMBS = 1;
                app.Back();
                app.Click("Games");
                // The array is kept in a local so the wait below polls the same table that the
                // download work fills in.
                string[,] queue = app.Form.THREAD_SYSTEM_DOWNLOAD_THUMBS;
                // Rocket Racer has no cached thumbnail, so it now shows the queued picture instead
                // of the one shown while downloads were off.
                Assert.Equal(Color.Lime.ToArgb(), Driver.Colour(app.Item("GAME1")).ToArgb());
                // In the queue, column 1 holds the request address built from the game's thumbnail
                // id, and column 4 holds the status that turns to DONE.
                Assert.Equal("http://trophydata.example/ttg_provideimage.php?what=game&id=rocketracer", queue[1, 1]);
                Driver.WaitFor(() => queue[1, 4] == "DONE" && queue[2, 4] == "DONE");
                Assert.True(File.Exists(app.Data("GAME/starfields.png")));
            }
        }

        [Fact]
        public void GameDetailShowsTrophiesIconsAndDatesAndReportsAnUnreadableList()
        {
            Driver.UseService();
            using (Driver app = Driver.Alice())
            {
                app.Games("Alice", AliceRacer, "2###Puzzle Quest###100###1###0###1###0###puzzlequest");
                app.Picture("vpl.ttg", Color.Red);
                app.Picture("vg.ttg", Color.Lime);
                app.Picture("vh.ttg", Color.Blue);
                app.Start();
                app.Click("Games");
                app.Click("GAME1");

                // Opening GAME1 (Rocket Racer, second after the 100% game) fetches Alice's trophy
                // list for that game into a file named after the user and the thumbnail id.
                Assert.True(File.Exists(app.Data("Alice_rocketracer.xml")));
                Assert.Equal("Champion", app.Item("TROPHY1").PrimaryText);
                // Long descriptions are cut and end in three dots; in this one, 77 characters
                // remain before the dots.
                Assert.Equal("Win the grand cup on the hardest difficulty without losing a single race alon...", app.Item("TROPHY1").SecondaryText);
                Assert.Equal("Earn every other trophy.", app.Item("TROPHY0").SecondaryText);
                // TROPHY0, TROPHY1 and TROPHY4 draw three different pictures, which is checked
                // through the three colours.
                Assert.Equal(new[] { Color.Red, Color.Lime, Color.Blue }.Select(c => c.ToArgb()),
                    new[] { "TROPHY0", "TROPHY1", "TROPHY4" }.Select(n => Driver.Colour(app.Item(n)).ToArgb()));
                Assert.EndsWith(" 2010-05-02 18:40", app.Item("TROPHY1REACHED").SecondaryText);
                // An unreached trophy shows a dash where the date would be, and TROPHY4 has no
                // reached row at all.
                Assert.EndsWith(" -", app.Item("TROPHY0REACHED").SecondaryText);
                Assert.Null(app.Item("TROPHY4REACHED"));

                // A list file that can't be parsed is written for Puzzle Quest before it is
                // opened, so the screen reads that file as it stands.
                File.WriteAllText(app.Data("Alice_puzzlequest.xml"), "not a trophy list");
                app.Back();
                app.Click("GAME0");
                // Instead of trophy rows, an unreadable list gives a single FAULTYXML row asking
                // the user to report the game.
                Assert.Equal("Please report this game.", app.Item("FAULTYXML").PrimaryText);

                // With this flag set, the detail list is fetched again rather than read from the
                // damaged file, so the proper trophies appear.
                app.Form.SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS = 1;
                app.Back();
                app.Click("GAME0");
                Assert.Null(app.Item("FAULTYXML"));
                Assert.Equal("Grand Solver", app.Item("TROPHY0").PrimaryText);
            }
        }

        [Fact]
        public void FriendsListShowsEachFriendsStatsOrQuestionMarks()
        {
            using (Driver app = Driver.Alice())
            {
                // The arguments map to level, percent, B, S, G and P, as the row text below shows.
                app.Base("Bob", "3", "42", "2", "1", "0", "0");
                // Carol has no base data, so her row falls back to question marks.
                File.WriteAllText(app.Data("Alice_friends.xml"), "<DATA><FRIEND>Bob</FRIEND><FRIEND>Carol</FRIEND></DATA>");
                app.Start();
                app.Click("Friends");

                Assert.Equal("Add or Remove Friends", app.Item("OPTIONS").SecondaryText);
                Assert.Equal("LVL 3  42%  2 B  1 S  0 G  0 P", app.Item("PSNIDBob").SecondaryText);
                Assert.Equal("LVL ?  ?%  ? B  ? S  ? G  ? P", app.Item("PSNIDCarol").SecondaryText);
                // This friends screen sets up no thumbnail download table.
                Assert.Null(app.Form.THREAD_SYSTEM_DOWNLOAD_THUMBS);
                app.Back();
                Assert.NotNull(app.Item("Games"));
            }
        }

        [Fact]
        public void AddFriendDownloadsTheFriendAndRefusesYourselfAndDuplicates()
        {
            Driver.UseService();
            using (Driver app = Driver.Alice())
            {
                app.Start();
                app.Click("Friends");
                app.Click("OPTIONS");
                // Typing goes into the add/remove textbox that OPTIONS opens.
                app.Type("Bob");
                app.Click("AddButton");

                // A successful add writes the friend to the friends file and fetches that friend's
                // games list and avatar.
                Assert.Contains("<FRIEND>Bob</FRIEND>", File.ReadAllText(app.Data("Alice_friends.xml")));
                Assert.True(File.Exists(app.Data("Bob_games.xml")) && File.Exists(app.Data("AVATAR/Bob.png")));
                Assert.Equal("LVL 3  42%  2 B  1 S  0 G  0 P", app.Item("PSNIDBob").SecondaryText);

                app.Click("OPTIONS");
                app.Type("Alice");
                app.Click("AddButton");
                Assert.Equal("Can't add yourself as friend", TextboxText(app, "FRIENDADDREM_input"));
                // After an error the panel stays open, so a new name can be typed and added
                // without clicking OPTIONS again.
                app.Type("Bob");
                app.Click("AddButton");
                Assert.Equal("[ Bob ] already in Friend-List", TextboxText(app, "FRIENDADDREM_input"));

                // A friend the service does not know: no data, and an empty games list.
                app.Type("Nobody");
                app.Click("AddButton");
                Assert.Equal("LVL ?  ?%  ? B  ? S  ? G  ? P", app.Item("PSNIDNobody").SecondaryText);
                app.Click("PSNIDNobody");
                // The heading adds an s to the ID with no apostrophe, and an unknown friend's list
                // has no game rows.
                Assert.Equal("List of Nobodys Trophy-Games", app.Item("GameList").PrimaryText);
                Assert.Null(app.Item("GAME0"));
            }
        }

        [Fact]
        public void RemoveFriendDeletesTheEntryAndNamesAnUnknownId()
        {
            using (Driver app = Driver.Alice())
            {
                app.Start();
                app.Click("Friends");
                app.Click("OPTIONS");
                app.Type("Bob");
                app.Click("RemButton");
                // With no friends file yet, removing reports that the ID is not in the list.
                Assert.Equal("[ Bob ] not in Friend-List", TextboxText(app, "FRIENDADDREM_input"));

                // The file is written after Start, and the removal still finds Bob, so the friends
                // file is read when the button is clicked.
                File.WriteAllText(app.Data("Alice_friends.xml"), "<DATA><FRIEND>Bob</FRIEND></DATA>");
                app.Type("Bob");
                app.Click("RemButton");

                Assert.DoesNotContain("Bob", File.ReadAllText(app.Data("Alice_friends.xml")));
                // A successful removal empties the textbox instead of showing a message.
                Assert.Equal("", TextboxText(app, "FRIENDADDREM_input"));
                app.Type("Zed");
                app.Click("RemButton");
                Assert.Equal("[ Zed ] not in Friend-List", TextboxText(app, "FRIENDADDREM_input"));
            }
        }

        [Fact]
        public void FriendsGamesShowTheFriendsLineAndYours()
        {
            // Deep Dive is Bob's game at 100% and Alice doesn't own it, which gives a row where
            // her line is a dash.
            using (Driver app = FriendBobsGames(BobRacer, "2###Deep Dive###100###1###1###0###0###deepdive"))
            {

                // Each row shows the friend's line (F) above the user's own line (Y), separated by
                // a newline.
                Assert.Equal("F: 100%  B:1  S:1  G:0  P:0\nY: -", app.Item("GAME0").SecondaryText);
                // Worked example: BobRacer's 20% with B:1 above AliceRacer's 60% with B:1 S:1 G:1.
                Assert.Equal("F: 20%  B:1  S:0  G:0  P:0\nY: 60%  B:1  S:1  G:1  P:0", app.Item("GAME1").SecondaryText);
                app.Back();
                // Back from a friend's games returns to the friends screen, recognised by its
                // OPTIONS row.
                Assert.NotNull(app.Item("OPTIONS"));
            }
        }

        [Fact]
        public void FriendsGameDetailShowsTheFriendsDateAndYours()
        {
            Driver.UseService();
            using (Driver app = FriendBobsGames(BobRacer))
            {
                app.Click("GAME0");

                // Runs of two or more spaces are removed so that only the values are compared, not
                // the padding that lines them up.
                Assert.Equal("F: 2010-06-01 17:45\nY: 2010-04-18 19:12", Regex.Replace(app.Item("TROPHY3REACHED").SecondaryText, " {2,}", ""));
                // Bob has not reached trophy 1, so his line has a dash while Alice's line has her
                // date.
                Assert.Equal("F:-\nY: 2010-05-02 18:40", Regex.Replace(app.Item("TROPHY1REACHED").SecondaryText, " {2,}", ""));
                app.Back();
                Assert.Equal("List of Bobs Trophy-Games", app.Item("GameList").PrimaryText);
            }
        }

        [Fact]
        public void SettingsAreSavedOnBackAndANewIdIsDownloaded()
        {
            Driver.UseService();
            using (Driver app = Driver.Alice())
            {
                app.Start();
                app.Click("Settings");
                // Both thumbnail options start disabled, so the WLANTrophyThumbs click below
                // leaves its value at 0.
                Assert.False(app.Item("WLANTrophyThumbs").Enabled || app.Item("CELLTrophyThumbs").Enabled);
                app.Click("CELLAutoSyncFriends");
                app.Click("WLANTrophyThumbs");
                app.Click("alwaysloadgamelist");
                app.Type("Bob");
                // Back saves the settings file, applies the new ID and returns to the home screen.
                app.Back();

                string settings = File.ReadAllText(app.Data("settings.xml"));
                Assert.Contains("<PSNID>Bob</PSNID>", settings);
                Assert.Contains("<CELLAUTOSYNCFRIENDS>1</CELLAUTOSYNCFRIENDS>", settings);
                Assert.Contains("<WLANDOWNLOADTROPHYTHUMBS>0</WLANDOWNLOADTROPHYTHUMBS>", settings);
                // The alwaysloadgamelist click shows up as this form flag, which is also the one
                // that forces the detail lists to be fetched again.
                Assert.Equal(1, app.Form.SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS);
                // The settings file holds exactly nine elements under its root.
                Assert.Equal(9, System.Xml.Linq.XElement.Parse(settings).Elements().Count());
                Assert.Equal("LVL 3  42%  2 B  1 S  0 G  0 P", app.Item("PSNIDBob").SecondaryText);
                Assert.NotNull(app.Item("Games"));

                // An ID the service does not know: no statistics, a failed update says so, and the
                // program starts again with that ID.
                app.Click("Settings");
                app.Type("Nobody");
                app.Back();
                // An unknown own ID shows dashes, whereas unknown friends show question marks.
                Assert.Equal("LVL -  -%  - B  - S  - G  - P", app.Item("PSNIDNobody").SecondaryText);
                app.Click("DataUpdate");
                Assert.StartsWith("Update failed.", app.Item("DataUpdate").SecondaryText);
                // The form is disposed and started again to check that the saved ID is read back
                // at startup.
                app.Form.Dispose();
                app.Start();
                Assert.NotNull(app.Item("PSNIDNobody"));
            }
        }
    }
}
