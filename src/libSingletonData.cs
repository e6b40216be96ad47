/*
 * Holds the process-wide state shared with the worker: two stop flags polled by WorkerThreadSub
 * during a run, and the settings object it processes. The single instance is created when the type
 * loads, and resetInfo clears only the flags, leaving config untouched.
 */
namespace PhotoCompressor
{
    public class libSingletonData
    {
        #region プロパティ
        public bool requestStop { get; set; }
        public bool emergencyStop { get; set; }
        public objSettingInfo config { get; set; }
        #endregion

        #region コンストラクタ
        private libSingletonData()
        {
            resetInfo();
        }

        public void resetInfo()
        {
            requestStop = false;
            emergencyStop = false;
        }
        #endregion
        #region インスタンス取得
        private static libSingletonData myInstance = new libSingletonData();
        public static libSingletonData getInstance()
        {
            return myInstance;
        }
        #endregion
    }
}
