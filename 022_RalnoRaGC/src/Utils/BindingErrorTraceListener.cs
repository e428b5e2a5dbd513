/*
 * Sends WPF data-binding trace output to Log.Write, one call per complete message. SetTrace
 * attaches a single static listener to PresentationTraceSources.DataBindingSource, and CloseTrace
 * flushes and detaches it. Write calls only buffer text, and WriteLine sends it on.
 */
using System.Diagnostics;
using System.Windows;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
  public class BindingErrorTraceListener : System.Diagnostics.DefaultTraceListener
  {
    private static BindingErrorTraceListener _Listener;

    public static void SetTrace()
    {
      SetTrace(SourceLevels.Error, TraceOptions.None);
    }
    public static void SetTrace(SourceLevels level, TraceOptions options)
    {
      // Later SetTrace calls only change the options and the level, so the listener is never added
      // twice.
      if (_Listener == null)
      {
        _Listener = new BindingErrorTraceListener();
        PresentationTraceSources.DataBindingSource.Listeners.Add(_Listener);
      }
      _Listener.TraceOutputOptions = options;
      PresentationTraceSources.DataBindingSource.Switch.Level = level;
    }
    public static void CloseTrace()
    {
      if (_Listener == null)
        return;

      _Listener.Flush();
      _Listener.Close();
      PresentationTraceSources.DataBindingSource.Listeners.Remove(_Listener);
      _Listener = null;
    }

    private System.Text.StringBuilder _Message = new System.Text.StringBuilder();
    private BindingErrorTraceListener() {}
    public override void Write(string message)
    {
      _Message.Append(message);
    }
    public override void WriteLine(string message)
    {
      _Message.Append(message);
      var msg = _Message.ToString();
      // Clearing the buffer stops the next message from starting with this one's text.
      _Message.Length = 0;
      Log.Write(msg);
    }
  }
}
