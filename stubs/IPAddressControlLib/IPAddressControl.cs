// Stand-in for the third-party IPAddressControlLib.IPAddressControl, a dotted IPv4 address input
// that no package registry serves. It offers only what Dialogs/AssignIPDialog.cs uses: four
// octet fields shown as one box, Text as a dotted address, AutoHeight, ReadOnly, BorderStyle,
// BackColor, MinimumSize, the layout values of the dialog's resources, Clear and SetFieldFocus.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : UserControl
    {
        private const int FieldCount = 4;
        private readonly TextBox[] fields = new TextBox[FieldCount];
        private bool autoHeight = true;
        private bool readOnly;

        public IPAddressControl()
        {
            for (int i = 0; i < FieldCount; i++)
            {
                TextBox field = new TextBox();
                field.BorderStyle = BorderStyle.None;
                field.MaxLength = 3;
                field.TextAlign = HorizontalAlignment.Center;
                field.Tag = i;
                field.KeyPress += OnFieldKeyPress;
                field.TextChanged += OnFieldTextChanged;
                fields[i] = field;
                Controls.Add(field);
            }
            BackColor = SystemColors.Window;
            LayoutFields();
        }

        /// <summary>
        /// The address as "a.b.c.d"; empty when no field holds a value.
        /// </summary>
        public override string Text
        {
            get
            {
                bool empty = true;
                string[] parts = new string[FieldCount];
                for (int i = 0; i < FieldCount; i++)
                {
                    parts[i] = fields[i].Text;
                    empty &= parts[i].Length == 0;
                }
                return empty ? string.Empty : string.Join(".", parts);
            }
            set
            {
                string[] parts = (value ?? string.Empty).Split('.');
                for (int i = 0; i < FieldCount; i++)
                {
                    fields[i].Text = i < parts.Length ? parts[i].Trim() : string.Empty;
                }
            }
        }

        /// <summary>
        /// When true, the control's height follows its font.
        /// </summary>
        public bool AutoHeight
        {
            get { return autoHeight; }
            set
            {
                autoHeight = value;
                LayoutFields();
            }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                foreach (TextBox field in fields)
                {
                    field.ReadOnly = value;
                }
            }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                if (fields[FieldCount - 1] != null)
                {
                    foreach (TextBox field in fields)
                    {
                        field.BackColor = value;
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (TextBox field in fields)
            {
                field.Text = string.Empty;
            }
        }

        /// <summary>
        /// Puts the caret in the given octet field (0 to 3) and selects its text.
        /// </summary>
        public void SetFieldFocus(int field)
        {
            if (field < 0 || field >= FieldCount)
            {
                return;
            }
            fields[field].Focus();
            fields[field].SelectAll();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutFields();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int dotWidth = ClientSize.Width / FieldCount;
            using (Brush brush = new SolidBrush(ForeColor))
            {
                for (int i = 1; i < FieldCount; i++)
                {
                    e.Graphics.DrawString(".", Font, brush, i * dotWidth - 4, 1);
                }
            }
        }

        private void LayoutFields()
        {
            if (fields[FieldCount - 1] == null)
            {
                return;
            }
            if (autoHeight)
            {
                int height = fields[0].PreferredHeight + 4;
                if (Height != height)
                {
                    Height = height;
                }
            }
            int width = ClientSize.Width / FieldCount;
            for (int i = 0; i < FieldCount; i++)
            {
                fields[i].SetBounds(i * width + 2, 2, width - 6, Math.Max(ClientSize.Height - 4, 1));
            }
        }

        /// <summary>
        /// Digits only; a dot or a full field moves on to the next octet.
        /// </summary>
        private void OnFieldKeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox field = (TextBox)sender;
            int index = (int)field.Tag;
            if (e.KeyChar == '.')
            {
                e.Handled = true;
                SetFieldFocus(index + 1);
            }
            else if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void OnFieldTextChanged(object sender, EventArgs e)
        {
            TextBox field = (TextBox)sender;
            int value;
            if (int.TryParse(field.Text, out value) && value > 255)
            {
                field.Text = "255";
            }
            else if (field.Focused && field.Text.Length == 3)
            {
                SetFieldFocus((int)field.Tag + 1);
            }
            OnTextChanged(EventArgs.Empty);
        }
    }
}
