/*
 * Shows an exception in a window. A top label holds Message, or the exception's message when
 * Message is null. Below it is the full exception text in a scrollable read-only box, then a mail
 * link to EmailTo and an OK button. All properties must be set before the form is shown, because
 * OnLoad builds the controls once.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Allabex.MsgBox
{
    /// <summary>
    /// Окно сообщения об исключении: текст, подробности исключения и ссылка для письма разработчикам.
    /// </summary>
    public class KSExMessageBoxForm : Form
    {
        /// <summary>
        /// Текст сообщения (если не задан - сообщение исключения).
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Исключение.
        /// </summary>
        public Exception Except { get; set; }

        /// <summary>
        /// Адрес электронной почты для сообщения об ошибке.
        /// </summary>
        public string EmailTo { get; set; }

        /// <summary>
        /// The window starts at 600 by 400, centred on screen. The border style is left at its
        /// default, so the user can still resize it.
        /// </summary>
        public KSExMessageBoxForm()
        {
            Text = "Ошибка";
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            Size = new Size(600, 400);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Except is read here without a check, so it must be set before the form loads.
            Label label = new Label { Text = Message ?? Except.Message, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(10) };
            TextBox details = new TextBox { Text = Except.ToString(), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            LinkLabel link = new LinkLabel { Text = "Сообщить об ошибке: " + EmailTo, Dock = DockStyle.Bottom };
            // A LinkLabel creates one link over its whole text, so clicking anywhere on it starts
            // the mailto: URI through the shell.
            link.Links[0].LinkData = "mailto:" + EmailTo;
            link.LinkClicked += (sender, args) => Process.Start((string)args.Link.LinkData);
            Button ok = new Button { Text = "ОК", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            // Docking places the last added control first. The fill-docked details box is added
            // first so it takes the space left over, and OK ends up at the very bottom with the
            // link above it.
            Controls.Add(details);
            Controls.Add(label);
            Controls.Add(link);
            Controls.Add(ok);
            // Focus starts on OK. With AcceptButton set, Enter closes the window with
            // DialogResult.OK.
            ActiveControl = ok;
            base.OnLoad(e);
        }
    }
}
