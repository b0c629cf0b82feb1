using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MeldaVia
{
    public static class SysAppInfo
    {
        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is always the direct
        /// caller; if it were inlined, the caller's caller would be reported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName()
        {
            // Skipping one frame drops this method itself, so the single captured frame belongs to
            // the method that called it.
            StackTrace st = new StackTrace(new StackFrame(1));
            return st.GetFrame(0).GetMethod().Name;
        }

        /// <summary>
        /// Запись в лог виндоуса
        /// </summary>
        /// <param name="strEvent">Событие</param>
        public static void WriteEventToWindowsLog(string strEvent, string strMyApp, EventLogEntryType evt_type = EventLogEntryType.Error)
        {
            //Запись в Event Viewer
            string sLog = "Application";

            //check incoming event source not registered in event view
            if (!EventLog.SourceExists(strMyApp))
                //add new event source
                EventLog.CreateEventSource(strMyApp, sLog);

            using (EventLog myLog = new EventLog())
            {
                myLog.Source = strMyApp;
                myLog.WriteEntry(strEvent, evt_type);
            }
        }

    }
}
