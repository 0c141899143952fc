/*
 * Tests cover startup and shutdown of the main form, the soft input panel moving the list, and the
 * separate control demo form. Each test builds its own driver, and the input panel test puts the
 * shared panel height back at the end.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseSDKDemo.Tests
{
    public class StartTests
    {
        [Fact]
        public void HomeScreenShowsUserRowAndFiveItems()
        {
            using (Driver app = new Driver())
            {
                app.Settings("Alice");
                // Worked example: level 5, 42%, then B 10, S 4, G 2, P 1 give the row text checked
                // below.
                app.Base("Alice", "5", "42", "10", "4", "2", "1");
                app.Start();

                Assert.Equal("LVL 5  42%  10 B  4 S  2 G  1 P", app.Item("PSNIDAlice").SecondaryText);
                Assert.Equal(new[] { "Recent Trophies", "Games", "Friends", "Settings", "Force Data Update" },
                    new[] { "RecentTrophies", "Games", "Friends", "Settings", "DataUpdate" }.Select(n => app.Item(n).PrimaryText));
                Assert.Equal("Current connection: " + app.Form.SYSTEM_CONNECTION_TYPE, app.Item("DataUpdate").SecondaryText);
                // Start creates the AVATAR and GAME folders in the data folder.
                Assert.True(System.IO.Directory.Exists(app.Data("AVATAR")) && System.IO.Directory.Exists(app.Data("GAME")));
            }
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            using (Driver app = new Driver())
            {
                app.Start();
                // Menu item 1 is the exit command; DoEvents handles queued window messages before
                // Visible is checked.
                app.Form.Menu.MenuItems[1].PerformClick();
                Application.DoEvents();

                Assert.False(app.Form.Visible);
            }
        }

        [Fact]
        public void ClosingClearsAndDisposesTheList()
        {
            using (Driver app = new Driver())
            {
                app.Start();
                // The list is kept in a local because after the form closes it is cleared and
                // disposed, and that is what this test checks.
                SenseListControl list = app.List;
                app.Form.Close();

                Assert.Null(list[0]);
                Assert.True(list.IsDisposed);
            }
        }

        [Fact]
        public void InputPanelOverTheFocusedTextboxScrollsTheListUpAndBack()
        {
            using (Driver app = new Driver())
            {
                app.Start();
                app.Click("Settings");
                SensePanelItem box = app.Item("PSNID_input");
                int top = box.ClientRectangle.Top;
                int bottomOnForm = box.ClientRectangle.Bottom + app.List.Bounds.Top;
                // The panel height is picked so that its top lands 30 pixels above the textbox's
                // bottom, taking the panel as sitting at the bottom of the screen. Example: with a
                // 320-pixel screen and a box bottom at 200, the height is 150 and the panel top is
                // at 170.
                InputPanel.PanelHeight = Screen.PrimaryScreen.Bounds.Height - bottomOnForm + 30;
                try
                {
                    app.List.Controls.OfType<TextBox>().Single().Focus();
                    // Focusing the textbox scrolls the list up by exactly the 30-pixel overlap.
                    Assert.Equal(top - 30, box.ClientRectangle.Top);

                    app.Click("PSNID-");
                    Assert.Equal(top, box.ClientRectangle.Top);
                }
                finally
                {
                    // PanelHeight is static, so it is put back even when an assertion fails, and
                    // later tests then see the same height.
                    InputPanel.PanelHeight = 80;
                }
            }
        }

        [Fact]
        public void ControlDemoShowsTheComboAndCloses()
        {
            using (frmControlDemo demo = new frmControlDemo())
            {
                demo.Show();
                SenseComboControl combo = demo.Controls.OfType<SenseComboControl>().Single();

                Assert.Equal(10, combo.Items.Count);
                Assert.Equal("Text for item #1", combo.Items[0].ToString());
                Assert.Equal("Text for item #10", combo.Items[9].ToString());
                // The combo holds items numbered 1 to 10 and starts with index 3, the fourth item,
                // selected.
                Assert.Equal(3, combo.SelectedIndex);

                demo.Menu.MenuItems[0].PerformClick();
                Assert.False(demo.Visible);
            }
        }
    }
}
