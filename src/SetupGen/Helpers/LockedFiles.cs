using System.IO;
using System.Threading;

namespace torneTec.SetupGen.Helpers
{
    public class LockedFiles
    {    
        /// <summary>
        /// returns true if file is locked or cannot be opened
        /// </summary>
        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Opening for ReadWrite with FileShare.None succeeds only when no other handle is
                // open on the file, which is what makes this a lock test.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            catch (System.UnauthorizedAccessException)
            {
                //the file cannot be opened for writing, e.g. it is read only
                return true;
            }
            finally
            {
                // The probe handle is closed at once so that the check itself does not keep the
                // file locked.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        //waits up to one minute for the file to be unlocked,
        //returns true if it is still locked after the timeout
        public static bool WaitForFileUnlock(FileInfo file)
        {
            // Never signalled, so each WaitOne below always waits its full timeout.
            AutoResetEvent fileTest = new AutoResetEvent(false);
            bool locked = IsFileLocked(file);
            bool result = false;
            if (!locked)
            {
                return false;
            }
            
            int retryCount = 0;
            // Clears the attribute on the file itself and does not restore it; Refresh reloads the
            // cached attributes.
            if (file.IsReadOnly)
            {
                file.IsReadOnly = false;  //remove read only attribute
                file.Refresh();
            }
            while(locked)

            {
                fileTest.WaitOne(6000); //wait for 6 seconds before retry
                locked = LockedFiles.IsFileLocked(file);

                if (locked)
                {
                    retryCount += 1;
                    // Worst case is 10 waits of 6 seconds each, about one minute.
                    if (retryCount >= 10) //retry 10 times for one minute
                    {
                        break;
                    }
                }
            }
            // While the file is still locked, the loop ends only when retryCount reaches 10, so
            // this is true only on timeout.
            if (locked && (retryCount == 10)) //timeout
            {
                result = true;
            }
            return result;
        }

    }
}
