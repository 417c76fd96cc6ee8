/*
 * Keeps one XML settings file consistent with its in-memory ASSettingsData across threads and
 * processes. A named system mutex serializes file access between all processes that use the same
 * name. EvData guards the data within this process, and EvWrite wakes the writer loop. Reads call
 * SynchronizeMemWithHDD to pull in a newer file while keeping local changes pending. The writer
 * calls SynchronizeHDDWithMem to merge, clear the pending changes and save the whole tree.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Autodesk.AdvanceSteel.ASSettings
{
    internal class ASSettingsSynchronizer : IDisposable
    {
        /// <summary>
        /// The mutex protects the file and EvData protects the data. The sync methods take the
        /// mutex before EvData, and callers that hold EvData do not take the mutex, so the locks
        /// are always taken in one order.
        /// </summary>
        private Mutex _Mutex;
        private AutoResetEvent _EvWrite = new AutoResetEvent(false);
        /// <summary>
        /// Starts signaled so the first WaitOne succeeds; it serves as a lock, not as a
        /// notification.
        /// </summary>
        private AutoResetEvent _EvData = new AutoResetEvent(true);
        private string _FullFileName;
        private DateTime _LastWriteTime = DateTime.MinValue;
        private ASSettingsData _Data;

        public AutoResetEvent EvWrite
        {
            get { return _EvWrite; }
        }
        public AutoResetEvent EvData
        {
            get { return _EvData; }
        }

        public bool WritingNow { get; set; }
        /// <summary>
        /// Polled by Write after each timeout; setting it false ends the loop.
        /// </summary>
        public bool Run { get; set; }

        public ASSettingsData Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// bAdvance selects the shared mutex and the root name, HKEY_LOCAL_MACHINE or
        /// HKEY_CURRENT_USER, that paths in this data must start with.
        /// </summary>
        public ASSettingsSynchronizer(string strFullFilePath, bool bAdvance)
        {
            Run = true;
            _FullFileName = strFullFilePath;
            if (bAdvance)
            {
                _Mutex = new Mutex(false, "Autodesk_AdvanceSteel_ASSettings_Advance_SHARED_Mutex_{B2097C3F-5A74-402F-88A9-2FC2401DBDD5}");
                _Data = new ASSettingsData("HKEY_LOCAL_MACHINE");
            }
            else
            {
                _Mutex = new Mutex(false, "Autodesk_AdvanceSteel_ASSettings_User_SHARED_Mutex_{AB311E52-1F55-424C-8B5F-BE62F908C6E7}");
                _Data = new ASSettingsData("HKEY_CURRENT_USER");
            }
            EvWrite.Reset();
        }

        ~ASSettingsSynchronizer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Body of the writer thread: each EvWrite signal triggers a full merge and save. Several
        /// Set calls made before the wait returns collapse into one save, because the event resets
        /// automatically.
        /// </summary>
        public void Write()
        {
            bool bRun = true;
            while (bRun)
            {
                if (_EvWrite.WaitOne(300))
                {
                    SynchronizeHDDWithMem();
                }
                else
                    bRun = Run;
            }
        }

        public void SynchronizeHDDWithMem()
        {
            LockMutex();
            try
            {
                // A file is loaded only if it is newer than the last one read; otherwise memory
                // already reflects it.
                if (File.Exists(_FullFileName) && File.GetLastWriteTimeUtc(_FullFileName) > _LastWriteTime)
                {
                    try
                    {
                        // The time is recorded before reading, so a failed parse is not retried
                        // until the file changes again.
                        _LastWriteTime = File.GetLastWriteTimeUtc(_FullFileName);
                        ASSettingsData tmp = ReadFromHDD();
                        EvData.WaitOne();
                        // true clears Deleted and Modified, because WriteToHDD below saves the
                        // merged tree that already contains those changes.
                        _Data.SyncMemoryWith(tmp, true);
                        EvData.Set();
                    }
                    catch (Exception ex)
                    { }
                }
                // The file is written even when it had not changed, so local changes reach disk.
                WriteToHDD();
            }
            catch (Exception ex)
            { }
            // Placed outside the try so the mutex is released after any caught exception.
            UnlockMutex();
        }

        public void SynchronizeMemWithHDD()
        {
            LockMutex();
            try
            {
                if (File.Exists(_FullFileName) && File.GetLastWriteTimeUtc(_FullFileName) > _LastWriteTime)
                {
                    _LastWriteTime = File.GetLastWriteTimeUtc(_FullFileName);
                    ASSettingsData tmp = ReadFromHDD();
                    EvData.WaitOne();
                    // false keeps the pending changes, so the writer's next merge still applies
                    // them to the file.
                    _Data.SyncMemoryWith(tmp, false);
                    EvData.Set();
                }
            }
            catch (Exception ex)
            {
            }
            UnlockMutex();
        }

        /// <summary>
        /// Returns null on any read or parse failure. SyncMemoryWith returns at once on null, so
        /// memory stays as it was.
        /// </summary>
        private ASSettingsData ReadFromHDD()
        {
            ASSettingsData data = null;
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(ASSettingsData));
                using (StreamReader sr = new StreamReader(_FullFileName))
                {
                    data = x.Deserialize(sr) as ASSettingsData;
                }
            }
            catch (Exception ex)
            { }
            return data;
        }

        /// <summary>
        /// Serializes to a file of the same name in the temp folder, then copies it over the
        /// target, so the target is replaced by a finished file rather than one being written. The
        /// mutex held by the caller stops processes from using that temp file at the same time.
        /// </summary>
        private void WriteToHDD()
        {
            try
            {
                string shortFileName = Path.GetFileName(_FullFileName);
                string tempFullFilePath = Path.GetTempPath() + shortFileName;
                using (StreamWriter sw = new StreamWriter(File.Create(tempFullFilePath)))
                {
                    XmlSerializer x = new XmlSerializer(typeof(ASSettingsData));
                    x.Serialize(sw, _Data);
                    sw.Flush();
                }
                File.Copy(tempFullFilePath, _FullFileName, true);
                File.Delete(tempFullFilePath);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Waits in 2-second steps until the mutex is owned. If WaitOne throws, as with
        /// AbandonedMutexException when a previous owner ended without releasing, the mutex is
        /// released and the wait is tried again.
        /// </summary>
        public void LockMutex()
        {
            try
            {
                bool b = false;
                while (!b)
                {
                    try
                    {
                        b = _Mutex.WaitOne(2000);
                    }
                    catch (Exception ex)
                    {
                        _Mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public void UnlockMutex()
        {
            _Mutex.ReleaseMutex();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_Mutex != null)
                    _Mutex.Dispose();
                if (_EvWrite != null)
                    _EvWrite.Dispose();
                if (_EvData != null)
                    _EvData.Dispose();
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
