/*
 * Reads text from a serial port and keeps it in a buffer. It raises LinesReceived with each
 * complete line found between break characters, and holds any trailing partial line for the next
 * read. Open creates the port once, at 9600 baud and 8 data bits, and hooks its data and error
 * events. Close and Dispose tear the port down, and Reopen runs all three in turn. Port errors are
 * reported through ErrorOccurred and then trigger Reopen, and every event is raised in a
 * thread-pool task, so handlers run off the port's thread.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.ProductionClient
{
  public class SerialInputBuffer : IDisposable
  {
    public static readonly char[] DefaultLineBreakers = new[] { '\n', '\r' };

    public delegate void InputBufferEventHandler(object sender, InputBufferEventArgs e);
    public class InputBufferEventArgs : EventArgs
    {
      public string[] Lines { get; private set; }
      public InputBufferEventArgs(string[] lines)
      {
        Lines = lines;
      }
    }

    public delegate void InputErrorEventHandler(object sender, InputErrorEventArgs e);
    public class InputErrorEventArgs : EventArgs
    {
      public Type ExceptionType { get; private set; }
      public string ErrorMessage { get; private set; }
      public SerialError? SerialError { get; private set; }
      public InputErrorEventArgs(Exception ex)
      {
        ExceptionType = ex.GetType();
        ErrorMessage = ex.Message;
      }
      public InputErrorEventArgs(SerialError serialError)
      {
        SerialError = serialError;
      }
    }

    private SerialPort serialPort;
    private readonly object bufferLock = new object();
    private readonly StringBuilder Buffer = new StringBuilder();
    private readonly char[] LineBreakers;
    private bool _IsOpen;

    public event InputBufferEventHandler LinesReceived;
    public event InputErrorEventHandler ErrorOccurred;
    public event EventHandler StatusChanged;

    public SerialInputBuffer(string portName, char[] lineBreakers = null)
    {
      PortName = portName;
      // A null argument falls back to newline and carriage return. A CRLF pair then ends one line,
      // and the empty span between the two characters yields nothing.
      LineBreakers = lineBreakers ?? DefaultLineBreakers;
    }

    public string PortName { get; private set; }

    public bool IsOpen
    {
      get => _IsOpen;

      set
      {
        // StatusChanged fires only on a real transition, so repeated Close calls raise it at most
        // once.
        if (_IsOpen != value)
        {
          _IsOpen = value;
          Task.Run(() => StatusChanged?.Invoke(this, EventArgs.Empty));
        }
      }
    }

    public void Dispose()
    {
      if (serialPort != null)
      {
        // BaseStream throws for a port that is closed or never opened.
        if (serialPort.IsOpen)
          serialPort.BaseStream.Dispose();
        serialPort.Dispose();
        serialPort = null;
      }
    }

    public void Open()
    {
      if (serialPort == null)
      {
        serialPort = new SerialPort()
        {
          PortName = PortName,
          BaudRate = 9600,
          DataBits = 8
        };

        serialPort.DataReceived += SerialPort_DataReceived;
        serialPort.ErrorReceived += SerialPort_ErrorReceived;
      }

      if (!serialPort.IsOpen)
      {
        serialPort.Open();
      }

      // Copies the port's actual state. If serialPort.Open throws, this line is never reached and
      // IsOpen keeps its old value.
      IsOpen = serialPort.IsOpen;
    }

    public void Reopen()
    {
      try
      {
        Close();
        // Dispose sets the port to null, so the following Open builds a new SerialPort and hooks
        // its events again.
        Dispose();
        Open();
      }
      catch { }
    }

    public void Close()
    {
      if (serialPort != null)
      {
        if (serialPort.IsOpen)
          serialPort.BaseStream.Close();
        serialPort.Close();
      }

      IsOpen = false;
    }

    private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      try
      {
        // Data that arrives after Close is ignored.
        if (!IsOpen)
        {
          return;
        }

        // Holding the lock makes the read, the append and the line split one step when data events
        // overlap.
        lock (bufferLock)
        {
          var data = serialPort.ReadExisting();
          if (data != null)
          {
            Buffer.Append(data);
            OnDataReceived();
          }
        }
      }
      catch (Exception ex)
      {
        Task.Run(() => ErrorOccurred?.Invoke(this, new InputErrorEventArgs(ex)));
      }
    }

    private void OnDataReceived()
    {
      var lines = new List<string>();
      var start = 0;

      // For a buffer of "AB\r\nC": at i=2 "AB" is emitted and start becomes 3. At i=3, i equals
      // start, so nothing is emitted and start becomes 4. "C" stays in the buffer as an unfinished
      // line.
      for (int i = 0; i < Buffer.Length; i++)
      {
        if (LineBreakers.Contains(Buffer[i]))
        {
          if (i > start)
          {
            var chars = new char[i - start];
            Buffer.CopyTo(start, chars, 0, chars.Length);
            lines.Add(new string(chars));
          }

          start = i + 1;
        }
      }

      if (start > 0)
      {
        // Only consumed characters are removed. If no break was found, start stays 0 and the whole
        // buffer is kept.
        Buffer.Remove(0, start);
      }

      if (lines.Any())
      {
        var thread = new Thread(() =>
        {
          Task.Run(() => LinesReceived?.Invoke(this, new InputBufferEventArgs(lines.ToArray())));
        });
        thread.Start();
      }
    }

    private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
      Task.Run(() => ErrorOccurred?.Invoke(this, new InputErrorEventArgs(e.EventType)));
      // The port is recreated after every reported error.
      Reopen();
    }
  }
}
