// Stand-in for StedySoft.SenseSDK's finger-scrolled list: SenseListControl and its panel items. The
// list paints its items top to bottom, scrolls when dragged, and a click on a row focuses that item and
// raises its event. Look-ups by position or name may come from another thread while the screen is rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Drawing;
using StedySoft.SenseSDK.DrawingCE;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace StedySoft.SenseSDK
{
    public enum ItemStatus
    {
        Normal,
        Checked,
        On,
        Off,
        Difficulty
    }

    public static class SenseFont
    {
        public enum PanelTextAlignment
        {
            Default,
            Center,
            Right
        }

        public enum PanelTextLineHeight
        {
            FourTenths
        }
    }

    public class SenseListControl : Control
    {
        public interface ISenseListItem
        {
            Rectangle ClientRectangle { get; }
        }

        private readonly List<SensePanelItem> _items = new List<SensePanelItem>();
        private readonly Timer _flingTimer = new Timer();
        private bool _updating;
        private int _scroll;
        private int _contentHeight;
        private bool _pressed;
        private bool _dragging;
        private Point _pressPoint;
        private int _pressScroll;
        private int _lastY;
        private float _flingSpeed;
        private SensePanelItem _pressedItem;

        public SenseListControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = SenseColors.List_Background;
            _flingTimer.Tick += delegate { Fling(); };
        }

        public ISenseListItem FocusedItem { get; set; }

        /// <summary>The "more" item whose sub-list was opened last; ShowParent returns to it.</summary>
        public ISenseListItem ParentFocusedItem { get; internal set; }

        /// <summary>When set, a drag moves the list by half the finger's movement.</summary>
        public bool IsSecondaryScrollType { get; set; }

        /// <summary>Pixels the finger must move before a press becomes a drag.</summary>
        public int MinimumMovement { get; set; }

        public bool ShowScrollIndicator { get; set; }

        /// <summary>Share of the list's height it may be dragged past either end before springing back.</summary>
        public float Springback { get; set; }

        /// <summary>Milliseconds between the steps of a fling.</summary>
        public int ThreadSleep { get; set; }

        /// <summary>Share of its speed a fling keeps from one step to the next.</summary>
        public float Velocity { get; set; }

        /// <summary>Position of the first item shown at the top of the list.</summary>
        public int TopIndex
        {
            get
            {
                SensePanelItem first = Snapshot().FirstOrDefault(i => i.Visible && i.ClientRectangle.Bottom > 0);
                return first == null ? 0 : first.Index;
            }
            set
            {
                SensePanelItem item = this[value] as SensePanelItem;
                if (item != null)
                {
                    SetScroll(_scroll - item.ClientRectangle.Top, false);
                }
            }
        }

        public ISenseListItem this[int index]
        {
            get
            {
                lock (_items)
                {
                    return index >= 0 && index < _items.Count ? _items[index] : null;
                }
            }
        }

        public ISenseListItem this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }
                lock (_items)
                {
                    return _items.FirstOrDefault(i => i.Name == name);
                }
            }
        }

        public void AddItem(SensePanelItem item)
        {
            lock (_items)
            {
                item.Index = _items.Count;
                item.List = this;
                _items.Add(item);
            }
            if (item.Child != null)
            {
                Controls.Add(item.Child);
            }
            ItemChanged();
        }

        /// <summary>Removes every item; the list starts again at its top.</summary>
        public void Clear()
        {
            if (Controls.Cast<Control>().Any(c => c.Focused))
            {
                // Takes the focus off an item's text box first, so that its input panel closes.
                Focus();
            }
            SensePanelItem[] old;
            lock (_items)
            {
                old = _items.ToArray();
                _items.Clear();
            }
            foreach (SensePanelItem item in old)
            {
                item.List = null;
                if (item.Child != null)
                {
                    Controls.Remove(item.Child);
                    item.Child.Dispose();
                }
            }
            FocusedItem = null;
            _pressedItem = null;
            _scroll = 0;
            ItemChanged();
        }

        public void BeginUpdate()
        {
            _updating = true;
        }

        public void EndUpdate()
        {
            _updating = false;
            ItemChanged();
        }

        /// <summary>Moves the items by the given pixels: negative moves them up.</summary>
        public void ScrollList(int pixels)
        {
            _scroll += pixels;
            ItemChanged();
        }

        /// <summary>Returns from a "more" item's sub-list to that item, focused and in view.</summary>
        public void ShowParent()
        {
            SensePanelItem parent = ParentFocusedItem as SensePanelItem;
            if (parent == null)
            {
                return;
            }
            ParentFocusedItem = null;
            FocusedItem = parent;
            if (parent.ClientRectangle.Top < 0 || parent.ClientRectangle.Bottom > ClientSize.Height)
            {
                SetScroll(_scroll - parent.ClientRectangle.Top, false);
            }
        }

        /// <summary>Lays the items out again and repaints, unless the list is being updated.</summary>
        internal void ItemChanged()
        {
            int y = _scroll;
            foreach (SensePanelItem item in Snapshot())
            {
                int height = item.Visible ? item.Height : 0;
                item.ClientRectangle = new Rectangle(0, y, ClientSize.Width, height);
                item.PlaceChild();
                y += height;
            }
            _contentHeight = y - _scroll;
            if (!_updating && IsHandleCreated)
            {
                Invalidate();
            }
        }

        private SensePanelItem[] Snapshot()
        {
            lock (_items)
            {
                return _items.ToArray();
            }
        }

        private int MinScroll
        {
            get { return Math.Min(0, ClientSize.Height - _contentHeight); }
        }

        private void SetScroll(int scroll, bool overscroll)
        {
            int slack = overscroll ? (int)(Springback * ClientSize.Height) : 0;
            _scroll = Math.Max(MinScroll - slack, Math.Min(slack, scroll));
            ItemChanged();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ItemChanged();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (SensePanelItem item in Snapshot())
            {
                if (item.Visible && item.ClientRectangle.IntersectsWith(e.ClipRectangle))
                {
                    item.Paint(e.Graphics, Font, item == _pressedItem && item.ButtonAnimation);
                }
            }
            if (ShowScrollIndicator && _contentHeight > ClientSize.Height)
            {
                int height = Math.Max(10, ClientSize.Height * ClientSize.Height / _contentHeight);
                int top = (ClientSize.Height - height) * -_scroll / Math.Max(1, _contentHeight - ClientSize.Height);
                e.Graphics.FillRectangle(Brushes.Gray, ClientSize.Width - 4, top, 3, height);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _flingTimer.Stop();
            _pressed = true;
            _dragging = false;
            _pressPoint = e.Location;
            _pressScroll = _scroll;
            _lastY = e.Y;
            _flingSpeed = 0;
            _pressedItem = ItemAt(e.Location);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_pressed)
            {
                return;
            }
            int moved = e.Y - _pressPoint.Y;
            if (!_dragging && Math.Abs(moved) >= Math.Max(1, MinimumMovement))
            {
                _dragging = true;
                _pressedItem = null;
            }
            if (_dragging)
            {
                int factor = IsSecondaryScrollType ? 2 : 1;
                _flingSpeed = (float)(e.Y - _lastY) / factor;
                _lastY = e.Y;
                SetScroll(_pressScroll + moved / factor, true);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!_pressed)
            {
                return;
            }
            _pressed = false;
            _pressedItem = null;
            if (_dragging)
            {
                _flingTimer.Interval = Math.Max(1, ThreadSleep);
                _flingTimer.Start();
                return;
            }
            SensePanelItem item = ItemAt(e.Location);
            Invalidate();
            if (item == null)
            {
                return;
            }
            FocusedItem = item;
            if (item.Child == null)
            {
                Focus();
            }
            item.HandleClick(e.Location);
        }

        /// <summary>One step of a fling: the list slows by Velocity, then springs back inside its ends.</summary>
        private void Fling()
        {
            _flingSpeed *= Velocity;
            if (Math.Abs(_flingSpeed) < 1 || _scroll > 0 || _scroll < MinScroll)
            {
                _flingTimer.Stop();
                SetScroll(_scroll, false);
                return;
            }
            SetScroll(_scroll + (int)_flingSpeed, true);
        }

        private SensePanelItem ItemAt(Point point)
        {
            return Snapshot().FirstOrDefault(i => i.Visible && i.ClientRectangle.Contains(point));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _flingTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A row with a thumbnail, a primary and a secondary text; the base of every item.</summary>
    public class SensePanelItem : SenseListControl.ISenseListItem
    {
        public delegate void ClickEventHandler(object Sender);

        private string _secondaryText = "";
        private int _height = 44;
        private bool _visible = true;
        private bool _enabled = true;
        private SenseFont.PanelTextLineHeight? _primaryLineHeight;

        public SensePanelItem(string name)
        {
            Name = name;
            PrimaryText = "";
            ShowSeparator = true;
        }

        public event ClickEventHandler OnClick;

        internal string Name { get; private set; }
        internal SenseListControl List { get; set; }

        /// <summary>A control shown inside the row, such as a text box.</summary>
        internal virtual Control Child
        {
            get { return null; }
        }

        /// <summary>Pixels kept free at the right of the row for the item's own drawing.</summary>
        internal virtual int RightReserve
        {
            get { return 0; }
        }

        public Rectangle ClientRectangle { get; internal set; }
        public int Index { get; internal set; }
        public object Tag { get; set; }
        public bool ButtonAnimation { get; set; }
        public bool ShowSeparator { get; set; }
        public string PrimaryText { get; set; }
        public Image Thumbnail { get; set; }
        public IImage IThumbnail { get; set; }
        public SenseFont.PanelTextAlignment PrimaryTextAlignment { get; set; }
        public SenseFont.PanelTextAlignment SecondaryTextAlignment { get; set; }

        public SenseFont.PanelTextLineHeight PrimaryTextLineHeight
        {
            get { return _primaryLineHeight ?? SenseFont.PanelTextLineHeight.FourTenths; }
            set { _primaryLineHeight = value; }
        }

        public string SecondaryText
        {
            get { return _secondaryText; }
            set { _secondaryText = value; Changed(); }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; Changed(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Changed(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Changed(); }
        }

        protected void Changed()
        {
            SenseListControl list = List;
            if (list != null)
            {
                list.ItemChanged();
            }
        }

        internal virtual void PlaceChild()
        {
        }

        internal virtual void HandleClick(Point point)
        {
            ClickEventHandler handler = OnClick;
            if (Enabled && handler != null)
            {
                handler(this);
            }
        }

        internal virtual void Paint(Graphics g, Font font, bool pressed)
        {
            Rectangle r = ClientRectangle;
            if (pressed)
            {
                g.FillRectangle(Brushes.LightSteelBlue, r);
            }
            int x = r.X + 4;
            if (Thumbnail != null || IThumbnail != null)
            {
                int size = Math.Min(r.Height - 8, 80);
                Painter.DrawThumbnail(g, (object)Thumbnail ?? IThumbnail, new Rectangle(x, r.Y + 4, size, size));
                x += size + 6;
            }
            Rectangle text = new Rectangle(x, r.Y + 2, r.Right - RightReserve - x - 4, r.Height - 4);
            Color color = Enabled ? Color.Black : Color.Gray;
            if (PrimaryText.Length > 0)
            {
                // Four tenths of the row for the primary line when asked for, half of it otherwise.
                int primaryHeight = text.Height * (_primaryLineHeight.HasValue ? 4 : 5) / 10;
                using (Font bold = new Font(font, FontStyle.Bold))
                {
                    Painter.DrawText(g, PrimaryText, bold, color, new Rectangle(text.X, text.Y, text.Width, primaryHeight), Align(PrimaryTextAlignment));
                }
                text = new Rectangle(text.X, text.Y + primaryHeight, text.Width, text.Height - primaryHeight);
            }
            using (Font small = new Font(font.FontFamily, font.Size * 0.85f))
            {
                Painter.DrawText(g, SecondaryText.Trim(' '), small, Enabled ? Color.DimGray : Color.Gray, text, Align(SecondaryTextAlignment));
            }
            if (ShowSeparator)
            {
                g.DrawLine(Pens.LightGray, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
            }
        }

        private static StringAlignment Align(SenseFont.PanelTextAlignment alignment)
        {
            switch (alignment)
            {
                case SenseFont.PanelTextAlignment.Center:
                    return StringAlignment.Center;
                case SenseFont.PanelTextAlignment.Right:
                    return StringAlignment.Far;
                default:
                    return StringAlignment.Near;
            }
        }

        /// <summary>The box at the right of the row, inside the reserve, where an item draws its state.</summary>
        internal Rectangle StateBox
        {
            get
            {
                Rectangle r = ClientRectangle;
                return new Rectangle(r.Right - RightReserve, r.Y + r.Height / 4, RightReserve - 8, r.Height / 2);
            }
        }

        internal void PaintStateBox(Graphics g, Font font, string text, bool lit)
        {
            Rectangle box = StateBox;
            g.FillRectangle(!Enabled ? Brushes.Gainsboro : lit ? Brushes.SteelBlue : Brushes.Silver, box);
            Painter.DrawText(g, text, font, Color.White, box, StringAlignment.Center);
        }
    }

    /// <summary>A header band that names the group of rows below it.</summary>
    public class SensePanelDividerItem : SensePanelItem
    {
        public SensePanelDividerItem(string name, string text)
            : base(name)
        {
            PrimaryText = text;
            Height = 24;
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            g.FillRectangle(Brushes.DimGray, ClientRectangle);
            Rectangle r = ClientRectangle;
            Painter.DrawText(g, PrimaryText, font, Color.White, new Rectangle(r.X + 6, r.Y, r.Width - 12, r.Height), StringAlignment.Near);
        }
    }

    /// <summary>A labelled text box that can be typed into.</summary>
    public class SensePanelTextboxItem : SensePanelItem
    {
        private readonly TextBox _box = new TextBox();

        public SensePanelTextboxItem(string name)
            : base(name)
        {
            LabelText = "";
            Height = 50;
            // Subscribed before the input panel's watch, so the row is focused when the panel opens.
            _box.GotFocus += delegate
            {
                if (List != null)
                {
                    List.FocusedItem = this;
                }
            };
        }

        public string LabelText { get; set; }

        public string Text
        {
            get { return _box.Text; }
            set { _box.Text = value; }
        }

        internal override Control Child
        {
            get { return _box; }
        }

        internal override void PlaceChild()
        {
            Rectangle r = ClientRectangle;
            int left = r.X + r.Width * 3 / 10;
            _box.SetBounds(left, r.Y + (r.Height - _box.Height) / 2, r.Right - left - 8, _box.Height);
            _box.Visible = Visible;
        }

        internal override void HandleClick(Point point)
        {
            _box.Focus();
            base.HandleClick(point);
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            Rectangle r = ClientRectangle;
            Painter.DrawText(g, LabelText, font, Color.Black, new Rectangle(r.X + 6, r.Y, r.Width * 3 / 10 - 8, r.Height), StringAlignment.Near);
            if (ShowSeparator)
            {
                g.DrawLine(Pens.LightGray, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
            }
        }
    }

    /// <summary>A row with an on/off switch; a click on the switch (or the whole row) toggles it.</summary>
    public class SensePanelOnOffItem : SensePanelItem
    {
        public delegate void StatusEventHandler(object Sender, ItemStatus Status);

        private ItemStatus _status = ItemStatus.Off;

        public SensePanelOnOffItem(string name)
            : base(name)
        {
        }

        public event StatusEventHandler OnStatusChanged;

        /// <summary>When set, a click anywhere on the row toggles the switch, not only on the switch.</summary>
        public bool ProcessEntireButton { get; set; }

        public ItemStatus Status
        {
            get { return _status; }
            set { _status = value; Changed(); }
        }

        internal override int RightReserve
        {
            get { return 80; }
        }

        internal override void HandleClick(Point point)
        {
            if (Enabled && (ProcessEntireButton || StateBox.Contains(point)))
            {
                Status = Status == ItemStatus.On ? ItemStatus.Off : ItemStatus.On;
                StatusEventHandler handler = OnStatusChanged;
                if (handler != null)
                {
                    handler(this, Status);
                }
            }
            base.HandleClick(point);
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            base.Paint(g, font, pressed);
            PaintStateBox(g, font, Status == ItemStatus.On ? "ON" : "OFF", Status == ItemStatus.On);
        }
    }

    /// <summary>A push button filling the row.</summary>
    public class SensePanelButtonItem : SensePanelItem
    {
        public SensePanelButtonItem(string name)
            : base(name)
        {
            Text = "";
        }

        public string Text { get; set; }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            Rectangle r = ClientRectangle;
            Rectangle button = new Rectangle(r.X + 10, r.Y + 8, r.Width - 20, r.Height - 16);
            g.FillRectangle(pressed ? Brushes.SteelBlue : Brushes.Gainsboro, button);
            g.DrawRectangle(Pens.Gray, button);
            Painter.DrawText(g, Text, font, Enabled ? Color.Black : Color.Gray, button, StringAlignment.Center);
        }
    }

    /// <summary>A row with a check box that a click ticks or clears.</summary>
    public class SensePanelCheckboxItem : SensePanelItem
    {
        private ItemStatus _status = ItemStatus.Normal;

        public SensePanelCheckboxItem(string name)
            : base(name)
        {
        }

        public ItemStatus Status
        {
            get { return _status; }
            set { _status = value; Changed(); }
        }

        internal override int RightReserve
        {
            get { return 50; }
        }

        /// <summary>The mark drawn in the box while checked.</summary>
        internal virtual string Mark
        {
            get { return "X"; }
        }

        internal virtual void Toggle()
        {
            Status = Status == ItemStatus.Checked ? ItemStatus.Normal : ItemStatus.Checked;
        }

        internal override void HandleClick(Point point)
        {
            if (Enabled)
            {
                Toggle();
            }
            base.HandleClick(point);
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            base.Paint(g, font, pressed);
            PaintStateBox(g, font, Status == ItemStatus.Checked ? Mark : "", Status == ItemStatus.Checked);
        }
    }

    /// <summary>A row with a radio button; a click selects it and clears the other radio rows.</summary>
    public class SensePanelRadioItem : SensePanelCheckboxItem
    {
        public SensePanelRadioItem(string name)
            : base(name)
        {
        }

        internal override string Mark
        {
            get { return "o"; }
        }

        internal override void Toggle()
        {
            for (int i = 0; List != null && List[i] != null; i++)
            {
                SensePanelRadioItem radio = List[i] as SensePanelRadioItem;
                if (radio != null)
                {
                    radio.Status = radio == this ? ItemStatus.Checked : ItemStatus.Normal;
                }
            }
        }
    }

    /// <summary>A row that opens a sub-list; the list remembers it as the parent to return to.</summary>
    public class SensePanelMoreItem : SensePanelItem
    {
        public SensePanelMoreItem(string name)
            : base(name)
        {
        }

        internal override int RightReserve
        {
            get { return 30; }
        }

        internal override void HandleClick(Point point)
        {
            if (Enabled && List != null)
            {
                List.ParentFocusedItem = this;
            }
            base.HandleClick(point);
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            base.Paint(g, font, pressed);
            PaintStateBox(g, font, ">", false);
        }
    }

    /// <summary>A row showing a number.</summary>
    public class SensePanelNumericItem : SensePanelItem
    {
        private int _value;

        public SensePanelNumericItem(string name)
            : base(name)
        {
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; Changed(); }
        }

        internal override int RightReserve
        {
            get { return 60; }
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            base.Paint(g, font, pressed);
            PaintStateBox(g, font, Value.ToString(), true);
        }
    }

    /// <summary>A row with a track bar from 0 to 100.</summary>
    public class SensePanelTrackbarItem : SensePanelItem
    {
        private int _value;

        public SensePanelTrackbarItem(string name)
            : base(name)
        {
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; Changed(); }
        }

        internal override int RightReserve
        {
            get { return ClientRectangle.Width / 2; }
        }

        /// <summary>Moves the bar to the value.</summary>
        public void AnimateValueTo(int value)
        {
            Value = value;
        }

        internal override void Paint(Graphics g, Font font, bool pressed)
        {
            base.Paint(g, font, pressed);
            Rectangle box = StateBox;
            g.FillRectangle(Brushes.Silver, box);
            g.FillRectangle(Brushes.SteelBlue, box.X, box.Y, box.Width * Math.Max(0, Math.Min(100, Value)) / 100, box.Height);
        }
    }
}
