/*
 * Defines an exception whose message is its code string, and a best-effort log that appends
 * timestamped lines under the application-data folder.
 */
using System;
using System.IO;

namespace QuariDex {
  public sealed class PluginException : Exception {
    public string Code { get; }
    public PluginException(string code) : base(code) { Code = code; }
  }

  internal static class Log {
    public static readonly string Dir =
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalrivia3D");
    public static void Write(object message) {
      try {
        Directory.CreateDirectory(Dir);
        var f = Path.Combine(Dir, "send-corel.log");
        var fi = new FileInfo(f);
        // Once the file grows past 512 KB (524,288 bytes), it is deleted, so the next append
        // starts a fresh log.
        if (fi.Exists && fi.Length > 512 * 1024) File.Delete(f);
        File.AppendAllText(f, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
      } catch { }
    }
  }
}
