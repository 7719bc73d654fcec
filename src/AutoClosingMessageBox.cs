using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Shows a standard message box and closes it from a timer thread after the timeout. The box is
/// found by its title, so another top-level window with the same caption may be closed instead.
/// </summary>
public class AutoClosingMessageBox
{
  const UInt32 WM_CLOSE = 0x0010;
  System.Threading.Timer _timeoutTimer;
  string _caption;

  [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
  static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

  [DllImport("user32.dll", CharSet = CharSet.Auto)]
  static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

  AutoClosingMessageBox(string text, string caption, int timeout)
  {
    _caption = caption;
    _timeoutTimer = new System.Threading.Timer(OnTimerElapsed,
        null, timeout, System.Threading.Timeout.Infinite);

    // Blocks until the box is closed by the user or by the timer; the timer callback runs on a
    // thread-pool thread meanwhile.
    MessageBox.Show(text, caption);

    // Closed by the user before the timeout: the timer must not close a later window of this caption.
    _timeoutTimer.Dispose();
  }

  /// <summary>
  /// Show text in a MessageBox that will automatically close after a specified timeout.
  /// </summary>
  /// <param name="text">The message to display in the message box.</param>
  /// <param name="caption">The text to display in the title bar of the message box.</param>
  /// <param name="timeout">The timeout in milliseconds.</param>
  public static void Show(string text, string caption, int timeout)
  {
    new AutoClosingMessageBox(text, caption, timeout);
  }

  void OnTimerElapsed(object state)
  {
    // Finds any top-level window whose title equals the caption; a null or empty caption gives no
    // reliable match.
    IntPtr mbWnd = FindWindow(null, _caption);

    if (mbWnd != IntPtr.Zero)
      SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

    // One-shot timer: its period is Infinite, so it fires once and is then disposed. If the user
    // closes the box first, the constructor disposes it before it fires.
    _timeoutTimer.Dispose();
  }
}
