/*
 * One reusable form serves two uses: a modal yes/no question, or a modeless OK notification. The
 * isQuestion flag fixes which buttons exist, and ReadTexts later tells the two cases apart by
 * whether OkButton is null. Ask and Notify both reload the texts first, so the current language
 * shows. Closing a notification only hides it, so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TestdocViewer.Contracts;

namespace TestdocViewer.Views
{
    /// <summary>
    /// A question (yes/no, modal) or a notification (OK, not blocking) whose text is read from the
    /// language file each time it is shown.
    /// </summary>
    public class MessageView : Form, IMessageView
    {
        #region Construction

        public MessageView(ILanguageReader languageReader, string messageId, bool isQuestion)
        {
            if (languageReader == null) throw new ArgumentNullException("languageReader");
            if (messageId == null) throw new ArgumentNullException("messageId");

            LanguageReader = languageReader;
            MessageId = messageId;

            // The label fills the space that the bottom button bar leaves free.
            Message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            if (isQuestion)
            {
                // Setting DialogResult makes a click close the modal dialog and become the value
                // that ShowDialog returns. With right-to-left flow, No, added first, sits at the
                // right and Yes to its left.
                NoButton = new Button { DialogResult = DialogResult.No };
                YesButton = new Button { DialogResult = DialogResult.Yes };
                buttons.Controls.Add(NoButton);
                buttons.Controls.Add(YesButton);
            }
            else
            {
                OkButton = new Button();
                // Hide rather than Close keeps the notification usable for the next Notify.
                OkButton.Click += (sender, e) => Hide();
                buttons.Controls.Add(OkButton);
            }

            // The message is added before the button bar; WinForms docks controls from the end of
            // the collection backward, so the bar takes its 40 pixels first.
            Controls.Add(Message);
            Controls.Add(buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Size = new Size(420, 170);
        }

        #endregion

        #region Properties

        private ILanguageReader LanguageReader { get; set; }
        private string MessageId { get; set; }
        private Label Message { get; set; }
        private Button YesButton { get; set; }
        private Button NoButton { get; set; }
        private Button OkButton { get; set; }

        public string Header
        {
            // The header becomes the window caption.
            set { Text = value; }
        }

        public Form ViewParentHandle { private get; set; }

        #endregion

        #region IMessageView Members

        public bool Ask()
        {
            ReadTexts();
            // Closing with the title-bar button gives DialogResult.Cancel, so Ask returns false.
            return ShowDialog(ViewParentHandle) == DialogResult.Yes;
        }

        public void Notify()
        {
            ReadTexts();
            // When the notification is already showing, only its text is updated in place.
            if (!Visible)
            {
                Show(ViewParentHandle);
            }
        }

        #endregion

        /// <summary>
        /// A notification closed by the user is only hidden, so it can be shown again.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only modeless notifications are kept open here; for the modal question, ShowDialog
            // hides the form itself on close.
            if (!Modal && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void ReadTexts()
        {
            // ReadLabels looks the id up in a dictionary and throws KeyNotFoundException when the
            // current language file lacks it.
            Message.Text = LanguageReader.ReadLabels(MessageId).Label;
            if (OkButton != null)
            {
                OkButton.Text = LanguageReader.ReadLabels("IDOK").Label;
            }
            else
            {
                YesButton.Text = LanguageReader.ReadLabels("IDYES").Label;
                NoButton.Text = LanguageReader.ReadLabels("IDNO").Label;
            }
        }
    }
}
