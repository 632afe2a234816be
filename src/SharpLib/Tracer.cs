/*
 * Appends trace lines to trace.log in the executable's folder, but only while file tracing is
 * switched on. TraceMod builds a ModuleTraceMessage, which records the current local time when it
 * is created, and writes its formatted text under one lock shared by every caller. Because the
 * time is taken before the lock is acquired, lines from different threads can land slightly out of
 * time order. I/O and access-right failures are swallowed.
 */
using System;
using System.IO;

namespace SharpLib
{
    public class ModuleTraceMessage
    {
        public DateTime Time { get; }
        public DebugLevel Level { get; }
        public string Module { get; }
        public int Id { get; }
        public string Text { get; }

        public ModuleTraceMessage(DebugLevel level, string module, int id, string text)
        {
            Time = DateTime.Now;
            Level = level;
            Module = module;
            Id = id;
            Text = text;
        }

        public override string ToString()
        {
            return string.Format("{0:dd.MM.yyyy HH:mm:ss.fff} [{1}] {2}:{3} {4}", Time, Level, Module, Id, Text);
        }
    }

    public static class Tracer
    {
        private static readonly object _locker = new object();
        private static bool _enableFile;

        public static bool EnableFile
        {
            set { _enableFile = value; }
        }

        public static void TraceMod(DebugLevel level, string module, int id, string text)
        {
            // The check comes before the message is built, so a disabled tracer allocates nothing
            // and never touches the file.
            if (!_enableFile)
            {
                return;
            }

            var message = new ModuleTraceMessage(level, module, id, text);
            lock (_locker)
            {
                // Сбой записи лога не должен останавливать программу
                try
                {
                    File.AppendAllText(Path.Combine(Program.DirName, "trace.log"), message + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
