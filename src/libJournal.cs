using System;
using System.Text;
using System.IO;

namespace PhotoCompressor
{
    /// <summary>
    /// Process-wide singleton that appends lines to the journal file named in the shared config;
    /// the lock serialises writers so lines from different threads don't interleave.
    /// </summary>
    public class libJournal
    {
        //オブジェクト
        private object lockobj = new object();
        private libJournal()
        {
        }

        #region インスタンス取得
        private static libJournal myInstance = new libJournal();
        public static libJournal getInstance()
        {
            return myInstance;
        }
        #endregion

        public void writeJournal(string txt)
        {
            try
            {
                // An empty journalfile turns journaling off. A null config or path throws here and
                // is swallowed by the catch below, so nothing is written.
                if (libSingletonData.getInstance().config.journalfile.Length == 0)
                {
                    return;
                }
                lock (this.lockobj)
                {
                    // Opens in append mode and closes per line, so every line is flushed at once
                    // at the cost of reopening the file each time. The file is closed even when the
                    // write fails.
                    StreamWriter sw = new StreamWriter(libSingletonData.getInstance().config.journalfile, true, Encoding.UTF8);
                    try
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ":" + txt);
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
            }
            catch(Exception)
            {
            }
        }

    }
}
