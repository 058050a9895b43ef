/*
 * Windows Forms base classes for views. FormViewBase is a modal dialog that carries out every view
 * operation itself. UserControlViewBase forwards each operation to a host window implementing
 * IUserControlView, which FormViewBase does. Closing the form cancels a token carried by every
 * Await handle, so work started under Await can notice that the window is gone. Busy and disabled
 * states are handed out as IDisposable handles that undo the change on Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SimplePacking.View.Base.ErrorHandling;

namespace SimplePacking.View.Base
{
    /// <summary>
    /// A dialog window: ShowAsync shows it modally and completes when it closes.
    /// </summary>
    public class FormViewBase : Form, IViewAsync, IUserControlView
    {
        /// <summary>
        /// Cancelled once, when the form closes, and shared by every Await handle, so a handle
        /// created after closing carries an already-cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();

        public FormViewBase()
        {
            FormClosed += (s, e) => _closed.Cancel();
        }

        public virtual Task ShowAsync()
        {
            // ShowDialog blocks until the form closes, so the task is already complete when it is
            // returned.
            ShowDialog();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the window even while DisableView holds it: Mono ignores Close on a disabled form.
        /// </summary>
        public new void Close()
        {
            // Close is declared with new, so only calls through this type or IViewAsync reach this
            // version. A call through a Form or Control reference goes straight to base.Close and
            // skips re-enabling.
            Enabled = true;
            base.Close();
        }

        /// <summary>
        /// The wait cursor goes on when the handle is created and off when it is disposed.
        /// </summary>
        public IAwait Await() => new Awaiter(this, _closed.Token);

        public IDisposable DisableView()
        {
            // Calls are not counted: disposing any one handle sets Enabled back to true, even
            // while another handle is still open.
            Enabled = false;
            return new Restore(() => Enabled = true);
        }

        /// <summary>
        /// Error and Warning get their own icons; any other type shows the information icon.
        /// </summary>
        public void ShowMessage(MessageInfo messageInfo)
            => MessageBox.Show(this, messageInfo.Message, messageInfo.Title, MessageBoxButtons.OK,
                messageInfo.MessageType == MessageType.Error ? MessageBoxIcon.Error
                : messageInfo.MessageType == MessageType.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

        /// <summary>
        /// Only Warning maps to the warning icon; every other severity shows the error icon.
        /// </summary>
        public void ShowError(ErrorInfo errorInfo)
            => MessageBox.Show(this, errorInfo.Message, errorInfo.Title, MessageBoxButtons.OK,
                errorInfo.Severity == ErrorSeverity.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Error);

        public bool AskConfirmation(string message, string title)
            => MessageBox.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        private sealed class Awaiter : IAwait
        {
            private readonly Control _control;

            public Awaiter(Control control, CancellationToken cancellationToken)
            {
                _control = control;
                CancellationToken = cancellationToken;
                _control.UseWaitCursor = true;
            }

            public CancellationToken CancellationToken { get; }

            public void Dispose() => _control.UseWaitCursor = false;
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action _restore;

            public Restore(Action restore) => _restore = restore;

            public void Dispose() => _restore();
        }
    }

    /// <summary>
    /// The window that hosts a user-control view and answers for it.
    /// </summary>
    public interface IUserControlView : IViewAsync
    {
        bool AskConfirmation(string message, string title);
    }

    /// <summary>
    /// A view made of a user control; what it can't do itself goes to its host window.
    /// </summary>
    public class UserControlViewBase : UserControl, IViewAsync
    {
        private readonly IUserControlView _host;

        public UserControlViewBase()
        {
        }

        public UserControlViewBase(IUserControlView host)
        {
            _host = host;
        }

        /// <summary>
        /// Every member forwards to the host window, so showing, closing, busy state and messages
        /// all act on that window rather than on this control.
        /// </summary>
        public virtual Task ShowAsync() => _host.ShowAsync();
        public void Close() => _host.Close();
        public IAwait Await() => _host.Await();
        public IDisposable DisableView() => _host.DisableView();
        public void ShowMessage(MessageInfo messageInfo) => _host.ShowMessage(messageInfo);
        public void ShowError(ErrorInfo errorInfo) => _host.ShowError(errorInfo);
    }
}
