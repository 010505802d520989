/*
 * Appends lines of text to a UTF-8 log file. A per-instance lock lets one caller write at a time.
 */
namespace Item
{
    public class Log
    {
        private object filelocker = new object();

        public Log()
        {
            this.LogFileName = @"log\macaddr.log";
        }

        public string LogFileName
        {
            get;
            set;
        }

        public void OutputLog(string txt)
        {
            // The file is opened and closed on every call, so nothing stays held between calls.
            // Write failures, such as a missing directory, are swallowed.
            lock (this.filelocker)
            {
                try
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(this.LogFileName, true, System.Text.Encoding.UTF8))
                    {
                        sw.WriteLine(txt);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
