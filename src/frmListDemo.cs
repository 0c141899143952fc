/*
 * Shows a person's trophy statistics, game lists, per-game trophy lists and friends, all read from
 * XML files cached under APP_PATH\DATA and fetched over HTTP. Each screen is rebuilt from scratch
 * in one list control. INTERNAL_CURRENT_LIST, CURRENTLY_SELECTED_FRIEND and
 * CURRENTLY_SELECTED_GAME decide what the Back soft key redraws. Foreground fetches run on the UI
 * thread through DownloadFile while a status row is shown. Background fetches go into two
 * string-array queues: the UI thread fills them and a polling thread, started when the form loads,
 * works through them and marks each row DONE or FAILED. Settings from settings.xml and the
 * connection type, tracked through system state events, decide whether syncing and thumbnail
 * downloads are allowed, and DownloadFile refuses any target outside the DATA folder.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;

using System.Xml;
using System.Text.RegularExpressions;

using Microsoft.Drawing;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseSDKDemo
{
    using Microsoft.WindowsCE.Forms;
    using WM = Microsoft.WindowsCE.Forms.Message;
    /// <summary>
    /// The UI thread and BackgroundDownload both read and write the public fields of this form,
    /// including the two download queues and the user statistics.
    /// </summary>
    public class frmListDemo : System.Windows.Forms.Form
    {
        // A 2d array of strings containing all files needed in the thread
        public string[,] THREAD_SYSTEM_DOWNLOAD_THUMBS = null;
        /// <summary>
        /// Download queue read by BackgroundDownload. Column 1 holds the URL, column 2 the local
        /// path, column 3 an optional list item name, and column 4 the state "UNPROCESSED",
        /// "DONE" or "FAILED"; column 0 is never used. Rows are only picked up when column 4 is
        /// exactly "UNPROCESSED", so rows left null are skipped.
        /// </summary>
        public string[,] THREAD_SYSTEM_DOWNLOAD_XML = null;
        #region System Components
		
		// Controls used in our form
		private SenseHeaderControl senseHeaderCtrl;
		/// <summary>
		/// Items in this list are looked up by the name given when they were created, such as
		/// "DataUpdate", "PSNID_input" or "GAME3", so those names tie the drawing code to the
		/// handlers that read items back.
		/// </summary>
		private SenseListControl senseListCtrl;
        // TTG connection variables
        public Microsoft.WindowsMobile.Status.SystemState wlan=null;
        /// <summary>
        /// Subscribe creates the three state objects (wlan, this one and activesync) and keeps them
        /// in fields, so they stay referenced for as long as their Changed events are wanted.
        /// </summary>
        public Microsoft.WindowsMobile.Status.SystemState gprs=null;
        public Microsoft.WindowsMobile.Status.SystemState activesync=null;
        // TTG psn and friend variables
        public string USER_PSNID = "-";
        /// <summary>
        /// The user statistics show as "-" until load_base_info reads them from
        /// &lt;USER_PSNID&gt;_base.xml, and mnuMenu_Click sets them back to "-" when the PSNID is
        /// changed.
        /// </summary>
        public string USER_LEVEL = "-";
        public string USER_PROGRESS = "-";
        public string USER_BRONZE = "-";
        public string USER_SILVER = "-";
        public string USER_GOLD = "-";
        public string USER_PLATINUM = "-";
        /// <summary>
        /// Statistics of the friend last passed to load_friend_info; every value becomes "?" when
        /// that friend has no cached _base.xml.
        /// </summary>
        public string FRIEND_PSNID = "-";
        public string FRIEND_LEVEL = "-";
        public string FRIEND_PROGRESS = "-";
        public string FRIEND_BRONZE = "-";
        public string FRIEND_SILVER = "-";
        public string FRIEND_GOLD = "-";
        public string FRIEND_PLATINUM = "-";
        /// <summary>
        /// "none" means the user's own data is shown. Any other value is a PSNID whose games and
        /// trophies take the user's place in ShowGames and ShowGameDetail, and draw_head then adds
        /// a row for it. draw_psnid_info also writes every non-user name it draws into this field,
        /// so after draw_friends_list it holds the last friend in the file.
        /// </summary>
        public string CURRENTLY_SELECTED_FRIEND = "none";
        /// <summary>
        /// Game id taken from the Tag of the clicked game item, which ShowGames sets to field 7 of
        /// the game entry; it names the &lt;id&gt;_&lt;game&gt;.xml trophy files.
        /// </summary>
        public string CURRENTLY_SELECTED_GAME = "none";
        // TTG setting variables
        public int USER_WLAN_AUTOSYNC_USER = 0;
        /// <summary>
        /// Settings flags: 1 means on, and any other value counts as off, because every test
        /// compares with 1. The WLAN flags apply only while SYSTEM_CONNECTION_TYPE is "WLAN" or
        /// "DESKTOP"; the cell flags apply whatever the connection type.
        /// </summary>
        public int USER_WLAN_AUTOSYNC_FRIENDS = 0;
        public int USER_WLAN_DOWNLOAD_GAME_THUMBS = 0;
        public int USER_WLAN_DOWNLOAD_TROPHY_THUMBS = 0;
        public int USER_CELL_AUTOSYNC_USER = 0;
        public int USER_CELL_AUTOSYNC_FRIENDS = 0;
        public int USER_CELL_DOWNLOAD_GAME_THUMBS = 0;
        public int USER_CELL_DOWNLOAD_TROPHY_THUMBS = 0;
        // TTG temp settings
        public int SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS = 0;
        /// <summary>
        /// Name of the screen on display: HOMELIST, GAMELIST, GAMEDETAILLIST, FRIENDSLIST,
        /// FRIENDGAMELIST, FRIENDOPTIONS, RECENTTROPHIES or SETTINGS. mnuMenu_Click reads it to
        /// pick the screen Back goes to, and draw_core_options sets it to HOMELIST.
        /// </summary>
        public string INTERNAL_CURRENT_LIST = "-";
        /// <summary>
        /// Each navigation step sets this to the name of the screen being left.
        /// </summary>
        public string INTERNAL_LAST_LIST = "-";
        /// <summary>
        /// Holds "WLAN", "DESKTOP", "GPRS" or "unknown". Subscribe sets it at start and the three
        /// Changed handlers update it, and it is shown on the "DataUpdate" row of the home screen.
        /// </summary>
        public string SYSTEM_CONNECTION_TYPE = "unknown";
        /// <summary>
        /// Location gives the folder the assembly runs from. Every data path is built by appending
        /// "\\DATA\\..." to it, and _isInDataFolder checks paths against the same prefix.
        /// </summary>
        public string APP_PATH = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        // System
        private MainMenu mnuMain;
        /// <summary>
        /// Left soft key: its label is empty on the home screen and "Back" elsewhere, and a click
        /// runs mnuMenu_Click whatever the label.
        /// </summary>
        private MenuItem mnuMenu;
		private MenuItem mnuExit;
		private MenuItem mnuSep;
        /// <summary>
        /// Input panel whose EnabledChanged event lets sip_EnabledChanged scroll a focused textbox
        /// above the keyboard.
        /// </summary>
        private Microsoft.WindowsCE.Forms.InputPanel sip;
        /// <summary>
        /// Number of pixels the list was scrolled up when the input panel opened; the list scrolls
        /// back by this amount and it returns to 0 when the panel closes.
        /// </summary>
        private int _sipOffset = 0;

		/// <summary>
		/// Second input panel, switched on and off by ShowKeypad and HideKeypad.
		/// </summary>
		private Microsoft.WindowsCE.Forms.InputPanel SoftKeypad;

        /// <summary>
        /// Applied to each on/off item on the settings screen.
        /// </summary>
        private bool _processEntireButton = false;
        /// <summary>
        /// Applied to many list items as they are created.
        /// </summary>
        private bool _buttonAnimation = true;
		
		private System.ComponentModel.IContainer components = null;
		
		#endregion
		
		#region Constructors

        /// <summary>
        /// Only the designer controls are built here; the download thread, the connection tracking
        /// and the first screen are set up in frmListDemo_Load.
        /// </summary>
        public frmListDemo()
		{
            InitializeComponent();
		}

        #endregion

        #region Generic functions

        /// <summary>
        /// Picks between the vga_ and qvga_ variants of the resource images in draw_core_options.
        /// </summary>
        private bool _isVGA()
        {
            return StedySoft.SenseSDK.DrawingCE.Resolution.ScreenIsVGA;
        }

        // Returns IImage of specified file
        private IImage _getIImageFromFile(string file)
        {
            IImage retVal;
            
            // file is appended to APP_PATH unchanged, so it must begin with a backslash, as in
            // "\\DATA\\vb.ttg"; a missing file makes OpenRead throw FileNotFoundException.
            FileStream imageFile = File.OpenRead(APP_PATH + file);
            MemoryStream tmpstream = new MemoryStream();
            // The stream is sized to the file length first, so that Read can write straight into
            // the array returned by GetBuffer.
            tmpstream.SetLength(imageFile.Length);
            imageFile.Read(tmpstream.GetBuffer(), 0, (int)imageFile.Length);

            using (tmpstream)
            {
                // The length is passed together with the buffer because GetBuffer returns the
                // whole internal array.
                ImagingFactory.GetImaging().CreateImageFromBuffer(tmpstream.GetBuffer(), (uint)tmpstream.Length, BufferDisposalFlag.BufferDisposalFlagNone, out retVal);
            }
            imageFile.Dispose();
            tmpstream.Dispose();


            return retVal;
        }

        // Gets a resource from the current assembly and returns as an IImage
        private IImage _getIImageFromResource(string resource)
        {
            // The resource name is built as "SenseSDKDemo.Resources.<name>.png", so resource files
            // must sit in Resources and keep the .png extension. The resource stream is copied
            // into a MemoryStream for its buffer.
            IImage retVal;

            using (MemoryStream strm = new MemoryStream())
            {
                // An unknown resource name makes GetManifestResourceStream return null, and the
                // CopyTo call on it then throws.
                System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SenseSDKDemo.Resources." + resource + ".png").CopyTo(strm);
                // strm.Length, not the buffer size, bounds the image data: GetBuffer returns the
                // whole internal array, which can be longer than what CopyTo wrote.
                ImagingFactory.GetImaging().CreateImageFromBuffer(strm.GetBuffer(), (uint)strm.Length, BufferDisposalFlag.BufferDisposalFlagNone, out retVal);
            }

            return retVal;
        }

        #endregion
			
		#region Event Handling
		
		/// <summary>
		/// Order matters here. The download thread starts first and polls every 500 ms, so the
		/// queues filled further down are picked up on its next pass. Subscribe has to run before
		/// the autosync tests, because they read SYSTEM_CONNECTION_TYPE.
		/// </summary>
		private void frmListDemo_Load(object sender, System.EventArgs e)
		{
            // start background thread
            ThreadStart _thread1 = new ThreadStart(BackgroundDownload);
            Thread _Background = new Thread(_thread1);
            // IsBackground lets the process end while the endless download loop is still running.
            _Background.IsBackground = true;
            _Background.Start();            
            // start connection listener
			Subscribe();
            XmlDocument xmltemp;
            XmlNodeList xmltemplist;
            string[] friendarray;
            int loopcount;
            int internaldownloadcounter;
            string[,] userrows;
            int loop2;

            // if user folder is not present, create it
            if (!System.IO.File.Exists(APP_PATH + "\\DATA\\AVATAR") == true)
            {
                // CreateDirectory also creates any missing parent folder, DATA included, and
                // returns without error when the folder already exists.
                System.IO.Directory.CreateDirectory(APP_PATH + "\\DATA\\AVATAR");
            }
            if (!System.IO.File.Exists(APP_PATH + "\\DATA\\GAME") == true)
            {
                System.IO.Directory.CreateDirectory(APP_PATH + "\\DATA\\GAME");
            }
            
            // Settings must load before base info, because load_base_info builds its file name
            // from USER_PSNID. load_settings throws if settings.xml is missing or lacks a tag;
            // without the user's _base.xml the statistics stay "-".
            load_settings();
            // load_base_info may replace USER_PSNID with the spelling stored in the base file, and
            // the queue URLs and paths below use that value.
            load_base_info();
            // && binds tighter than ||, so this reads as (WLAN flag and a WLAN or desktop link) or
            // cell flag. Example: with USER_WLAN_AUTOSYNC_USER 0 and USER_CELL_AUTOSYNC_USER 1,
            // the user's base info and game list are queued whatever the connection.
            if (USER_WLAN_AUTOSYNC_USER == 1 && (SYSTEM_CONNECTION_TYPE == "WLAN" || SYSTEM_CONNECTION_TYPE == "DESKTOP")||USER_CELL_AUTOSYNC_USER==1)
            {
                // Row 0 fetches the user's base info and row 1 the game list; both start as
                // UNPROCESSED, and column 3 stays null.
                THREAD_SYSTEM_DOWNLOAD_XML = new string[2, 5];
                THREAD_SYSTEM_DOWNLOAD_XML[0, 1] = "http://trophydata.example/ttg_baseinfo.php?id=" + USER_PSNID;
                THREAD_SYSTEM_DOWNLOAD_XML[0, 2] = APP_PATH + "\\DATA\\" + USER_PSNID + "_base.xml";
                THREAD_SYSTEM_DOWNLOAD_XML[0, 4] = "UNPROCESSED";
                THREAD_SYSTEM_DOWNLOAD_XML[1, 1] = "http://trophydata.example/ttg_gamelist.php?id=" + USER_PSNID;
                THREAD_SYSTEM_DOWNLOAD_XML[1, 2] = APP_PATH + "\\DATA\\" + USER_PSNID + "_games.xml";
                THREAD_SYSTEM_DOWNLOAD_XML[1, 4] = "UNPROCESSED";
            }

            // The same precedence applies here, for friends. Nothing is queued for friends when
            // <USER_PSNID>_friends.xml does not exist.
            if (USER_WLAN_AUTOSYNC_FRIENDS == 1 && (SYSTEM_CONNECTION_TYPE == "WLAN" || SYSTEM_CONNECTION_TYPE == "DESKTOP")||USER_CELL_AUTOSYNC_FRIENDS==1)
            {
                if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml") == true)
                {
                    xmltemp = new XmlDocument();
                    xmltemp.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");
                    xmltemplist = xmltemp.GetElementsByTagName("FRIEND");
                    // Friend IDs are the InnerXml of each FRIEND element, in file order.
                    friendarray = new string[xmltemplist.Count];

                    for (loopcount = 0; loopcount < xmltemplist.Count; loopcount++)
                    {
                        friendarray[loopcount] = xmltemplist[loopcount].InnerXml;
                    }
                    // Offset of the first friend row: 2 when the user's two rows are already
                    // queued, otherwise 0.
                    internaldownloadcounter = 0;
                    if (THREAD_SYSTEM_DOWNLOAD_XML != null)
                    {
                        // resize thread array
                        userrows = THREAD_SYSTEM_DOWNLOAD_XML;
                        // Each friend needs two rows, so the new queue holds 2 × friends + 2 rows,
                        // and the user's rows are copied back into rows 0 and 1. With 3 friends
                        // that is 8 rows, and friend i fills rows 2+2i and 3+2i.
                        THREAD_SYSTEM_DOWNLOAD_XML = new string[xmltemplist.Count * 2 + 2, 5];
                        THREAD_SYSTEM_DOWNLOAD_XML[0, 1] = userrows[0, 1];
                        THREAD_SYSTEM_DOWNLOAD_XML[0, 2] = userrows[0, 2];
                        THREAD_SYSTEM_DOWNLOAD_XML[0, 4] = userrows[0, 4];
                        THREAD_SYSTEM_DOWNLOAD_XML[1, 1] = userrows[1, 1];
                        THREAD_SYSTEM_DOWNLOAD_XML[1, 2] = userrows[1, 2];
                        THREAD_SYSTEM_DOWNLOAD_XML[1, 4] = userrows[1, 4];
                        internaldownloadcounter = 2;
                    }
                    else
                    {
                        // Without user rows, friend i fills rows 2i and 2i+1; with no FRIEND
                        // elements the queue is an array with no rows.
                        THREAD_SYSTEM_DOWNLOAD_XML = new string[xmltemplist.Count * 2, 5];
                    }

                    // add friends to array

                    loop2 = 0;
                    // loop2 moves on by two for each friend: one base-info row and one game-list
                    // row.
                    for (loopcount = 0; loopcount < xmltemplist.Count; loopcount++)
                    {
                        THREAD_SYSTEM_DOWNLOAD_XML[loop2 + internaldownloadcounter, 1] = "http://trophydata.example/ttg_baseinfo.php?id=" + friendarray[loopcount];
                        THREAD_SYSTEM_DOWNLOAD_XML[loop2 + internaldownloadcounter, 2] = APP_PATH + "\\DATA\\" + friendarray[loopcount] + "_base.xml";
                        THREAD_SYSTEM_DOWNLOAD_XML[loop2 + internaldownloadcounter, 4] = "UNPROCESSED";
                        loop2 = loop2 + 1;
                        THREAD_SYSTEM_DOWNLOAD_XML[loop2 + internaldownloadcounter, 1] = "http://trophydata.example/ttg_gamelist.php?id=" + friendarray[loopcount];
                        THREAD_SYSTEM_DOWNLOAD_XML[loop2 + internaldownloadcounter, 2] = APP_PATH + "\\DATA\\" + friendarray[loopcount] + "_games.xml";
                        THREAD_SYSTEM_DOWNLOAD_XML[loop2 + internaldownloadcounter, 4] = "UNPROCESSED";
                        loop2 = loop2 + 1;

                    }
                }
            }
            
            #region Set Global Properties

			// Scrolling values; they match those already set in InitializeComponent.
			senseListCtrl.MinimumMovement = 15;
			senseListCtrl.ThreadSleep = 100;
			senseListCtrl.Velocity = 0.9F;
			senseListCtrl.Springback = 0.35F;
			
			// Clear out items in sense list
			senseListCtrl.Clear();
			
			// Suspend the sense list
			senseListCtrl.BeginUpdate();
		
            #endregion
			#region Generic items
			
            // draw_head adds the user's row above the home items; no friend is selected at start,
            // so no friend row is added.
            draw_head();
            draw_core_options();


            #endregion
			
			// Resume sense list and
			// force the repaint of sense list.
			senseListCtrl.EndUpdate();
			senseListCtrl.Refresh();
			
			// Enable the SIP automagic.
			SIP.Enable(senseListCtrl.Handle);
            // Hooked up once the list exists, so sip_EnabledChanged can read its focused item.
            sip.EnabledChanged += new EventHandler(sip_EnabledChanged);

        }

		
		#region Events for Sense items
		
		/// <summary>
		///  On / Off Event handler
		/// </summary>
		private void OnOnOffItemStatusChanged(object Sender, ItemStatus Status)
		{
			// This event fires when the status of the onoff item is changed
        }
	
		/// <summary>
		///  Radio button event handler
		/// </summary>
		private void OnRadioStatusChanged(object Sender, ItemStatus Status)
		{
			// This event fires when the status of the Radio button item is changed
			SensePanelRadioItem senseRadio = (Sender as SensePanelRadioItem);
			
			// set 'more' item's secondary text appropriate to the selection
            (senseListCtrl.ParentFocusedItem as SensePanelMoreItem).SecondaryText = "Current selection is sub-item #" + senseRadio.Tag.ToString().Replace("Tag12.", "");			
		}
		
		/// <summary>
		///  Checkbox event handler
		/// </summary>
		private void OnCheckboxStatusChanged(object Sender, ItemStatus Status)
		{
			// This event fires when the status of the checkbox item is changed
			SensePanelCheckboxItem senseCheckbox = Sender as SensePanelCheckboxItem;
			
			// The text shows both states, for example "Enabled and Un-Checked".
			senseCheckbox.SecondaryText = string.Format("{0} and {1}", senseCheckbox.Enabled ? "Enabled" : "Disabled", senseCheckbox.Status.Equals(ItemStatus.Checked) ? "Checked" : "Un-Checked");
			
			// get handle to other checkbox item in the panel item
			SensePanelCheckboxItem senseCheckbox2 = senseListCtrl[senseCheckbox.Index.Equals(15) ? 16 : 15] as SensePanelCheckboxItem;
			// The partner is the checkbox at list index 16 when this one is at index 15, and the
			// one at index 15 otherwise; the as-cast gives null when that index holds another item
			// type.
			if (senseCheckbox2 != null)
			{
				// disable / enable the other checkbox item depending upon status
				senseCheckbox2.Enabled = Status.Equals(ItemStatus.Checked);
				// The partner stays enabled only while this box is checked, and its text is
				// rewritten to match.
				senseCheckbox2.SecondaryText = string.Format("{0} and {1}", senseCheckbox2.Enabled ? "Enabled" : "Disabled", senseCheckbox2.Status.Equals(ItemStatus.Checked) ? "Checked" : "Un-Checked");
			}
		}

		/// <summary>
		///  Trackbar event handler
		/// </summary>
		private void OnTrackbarItemValueChanged(object Sender, int Value)
		{
			// This event fires when the Value of the Trackbar item is changed
            
			SensePanelTrackbarItem tbar = Sender as SensePanelTrackbarItem;
			
			// Here we are linking the 2 Trackbar items
			
			int index = tbar.Index;
			
			// Only the trackbar at list index 21 drives another one: the trackbar at index 22
			// animates to its value.
			if (index.Equals(21))
			{
				// we are sending the value to the other Trackbar
				SensePanelTrackbarItem tbar2 = senseListCtrl[22] as SensePanelTrackbarItem;
				
				
				// Only proceed if the item is not null
				if (tbar2 != null)
				{
					tbar2.AnimateValueTo(tbar.Value); // set item to track the value of first Trackbar
				}
			}
		}
		
		/// <summary>
		///  Combo event handler
		/// </summary>
		private void OnComboSelectedIndexChanged(object Sender, int Index)
		{
			// Show the Index
			string text = string.Format("You selected list item {0}...", Index);
			
			SenseMessageBox.Show(text, this.Text, SenseMessageBoxButtons.Ok);
		}
		
		/// <summary>
		///  Button event handler
		/// </summary>
		private void OnButtonItemClick(object Sender)
		{
			
			// This event fires when the Button item is clicked			
			SensePanelButtonItem senseButton = Sender as SensePanelButtonItem;
			
			// again we are linking two buttons here
			// in our case, we are providing a way to hide and show an item in the list
			int index = senseButton.Index;
			
			// The button at list index 29 shows or hides the button at index 28.
			if (index.Equals(29))
			{
				SensePanelButtonItem senseButton2 = senseListCtrl[28] as SensePanelButtonItem;
				
				if (senseButton2 != null)
				{
					senseButton2.Visible = !senseButton2.Visible;
				}
			}
		}
      
        /// <summary>
        /// Reads the ID from the textbox named FRIENDADDREM_input, which OnClickShowFriendOptions
        /// creates, so it works only while that screen is shown. Results and errors are written
        /// back into the same textbox.
        /// </summary>
        private void OnButtonItemClickAddFriend(object Sender)
        {
            // This event fires when the Button item is clicked			
            SensePanelTextboxItem senseInputfield = senseListCtrl["FRIENDADDREM_input"] as SensePanelTextboxItem;
            // A new friends file holds only an empty DATA root, so the FRIEND lookups below find
            // nothing.
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml") == false)
            {
                XmlDocument tempdoc = new XmlDocument();
                XmlElement tempele = tempdoc.CreateElement("", "DATA", "");
                tempdoc.AppendChild(tempele);
                tempdoc.Save(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");

            // An exact, case-sensitive match with USER_PSNID.
            if (senseInputfield.Text == USER_PSNID)
            {
                senseInputfield.Text = "Can't add yourself as friend";

            }
            else
            {
                XmlNodeList nodelist = doc.GetElementsByTagName("FRIEND");
                int found = 0;
                // Scans every entry without stopping; found only records whether any entry
                // matched.
                for (int loop = 0; loop < nodelist.Count; loop++)
                {
                    if (senseInputfield.Text == nodelist[loop].InnerXml)
                    {
                        found = 1;
                    }
                }
                if (found == 0)
                {
                    XmlElement tempelement = doc.CreateElement("FRIEND");
                    tempelement.InnerText = senseInputfield.Text;
                    // New FRIEND elements go under the root, where GetElementsByTagName finds them
                    // later.
                    doc.DocumentElement.AppendChild(tempelement);
                    doc.Save(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");

                    // The new friend's base info, avatar and game list are fetched at once on the
                    // UI thread; if a fetch fails, the friend stays in the file anyway.
                    download_info("BOTH", senseInputfield.Text);
                    draw_friends_list();
                    // draw_friends_list has just stored FRIENDOPTIONS as the last list; this puts
                    // HOMELIST there instead.
                    INTERNAL_LAST_LIST = "HOMELIST";
                }
                else
                {
                    senseInputfield.Text = "[ " + senseInputfield.Text + " ] already in Friend-List";

                }
            }
        }
        /// <summary>
        /// Removes every FRIEND entry whose text exactly matches the textbox. With no friends file,
        /// no friend was ever added, so the ID is not in the list.
        /// </summary>
        private void OnButtonItemClickRemoveFriend(object Sender)
        {
            SensePanelTextboxItem senseInputfield = senseListCtrl["FRIENDADDREM_input"] as SensePanelTextboxItem;
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml") == false)
            {
                senseInputfield.Text = "[ " + senseInputfield.Text + " ] not in Friend-List";
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");
            XmlNodeList nodelist = doc.GetElementsByTagName("FRIEND");
            int found = 0;
            // Entries are matched by InnerXml, the same way the add handler matches them.
            for (int loop = 0; loop < nodelist.Count; loop++)
            {
                if (senseInputfield.Text == nodelist[loop].InnerXml)
                {
                    doc.DocumentElement.RemoveChild(nodelist[loop]);
                    senseInputfield.Text = "";
                    found = 1;
                }
            }
            if (found==0)
            {
                senseInputfield.Text = "[ " + senseInputfield.Text + " ] not in Friend-List";

            }
            // The file is saved whether or not anything matched, and the friend's cached files in
            // DATA stay where they are.
            doc.Save(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");
        }

        #endregion

		#region New Events
		
		/// <summary>
		///  Numeric event handler
		/// </summary>
		private void OnNumericItemValueChanged(object Sender, int Value)
		{
			
		}
		
		/// <summary>
		///  Datetime item event handler
		/// </summary>
		private void OnDateTimeItemDateTimeChanged(object Sender, DateTime DateTime)
		{
			
		}
		
		/// <summary>
		///  Numeric click handler
		/// </summary>
		private void OnNumericClick(object Sender)
		{
			// The numeric dialog edits a local copy; the item gets the new value only when the
			// dialog returns OK.
			int Value = (Sender as SensePanelNumericItem).Value;
			
			// If user clicked Ok, then we'll set the value
			if (SenseNumericBox.Show("Enter a number...", ref Value) == DialogResult.OK)
			{
				(Sender as SensePanelNumericItem).Value = Value;
			}
		}
		
		#endregion
        
        #endregion
        
        #region Progress sorter 

        /// <summary>
        /// Sorts GameArray in place and returns the same array. Field 1 of each entry is the name
        /// used for "ALPHA" (ascending, ignoring case), and field 2 is the whole-number progress
        /// used for "PROGRESS" (highest first). Any other forwhat leaves found at 0, so nothing
        /// moves.
        /// </summary>
        private string[] sort_array(string[] GameArray,string forwhat)
        {
            // using bubble-sort algorithm
            // The pattern splits on "###" only where a word character comes next, so a field
            // starting with a non-word character stays joined to the field before it.
            Regex splitstring = new Regex(@"\###\b");
            // For each position loop1, the inner loop walks from the end towards it and swaps
            // whenever the later entry ranks higher, so position loop1 ends up with the top entry
            // among those left. Example: progress 10, 50, 30 becomes 30, 50, 10 and then 50, 30,
            // 10 in the first pass.
            for (int loop1 = 0; loop1 < GameArray.Length; ++loop1)
            {
                for (int loop2 = GameArray.Length - 1; loop2 > loop1; --loop2)
                {
                    // split all
                    string[] slice1 = splitstring.Split(GameArray[loop1]);
                    string[] slice2 = splitstring.Split(GameArray[loop2]);
                    int found = 0;
                    // compare
                    if (forwhat == "ALPHA")
                    {

                        // A case-insensitive compare returns a positive value when the entry at
                        // loop1 sorts after the one at loop2, and that triggers the swap.
                        found = String.Compare(slice1[1], slice2[1], true);
                    }
                    else if (forwhat == "PROGRESS")
                    {
                        // Convert.ToInt16 throws on a non-numeric or out-of-range field: "45"
                        // parses but "45%" throws. Equal progress values never swap.
                        if (Convert.ToInt16(slice1[2]) < Convert.ToInt16(slice2[2]))
                        {
                            found = 1;
                        }
                        else
                        {
                            found = 0;
                        }
                    }
                    if (found > 0)
                    {
                        // swap
                        string swaptmp = GameArray[loop1];
                        GameArray[loop1] = GameArray[loop2];
                        GameArray[loop2] = swaptmp;
                    }

                }
            }
            return GameArray;
        }
        #endregion

        #region Core Options

        /// <summary>
        /// Appends the home items without clearing the list, so callers clear it and draw the
        /// header first. It also records HOMELIST as the current screen and blanks the Back label.
        /// </summary>
        private void draw_core_options()
        {

            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "HOMELIST";
            mnuMenu.Text = "";
            mnuExit.Text = "Exit";

            // Some item dividers

            senseListCtrl.AddItem(new SensePanelDividerItem("Homescreen", "Homescreen")); 

            // Every home item uses the same regedit image, in its vga_ or qvga_ variant.
            IImage iImage1 = _getIImageFromResource(_isVGA() ? "vga_regedit" : "qvga_regedit");
            SensePanelItem panelItem1 = new SensePanelItem("RecentTrophies");
            panelItem1.ButtonAnimation = _buttonAnimation;
            panelItem1.IThumbnail = iImage1;
            panelItem1.PrimaryText = "Recent Trophies";
            
                panelItem1.SecondaryText = "";
            

            panelItem1.Tag = "RecentTrophies";
            panelItem1.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowRecentTrophies);
            senseListCtrl.AddItem(panelItem1);

            IImage iImage2 = _getIImageFromResource(_isVGA() ? "vga_regedit" : "qvga_regedit");
            SensePanelItem panelItem2 = new SensePanelItem("Games");
            panelItem2.ButtonAnimation = _buttonAnimation;
            panelItem2.IThumbnail = iImage2;
            panelItem2.PrimaryText = "Games";
            panelItem2.SecondaryText = "All your Trophy-Games";
            panelItem2.Tag = "AllGames";
            panelItem2.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowGames);
            senseListCtrl.AddItem(panelItem2);

            IImage iImage3 = _getIImageFromResource(_isVGA() ? "vga_regedit" : "qvga_regedit");
            SensePanelItem panelItem3 = new SensePanelItem("Friends");
            panelItem3.ButtonAnimation = _buttonAnimation;
            panelItem3.IThumbnail = iImage3;
            panelItem3.PrimaryText = "Friends";
            panelItem3.SecondaryText = "Manage Friends / Compare Trophies";
            panelItem3.Tag = "AllFriends";
            panelItem3.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowFriends);
            senseListCtrl.AddItem(panelItem3);


            IImage iImage4 = _getIImageFromResource(_isVGA() ? "vga_regedit" : "qvga_regedit");
            SensePanelItem panelItem4 = new SensePanelItem("Settings");
            panelItem4.ButtonAnimation = _buttonAnimation;
            panelItem4.IThumbnail = iImage4;
            panelItem4.PrimaryText = "Settings";
            panelItem4.SecondaryText = "Set PSN-ID and update options";
            panelItem4.Tag = "Settings";
            panelItem4.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowSettings);
            senseListCtrl.AddItem(panelItem4);

            senseListCtrl.AddItem(new SensePanelDividerItem("DataOptions", "Data Options"));
            IImage iImage5 = _getIImageFromResource(_isVGA() ? "vga_regedit" : "qvga_regedit");
            // The item name "DataUpdate" is how OnClickForceUpdate and the connection handlers
            // find this row to rewrite its text.
            SensePanelItem panelItem5 = new SensePanelItem("DataUpdate");
            panelItem5.ButtonAnimation = _buttonAnimation;
            panelItem5.IThumbnail = iImage5;
            panelItem5.PrimaryText = "Force Data Update";
            panelItem5.SecondaryText = "Current connection: " + SYSTEM_CONNECTION_TYPE;
            panelItem5.Tag = "DataUpdate";
            panelItem5.OnClick += new SensePanelItem.ClickEventHandler(OnClickForceUpdate);
            senseListCtrl.AddItem(panelItem5);


        }
        /// <summary>
        /// Downloads in the foreground, on the UI thread: "BASE" fetches base XML and avatar,
        /// "GAME" fetches the game list, "BOTH" fetches all three. It first redraws the list as a
        /// status screen. Each download fails on its own; it returns false when the base info or
        /// the game list failed. The avatar is not counted: the one on screen holds its file, so its
        /// download is refused.
        /// </summary>
        private bool download_info(string what,string who)
        {
            bool downloaded = true;
            // The list is replaced by the user's row and a status row, and repainted, before the
            // downloads start, so the status shows while they block the UI thread.
            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_psnid_info(USER_PSNID, "USER");


            // Dont do background here, else it may be possible that the game / base(for friend) is not yet downloaded while clicking on it
            senseListCtrl.AddItem(new SensePanelDividerItem("Status", "Status"));
            SensePanelItem panelItemSt = new SensePanelItem("STATUS");
            panelItemSt.PrimaryText = "DOWNLOADING INFOS";
            panelItemSt.SecondaryText = "This may take a few moments";
            panelItemSt.Tag = "STATUS";
            panelItemSt.OnClick += new SensePanelItem.ClickEventHandler(OnClickGeneric);
            senseListCtrl.AddItem(panelItemSt);
            senseListCtrl.EndUpdate();
            senseListCtrl.Refresh();

            // Base info and avatar are fetched for "BASE" and "BOTH". A value other than BASE,
            // GAME or BOTH fetches nothing and returns true.
            if (what == "BOTH" || what == "BASE")
            {
                try
                {
                    DownloadFile(APP_PATH + "\\DATA\\" + who + "_base.xml", "http://trophydata.example/ttg_baseinfo.php?id=" + who);
                }
                catch { downloaded = false; }
                finally { }
                try
                {
                    // The avatar URL uses the ID in lower case, while the file name keeps the ID
                    // as given.
                    DownloadFile(APP_PATH + "\\DATA\\AVATAR\\" + who + ".png", "http://trophydata.example/ttg_provideimage.php?what=avatar&id=" + who.ToLower());
          
                } 
                catch { }
                finally { }
            }
            if (what == "BOTH" || what == "GAME")
            {
                 try
                 {
                   DownloadFile(APP_PATH + "\\DATA\\" + who + "_games.xml", "http://trophydata.example/ttg_gamelist.php?id=" + who);
                 }  
                catch { downloaded = false; }
                finally { }
           }
            return downloaded;
        }

        #endregion

        #region Load Functions 

        /// <summary>
        /// Each value comes from the first element with that tag anywhere in settings.xml, and each
        /// flag has to parse as an integer for Convert.ToInt32.
        /// </summary>
        private void load_settings()
        {
            XmlDocument settingsxml = new XmlDocument();
            settingsxml.Load(APP_PATH + "\\DATA\\settings.xml");
            XmlNodeList temppsnid = settingsxml.GetElementsByTagName("PSNID");
            USER_PSNID = temppsnid[0].InnerXml;
            XmlNodeList tempwautosyuser = settingsxml.GetElementsByTagName("WLANAUTOSYNCUSER");
            USER_WLAN_AUTOSYNC_USER = Convert.ToInt32(tempwautosyuser[0].InnerXml);
            XmlNodeList tempwautosyfriends = settingsxml.GetElementsByTagName("WLANAUTOSYNCFRIENDS");
            USER_WLAN_AUTOSYNC_FRIENDS = Convert.ToInt32(tempwautosyfriends[0].InnerXml);
            XmlNodeList tempwgamethumb = settingsxml.GetElementsByTagName("WLANDOWNLOADGAMETHUMBS");
            USER_WLAN_DOWNLOAD_GAME_THUMBS = Convert.ToInt32(tempwgamethumb[0].InnerXml);
            XmlNodeList tempwtrophythumb = settingsxml.GetElementsByTagName("WLANDOWNLOADTROPHYTHUMBS");
            USER_WLAN_DOWNLOAD_TROPHY_THUMBS = Convert.ToInt32(tempwtrophythumb[0].InnerXml);

            XmlNodeList tempcautosyuser = settingsxml.GetElementsByTagName("CELLAUTOSYNCUSER");
            USER_CELL_AUTOSYNC_USER = Convert.ToInt32(tempcautosyuser[0].InnerXml);
            XmlNodeList tempcautosyfriends = settingsxml.GetElementsByTagName("CELLAUTOSYNCFRIENDS");
            USER_CELL_AUTOSYNC_FRIENDS = Convert.ToInt32(tempcautosyfriends[0].InnerXml);
            XmlNodeList tempcgamethumb = settingsxml.GetElementsByTagName("CELLDOWNLOADGAMETHUMBS");
            USER_CELL_DOWNLOAD_GAME_THUMBS = Convert.ToInt32(tempcgamethumb[0].InnerXml);
            XmlNodeList tempctrophythumb = settingsxml.GetElementsByTagName("CELLDOWNLOADTROPHYTHUMBS");
            USER_CELL_DOWNLOAD_TROPHY_THUMBS = Convert.ToInt32(tempctrophythumb[0].InnerXml);
        }

        /// <summary>
        /// Loads the user's statistics from &lt;USER_PSNID&gt;_base.xml. USER_PSNID is also
        /// replaced by the PSNID stored in the file, so the case of the ID can change after this
        /// call. With no file (its download failed), the statistics keep their values.
        /// </summary>
        private void load_base_info()
        {
            // Called from the UI thread and also from BackgroundDownload, which runs it after
            // every queued XML row.
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_base.xml") == false)
            {
                return;
            }
            XmlDocument tempxml = new XmlDocument();
            tempxml.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_base.xml");

            // Each value is taken from the first element with that tag; when a tag is missing, [0]
            // gives null and reading InnerXml throws NullReferenceException.
            XmlNodeList psnid = tempxml.GetElementsByTagName("PSNID");
            USER_PSNID = psnid[0].InnerXml;
            XmlNodeList level = tempxml.GetElementsByTagName("LEVEL");
            USER_LEVEL = level[0].InnerXml;
            XmlNodeList progress = tempxml.GetElementsByTagName("PROGRESS");
            USER_PROGRESS = progress[0].InnerXml;
            XmlNodeList bronze = tempxml.GetElementsByTagName("BRONZE");
            USER_BRONZE = bronze[0].InnerXml;
            XmlNodeList silver = tempxml.GetElementsByTagName("SILVER");
            USER_SILVER = silver[0].InnerXml;
            XmlNodeList gold = tempxml.GetElementsByTagName("GOLD");
            USER_GOLD = gold[0].InnerXml;
            XmlNodeList platinum = tempxml.GetElementsByTagName("PLATINUM");
            USER_PLATINUM = platinum[0].InnerXml;
        }
        
        /// <summary>
        /// Fills the FRIEND_ fields from &lt;name&gt;_base.xml, or sets them all to "?" when the
        /// file is missing; FRIEND_PSNID takes the spelling stored in the file.
        /// </summary>
        private void load_friend_info(string name)
        {
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + name + "_base.xml") == true)
            {
                XmlDocument tempxml = new XmlDocument();
                tempxml.Load(APP_PATH + "\\DATA\\" + name + "_base.xml");

                XmlNodeList psnid = tempxml.GetElementsByTagName("PSNID");
                FRIEND_PSNID = psnid[0].InnerXml;
                XmlNodeList level = tempxml.GetElementsByTagName("LEVEL");
                FRIEND_LEVEL = level[0].InnerXml;
                XmlNodeList progress = tempxml.GetElementsByTagName("PROGRESS");
                FRIEND_PROGRESS = progress[0].InnerXml;
                XmlNodeList bronze = tempxml.GetElementsByTagName("BRONZE");
                FRIEND_BRONZE = bronze[0].InnerXml;
                XmlNodeList silver = tempxml.GetElementsByTagName("SILVER");
                FRIEND_SILVER = silver[0].InnerXml;
                XmlNodeList gold = tempxml.GetElementsByTagName("GOLD");
                FRIEND_GOLD = gold[0].InnerXml;
                XmlNodeList platinum = tempxml.GetElementsByTagName("PLATINUM");
                FRIEND_PLATINUM = platinum[0].InnerXml;
            }
            else
            {
                FRIEND_PSNID = "?";
                FRIEND_LEVEL = "?";
                FRIEND_PROGRESS = "?";
                FRIEND_BRONZE = "?";
                FRIEND_SILVER = "?";
                FRIEND_GOLD = "?";
                FRIEND_PLATINUM = "?";
            }
        }
        #endregion
        
        #region Draw Functions 

        /// <summary>
        /// Appends the header rows without clearing the list: the user's row always, then a divider
        /// and the selected friend's row when CURRENTLY_SELECTED_FRIEND is not "none". The friend
        /// row is drawn in mode "FRIEND", so clicking it opens that friend's games.
        /// </summary>
        private void draw_head()
        {
            draw_psnid_info(USER_PSNID, "");
            if (CURRENTLY_SELECTED_FRIEND != "none")
            {
                senseListCtrl.AddItem(new SensePanelDividerItem("FriendID", "Selected Friend " + CURRENTLY_SELECTED_FRIEND));
                draw_psnid_info(CURRENTLY_SELECTED_FRIEND, "FRIEND");
            }
        }
        
        /// <summary>
        /// Appends one 90-pixel row named "PSNID&lt;name&gt;". The avatar comes from
        /// DATA\AVATAR\&lt;name&gt;.png when that file is cached; otherwise add_to_thumb_list
        /// queues it, but only when the game-thumbnail settings allow. Mode "FRIEND" makes the row
        /// open that person's games; no other mode value changes anything.
        /// </summary>
        private void draw_psnid_info(string name, string mode)
        {
            SensePanelItem panelItem10 = new SensePanelItem("PSNID"+name);
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\AVATAR\\" + name + ".png") == true)
            {
                // The bitmap keeps the file's stream open while it exists (its Tag holds the stream,
                // which Mono's Bitmap drops), so the downloader cannot overwrite this avatar until then.
                Stream avatar = File.OpenRead(APP_PATH + "\\DATA\\AVATAR\\" + name + ".png");
                panelItem10.Thumbnail = new Bitmap(avatar);
                panelItem10.Thumbnail.Tag = avatar;
            }
            else
            {
                // Queued with the name as given, without the lower-casing that download_info
                // applies to avatar URLs.
                add_to_thumb_list("http://trophydata.example/ttg_provideimage.php?what=avatar&id=" + name, APP_PATH + "\\DATA\\AVATAR\\" + name + ".png");
                
            }
            panelItem10.Height = 90;

            panelItem10.PrimaryText = name;
            // The user's row is chosen by an exact match with USER_PSNID; every other name is
            // loaded as a friend.
            if (name == USER_PSNID)
            {
                // Example text: "LVL 5  42%  10 B  3 S  1 G  0 P".
                panelItem10.SecondaryText = "LVL " + USER_LEVEL + "  " + USER_PROGRESS + "%  " + USER_BRONZE + " B  " + USER_SILVER + " S  " + USER_GOLD + " G  " + USER_PLATINUM + " P";

            }
            else
            {
                // Drawing a friend's row also selects that friend, so a caller that draws several
                // friends leaves the last one selected.
                CURRENTLY_SELECTED_FRIEND = name;
                load_friend_info(name);
                panelItem10.SecondaryText = "LVL " + FRIEND_LEVEL + "  " + FRIEND_PROGRESS + "%  " + FRIEND_BRONZE + " B  " + FRIEND_SILVER + " S  " + FRIEND_GOLD + " G  " + FRIEND_PLATINUM + " P";

            }
            panelItem10.Tag = "PSNID"+name;
            if (mode == "FRIEND")
            {
                panelItem10.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowFriendsGames);
            }

            senseListCtrl.AddItem(panelItem10);
        }
        
        /// <summary>
        /// Shows only the user's row. mnuMenu_Click has no branch for RECENTTROPHIES, so Back from
        /// here draws the home screen.
        /// </summary>
        private void OnClickShowRecentTrophies(object sender)
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "RECENTTROPHIES";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";

            senseListCtrl.Clear();
            draw_psnid_info(USER_PSNID, "USER");
        }
        
        
        /// <summary>
        /// Shows the game list of CURRENTLY_SELECTED_FRIEND when one is selected, else the user's;
        /// the header goes in first and ShowGames appends below it.
        /// </summary>
        private void OnClickShowGames(object sender)
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "GAMELIST";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";
            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_head();
            ShowGames();
            senseListCtrl.EndUpdate();
        }

        /// <summary>
        /// The clicked item's Tag is the game id stored by ShowGames. Trophies are shown for the
        /// selected friend next to the user's own, or for the user alone.
        /// </summary>
        private void OnClickShowGameDetail(object sender)
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "GAMEDETAILLIST";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";
            CURRENTLY_SELECTED_GAME = (sender as SensePanelItem).Tag.ToString();
            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_head();
            if (CURRENTLY_SELECTED_FRIEND != "none")
            {
                ShowGameDetail(CURRENTLY_SELECTED_FRIEND, CURRENTLY_SELECTED_GAME);
            }
            else
            {
                ShowGameDetail(USER_PSNID, CURRENTLY_SELECTED_GAME);
            }
            senseListCtrl.EndUpdate();
           
        }

        /// <summary>
        /// The friend is taken from the clicked row's PrimaryText, which draw_psnid_info sets to
        /// the PSNID.
        /// </summary>
        private void OnClickShowFriendsGames(object sender)
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "FRIENDGAMELIST";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";
            string friendname=(sender as SensePanelItem).PrimaryText;
            CURRENTLY_SELECTED_FRIEND = friendname;
            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_head();
            ShowGames();
            senseListCtrl.EndUpdate();           
        }

        /// <summary>
        /// Shows the trophy list from &lt;user&gt;_&lt;game&gt;.xml. The files are fetched on the
        /// UI thread unless both the viewed person's file and the user's own file are cached and
        /// the always-load option is off; the list is then built from the cached file.
        /// </summary>
        private void ShowGameDetail(string user, string game)
        {
            // The empty branch is the case where both files are cached and always-load is off, so
            // nothing is downloaded.
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + user + "_" + game + ".xml") == true&&System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_" + game + ".xml") == true&&SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS!=1)
            { }
            else
            {
                senseListCtrl.Clear();
                senseListCtrl.BeginUpdate();
                draw_head();
                senseListCtrl.AddItem(new SensePanelDividerItem("Status", "Status"));
                SensePanelItem panelItemSt = new SensePanelItem("STATUS");
                panelItemSt.PrimaryText = "DOWNLOADING INFOS";
                panelItemSt.SecondaryText = "This may take a few moments";
                panelItemSt.Tag = "STATUS";
                panelItemSt.OnClick += new SensePanelItem.ClickEventHandler(OnClickGeneric);
                senseListCtrl.AddItem(panelItemSt);
                senseListCtrl.EndUpdate();

                senseListCtrl.Refresh();


                // Both downloads share one try, so if the first throws, the second is skipped and
                // the error is ignored; the code below works with whichever files exist.
                try
                {
                    // Try to download friends detail list/ if file exists dont download
                    if (!System.IO.File.Exists(APP_PATH + "\\DATA\\" + user + "_" + game + ".xml") == true || SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS == 1)
                    {
                        DownloadFile(APP_PATH + "\\DATA\\" + user + "_" + game + ".xml", "http://www.trophydata.example/ttg_individualtrophies.php?id=" + user + "&game=" + game);
                    }
                    // Try to download own detail list/ if file exists dont download
                    if (!System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_" + game + ".xml") == true || SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS == 1)
                    {
                        DownloadFile(APP_PATH + "\\DATA\\" + USER_PSNID + "_" + game + ".xml", "http://www.trophydata.example/ttg_individualtrophies.php?id=" + USER_PSNID + "&game=" + game);
                    }
                }
                catch { }
                finally { }
            }
            
            // The list is cleared again so that the status screen drawn above does not stay above
            // the results.
            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_head();


            // When the download failed and no file exists, only the header is drawn.
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + user + "_" + game + ".xml"))
            {
                XmlDocument doc = new XmlDocument();
                int NoXmlDoc = 0;
                try
                {
                    doc.Load(APP_PATH + "\\DATA\\" + user + "_" + game + ".xml");
                }
                catch
                {
                    // A file that cannot be parsed is replaced by an empty DATA document, so the
                    // code below runs with no trophies, and NoXmlDoc adds a notice row at the end.
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    XmlElement root = doc.CreateElement("DATA");
                    doc.InsertBefore(xmldecl, doc.DocumentElement);
                    doc.AppendChild(root);

                    NoXmlDoc = 1;
                }



                XmlNodeList trophylist = doc.GetElementsByTagName("TROPHY");

                // Each entry is the InnerXml of one TROPHY element. Split on "###", field 0 is the
                // type, field 1 the name, field 2 the description, and field 3 the text shown on
                // the reached row.
                string[] GameArray = new string[trophylist.Count];
                string[] tmpsplit = new string[6];
                for (int loop = 0; loop < trophylist.Count; loop++)
                {
                    GameArray[loop] = trophylist[loop].InnerXml;
                }

                string[] tmpcomparer = new string[2];
                int foundcomparer = 0;
                // For a friend (user differs from USER_PSNID), the user's own list for the same
                // game is loaded as well, so the user's entry can be shown beside the friend's.
                if (user != USER_PSNID && NoXmlDoc == 0)
                {
                    if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_" + game + ".xml") == true)
                    {
                        XmlDocument doccomparer = new XmlDocument();
                        try
                        {
                            doccomparer.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_" + game + ".xml");
                        }
                        catch
                        {
                            // An unreadable own list gives no "Y:" dates.
                            doccomparer = new XmlDocument();
                        }
                        XmlNodeList trophylistcomparer = doccomparer.GetElementsByTagName("TROPHY");
                        foundcomparer = trophylistcomparer.Count;
                        tmpcomparer = new string[trophylistcomparer.Count];
                        for (int loop = 0; loop < trophylistcomparer.Count; loop++)
                        {
                            tmpcomparer[loop] = trophylistcomparer[loop].InnerXml;
                        }
                    }
                }

                senseListCtrl.AddItem(new SensePanelDividerItem("TrophyList", "Trophy-List"));
                // Splits on every "###", unlike the pattern in sort_array, which needs a word
                // character after it.
                Regex splitstring = new Regex(@"\###");
                // Replaces the thumbnail queue with rows that are all null; nothing is queued
                // here, so BackgroundDownload finds no UNPROCESSED row in it.
                string[,] tempthumbarray = new string[trophylist.Count + 1, 5];
                THREAD_SYSTEM_DOWNLOAD_THUMBS = tempthumbarray;
                for (int loop = 0; loop < trophylist.Count ; loop++)
                {

                    string[] tmp = splitstring.Split(GameArray[loop]);
                    SensePanelItem panelItemx = new SensePanelItem("TROPHY" + loop);
                    panelItemx.ButtonAnimation = _buttonAnimation;
                    // The panel height grows by 20 percent, so a height of 60 becomes 72.
                    panelItemx.Height = Convert.ToInt32(panelItemx.Height * 1.2);
                    panelItemx.SecondaryTextAlignment = SenseFont.PanelTextAlignment.Center;
                    panelItemx.PrimaryTextLineHeight = SenseFont.PanelTextLineHeight.FourTenths;
                    panelItemx.PrimaryTextAlignment=SenseFont.PanelTextAlignment.Default;
                        
                    
                    panelItemx.PrimaryText = tmp[1];
                    string description = tmp[2];

                    if (user != USER_PSNID && NoXmlDoc == 0)
                    {
                        description = tmp[2];
                        int foundt = 0;
                        for (int loop2 = 0; loop2 < foundcomparer; loop2++)
                        {
                            tmpsplit = splitstring.Split(tmpcomparer[loop2]);

                            if (tmp[1] == tmpsplit[1])
                            {
                                foundt = loop2;
                                loop2 = foundcomparer + 1;
                            }
                        }
                    }
                    // Descriptions of up to 78 characters are shown whole; longer ones are cut to
                    // 77 characters plus "...", so a 100-character text shows as 80 characters.
                    if (description.Length < 79)
                    {
                        panelItemx.SecondaryText = description;
                    }
                    else
                    {
                        panelItemx.SecondaryText = description.Substring(0, 77) + "...";
                    }

                    string qualitysuf = "";
                    // An empty field 3 selects the image file whose name ends in "l"; a non-empty
                    // field selects the one without it.
                    if (tmp[3] == "")
                    {
                        qualitysuf = "l"; // large

                    }
                    // The type picks one of the .ttg image files in DATA; an unknown type leaves
                    // the row without a thumbnail.
                    if (tmp[0] == "platinum")
                    {
                        panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vp" + qualitysuf + ".ttg"));
                    }
                    else if (tmp[0] == "gold")
                    {
                        panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vg" + qualitysuf + ".ttg"));
                    }
                    else if (tmp[0] == "silver")
                    {
                        panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vs" + qualitysuf + ".ttg"));
                    }
                    else if (tmp[0] == "bronze")
                    {
                        panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vb" + qualitysuf + ".ttg"));
                    }
                    else if (tmp[0] == "hidden")
                    {
                        panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vh.ttg"));
                    }
                          
                        
                   
                    panelItemx.Tag = "Tag" + loop;
                    // A trophy that is not hidden hides its own separator and gets a second,
                    // separated row for the reached value, so the two rows read as one entry; a
                    // hidden trophy has only the first row.
                    if (tmp[0] != "hidden")
                    {
                        panelItemx.ShowSeparator = false;
                    }
                         
                    senseListCtrl.AddItem(panelItemx);
                    if (tmp[0] != "hidden")
                    {
                        SensePanelItem panelItemy = new SensePanelItem("TROPHY" + loop + "REACHED");
                        panelItemy.ButtonAnimation = _buttonAnimation;
                        panelItemy.Tag = "Tag" + loop + "Reached";
                        
                        // The two-line F/Y row is used only for a friend whose list parsed, and
                        // only when the user's own list exists; otherwise the row has a single
                        // line.
                        if (user != USER_PSNID && File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_" + game + ".xml") == true && NoXmlDoc == 0)
                        {
                            panelItemy.Height = 46;
                            panelItemy.SecondaryTextAlignment = SenseFont.PanelTextAlignment.Right;
                            // A value of four characters or fewer counts as not reached and shows
                            // "-"; an empty field is one example.
                            if (tmp[3].Length > 4)
                            {
                                panelItemy.SecondaryText = "                                       F: " + tmp[3];
                            }
                            else
                            {
                                panelItemy.SecondaryText = "                                       F:              -";
                            }
                            string sectxt = "\n                                       Y:              -";
                            // Only positions the user's list also has get a "Y:" line; the lookup
                            // after this matches by name.
                            if (loop < tmpcomparer.Length)
                            {
                                // Finds the user's entry by trophy name and stops at the first
                                // match by pushing loop2 past the end.
                                for (int loop2 = 0; loop2 < tmpcomparer.Length; loop2++)
                                {
                                    string[] ownsplit = splitstring.Split(tmpcomparer[loop2]);

                                    if (ownsplit[1] == tmp[1])
                                    {
                                        if (ownsplit[3].Length > 4)
                                        {
                                            sectxt = "\n                                       Y: " + ownsplit[3];
                                        }
                                        loop2 = tmpcomparer.Length + 1;
                                    }
                                }
                                panelItemy.SecondaryText = panelItemy.SecondaryText + sectxt;
                            }
                            
                            
                        }
                        else
                        {
                            panelItemy.Height = 25;
                            panelItemy.SecondaryTextAlignment = SenseFont.PanelTextAlignment.Right;
                            if (tmp[3].Length > 4)
                            {
                                panelItemy.SecondaryText = "                                        " + tmp[3];
                            }
                            else
                            {
                                panelItemy.SecondaryText = "                                                      -";
                            }
                        }
                        panelItemy.ShowSeparator = true;
                        senseListCtrl.AddItem(panelItemy);

                    }
                }
                // The notice goes below whatever was listed when the file could not be parsed.
                if (NoXmlDoc == 1)
                {
                    SensePanelItem panelItemxx = new SensePanelItem("FAULTYXML");
                    panelItemxx.ButtonAnimation = _buttonAnimation;
                    panelItemxx.Tag = "faultyxml";
                    panelItemxx.PrimaryText = "Please report this game.";
                    panelItemxx.SecondaryText = "There is something wrong with this trophy-list.";
                    panelItemxx.ShowSeparator = true;
                    senseListCtrl.AddItem(panelItemxx);
                }
            }
            senseListCtrl.EndUpdate();
        }
        
        /// <summary>
        /// Appends one UNPROCESSED row (URL in column 1, target in column 2, column 3 left null) to
        /// the thumbnail queue. It copies the queue into an array one row longer and then puts the
        /// new array in the field, so BackgroundDownload takes it on its next pass. When the
        /// game-thumbnail settings and the connection type forbid downloads, the queue stays as it
        /// was.
        /// </summary>
        private void add_to_thumb_list(string source,string target)
        {
            string[,] newthumbs;
            if (THREAD_SYSTEM_DOWNLOAD_THUMBS != null)
            {
                // Example: a queue of 4 rows becomes 5 rows, with rows 0 to 3 copied and row 4
                // new.
                newthumbs = new string[THREAD_SYSTEM_DOWNLOAD_THUMBS.GetLength(0) + 1, 5];
            }
            else
            {
                newthumbs = new string[1, 5];
            }
            if ((USER_WLAN_DOWNLOAD_GAME_THUMBS == 1 && (SYSTEM_CONNECTION_TYPE == "WLAN" || SYSTEM_CONNECTION_TYPE == "DESKTOP")) || (USER_CELL_DOWNLOAD_GAME_THUMBS == 1))
            {
                for (int loop = 0; loop < newthumbs.GetLength(0) - 1; loop++)
                {
                    newthumbs[loop, 1] = THREAD_SYSTEM_DOWNLOAD_THUMBS[loop, 1];
                    newthumbs[loop, 2] = THREAD_SYSTEM_DOWNLOAD_THUMBS[loop, 2];
                    newthumbs[loop, 3] = THREAD_SYSTEM_DOWNLOAD_THUMBS[loop, 3];
                    newthumbs[loop, 4] = THREAD_SYSTEM_DOWNLOAD_THUMBS[loop, 4];
                }
                newthumbs[newthumbs.GetLength(0) - 1, 1] = source;
                newthumbs[newthumbs.GetLength(0) - 1, 2] = target;
                newthumbs[newthumbs.GetLength(0) - 1, 4] = "UNPROCESSED";
                THREAD_SYSTEM_DOWNLOAD_THUMBS = newthumbs;              

            }
        }
        
        /// <summary>
        /// Appends the game list of the selected friend, or of the user when none is selected, with
        /// the highest progress first. For a friend, each row shows the friend's values (F:) and,
        /// matched by game name, the user's own (Y:). Missing game thumbnails are queued for
        /// BackgroundDownload, which finds each item by the name stored in column 3.
        /// </summary>
        private void ShowGames()
        {
            string worksonid = "";
            if (CURRENTLY_SELECTED_FRIEND != "none")
            {
                worksonid = CURRENTLY_SELECTED_FRIEND;
            }
            else
            {
                worksonid = USER_PSNID;
            }
            // Row counter for the new thumbnail queue. It is raised before each use, so queued
            // rows start at 1 and row 0 stays empty.
            int countChangeThumbs = 0;
        
            #region List Games

            XmlDocument doc = new XmlDocument();
            // A missing <id>_games.xml (its download failed) gives an empty list.
            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + worksonid + "_games.xml"))
            {
                doc.Load(APP_PATH + "\\DATA\\" + worksonid + "_games.xml");
            }

            // Split on "###", a game entry has the name in field 1, the progress in field 2, the
            // B, S, G and P counts in fields 3 to 6, and the game id in field 7.
            XmlNodeList gamelist = doc.GetElementsByTagName("GAME");
            string[] GameArray = new string[gamelist.Count];
            string[] tmpsplit = new string[9];
            for (int loop = 0; loop < gamelist.Count; loop++)
            {
                GameArray[loop] = gamelist[loop].InnerXml;
            }
            // sort
            GameArray = sort_array(GameArray, "PROGRESS");

            string[] tmpcomparer = new string[2];
            int foundcomparer = 0;
            if (worksonid != USER_PSNID)
            {
                XmlDocument doccomparer = new XmlDocument();
                // Without the user's own games file, every game gets "Y: -".
                if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_games.xml"))
                {
                    doccomparer.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_games.xml");
                }
                XmlNodeList gamelistcomparer = doccomparer.GetElementsByTagName("GAME");
                foundcomparer = gamelistcomparer.Count;
                tmpcomparer = new string[gamelistcomparer.Count];
                for (int loop = 0; loop < gamelistcomparer.Count; loop++)
                {
                    tmpcomparer[loop] = gamelistcomparer[loop].InnerXml;
                }
            }
            senseListCtrl.AddItem(new SensePanelDividerItem("GameList", "List of " + worksonid + "s Trophy-Games"));
            Regex splitstring = new Regex(@"\###");
           

            // Count + 1 rows leave room for one thumbnail per game after the unused row 0. The
            // field is replaced at once, so from its next pass BackgroundDownload sees only the
            // rows added here.
            string[,] tempthumbarray = new string[gamelist.Count +1, 5];
            THREAD_SYSTEM_DOWNLOAD_THUMBS = tempthumbarray;
            for (int loop = 0; loop < gamelist.Count ; loop++)
            {
                string[] tmp = splitstring.Split(GameArray[loop]);
                SensePanelItem panelItemx = new SensePanelItem("GAME" + loop.ToString());
                panelItemx.ButtonAnimation = _buttonAnimation;
                // When no thumbnail is cached, it is queued and the vdg placeholder is shown if
                // the settings allow and the path stays inside DATA; otherwise the vno image is
                // shown. When one is cached, the PNG is loaded. The first else belongs to the
                // inner if, the second to this one.
                if(File.Exists(APP_PATH+"\\DATA\\GAME\\" + tmp[7] + ".png")==false)
                    if (((USER_WLAN_DOWNLOAD_GAME_THUMBS == 1 && (SYSTEM_CONNECTION_TYPE == "WLAN"||SYSTEM_CONNECTION_TYPE=="DESKTOP"))||(USER_CELL_DOWNLOAD_GAME_THUMBS==1)) && _isInDataFolder(APP_PATH + "\\DATA\\GAME\\" + tmp[7] + ".png"))
                {
                    senseListCtrl.EndUpdate();
                    senseListCtrl.Refresh();
                   
                    
                    countChangeThumbs = countChangeThumbs + 1;
                    // Column 3 holds the item name ("GAME" plus its index) that BackgroundDownload
                    // looks up.
                    tempthumbarray[countChangeThumbs, 1] = "http://trophydata.example/ttg_provideimage.php?what=game&id=" + tmp[7];
                    tempthumbarray[countChangeThumbs, 2] = APP_PATH + "\\DATA\\GAME\\" + tmp[7] + ".png";
                    tempthumbarray[countChangeThumbs, 3] = "GAME" + loop.ToString();
                    tempthumbarray[countChangeThumbs, 4] = "UNPROCESSED";
                    panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vdg.ttg"));
                }
                else
                {
                    panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH + "\\DATA\\vno.ttg"));
                }
                else
                {
                    panelItemx.Thumbnail = new Bitmap(File.OpenRead(APP_PATH+"\\DATA\\GAME\\" + tmp[7] + ".png"));
                }
                

                panelItemx.PrimaryText = tmp[1];
                string sectxt = "";
                if (worksonid != USER_PSNID)
                {
                    // A height of 60 becomes 66, which leaves room for the second line.
                    panelItemx.Height = Convert.ToInt32(panelItemx.Height * 1.1);
                    panelItemx.SecondaryTextAlignment = SenseFont.PanelTextAlignment.Right;
                    panelItemx.PrimaryTextLineHeight = SenseFont.PanelTextLineHeight.FourTenths;
                    panelItemx.PrimaryTextAlignment = SenseFont.PanelTextAlignment.Default;
                    // Example F: line: "F: 42%  B:10  S:3  G:1  P:0".
                    sectxt = "F: " + tmp[2] + "%  B:" + tmp[3] + "  S:" + tmp[4] + "  G:" + tmp[5] + "  P:" + tmp[6];
                    int foundt = 0;

                    // The first game with the same name wins, and tmpsplit keeps that entry's
                    // fields because the loop ends right after the match.
                    for (int loop2 = 0; loop2 < foundcomparer; loop2++)
                    {
                        tmpsplit = splitstring.Split(tmpcomparer[loop2]);

                        if (tmp[1] == tmpsplit[1])
                        {
                            foundt = 1;
                            loop2 = foundcomparer + 1;
                        }
                    
                    }

                    if (foundt > 0)
                    {
                        sectxt = sectxt + "\nY: " + tmpsplit[2] + "%  B:" + tmpsplit[3] + "  S:" + tmpsplit[4] + "  G:" + tmpsplit[5] + "  P:" + tmpsplit[6];

                    }
                    else
                    {
                        sectxt = sectxt + "\nY: -";

                    }
                }
                else
                {
                    // Example for the user's own list: "42%  B:10  S:3  G:1  P:0".
                    sectxt = tmp[2] + "%  B:" + tmp[3] + "  S:" + tmp[4] + "  G:" + tmp[5] + "  P:" + tmp[6];
                
                }
                panelItemx.SecondaryText = sectxt;
                // Tag holds the game id that OnClickShowGameDetail reads.
                panelItemx.Tag = tmp[7];
                panelItemx.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowGameDetail);                
                senseListCtrl.AddItem(panelItemx);                
            }
            senseListCtrl.EndUpdate();



            #endregion
        }
        
        /// <summary>
        /// Rebuilds the friends screen: the header, an Options row that leads to add/remove, and
        /// one row per FRIEND entry in file order. CURRENTLY_SELECTED_FRIEND is reset first so that
        /// draw_head shows only the user, but each friend row drawn afterwards selects that friend
        /// again.
        /// </summary>
        private void draw_friends_list()
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "FRIENDSLIST";
            CURRENTLY_SELECTED_FRIEND = "none";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";

            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_head();

            #region Friends Options

            senseListCtrl.AddItem(new SensePanelDividerItem("friendsOptions", "Options"));

            SensePanelItem panelItemx = new SensePanelItem("OPTIONS");

            panelItemx.PrimaryText = "Options";
            panelItemx.SecondaryText = "Add or Remove Friends";
            panelItemx.Tag = "Options";
            panelItemx.OnClick += new SensePanelItem.ClickEventHandler(OnClickShowFriendOptions);
            senseListCtrl.AddItem(panelItemx);

            #endregion
            #region Friends list

            senseListCtrl.AddItem(new SensePanelDividerItem("friendsList", "List of Friends"));

            if (System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml") == true)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(APP_PATH + "\\DATA\\" + USER_PSNID + "_friends.xml");

                XmlNodeList nodelist = doc.GetElementsByTagName("FRIEND");
                string[] friendarray = new string[nodelist.Count];
                for (int loop = 0; loop < nodelist.Count; loop++)
                {
                    friendarray[loop] = nodelist[loop].InnerXml;
                }
                for (int loop = 0; loop < nodelist.Count; loop++)
                {
                    draw_psnid_info(friendarray[loop], "FRIEND");
                }
            }

            #endregion

            senseListCtrl.EndUpdate();

        }

        private void OnClickShowFriends(object sender)
        {
            draw_friends_list();            
        }
        /// <summary>
        /// Fetches the user's data in the foreground, reloads the statistics, and redraws the home
        /// screen with only the user's row above the home items.
        /// </summary>
        private void OnClickForceUpdate(object sender)
        {
            bool downloaded = download_info("BOTH", USER_PSNID);
            load_base_info();
            senseListCtrl.Clear();
            senseListCtrl.BeginUpdate();
            draw_psnid_info(USER_PSNID, "USER");
            draw_core_options();
            if (!downloaded)
            {
                // The old data stays on screen, so the update row says that the download failed.
                (senseListCtrl["DataUpdate"] as SensePanelItem).SecondaryText = "Update failed. Connection: " + SYSTEM_CONNECTION_TYPE;
            }
            senseListCtrl.EndUpdate();
        }
        
        /// <summary>
        /// The item names given here ("PSNID_input", "WLANAutoSyncUser" and so on) are the keys
        /// mnuMenu_Click uses to read the values back when Back is pressed; each switch starts from
        /// the current field value.
        /// </summary>
        private void OnClickShowSettings(object sender)
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "SETTINGS";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";

            senseListCtrl.Clear();
       
            draw_psnid_info(USER_PSNID,"USER");

            #region Add settings
            
            senseListCtrl.AddItem(new SensePanelDividerItem("Settings", "Settings"));
            SensePanelTextboxItem panelItemx = new SensePanelTextboxItem("PSNID_input");
            panelItemx.Tag = "PSN-ID";
            panelItemx.LabelText = "PSNID:"; panelItemx.Text = USER_PSNID;
            panelItemx.ShowSeparator = true;
            senseListCtrl.AddItem(panelItemx);
            #endregion
            #region Add wlansettings
            
            senseListCtrl.AddItem(new SensePanelDividerItem("WLANSettings", "Settings WLAN/USB"));
            
            SensePanelOnOffItem panelItemy = new SensePanelOnOffItem("WLANAutoSyncUser");
            panelItemy.ButtonAnimation = _buttonAnimation;
            panelItemy.ProcessEntireButton = _processEntireButton;
            panelItemy.PrimaryText = "Autosync user data ";
            panelItemy.Tag = "WLANAutosyncUser";
            panelItemy.Enabled = true;
            if(USER_WLAN_AUTOSYNC_USER==1)
            {
                panelItemy.Status = ItemStatus.On;
            }
            else
            {
                panelItemy.Status = ItemStatus.Off;
            }
            panelItemy.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemy);

            SensePanelOnOffItem panelItemyy = new SensePanelOnOffItem("WLANAutoSyncFriends");
            panelItemyy.ButtonAnimation = _buttonAnimation;
            panelItemyy.ProcessEntireButton = _processEntireButton;
            panelItemyy.PrimaryText = "Autosync friend data ";
            panelItemyy.Tag = "WLANAutosyncFriends";
            panelItemyy.Enabled = true;
            if(USER_WLAN_AUTOSYNC_FRIENDS==1)
            {
                panelItemyy.Status = ItemStatus.On;
            }
            else
            {
                panelItemyy.Status = ItemStatus.Off;
            }
            panelItemyy.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemyy);
          
            SensePanelOnOffItem panelItemw = new SensePanelOnOffItem("WLANGameThumbs");
            panelItemw.ButtonAnimation = _buttonAnimation;
            panelItemw.ProcessEntireButton = _processEntireButton;
            panelItemw.PrimaryText = "Download game thumbs";
            panelItemw.Tag = "WLANGameThumbs";
            panelItemw.Enabled = true;
            if(USER_WLAN_DOWNLOAD_GAME_THUMBS==1)
            {
                panelItemw.Status = ItemStatus.On;
            }
            else
            {
                panelItemw.Status = ItemStatus.Off;
            }
            panelItemw. SecondaryText= "";
            panelItemw.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemw);

            SensePanelOnOffItem panelItemz = new SensePanelOnOffItem("WLANTrophyThumbs");
            panelItemz.ButtonAnimation = _buttonAnimation;
            panelItemz.ProcessEntireButton = _processEntireButton;
            panelItemz.PrimaryText = "Download trophy thumbs";
            panelItemz.Tag = "WLANTrophyThumbs";
            // The trophy-thumbnail switches are created disabled, and their value is still written
            // back to settings.xml on Back.
            panelItemz.Enabled = false;
            if (USER_WLAN_DOWNLOAD_TROPHY_THUMBS == 1)
            {
                panelItemz.Status = ItemStatus.On;
            }
            else
            {
                panelItemz.Status = ItemStatus.Off;
            }
            panelItemz.SecondaryText = "";
            panelItemz.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemz);

            #endregion
            #region Add cellsettings

            senseListCtrl.AddItem(new SensePanelDividerItem("CELLSettings", "Settings CELL"));

            SensePanelOnOffItem panelItema = new SensePanelOnOffItem("CELLAutoSyncUser");
            panelItema.ButtonAnimation = _buttonAnimation;
            panelItema.ProcessEntireButton = _processEntireButton;
            panelItema.PrimaryText = "Autosync user data ";
            panelItema.Tag = "CELLAutosyncUser";
            panelItema.Enabled = true;
            if (USER_CELL_AUTOSYNC_USER == 1)
            {
                panelItema.Status = ItemStatus.On;
            }
            else
            {
                panelItema.Status = ItemStatus.Off;
            }
            panelItema.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItema);

            SensePanelOnOffItem panelItemb = new SensePanelOnOffItem("CELLAutoSyncFriends");
            panelItemb.ButtonAnimation = _buttonAnimation;
            panelItemb.ProcessEntireButton = _processEntireButton;
            panelItemb.PrimaryText = "Autosync friend data ";
            panelItemb.Tag = "CELLAutosyncFriends";
            panelItemb.Enabled = true;
            if (USER_CELL_AUTOSYNC_FRIENDS == 1)
            {
                panelItemb.Status = ItemStatus.On;
            }
            else
            {
                panelItemb.Status = ItemStatus.Off;
            }
            panelItemb.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemb);

            SensePanelOnOffItem panelItemc = new SensePanelOnOffItem("CELLGameThumbs");
            panelItemc.ButtonAnimation = _buttonAnimation;
            panelItemc.ProcessEntireButton = _processEntireButton;
            panelItemc.PrimaryText = "Download game thumbs";
            panelItemc.Tag = "CELLGameThumbs";
            panelItemc.Enabled = true;
            if (USER_CELL_DOWNLOAD_GAME_THUMBS == 1 )
            {
                panelItemc.Status = ItemStatus.On;
            }
            else
            {
                panelItemc.Status = ItemStatus.Off;
            }
            panelItemc.SecondaryText = "";
            panelItemc.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemc);

            SensePanelOnOffItem panelItemd = new SensePanelOnOffItem("CELLTrophyThumbs");
            panelItemd.ButtonAnimation = _buttonAnimation;
            panelItemd.ProcessEntireButton = _processEntireButton;
            panelItemd.PrimaryText = "Download trophy thumbs";
            panelItemd.Tag = "CELLTrophyThumbs";
            panelItemd.Enabled = false;
            if (USER_CELL_DOWNLOAD_TROPHY_THUMBS == 1)
            {
                panelItemd.Status = ItemStatus.On;
            }
            else
            {
                panelItemd.Status = ItemStatus.Off;
            }
            panelItemd.SecondaryText = "";
            panelItemd.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemd);
	
	    #endregion
            #region Add other settings

            // This option lives in memory only: mnuMenu_Click copies it into
            // SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS and does not save it.
            senseListCtrl.AddItem(new SensePanelDividerItem("TempSettings", "Temporary Settings"));
            SensePanelOnOffItem panelItemxy = new SensePanelOnOffItem("alwaysloadgamelist");
            panelItemxy.ButtonAnimation = _buttonAnimation;
            panelItemxy.ProcessEntireButton = _processEntireButton;
            panelItemxy.PrimaryText = "Load Gamedetails on each click";
            panelItemxy.SecondaryText = "Only active in this session. Will not be saved. Downloads game details everytime a game is clicked.";
            panelItemxy.Tag = "alwaysloadgamelist";
            panelItemxy.Enabled = true;
            if (SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS == 1)
            {
                panelItemxy.Status = ItemStatus.On;
            }
            else
            {
                panelItemxy.Status = ItemStatus.Off;
            }
            panelItemxy.SecondaryText = "";
            panelItemxy.OnStatusChanged += new SensePanelOnOffItem.StatusEventHandler(OnOnOffItemStatusChanged);
            senseListCtrl.AddItem(panelItemxy);

            #endregion
            #region Debug Information

            senseListCtrl.AddItem(new SensePanelDividerItem("DebugInfo", "Debug Info"));

            // Lists each background XML row whose URL is longer than three characters, showing the
            // last 15 characters of its URL and local path, and its state, such as "DONE".
            if (THREAD_SYSTEM_DOWNLOAD_XML != null)
            {
                for (int loop = 0; loop < THREAD_SYSTEM_DOWNLOAD_XML.GetLength(0); loop++)
                {
                    if (THREAD_SYSTEM_DOWNLOAD_XML[loop, 1] != null)
                    {
                        if(THREAD_SYSTEM_DOWNLOAD_XML[loop, 1].Length>3){
                        SensePanelItem panelItemxz = new SensePanelItem("debug" + loop);
                        panelItemxz.SecondaryTextAlignment = SenseFont.PanelTextAlignment.Right;
                        panelItemxz.SecondaryText = " ... " +
                            THREAD_SYSTEM_DOWNLOAD_XML[loop, 1].Substring(THREAD_SYSTEM_DOWNLOAD_XML[loop, 1].Length - 15) +
                            " \n ... " +
                            THREAD_SYSTEM_DOWNLOAD_XML[loop, 2].Substring(THREAD_SYSTEM_DOWNLOAD_XML[loop, 2].Length-15)+
                            " \n " + 
                            THREAD_SYSTEM_DOWNLOAD_XML[loop, 4];   
                        panelItemxz.Tag = "debug" + loop;
                        senseListCtrl.AddItem(panelItemxz);
                        }
                    }
                }
            }
            #endregion
        }

        #endregion
        private void ShowKeypad()
        {
            SoftKeypad.Enabled = true;
        }

        private void HideKeypad()
        {
            SoftKeypad.Enabled = false;
        }

        /// <summary>
        /// The textbox name FRIENDADDREM_input is how both button handlers read the ID.
        /// </summary>
        private void OnClickShowFriendOptions(object sender)
        {
            INTERNAL_LAST_LIST = INTERNAL_CURRENT_LIST;
            INTERNAL_CURRENT_LIST = "FRIENDOPTIONS";
            mnuMenu.Text = "Back";
            mnuExit.Text = "Exit";

            senseListCtrl.Clear();

            draw_psnid_info(USER_PSNID, "USER");

            #region Add friend / rem friend

            senseListCtrl.AddItem(new SensePanelDividerItem("FriendOptions", "Add or Remove Friends"));
            SensePanelTextboxItem panelItemx = new SensePanelTextboxItem("FRIENDADDREM_input");
            panelItemx.Tag = "FRIENDADDREM";
            panelItemx.LabelText = "PSNID:"; panelItemx.Text = ""; panelItemx.ShowSeparator = true;
            senseListCtrl.AddItem(panelItemx);

            SensePanelButtonItem panelItemBtn2 = new SensePanelButtonItem("AddButton");
            panelItemBtn2.Tag = "Add";
            panelItemBtn2.Enabled = true;
            panelItemBtn2.Height = 75;
            panelItemBtn2.Text = "Add Friend";
            panelItemBtn2.Visible = true;
            panelItemBtn2.OnClick += new SensePanelButtonItem.ClickEventHandler(OnButtonItemClickAddFriend);
            senseListCtrl.AddItem(panelItemBtn2);

            SensePanelButtonItem panelItemBtn3 = new SensePanelButtonItem("RemButton");
            panelItemBtn3.Tag = "Remove";
            panelItemBtn3.Enabled = true;
            panelItemBtn3.Height = 75;
            panelItemBtn3.Text = "Remove Friend";
            panelItemBtn3.Visible = true;
            panelItemBtn3.OnClick += new SensePanelButtonItem.ClickEventHandler(OnButtonItemClickRemoveFriend);
            senseListCtrl.AddItem(panelItemBtn3);

            #endregion
        }
        
       /// <summary>
       /// Asks whether to detach this handler from the clicked item; on Yes it is removed from
       /// OnClick for each item type the sender matches. The status rows use it, so clicking one
       /// while a download runs offers this choice.
       /// </summary>
       private void OnClickGeneric(object Sender)
        {
            string strMsg = "Would you like to remove Click event handling for this panel item?";
            
            if(SenseMessageBox.Show(strMsg, this.Text, SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                
                if(Sender is SensePanelCheckboxItem)    
                    (Sender as SensePanelCheckboxItem).OnClick -=  new SensePanelCheckboxItem.ClickEventHandler( OnClickGeneric );
                
                if(Sender is SensePanelItem)    
                    (Sender as SensePanelItem).OnClick -=  new SensePanelItem.ClickEventHandler( OnClickGeneric );
                
                if(Sender is SensePanelMoreItem)    
                    (Sender as SensePanelMoreItem).OnClick -=  new SensePanelMoreItem.ClickEventHandler( OnClickGeneric );
                
                if(Sender is SensePanelNumericItem)    
                    (Sender as SensePanelNumericItem).OnClick -=  new SensePanelNumericItem.ClickEventHandler( OnClickGeneric );
                
                if(Sender is SensePanelOnOffItem)    
                    (Sender as SensePanelOnOffItem).OnClick -=  new SensePanelOnOffItem.ClickEventHandler( OnClickGeneric );
                
                if(Sender is SensePanelRadioItem)    
                    (Sender as SensePanelRadioItem).OnClick -=  new SensePanelRadioItem.ClickEventHandler( OnClickGeneric );
                
                if(Sender is SensePanelTrackbarItem)    
                    (Sender as SensePanelTrackbarItem).OnClick -=  new SensePanelTrackbarItem.ClickEventHandler( OnClickGeneric );

            }
        }

        /// <summary>
        /// Items are cleared here, before Closed disposes the list.
        /// </summary>
        private void frmListDemo_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
            // Clear up List items prior to closing
            senseListCtrl.Clear();
        }
		
		private void frmListDemo_Closed(object sender, System.EventArgs e)
		{	
			// Dispose Sense List component.
			senseListCtrl.Dispose();
		}
	

        #region SIP

        /// <summary>
        /// When the panel opens and the focused item is a textbox whose bottom edge falls below the
        /// visible desktop, the list scrolls up by the overlap and the amount is stored; when the
        /// panel closes, the list scrolls back by it. Example: list top 25 and item bottom 400 give
        /// 425; with a visible height of 300 the list scrolls up 125.
        /// </summary>
        private void sip_EnabledChanged(object sender, EventArgs e)
        {
            if (sip.Enabled)
            {
                try
                {
                    // With no focused item, item is null and reading ClientRectangle throws; the
                    // catch below ignores that.
                    SenseListControl.ISenseListItem item = senseListCtrl.FocusedItem;

                    Rectangle ItemRect = item.ClientRectangle;

                    // Item rectangles are relative to the list, so the list's top is added before
                    // comparing with the visible desktop.
                    ItemRect.Offset(0, this.senseListCtrl.Bounds.Top);

                    if (item is SensePanelTextboxItem)
                    {
                        // if Focused item is hidden by the SIP, move the list up
                        // to display the focused item
                        if (ItemRect.Bottom > sip.VisibleDesktop.Height)
                        {
                            _sipOffset = Math.Abs(sip.VisibleDesktop.Height - ItemRect.Bottom);

                            this.senseListCtrl.ScrollList(-_sipOffset);

                            this.senseListCtrl.Invalidate();
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                if (!_sipOffset.Equals(0))
                {
                    this.senseListCtrl.ScrollList(_sipOffset);

                    this.senseListCtrl.Invalidate();
                }

                _sipOffset = 0;
            }
        }

        #endregion

        /// <summary>
        /// Exits when the key is labelled "Exit"; with any other label the list moves to its
        /// parent.
        /// </summary>
        private void mnuExit_Click(object sender, System.EventArgs e)
        {
            if (mnuExit.Text.Equals("Exit"))
            {
                Application.Exit();
            }
            else
            {
                senseListCtrl.ShowParent();
            }
        }
                    
        #region Downloader Thread 

        /// <summary>
        /// Endless polling loop on the background thread. It downloads every "UNPROCESSED" row in
        /// both queues, marks each one "DONE", or "FAILED" when its download throws, so that it is
        /// not tried again, and waits 500 ms between passes.
        /// </summary>
        public void BackgroundDownload()
        {
            int SleepTimer = 500;
            while(true)
            {
                // The XML queue is read through the field at each access, unlike the thumbnail
                // queue below, which is copied to a local first.
                if (THREAD_SYSTEM_DOWNLOAD_XML != null)
                {
                    for (int loop = 0; loop < THREAD_SYSTEM_DOWNLOAD_XML.GetLength(0); loop++)
                    {
                        if (THREAD_SYSTEM_DOWNLOAD_XML[loop, 4] == "UNPROCESSED")
                        {
                            try
                            {
                                DownloadFile(THREAD_SYSTEM_DOWNLOAD_XML[loop, 2], THREAD_SYSTEM_DOWNLOAD_XML[loop, 1]);
                                THREAD_SYSTEM_DOWNLOAD_XML[loop, 4] = "DONE";
                            }
                            catch
                            {
                                THREAD_SYSTEM_DOWNLOAD_XML[loop, 4] = "FAILED";
                            }
                            // User statistics are reloaded after every row, whether it succeeded
                            // or failed, so a newly fetched base file is used; the text on screen
                            // is not redrawn here.
                            load_base_info();
                        }
                    }
                }

                // The UI thread replaces this queue with arrays of other sizes, so each pass works on
                // the array it started with.
                string[,] thumbs = THREAD_SYSTEM_DOWNLOAD_THUMBS;
                if (thumbs != null)
                {
                    for (int loop = 0; loop < thumbs.GetLength(0); loop++)
                    {
                        if (thumbs[loop, 4] == "UNPROCESSED")
                        {
                            try
                            {
                                DownloadFile(thumbs[loop, 2], thumbs[loop, 1]);
                                SensePanelItem panelx = senseListCtrl[thumbs[loop, 3]] as SensePanelItem;
                                thumbs[loop, 4] = "DONE";
                            }
                            catch
                            {
                                thumbs[loop, 4] = "FAILED";
                            }
                        }
                    }
                }
                 // Sleep for miliseconds as set above
                Thread.Sleep(SleepTimer);
                
            }
        }

        ///<param name="localFile">File to save the download to</param> 
        /// <param name="downloadUrl">Url for the Download location</param> 
        public void DownloadFile(string localFile, string downloadUrl)
        {
            // The check comes first, so no request is sent for a target outside DATA, and every
            // caller treats the ArgumentException as a failed download.
            if (!_isInDataFolder(localFile))
            {
                throw new ArgumentException("Target file is outside the data folder", "localFile");
            }
                 HttpWebRequest wr = (HttpWebRequest)HttpWebRequest.Create(downloadUrl);
            wr.Method = "GET";
            HttpWebResponse ws;

            // GetResponse throws WebException on connection errors and on error status codes, and
            // the callers catch it.
            ws = (HttpWebResponse)wr.GetResponse();

            Stream strResponse = ws.GetResponseStream();
            // The whole download is read before the target is touched, so a connection that drops
            // partway leaves the old file (or none); the response is closed whatever happens.
            MemoryStream data = new MemoryStream();
            try
            {
                // Reads in 64 KiB chunks; DoEvents between chunks lets the form handle pending
                // messages during long downloads.
                byte[] barrData = new byte[65536];
                int iBytesRead = strResponse.Read(barrData, 0, barrData.Length);

                while (iBytesRead > 0)
                    {
                        Application.DoEvents();
                        data.Write(barrData, 0, iBytesRead);
                        iBytesRead = strResponse.Read(barrData, 0, barrData.Length);
                    }
                // Mono ends the read quietly when the connection drops before the announced length.
                if (ws.ContentLength >= 0 && data.Length < ws.ContentLength)
                {
                    throw new IOException("The connection closed before the download was complete");
                }
            }
            finally
            {
                strResponse.Close();
            }
             // A target held open elsewhere (an avatar on screen) is refused before it is touched;
             // any other is emptied first.
             using (FileStream fs = new FileStream(localFile, FileMode.OpenOrCreate))
             {
                 // SetLength(0) removes older content that is longer than the new data, which
                 // OpenOrCreate would otherwise keep.
                 fs.SetLength(0);
                 data.WriteTo(fs);
             }
        }

        // Checks that a file path lies below the DATA folder and contains no parent-folder segments
        private bool _isInDataFolder(string localFile)
        {
            // With APP_PATH "\Apps\TTG", the path "\Apps\TTG\DATA\GAME\12.png" passes.
            // "\Apps\TTG\DATA\..\x" fails on its ".." segment, and "\Apps\TTG\DATAX\a" fails on
            // the prefix, which is matched case-sensitively.
            string dataDir = APP_PATH + "\\DATA\\";
            if (localFile == null || !localFile.StartsWith(dataDir))
            {
                return false;
            }
            string[] parts = localFile.Substring(dataDir.Length).Split('\\', '/');
            foreach (string part in parts)
            {
                // A segment made only of dots and spaces, such as "..", "." or " .", is refused;
                // empty segments from doubled separators pass.
                if (part.Length > 0 && part.Trim(' ', '.').Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Back handler. It first maps the current screen to its parent, saving the settings when
        /// leaving SETTINGS, and then redraws according to the new name. Screens with no mapping
        /// (home, recent trophies, friend options) keep their name and reach the last branch, which
        /// draws the home screen.
        /// </summary>
        private void mnuMenu_Click(object sender, EventArgs e)
        {

            // if item is settings-menu 
            if (INTERNAL_CURRENT_LIST == "SETTINGS")
            {
                INTERNAL_CURRENT_LIST = "HOMELIST";
                // Each control is read back by its name; when one is not found, the current value
                // is kept.
                SensePanelTextboxItem psnid = senseListCtrl["PSNID_input"] as SensePanelTextboxItem;
                string psnidt = USER_PSNID;
                if (psnid != null)
                {
                    psnidt = psnid.Text;
                }
                SensePanelOnOffItem wautosyu = senseListCtrl["WLANAutoSyncUser"] as SensePanelOnOffItem;
                int wautosyut = USER_WLAN_AUTOSYNC_USER;
                if (wautosyu != null)
                {

                    if (wautosyu.Status == ItemStatus.On)
                    {
                        wautosyut = 1;
                    }
                    else
                    {
                        wautosyut = 0;
                    }
                }

                SensePanelOnOffItem wautosyf = senseListCtrl["WLANAutoSyncFriends"] as SensePanelOnOffItem;
                int wautosyft = USER_WLAN_AUTOSYNC_FRIENDS;
                if (wautosyf != null)
                {

                    if (wautosyf.Status == ItemStatus.On)
                    {
                        wautosyft = 1;
                    }
                    else
                    {
                        wautosyft = 0;
                    }
                }


                SensePanelOnOffItem wgdt = senseListCtrl["WLANGameThumbs"] as SensePanelOnOffItem;
                int wgdtt = USER_WLAN_DOWNLOAD_GAME_THUMBS;
                if (wgdt != null)
                {

                    if (wgdt.Status == ItemStatus.On)
                    {
                        wgdtt = 1;
                    }
                    else
                    {
                        wgdtt = 0;
                    }
                }

                SensePanelOnOffItem wtdt = senseListCtrl["WLANTrophyThumbs"] as SensePanelOnOffItem;
                int wtdtt = USER_WLAN_DOWNLOAD_TROPHY_THUMBS;
                if (wtdt != null)
                {

                    if (wtdt.Status == ItemStatus.On)
                    {
                        wtdtt = 1;
                    }
                    else
                    {
                        wtdtt = 0;
                    }
                }
                SensePanelOnOffItem cautosyu = senseListCtrl["CELLAutoSyncUser"] as SensePanelOnOffItem;
                int cautosyut = USER_CELL_AUTOSYNC_USER;
                if (cautosyu != null)
                {

                    if (cautosyu.Status == ItemStatus.On)
                    {
                        cautosyut = 1;
                    }
                    else
                    {
                        cautosyut = 0;
                    }
                }

                SensePanelOnOffItem cautosyf = senseListCtrl["CELLAutoSyncFriends"] as SensePanelOnOffItem;
                int cautosyft = USER_CELL_AUTOSYNC_FRIENDS;
                if (cautosyf != null)
                {

                    if (cautosyf.Status == ItemStatus.On)
                    {
                        cautosyft = 1;
                    }
                    else
                    {
                        cautosyft = 0;
                    }
                }


                SensePanelOnOffItem cgdt = senseListCtrl["CELLGameThumbs"] as SensePanelOnOffItem;
                int cgdtt = USER_CELL_DOWNLOAD_GAME_THUMBS;
                if (cgdt != null)
                {

                    if (cgdt.Status == ItemStatus.On)
                    {
                        cgdtt = 1;
                    }
                    else
                    {
                        cgdtt = 0;
                    }
                }

                SensePanelOnOffItem ctdt = senseListCtrl["CELLTrophyThumbs"] as SensePanelOnOffItem;
                int ctdtt = USER_CELL_DOWNLOAD_TROPHY_THUMBS;
                if (ctdt != null)
                {

                    if (ctdt.Status == ItemStatus.On)
                    {
                        ctdtt = 1;
                    }
                    else
                    {
                        ctdtt = 0;
                    }
                }
                SensePanelOnOffItem temploadgamelist = senseListCtrl["alwaysloadgamelist"] as SensePanelOnOffItem;
                if (temploadgamelist != null)
                {

                    if (temploadgamelist.Status == ItemStatus.On)
                    {
                        SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS = 1;
                    }
                    else
                    {
                        SYSTEM_TEMP_ALWAYS_LOAD_GAME_DETAILS = 0;
                    }
                }

                XmlDocument tempxml = new XmlDocument();
                tempxml.Load(APP_PATH + "\\DATA\\settings.xml");
                // SelectSingleNode looks only at direct children of the root, unlike the
                // GetElementsByTagName reads in load_settings; a missing tag throws
                // NullReferenceException before anything is saved.
                XmlNode psnide = tempxml.DocumentElement.SelectSingleNode("PSNID"); psnide.InnerText = psnidt;
                XmlNode wausyu = tempxml.DocumentElement.SelectSingleNode("WLANAUTOSYNCUSER"); wausyu.InnerText = wautosyut.ToString();
                XmlNode wausyf = tempxml.DocumentElement.SelectSingleNode("WLANAUTOSYNCFRIENDS"); wausyf.InnerText = wautosyft.ToString();
                XmlNode wgdte = tempxml.DocumentElement.SelectSingleNode("WLANDOWNLOADGAMETHUMBS"); wgdte.InnerText = wgdtt.ToString();
                XmlNode wtdte = tempxml.DocumentElement.SelectSingleNode("WLANDOWNLOADTROPHYTHUMBS"); wtdte.InnerText = wtdtt.ToString();

                XmlNode causyu = tempxml.DocumentElement.SelectSingleNode("CELLAUTOSYNCUSER"); causyu.InnerText = cautosyut.ToString();
                XmlNode causyf = tempxml.DocumentElement.SelectSingleNode("CELLAUTOSYNCFRIENDS"); causyf.InnerText = cautosyft.ToString();
                XmlNode cgdte = tempxml.DocumentElement.SelectSingleNode("CELLDOWNLOADGAMETHUMBS"); cgdte.InnerText = cgdtt.ToString();
                XmlNode ctdte = tempxml.DocumentElement.SelectSingleNode("CELLDOWNLOADTROPHYTHUMBS"); ctdte.InnerText = ctdtt.ToString();
                tempxml.Save(APP_PATH + "\\DATA\\settings.xml");
                tempxml.RemoveAll();

                // The fields change only after the file has been saved.
                USER_WLAN_AUTOSYNC_USER = wautosyut;
                USER_WLAN_AUTOSYNC_FRIENDS = wautosyft;
                USER_WLAN_DOWNLOAD_GAME_THUMBS = wgdtt;
                USER_WLAN_DOWNLOAD_TROPHY_THUMBS = wtdtt;
                USER_CELL_AUTOSYNC_USER = cautosyut;
                USER_CELL_AUTOSYNC_FRIENDS = cautosyft;
                USER_CELL_DOWNLOAD_GAME_THUMBS = cgdtt;
                USER_CELL_DOWNLOAD_TROPHY_THUMBS = ctdtt;
                
                // A new PSN ID resets the shown statistics. Base data is fetched only if no cached
                // file exists; if the download failed, the statistics stay reset.
                if (USER_PSNID != psnidt)
                {
                    USER_LEVEL = "-";
                    USER_PROGRESS = "-";
                    USER_BRONZE = "-";
                    USER_SILVER = "-";
                    USER_GOLD = "-";
                    USER_PLATINUM = "-";
                    USER_PSNID = psnidt;
                    // download_info leaves its status screen up; the home branch below redraws
                    // over it.
                    if (!System.IO.File.Exists(APP_PATH + "\\DATA\\" + USER_PSNID + "_base.xml") == true)
                    {
                        download_info("BOTH", USER_PSNID);
                    }
                    load_base_info();
                }
            }
            else if (INTERNAL_CURRENT_LIST == "FRIENDGAMELIST")
            {
                // Back from a friend's games goes to the friends list.
                INTERNAL_CURRENT_LIST = "FRIENDSLIST";
                INTERNAL_LAST_LIST = "HOMELIST";
            }
            else if (INTERNAL_CURRENT_LIST == "GAMELIST")
            {
                INTERNAL_CURRENT_LIST = "HOMELIST";
            }
            else if (INTERNAL_CURRENT_LIST == "FRIENDSLIST")
            {
                INTERNAL_CURRENT_LIST = "HOMELIST";
            }
            else if (INTERNAL_CURRENT_LIST == "GAMEDETAILLIST")
            {
                // Back from a trophy list goes to the game list of whoever is still selected.
                INTERNAL_CURRENT_LIST = "GAMELIST";
            }
            if (INTERNAL_CURRENT_LIST == "HOMELIST")
            {
                senseListCtrl.Clear();
                senseListCtrl.BeginUpdate();
                // Returning home also clears the selected friend, so draw_head shows only the
                // user.
                CURRENTLY_SELECTED_FRIEND = "none";
                draw_head();
                draw_core_options();
                senseListCtrl.EndUpdate();
            }
            else if (INTERNAL_CURRENT_LIST == "FRIENDSLIST")
            {
                senseListCtrl.Clear();
                senseListCtrl.BeginUpdate();
                CURRENTLY_SELECTED_FRIEND = "none";
                draw_head();
                // draw_friends_list clears and redraws the list itself, so it replaces the header
                // drawn just above.
                draw_friends_list();
                senseListCtrl.EndUpdate();
            }
            else if (INTERNAL_CURRENT_LIST == "GAMELIST")
            {
                if (CURRENTLY_SELECTED_FRIEND != "none")
                {
                    INTERNAL_LAST_LIST = "FRIENDSLIST";
                }
                else
                {
                    INTERNAL_LAST_LIST = "HOMELIST";
                }
                CURRENTLY_SELECTED_GAME = "none";
                senseListCtrl.Clear();
                senseListCtrl.BeginUpdate();
                draw_head();
                ShowGames();
                senseListCtrl.EndUpdate();

            }
            else
            {
                senseListCtrl.Clear();
                senseListCtrl.BeginUpdate();
                CURRENTLY_SELECTED_FRIEND = "none";
                CURRENTLY_SELECTED_GAME = "none";
                draw_head();
                draw_core_options();
                senseListCtrl.EndUpdate();
            }
        }

        #region Connection Status

        /// <summary>
        /// Each subscription has its own try, so if one fails the others still work. The starting
        /// type prefers WLAN, then desktop, then cellular, and stays "unknown" when no link is up.
        /// </summary>
        public void Subscribe()
        {
            try
            {
           // datacommunication with gprs
            gprs = new Microsoft.WindowsMobile.Status.SystemState(Microsoft.WindowsMobile.Status.SystemProperty.ConnectionsCellularCount);
            gprs.Changed += new Microsoft.WindowsMobile.Status.ChangeEventHandler(GPRS_Changed);
            }
            catch { }
            finally { }
            try
            {
                //  datacommunication with activesync
                activesync = new Microsoft.WindowsMobile.Status.SystemState(Microsoft.WindowsMobile.Status.SystemProperty.ConnectionsDesktopCount);
                activesync.Changed += new Microsoft.WindowsMobile.Status.ChangeEventHandler(DesktopConnection_Changed);
            }
            catch { }
            finally { }
            try
            {
            // datacomunication with wlan
            wlan = new Microsoft.WindowsMobile.Status.SystemState(Microsoft.WindowsMobile.Status.SystemProperty.ConnectionsNetworkCount);
            wlan.Changed += new Microsoft.WindowsMobile.Status.ChangeEventHandler(WLAN_Changed);
            }
            catch { }
            finally { }
            // check initial
            if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsNetworkCount > 0)
            {
                SYSTEM_CONNECTION_TYPE = "WLAN"; // WLAN
            }
            else if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsDesktopCount > 0)
            {
                SYSTEM_CONNECTION_TYPE = "DESKTOP"; // DESKTOP
            }
            else if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsCellularCount > 0)
            {
                SYSTEM_CONNECTION_TYPE = "GPRS"; // GPRS
            }
        }
        
        private void DesktopConnection_Changed(object sender, Microsoft.WindowsMobile.Status.ChangeEventArgs args)
        {
            // A rise above zero makes this the type; a drop leaves it to the links still up.
            if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsDesktopCount > 0)
            {
                SYSTEM_CONNECTION_TYPE = "DESKTOP";
                try
                {
                    // The row exists only on the home screen; on any other screen the failed
                    // lookup is ignored.
                    SensePanelItem panelx = senseListCtrl["DataUpdate"] as SensePanelItem;
                    panelx.SecondaryText = "Current connection: DESKTOP";
                }
                catch { }
                finally { }
            }
            else
            {
                Connection_Dropped();
            }
        }
        
        private void GPRS_Changed(object sender, Microsoft.WindowsMobile.Status.ChangeEventArgs args)
        {
            // As in the desktop handler, whichever link came up last becomes the type, even when
            // WLAN is also up.
            if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsCellularCount > 0)
            {
                SYSTEM_CONNECTION_TYPE = "GPRS";
                try
                {
                    SensePanelItem panelx = senseListCtrl["DataUpdate"] as SensePanelItem;
                    panelx.SecondaryText = "Current connection: GPRS";
                }
                catch { }
                finally { }
            }
            else
            {
                Connection_Dropped();
            }
            
        }

        private void WLAN_Changed(object sender, Microsoft.WindowsMobile.Status.ChangeEventArgs args)
        {
            if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsNetworkCount > 0)
            {
                SYSTEM_CONNECTION_TYPE = "WLAN";
                try
                {
                    SensePanelItem panelx = senseListCtrl["DataUpdate"] as SensePanelItem;
                    panelx.SecondaryText = "Current connection: WLAN";
                }
                catch { }
                finally { }
            }
            else
            {
                Connection_Dropped();
            }
        }

        /// <summary>
        /// After a connection drops, the type is taken from the links still up, in the order
        /// Subscribe checks them, and the "DataUpdate" row is rewritten.
        /// </summary>
        private void Connection_Dropped()
        {
            // Example: when WLAN drops while desktop and cellular links remain, the type becomes
            // "DESKTOP".
            SYSTEM_CONNECTION_TYPE = Microsoft.WindowsMobile.Status.SystemState.ConnectionsNetworkCount > 0 ? "WLAN"
                : Microsoft.WindowsMobile.Status.SystemState.ConnectionsDesktopCount > 0 ? "DESKTOP"
                : Microsoft.WindowsMobile.Status.SystemState.ConnectionsCellularCount > 0 ? "GPRS" : "unknown";
            try
            {
                SensePanelItem panelx = senseListCtrl["DataUpdate"] as SensePanelItem;
                panelx.SecondaryText = "Current connection: " + SYSTEM_CONNECTION_TYPE;
            }
            catch { }
            finally { }
        }
        #endregion
	
		#region Designer Generated Code
		
		protected override void Dispose( bool disposing )
		{
			// Both input panels were created with components, so disposing it disposes them too.
			if (disposing && components != null)
            {
				components.Dispose();
            }

			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds the header and the list for a 480 × 800 client area, wires the two soft keys to
		/// mnuMenu_Click and mnuExit_Click, and attaches the Load, Closing and Closed handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.senseHeaderCtrl = new StedySoft.SenseSDK.SenseHeaderControl();
			this.senseListCtrl = new StedySoft.SenseSDK.SenseListControl();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuSep = new System.Windows.Forms.MenuItem();
			this.sip = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
			this.SoftKeypad = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
			this.SuspendLayout();
			// 
			// senseHeaderCtrl
			// 
			this.senseHeaderCtrl.Dock = System.Windows.Forms.DockStyle.Top;
			this.senseHeaderCtrl.Location = new System.Drawing.Point(0, 0);
			this.senseHeaderCtrl.Name = "senseHeaderCtrl";
			this.senseHeaderCtrl.Size = new System.Drawing.Size(480, 25);
			this.senseHeaderCtrl.TabIndex = 0;
			this.senseHeaderCtrl.Text = "TrophyToGo";
			// 
			// senseListCtrl
			// 
			this.senseListCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.senseListCtrl.FocusedItem = null;
			this.senseListCtrl.IsSecondaryScrollType = false;
			this.senseListCtrl.Location = new System.Drawing.Point(0, 25);
			this.senseListCtrl.MinimumMovement = 15;
			this.senseListCtrl.Name = "senseListCtrl";
			this.senseListCtrl.ShowScrollIndicator = true;
			this.senseListCtrl.Size = new System.Drawing.Size(480, 775);
			this.senseListCtrl.Springback = 0.35F;
			this.senseListCtrl.TabIndex = 1;
			this.senseListCtrl.ThreadSleep = 100;
			this.senseListCtrl.TopIndex = 0;
			this.senseListCtrl.Velocity = 0.9F;
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuMenu);
			this.mnuMain.MenuItems.Add(this.mnuExit);
			// 
			// mnuMenu
			// 
			this.mnuMenu.Text = "";
			this.mnuMenu.Click += new System.EventHandler(this.mnuMenu_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// mnuSep
			// 
			this.mnuSep.Text = "-";
			// 
			// frmListDemo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 800);
			this.ControlBox = false;
			this.Controls.Add(this.senseListCtrl);
			this.Controls.Add(this.senseHeaderCtrl);
			this.Location = new System.Drawing.Point(0, 52);
			this.Menu = this.mnuMain;
			this.Name = "frmListDemo";
			this.Text = "TrophyToGo";
			this.Load += new System.EventHandler(this.frmListDemo_Load);
			this.Closed += new System.EventHandler(this.frmListDemo_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmListDemo_Closing);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
