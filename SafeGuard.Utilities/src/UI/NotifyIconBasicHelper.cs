using System;
using System.Drawing;
using System.Windows.Forms;

namespace SafeGuard.Utilities.UI
{
    /// <summary>
    /// Gives a form a tray icon: double-clicking it, or its "Show" menu item, shows the form.
    /// The helper subscribes the form's Shown and FormClosing events in its constructor, before
    /// the form's own handlers, so they see what it did (the hidden form, e.Cancel).
    /// </summary>
    public class NotifyIconBasicHelper
    {
        #region Private fields
        private Form _form;
        private NotifyIcon _notify_icon = new NotifyIcon();
        #endregion

        public NotifyIconBasicHelper(Form form)
        {
            _form = form;
            _notify_icon.Icon = (form.Icon != null) ? form.Icon : SystemIcons.Application;
            _notify_icon.Text = (form.Text.Length > 63) ? form.Text.Substring(0, 63) : form.Text;
            _notify_icon.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Show", _notify_icon_Show) });
            _notify_icon.DoubleClick += new EventHandler(_notify_icon_Show);
            _notify_icon.Visible = true;

            _form.Shown += new EventHandler(_form_Shown);
            _form.FormClosing += new FormClosingEventHandler(_form_FormClosing);
            _form.FormClosed += new FormClosedEventHandler(_form_FormClosed);
        }

        #region Public properties
        /// <summary>
        /// Hides the form as soon as it is first shown; the tray icon brings it back.
        /// </summary>
        public bool HideFormOnLoad { get; set; }

        /// <summary>
        /// When true a user's close asks "are you sure" and is cancelled on No; when false the
        /// form closes without asking.
        /// </summary>
        public bool OnClosingMessage { get; set; }
        #endregion

        #region Event handlers
        private void _form_Shown(object sender, EventArgs e)
        {
            if (this.HideFormOnLoad)
            {
                _form.Hide();
            }
        }

        private void _notify_icon_Show(object sender, EventArgs e)
        {
            _form.Show();
            if (_form.WindowState == FormWindowState.Minimized)
            {
                _form.WindowState = FormWindowState.Normal;
            }
            _form.Activate();
        }

        private void _form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.OnClosingMessage && e.CloseReason == CloseReason.UserClosing)
            {
                if (MessageBox.Show("Are you sure you want to close " + _form.Text + "?", _form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        private void _form_FormClosed(object sender, FormClosedEventArgs e)
        {
            _notify_icon.Visible = false;
            _notify_icon.Dispose();
        }
        #endregion
    }
}
