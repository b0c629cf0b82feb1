/*
 * Appends timestamped lines to one log file per calendar day. The constructor picks the folder,
 * builds the dated file name, creates the folder if needed and opens an auto-flushing writer in
 * append mode. Each Write first checks whether the date has moved past the stored day and, if so,
 * closes the writer and reopens it under the new day's name before writing.
 */
using System;
using System.IO;
using System.Diagnostics;


namespace MeldaVia
{
    public class FileLogger
    {
        public const string LOG_FOLDER = "logs";
        public const string APP_NAME = "IEMT";


         int flag;
         DateTime currDay;
         /// <summary>
         /// A defaulted folder ends with a backslash because the file name is joined to it
         /// directly; a caller-supplied folder is used exactly as given.
         /// </summary>
         string log_path = "";
         string log_file = "";
         string log_full_name = "";
         string prefix = "";

         StreamWriter log_writer;


        public FileLogger(string file_name_prefix = "", string folder="")
        {
            currDay = DateTime.Now.Date;
            flag = 0;
            prefix = file_name_prefix;

            if(folder == "")
                log_path = AppDomain.CurrentDomain.BaseDirectory.ToString() + LOG_FOLDER + "\\";
            else
                log_path = folder;

            _get_full_name();
            if (!Directory.Exists(log_path))
                Directory.CreateDirectory(log_path);
            try
            {
                
                // If opening fails, the writer stays null and Write drops messages until a later
                // day change opens a new file.
                log_writer = new StreamWriter(log_full_name, true);
                log_writer.AutoFlush = true;
            }
            catch (Exception ex)
            {

                EventLog.WriteEntry(APP_NAME, "Failed created log : " + ex.ToString());
                
            }

        }

        private void _get_full_name()
        {
            if (prefix != "")
                log_file = prefix + "-" + DateTime.Now.ToString("ddMMyy") + ".log";
            else
                log_file = DateTime.Now.ToString("ddMMyy") + ".log";
            log_full_name = log_path + log_file;
        }

        public string FullFileName
        {
            get
            {
                return log_full_name;
            }
        }

        private void _need_new_name()
        {
            DateTime dt = DateTime.Now;

            // Only a later date rotates the file; a clock moved backwards keeps writing to the
            // current file.
            if (dt.Date > currDay)
            {       //--เปลี่ยนวัน
                if (flag != 1)
                {
                    if (log_writer != null)
                        log_writer.Close();
                    log_writer = null;
                    _get_full_name();
                    log_writer = new StreamWriter(log_full_name, true);
                    log_writer.AutoFlush = true; 
                }
                // The new day's file is open, so the next day change rotates again.
                flag = 0;
                currDay = DateTime.Now.Date;
            }
        }


        public void Write(string msg, string format = "dd.MM.yy HH:mm:ss.fff")
        {
            if (msg != "")
            {
                _need_new_name();

                if (log_writer != null)
                {

                    // Timestamp and message are separated by a tab, and each call can pass its own
                    // timestamp format.
                    log_writer.WriteLine(DateTime.Now.ToString(format) + "\t" + msg);
                }
            }

        }


    }


}
