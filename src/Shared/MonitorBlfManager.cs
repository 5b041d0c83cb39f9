/*
 * Provides one shared, lazily created GenericDAL store of strings for monitored lines, and tells
 * the store which file name to use through DB_FILE_NAME.
 */
namespace Tallelio.Shared
{
    /// <summary>
    /// Class that represents the monitored blf
    /// </summary>
    public class MonitorBlfManager : GenericDAL<string>
    {
        static MonitorBlfManager _instance;

        public static MonitorBlfManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MonitorBlfManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// This differs from the name FavoritesManager returns, so the two stores use separate
        /// files.
        /// </summary>
        public override string DB_FILE_NAME { get { return "MonitorBlf.fdb"; } }
    }
}
