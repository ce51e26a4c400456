/*
 * Builds a message dialog. OnLoad puts an optional system icon and a wrapped text label into a
 * two-column table, then adds one button per DialogResult of the chosen button set. Each button's
 * DialogResult closes a modal ShowDialog with that value. message, msgIcon and buttons must be set
 * before the form is shown, since the controls are built only once at load, and the dialog sizes
 * itself to fit them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Allabex.MsgBox
{
    /// <summary>
    /// Окно сообщения: текст, заголовок, значок и кнопки; ShowDialog возвращает нажатую кнопку.
    /// </summary>
    public class KSMessageBoxForm : Form
    {
        /// <summary>
        /// Текст сообщения.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// Значок сообщения.
        /// </summary>
        public MessageBoxIcon msgIcon { get; set; }

        /// <summary>
        /// Набор кнопок.
        /// </summary>
        public MessageBoxButtons buttons { get; set; }

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        public string Caption
        {
            // Caption is the form's title text, so it takes effect whether it is set before or
            // after load.
            get { return Text; }
            set { Text = value; }
        }

        public KSMessageBoxForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            // GrowAndShrink lets the fixed dialog fit tightly around the layout table in both
            // directions.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Column 0 holds the icon and column 1 holds the text and the buttons, so the buttons
            // line up under the text rather than under the icon.
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            Icon icon = GetIcon(msgIcon);
            // For MessageBoxIcon.None no picture is added, and column 0 stays empty.
            if (icon != null)
                layout.Controls.Add(new PictureBox { Image = icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize }, 0, 0);
            // A maximum width of 500 with height 0 makes long text wrap at 500 pixels while the
            // height grows freely.
            layout.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(500, 0) }, 1, 0);

            // Anchoring right aligns the buttons to the right of the cell, and WrapContents false
            // keeps them on one row.
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Anchor = AnchorStyles.Right };
            foreach (DialogResult result in GetResults(buttons))
            {
                Button button = new Button { Text = GetText(result), DialogResult = result };
                panel.Controls.Add(button);
                // The first button of the set becomes the Enter default, for example Yes for
                // YesNoCancel and Abort for AbortRetryIgnore.
                if (AcceptButton == null)
                    AcceptButton = button;
                // Only a Cancel button is bound to Esc. Sets without one, such as YesNo or
                // AbortRetryIgnore, leave CancelButton unset.
                if (result == DialogResult.Cancel)
                    CancelButton = button;
            }
            layout.Controls.Add(panel, 1, 1);
            Controls.Add(layout);
            base.OnLoad(e);
        }

        private static Icon GetIcon(MessageBoxIcon icon)
        {
            // Hand and Stop share Error's value, Exclamation shares Warning's, and Asterisk shares
            // Information's, so they get the same icons.
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                default: return null;
            }
        }

        /// <summary>
        /// Buttons appear in the order of the set's name. MessageBoxButtons.OK and any value not
        /// listed fall back to a single OK button.
        /// </summary>
        private static IEnumerable<DialogResult> GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                default: return new[] { DialogResult.OK };
            }
        }

        /// <summary>
        /// Captions are in Russian. Every result not listed, including OK, gets the OK caption.
        /// </summary>
        private static string GetText(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.Cancel: return "Отмена";
                case DialogResult.Abort: return "Прервать";
                case DialogResult.Retry: return "Повторить";
                case DialogResult.Ignore: return "Пропустить";
                case DialogResult.Yes: return "Да";
                case DialogResult.No: return "Нет";
                default: return "ОК";
            }
        }
    }
}
