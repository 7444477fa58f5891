using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Captures the log while the operator keeps the serial log on: from Start to Stop every message
/// the application logs, from any thread, is appended to a file of its own under the persistent
/// data folder (SerialCapture/yyyyMMdd_HHmmss.log).
/// </summary>
public class SerialCaptureLogger
{
    private readonly object sync = new object();
    private StreamWriter writer;

    public bool IsCapturing { get; private set; }

    public void Start()
    {
        lock (sync)
        {
            if (IsCapturing)
            {
                return;
            }
            string folder = Path.Combine(Application.persistentDataPath, "SerialCapture");
            Directory.CreateDirectory(folder);
            writer = new StreamWriter(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log"), true);
            IsCapturing = true;
        }
        Application.logMessageReceivedThreaded += OnLogMessage;
    }

    public void Stop()
    {
        Application.logMessageReceivedThreaded -= OnLogMessage;
        lock (sync)
        {
            IsCapturing = false;
            writer?.Dispose();
            writer = null;
        }
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        lock (sync)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {type} {condition}");
            writer.Flush();
        }
    }
}
