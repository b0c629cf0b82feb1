/*
 * Walks a directory tree on a background thread, building a record for each matching file and
 * subdirectory and writing those records as text lines into a UTF-8 buffer file. The constructor
 * opens the file, Run starts the walk thread, Stop sets a flag that the walk checks between items,
 * and Status and IsRunning report on that thread. Records go into a main list; once it holds
 * size_buffer entries and the second list is empty, the two lists are swapped and a separate
 * thread writes the second one out, so collecting goes on while writing. Outcomes and errors are
 * appended to SRO under LockSRO, and the counters are updated under LockCount.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.DirectoryServices.AccountManagement;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using Microsoft.Web.Administration;

namespace MeldaVia {
    public class Ntfs
    {
        /// <summary>
        /// Extension given to generated buffer file names.
        /// </summary>
        public const string FRES_EXT = "bfntga";

        /// <summary>
        /// CountFiles and CountDirs grow by the full length of each directory listing before its
        /// items are handled, so after Stop they can exceed the number of records written.
        /// </summary>
        public long CountFiles = 0;
        public long CountDirs = 0;
        /// <summary>
        /// Sum of file lengths, counted only for files whose FileInfo could be read.
        /// </summary>
        public long CountBytes = 0;
        /// <summary>
        /// Result log shared by the caller and the worker threads; readers should take LockSRO
        /// while a walk may be running.
        /// </summary>
        public List<StateResultObject> SRO = new List<StateResultObject>();

        /// <summary>
        /// Receives each new record from the walk thread; swapped with buffer_second by reference,
        /// so neither list is copied.
        /// </summary>
        private List<NtfsItem> buffer;    //  buffer for file list
        /// <summary>
        /// Holds the batch being written by buffer_to_file; its Count of 0 is what allows the next
        /// swap.
        /// </summary>
        private List<NtfsItem> buffer_second; // reserve 
        /// <summary>
        /// The constructor always overwrites this with memory_buffer_size, whose default is 32.
        /// </summary>
        private int size_buffer = 512; // number of rows in which import copy records
        /// <summary>
        /// Records added to the main buffer since the last swap; reset to 0 when the buffers are
        /// swapped.
        /// </summary>
        private int current_count_buffer = 0;
        public string filename_buffer = "";
        private StreamWriter file;
        private string source_search_dir = "";
        private string source_search_mask_dir = "";
        private string source_search_mask_file = "";
        private Thread thread_search = null;
        /// <summary>
        /// Only the most recently started writer thread is kept; main_handler joins it before the
        /// final write.
        /// </summary>
        private Thread thread_write = null;
        /// <summary>
        /// Read and written only under lock_flag.
        /// </summary>
        private bool flag_stop = false;

        public object LockSRO = new object();
        private object lock_flag = new object();

        private object lock_buffer = new object();  // мьютекс для буфера
        private object lock_buffer_second = new object();  // мьютекс для доп.буфера
        public object LockCount = new object();    // locker для переменных CountFiles, CountDirs, CountBytes

        /// <summary>
        /// With no fn_buff, the name is the temp directory plus the current UTC tick count plus "."
        /// + FRES_EXT. The writer opens with append false, so an existing file of that name is
        /// overwritten. If opening fails, file stays null and main_handler opens a new file under a
        /// fresh name.
        /// </summary>
        public Ntfs(string source_dir = "", string search_ext_dir = "*.*", string search_ext_file = "*.*", string fn_buff = "", int memory_buffer_size = 32)
        {
            if (String.IsNullOrEmpty(fn_buff)) // если не указано имя то сгенерить новое
            {
                fn_buff = MeldaVia.FileLib.GetTempDir() + "\\" + DateTime.UtcNow.Ticks.ToString() + "." + FRES_EXT;
            }
            filename_buffer = fn_buff;
            this.size_buffer = memory_buffer_size;
            this.source_search_dir = source_dir;
            this.source_search_mask_dir = search_ext_dir;
            this.source_search_mask_file = search_ext_file;

            this.current_count_buffer = 0;
            this.buffer = new List<NtfsItem>(this.size_buffer);
            this.buffer_second = new List<NtfsItem>(this.size_buffer);
            StateResultObject sro = new StateResultObject();
            sro.ItemDescription = SysAppInfo.GetMethodName();
            try
            {
                this.file = new StreamWriter(filename_buffer, false, Encoding.UTF8);
                sro.State = StateResultConst.Created;
                sro.Message = "File-buffer created: " + filename_buffer;
            }
            catch (Exception err)
            {
                sro.State = StateResultConst.Error;
                sro.Message = "File-buffer not created: " + filename_buffer + ". Error: " + err.ToString();
                sro.Result = err;
                sro.TypeResult = err.GetType();
            }
            SRO.Add(sro);
        }

        /// <summary>
        /// Same naming pattern as the constructor; two calls within one tick return the same name.
        /// </summary>
        private string get_new_temp_name()
        {
            return MeldaVia.FileLib.GetTempDir() + "\\" + DateTime.UtcNow.Ticks.ToString() + "." + FRES_EXT;
        }

    // --------------------------- RUN --------------------
        public StateResultObject Run()
        {
            StateResultObject sro = new StateResultObject();
            sro.ItemDescription = SysAppInfo.GetMethodName();
            // Reset so a repeated Run counts from zero.
            this.CountFiles = this.CountDirs = 0;
            this.CountBytes = 0;
            try
            {
                if (Directory.Exists(this.source_search_dir))
                {
                    this.flag_stop = false;
                    // Run returns as soon as the thread starts; the walk's end shows up as an SRO
                    // entry from main_handler and as IsRunning turning false.
                    this.thread_search = new Thread(main_handler);
                    this.thread_search.Start();
                    sro.State = StateResultConst.OK;
                    sro.Message = "NTFS main handler. Started thread: " + this.thread_search.ManagedThreadId.ToString() + 
                        ". Search dir: " + this.source_search_dir + ". Mask dir: " + this.source_search_mask_dir + ". Mask file: " + this.source_search_mask_file;

                }
                else
                {
                    // With no source directory the buffer file is closed and deleted, and no
                    // thread is started. The writer is null where the constructor could not open it.
                    if (this.file != null) this.file.Close();
                    this.file = null;
                    sro.State = StateResultConst.NotExists;
                    sro.Message = "NTFS main handler. Directory not exists: " + this.source_search_dir;
                    // The file is deleted only after its writer was closed above.
                    File.Delete(this.filename_buffer);
                }
            }
            catch (Exception err)
            {
                sro.State = StateResultConst.Error;
                sro.Message = "NTFS main handler. Error: " + err.ToString();
                sro.Result = err;
                sro.TypeResult = err.GetType();
            }
            lock (LockSRO)
            {
                SRO.Add(sro);
            }
            return sro;               
        }

        /// <summary>
        /// Runs on the walk thread: files directly in the root first, then every subdirectory
        /// recursively, then the final flush and close.
        /// </summary>
        private void main_handler()
        {
            // The writer is also null after an earlier walk finished and closed it, so a second
            // Run writes to a new file and filename_buffer changes.
            if (this.file == null) //  if not .close()  error - in our case, it can not be
            {
                this.filename_buffer = get_new_temp_name();
                this.file = new StreamWriter(this.filename_buffer, false, Encoding.UTF8);
            }
            // The root's own files are listed here because get_files only lists files of the
            // subdirectories it visits.
            get_files_info_list(this.source_search_dir);
            get_files(this.source_search_dir);

            // Final swap moves whatever is left in the main buffer into the second one so it can
            // be written below. A writer thread started for the previous batch is waited for first,
            // so that batch is written before the swap.
            if (this.thread_write != null)
            {
                this.thread_write.Join();
            }
            List<NtfsItem> buffer_temp;
            lock (lock_buffer)
            {
                lock (lock_buffer_second)
                {
                    buffer_temp = this.buffer;
                    this.buffer = this.buffer_second;
                    this.buffer_second = buffer_temp;
                }
            }
            // Runs on this thread and writes the list just swapped into buffer_second, even after
            // a stop.
            this.buffer_to_file(); //  -the last item out
            

            // Closing flushes the writer; setting it to null makes a later walk open a new file.
            if (this.file != null)
            {
                this.file.Close();
                this.file = null;
            }

            // Both lists are replaced with new ones of default capacity, so size_buffer no longer
            // sets their initial capacity.
            lock (lock_buffer)
            {
                this.buffer.Clear();
                this.buffer = new List<NtfsItem>();
            }
            lock (lock_buffer_second)
            {
                this.buffer_second.Clear();
                this.buffer_second = new List<NtfsItem>();
            }

            StateResultObject sro = new StateResultObject();
            sro.ItemDescription = SysAppInfo.GetMethodName();
            sro.State = StateResultConst.OK;
            // Kilobytes are given by integer division, so any remainder is dropped.
            sro.Message = "Main file/dir handler - done. Files: " + CountFiles + ". Dirs: " + CountDirs + ". Size (Kb): " + (CountBytes/IEMT_SPACE.KB) + ". Source: " + this.source_search_dir;
            lock (LockSRO)
            {
                SRO.Add(sro);
            }
        }  // end main_handler()

        /// <summary>
        /// Only raises the flag and does not wait; the walk ends at its next check, after which
        /// main_handler still writes the buffered records and closes the file.
        /// </summary>
        public StateResultObject Stop()
        {
            StateResultObject sro = new StateResultObject();
            sro.ItemDescription = SysAppInfo.GetMethodName();
            if (this.thread_search != null)
            {
                lock (lock_flag) // сообщить щаблону о необходимости остановиться
                {
                    this.flag_stop = true;
                }
                sro.State = StateResultConst.OK;
                sro.Message = "Signal has been send.";
            }
            else
            {
                sro.State = StateResultConst.Undefined;
                sro.Message = "Thread not found.";
            }
            lock (LockSRO)
            {
                SRO.Add(sro);
            }
            return sro;
        }

        /// <summary>
        /// Unlike Run and Stop, this result is returned but not added to SRO.
        /// </summary>
        public StateResultObject Status()
        {
            StateResultObject sro = new StateResultObject();
            sro.ItemDescription = SysAppInfo.GetMethodName();
            if (this.thread_search != null)
            {
                sro.State = StateResultConst.OK;
                sro.Message = this.thread_search.ThreadState.ToString();
                sro.Result = this.thread_search.ThreadState;
            }
            else
            {
                sro.State = StateResultConst.Undefined;
                sro.Message = "Thread not found.";
            }
            return sro;
        }

        public bool IsRunning()
        {
            bool flag_result = false;
            if (this.thread_search != null)
            {
                // IsAlive is true for any started thread that has not ended, including while
                // blocked on a lock or on Join.
                flag_result = this.thread_search.IsAlive || this.thread_search.ThreadState == System.Threading.ThreadState.Running;
            }
            return flag_result;
        }

        private void get_files_info_list(string current_dir)
        {
            try
            {
                // Only the top level of current_dir is listed; if listing throws, for example on a
                // directory that cannot be read, the error is logged and the caller's walk goes
                // on.
                String[] local_files = Directory.GetFiles(current_dir, this.source_search_mask_file);
                lock(LockCount)
                {
                    this.CountFiles += local_files.Length;
                }
                foreach (String sFile in local_files)
                {
                    // Checked before each file, so a stop takes effect within one item.
                    lock (this.lock_flag)
                    {
                        if (this.flag_stop)
                        {
                            break;
                        }
                    } // end lock flag stop

                    get_file_info(sFile, NtfsItemType.File);

                } // end of foreach work dir
            }
            catch (Exception err)
            {
                StateResultObject sro = new StateResultObject();
                sro.ItemDescription = SysAppInfo.GetMethodName();
                sro.State = StateResultConst.Error;
                sro.Message = "Error on get file info. Dir: " + current_dir + ". Error: " + err.ToString();
                lock(LockSRO)
                {
                    SRO.Add(sro);
                }
            }
        } //  end get_files_info

        private void get_files(string dir)
        {
            try
            {
                // Top level only; depth comes from calling get_files for each subdirectory. A
                // subdirectory not matching the mask is neither recorded nor entered.
                String[] local_dir_array = Directory.GetDirectories(dir, this.source_search_mask_dir, SearchOption.TopDirectoryOnly);
                lock(LockCount)
                {
                    this.CountDirs += local_dir_array.Length;
                }
                foreach (String sDir in local_dir_array)
                {
                    lock (this.lock_flag)
                    {
                        if (this.flag_stop)
                        {
                            break;
                        }
                    } 
                    // take info about current dir for table \\filename
                    get_file_info(sDir, NtfsItemType.Dir);
                    // for files in current dir sDir
                    get_files_info_list(sDir);
                    
                    // Checked again after a possibly long file listing so a stop does not descend
                    // further.
                    lock (this.lock_flag)
                    {
                        if (this.flag_stop)
                        {
                            break;
                        }
                    } 
                    // recursive call
                    get_files(sDir);
                }  // end foreach (recursiv obhod next dir in first dir)
            }
            catch (Exception err)
            {
                StateResultObject sro = new StateResultObject();
                sro.ItemDescription = SysAppInfo.GetMethodName();
                sro.State = StateResultConst.Error;
                sro.Message = "Get files/dirs error: " + err.ToString();
                lock(LockSRO)
                {
                    SRO.Add(sro);
                }
            }
            // check - main handler signal stop for get_files(); only the walk's root records it
            lock (this.lock_flag)
            {
                // Only the call for the root directory records the stop, so unwinding nested calls
                // adds one entry, not one per level.
                if (this.flag_stop && dir == this.source_search_dir)
                {
                    StateResultObject sro = new StateResultObject();
                    sro.ItemDescription = SysAppInfo.GetMethodName();
                    sro.State = StateResultConst.OK;
                    sro.Message = "Signal STOP. Found dirs: " + CountDirs + ", found files: " + CountFiles;
                    lock(LockSRO)
                    {   
                        SRO.Add(sro);
                    }
                }
            } // end lock flag stop
        }

        /// <summary>
        /// file_item_type is NtfsItemType.File or NtfsItemType.Dir. Any other value produces no
        /// record.
        /// </summary>
        private void get_file_info(string full_path_name, int file_item_type)
        {
            // Stays null for an unknown item type or on error, and then no record is added.
            System.IO.FileSystemInfo fs = null;
            try
            {
                if (file_item_type == NtfsItemType.Dir) // dir mode
                {
                    fs = new DirectoryInfo(full_path_name);
                }
                if (file_item_type == NtfsItemType.File) // file
                {
                    fs = new FileInfo(full_path_name);
                    if (fs != null)
                    {
                        // Reading Length throws if the file has gone since it was listed; the
                        // catch then logs the path and no record or byte count is added.
                        long size_file = (fs as FileInfo).Length;
                        lock (LockCount)
                        {
                            this.CountBytes += size_file;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                fs = null;
                StateResultObject sro = new StateResultObject();
                sro.ItemDescription = SysAppInfo.GetMethodName();
                sro.State = StateResultConst.Error;
                sro.Message = "Error on NTFS item: " + full_path_name + ". Error: " + err.ToString();
                lock (LockSRO)
                {
                    SRO.Add(sro);
                }
            }

            if (fs != null)
            {
                NtfsItem item = new NtfsItem(fs);
                lock (this.lock_buffer) // lock main buffer
                {
                    this.buffer.Add(item);
                    this.current_count_buffer++;
                }
                // With size 32, the 32nd record brings the count to 32 and triggers a swap if
                // buffer_second is empty. If the writer has not yet cleared it, no swap happens
                // and the count keeps rising, so every later add tries again.
                if (this.current_count_buffer >= this.size_buffer)
                {
                    if (this.buffer_second.Count == 0)
                    {
                        lock (this.lock_buffer) // lock main buffer
                        {
                            lock (this.lock_buffer_second) // lock second buffer
                            {
                                //------------------------------------------------------------------действия на переключении буферов
                                List<NtfsItem> buffer_temp;  // замена буферов указателями
                                buffer_temp = this.buffer;
                                this.buffer = this.buffer_second;
                                this.buffer_second = buffer_temp;
                                this.current_count_buffer = 0;
                            }
                        }
                        // thread write from a second buffer also import info
                        Thread threadNew = new Thread(buffer_to_file);
                        threadNew.Start(); 
                        this.thread_write = threadNew;
                    }
                }
            }
        }

        /// <summary>
        /// Holds lock_buffer_second during the whole write, so a swap waits until the batch is
        /// written and cleared. Writes one line per record from ValueString and skips null entries.
        /// </summary>
        private void buffer_to_file()
        {
            lock (this.lock_buffer_second)
            {
                foreach (NtfsItem item in this.buffer_second)
                {
                    if (item != null)
                    {
                        this.file.WriteLine(item.ValueString());
                    }
                }
                // Emptying the list lets get_file_info swap again.
                this.buffer_second.Clear();
            }
        }

    } // end class NTFS


}
