using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MeldaVia.Tests
{
    public class LogTests
    {
        [Fact]
        public void FileLoggerWritesTimestampedLinesToTheDailyFile()
        {
            using (TempDir dir = new TempDir())
            {
                FileLogger log = new FileLogger("svc", dir.Path + "/");
                // The folder is passed with its trailing slash. The file name is prefix, dash,
                // today's ddMMyy, ".log".
                Assert.Equal(dir.Path + "/svc-" + DateTime.Now.ToString("ddMMyy") + ".log", log.FullFileName);
                log.Write("first");
                // Three writes but two lines expected: an empty message adds no non-empty line.
                log.Write("");
                log.Write("second", "HH:mm");

                string[] lines;
                // FileShare.ReadWrite because the logger may still hold the file open.
                using (StreamReader r = new StreamReader(new FileStream(log.FullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    lines = r.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }
                Assert.Equal(2, lines.Length);
                // Default stamp: three dot-separated two-digit groups, a time with milliseconds, a
                // tab, the message. A format argument replaces the stamp, as on the next line.
                Assert.Matches(@"^\d\d\.\d\d\.\d\d \d\d:\d\d:\d\d\.\d{3}\tfirst$", lines[0]);
                Assert.Matches(@"^\d\d:\d\d\tsecond$", lines[1]);
            }
        }

        [Fact]
        public void EveryDayChangeOpensTheDaysFileAgain()
        {
            using (TempDir dir = new TempDir())
            {
                FileLogger log = new FileLogger("svc", dir.Path + "/");
                // Setting the private currDay to yesterday fakes a date change. The file is
                // deleted first, so its re-creation proves the logger reopened it, and this
                // happens on every change.
                FieldInfo currDay = typeof(FileLogger).GetField("currDay", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int day = 1; day <= 2; day++)
                {
                    File.Delete(log.FullFileName);
                    currDay.SetValue(log, DateTime.Now.Date.AddDays(-1));
                    log.Write("day " + day);
                    Assert.True(File.Exists(log.FullFileName), "day " + day);
                }
            }
        }

        [Collection("Machine")]
        public class EventLogs
        {
            [Fact]
            public void EventGoesToTheApplicationLog()
            {
                // MONO_EVENTLOG_TYPE points Mono's event log at a local folder so the entry can be
                // read back. This is process-wide, hence the "Machine" collection.
                using (TempDir dir = new TempDir())
                using (new MachineState().Env("MONO_EVENTLOG_TYPE", "local:" + dir.Path))
                {
                    SysAppInfo.WriteEventToWindowsLog("disk almost full", "MeldaVia.Tests", EventLogEntryType.Warning);

                    // The entry just written is the last one in the Application log.
                    EventLogEntry entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Last();
                    Assert.Equal("MeldaVia.Tests", entry.Source);
                    Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
                    Assert.Equal("disk almost full", entry.Message);
                }
            }
        }
    }
}
