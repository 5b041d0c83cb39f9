/*
 * Provides one shared, lazily created GenericDAL store of ContactShared entries for favorites, and
 * tells the store which file name to use through DB_FILE_NAME.
 */
namespace Tallelio.Shared
{
    /// <summary>
    /// Class that represents the favorite contacts
    /// </summary>
    public class FavoritesManager : GenericDAL<ContactShared>
    {
        static FavoritesManager _instance;

        public static FavoritesManager Instance
        {
            get
            {
                // The instance is built on first access, and every later call returns that same
                // object.
                if (_instance == null)
                {
                    _instance = new FavoritesManager();
                }
                return _instance;
            }
        }

        public override string DB_FILE_NAME { get { return "Favorites.fdb"; } }
    }
}
