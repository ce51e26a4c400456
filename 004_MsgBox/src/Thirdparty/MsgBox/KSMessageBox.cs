/*
 * Static front end that replaces MessageBox-style calls with custom dialog forms. Every overload
 * creates a new form, fills in its settings, shows it modally and returns the DialogResult, so no
 * form outlives the call. Plain messages use KSMessageBoxForm, and each of these captions starts
 * with Application.ProductName. Overloads that take an Exception use KSExMessageBoxForm and pass
 * along the shared EmailAdress value. Whether the dialog gets a taskbar entry depends on whether
 * an owner window is given.
 */
using System;
using System.Windows.Forms;

namespace Allabex.MsgBox
{
    public static class KSMessageBox
    {

        /// <summary>
        /// Shared by every exception overload and set through EmailAdress, starting empty; a value
        /// assigned there applies to all later exception dialogs, because it is read at call time.
        /// </summary>
        private static string emailAdress = "";

        public static string EmailAdress
        {
            get { return emailAdress; }
            set { emailAdress = value; }
        }

        /// <summary>
        /// Each plain overload builds a fresh KSMessageBoxForm, sets message, caption, icon and
        /// buttons, and blocks in ShowDialog until the form closes, returning the result the form
        /// reports. Overloads without an owner clear Owner and force a taskbar entry; an omitted
        /// icon defaults to None and omitted buttons to OK.
        /// </summary>
        public static DialogResult Show(string message)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            // Without a caption, the title is the product name followed by one space.
            form.Caption = Application.ProductName + " ";
            form.msgIcon = MessageBoxIcon.None;
            form.buttons = MessageBoxButtons.OK;
            return form.ShowDialog();
        }

        /// <summary>
        /// Exception overloads use KSExMessageBoxForm and pass the shared email address; this one
        /// sets no message and leaves ShowInTaskbar at the form's own setting.
        /// </summary>
        public static DialogResult Show(Exception ex, IWin32Window owner)
        {
            KSExMessageBoxForm form = new KSExMessageBoxForm();
            form.Except = ex;
            form.EmailTo = emailAdress;
            return form.ShowDialog(owner);
        }
        /// <summary>
        /// Like the overload above, but it also passes a message and applies the owner-based
        /// taskbar rule.
        /// </summary>
        public static DialogResult Show(string message, Exception ex, IWin32Window owner)
        {
            KSExMessageBoxForm form = new KSExMessageBoxForm();
            // The dialog gets a taskbar entry only when no owner window is given.
            form.ShowInTaskbar = owner == null;
            form.Message = message;
            form.Except = ex;
            form.EmailTo = emailAdress;
            return form.ShowDialog(owner);

        }
        public static DialogResult Show(string message, string caption)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            // Here product name and caption are joined by a single space, so "Editor" and "Save"
            // give "Editor Save", while the other caption overloads insert ": " and give "Editor:
            // Save".
            form.Caption = Application.ProductName + " " + caption;
            form.msgIcon = MessageBoxIcon.None;
            form.buttons = MessageBoxButtons.OK;
            return form.ShowDialog();
        }
        public static DialogResult Show(string message, MessageBoxIcon icon)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            form.Caption = Application.ProductName + " ";
            form.msgIcon = icon;
            form.buttons = MessageBoxButtons.OK;
            return form.ShowDialog();
        }
        public static DialogResult Show(string message, string caption, MessageBoxIcon icon)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            // Colon-joined title, as in every caption overload except Show(string, string).
            form.Caption = Application.ProductName + ": " + caption;
            form.msgIcon = icon;
            form.buttons = MessageBoxButtons.OK;
            return form.ShowDialog();
        }
        /// <summary>
        /// Caller-chosen buttons with no icon; the returned DialogResult tells which button closed
        /// the dialog, for example Yes or No for YesNo.
        /// </summary>
        public static DialogResult Show(string message, MessageBoxButtons buttons)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            form.Caption = Application.ProductName + " ";
            form.msgIcon = MessageBoxIcon.None;
            form.buttons = buttons;
            return form.ShowDialog();
        }
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            form.Caption = Application.ProductName + ": " + caption;
            form.msgIcon = MessageBoxIcon.None;
            form.buttons = buttons;
            return form.ShowDialog();
        }
        public static DialogResult Show(string message, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.message = message;
            form.Caption = Application.ProductName + " ";
            form.msgIcon = icon;
            form.buttons = buttons;
            return form.ShowDialog();
        }
        /// <summary>
        /// Here buttons come before icon, while the caption-less three-argument overload takes icon
        /// before buttons; the two enums are distinct types, so a swapped order fails to compile
        /// rather than mixing them up.
        /// </summary>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            KSMessageBoxForm form = new KSMessageBoxForm();
            form.Owner = null;
            form.ShowInTaskbar = true;
            form.msgIcon = icon;
            form.buttons = buttons;
            form.message = message;
            form.Caption = Application.ProductName + ": " + caption;
            return form.ShowDialog();
        }
        /// <summary>
        /// Owner overloads mirror the ones above but pass the owner to ShowDialog, making the
        /// dialog modal to that window; when owner is null, the taskbar entry is turned on.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string message)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + " ";
            f.msgIcon = MessageBoxIcon.None;
            f.buttons = MessageBoxButtons.OK;
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string message, string caption)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + ": " + caption;
            f.msgIcon = MessageBoxIcon.None;
            f.buttons = MessageBoxButtons.OK;

            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string message, MessageBoxIcon icon)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + " ";
            f.msgIcon = icon;
            f.buttons = MessageBoxButtons.OK;

            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxIcon icon)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + ": " + caption;
            f.msgIcon = icon;
            f.buttons = MessageBoxButtons.OK;

            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string message, MessageBoxButtons buttons)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + " ";
            f.msgIcon = MessageBoxIcon.None;
            f.buttons = buttons;
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + ": " + caption;
            f.msgIcon = MessageBoxIcon.None;
            f.buttons = buttons;
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string message, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.message = message;
            f.Caption = Application.ProductName + " ";
            f.msgIcon = icon;
            f.buttons = buttons;
            return f.ShowDialog(owner);
        }
        /// <summary>
        /// Same as the owner-less full overload, differing only in passing the owner and in the
        /// taskbar rule.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            KSMessageBoxForm f = new KSMessageBoxForm();
            f.ShowInTaskbar = owner == null;
            f.msgIcon = icon;
            f.buttons = buttons;
            f.message = message;
            f.Caption = Application.ProductName + ": " + caption;
            return f.ShowDialog(owner);
        }
    }

}
