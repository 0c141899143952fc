// Stand-in for StedySoft.SenseSDK's other parts: the header bar, the message and number boxes, the SIP
// helper that opens the phone's input panel for text boxes, and the Sense controls placed on forms,
// each built on the Windows Forms control of the same kind.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace StedySoft.SenseSDK
{
    /// <summary>The title bar at the top of a Sense form.</summary>
    public class SenseHeaderControl : Control
    {
        public SenseHeaderControl()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = Color.FromArgb(40, 40, 40);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle box = new Rectangle(6, 0, ClientSize.Width - 12, ClientSize.Height);
            Painter.DrawText(e.Graphics, Text, Font, Color.White, box, StringAlignment.Near);
        }
    }

    public enum SenseMessageBoxButtons
    {
        Ok,
        YesNo
    }

    public static class SenseMessageBox
    {
        public static DialogResult Show(string text, string caption, SenseMessageBoxButtons buttons)
        {
            return MessageBox.Show(text, caption, buttons == SenseMessageBoxButtons.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
        }
    }

    /// <summary>A dialog asking for a whole number.</summary>
    public static class SenseNumericBox
    {
        public static DialogResult Show(string text, ref int value)
        {
            using (Form dialog = new Form())
            using (NumericUpDown number = new NumericUpDown())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                dialog.Text = text;
                dialog.ClientSize = new Size(220, 80);
                number.SetBounds(10, 10, 200, 24);
                number.Minimum = int.MinValue;
                number.Maximum = int.MaxValue;
                number.Value = value;
                ok.SetBounds(10, 45, 95, 26);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                cancel.SetBounds(115, 45, 95, 26);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                dialog.Controls.AddRange(new Control[] { number, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    value = (int)number.Value;
                }
                return result;
            }
        }
    }

    /// <summary>Opens the input panel while a text box in the given control has the focus.</summary>
    public static class SIP
    {
        public static void Enable(IntPtr handle)
        {
            Control control = Control.FromHandle(handle);
            if (control != null)
            {
                Watch(control);
            }
        }

        private static void Watch(Control control)
        {
            if (control is TextBoxBase)
            {
                control.GotFocus += delegate { InputPanel.Show(true); };
                control.LostFocus += delegate { InputPanel.Show(false); };
            }
            control.ControlAdded += delegate(object sender, ControlEventArgs e) { Watch(e.Control); };
            foreach (Control child in control.Controls)
            {
                Watch(child);
            }
        }
    }

    public class SenseButtonControl : Button
    {
    }

    public class SenseCheckboxControl : CheckBox
    {
        public ItemStatus Status
        {
            get { return Checked ? ItemStatus.Checked : ItemStatus.Normal; }
            set { Checked = value == ItemStatus.Checked; }
        }
    }

    /// <summary>An on/off switch: a check box drawn as a toggle button.</summary>
    public class SenseOnOffControl : CheckBox
    {
        public SenseOnOffControl()
        {
            Appearance = Appearance.Button;
            TextAlign = ContentAlignment.MiddleCenter;
            Text = "OFF";
        }

        public ItemStatus Status
        {
            get { return Checked ? ItemStatus.On : ItemStatus.Off; }
            set { Checked = value == ItemStatus.On; }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            Text = Checked ? "ON" : "OFF";
            base.OnCheckedChanged(e);
        }
    }

    /// <summary>A radio button that clears the others of its GroupName on the same parent.</summary>
    public class SenseRadioControl : RadioButton
    {
        public SenseRadioControl()
        {
            AutoCheck = false;
        }

        public string GroupName { get; set; }

        public ItemStatus Status
        {
            get { return Checked ? ItemStatus.Checked : ItemStatus.Normal; }
            set { Checked = value == ItemStatus.Checked; }
        }

        protected override void OnClick(EventArgs e)
        {
            if (Parent != null)
            {
                foreach (Control sibling in Parent.Controls)
                {
                    SenseRadioControl radio = sibling as SenseRadioControl;
                    if (radio != null && radio != this && radio.GroupName == GroupName)
                    {
                        radio.Checked = false;
                    }
                }
            }
            Checked = true;
            base.OnClick(e);
        }
    }

    public class SenseLabelControl : Label
    {
        public new HorizontalAlignment TextAlign
        {
            get
            {
                return base.TextAlign == ContentAlignment.MiddleCenter ? HorizontalAlignment.Center
                    : base.TextAlign == ContentAlignment.MiddleRight ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
            set
            {
                base.TextAlign = value == HorizontalAlignment.Center ? ContentAlignment.MiddleCenter
                    : value == HorizontalAlignment.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
        }
    }

    public class SenseTrackbarControl : TrackBar
    {
        public SenseTrackbarControl()
        {
            Maximum = 100;
            TickStyle = TickStyle.None;
        }
    }

    public class SenseComboControl : ComboBox
    {
        public SenseComboControl()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>How many items the open list shows at once.</summary>
        public int MaxDropdowns
        {
            get { return MaxDropDownItems; }
            set { MaxDropDownItems = value; }
        }

        /// <summary>An entry shown by its text and carrying a value.</summary>
        public class Item
        {
            public Item(string text, object value)
            {
                Text = text;
                Value = value;
            }

            public string Text { get; private set; }
            public object Value { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }
    }

    public class SenseTextboxControl : TextBox
    {
    }

    /// <summary>A whole-number up/down box.</summary>
    public class SenseNumericControl : NumericUpDown
    {
        public new int Maximum
        {
            get { return (int)base.Maximum; }
            set { base.Maximum = value; }
        }

        public new int Minimum
        {
            get { return (int)base.Minimum; }
            set { base.Minimum = value; }
        }

        public new int Value
        {
            get { return (int)base.Value; }
            set { base.Value = value; }
        }
    }
}
