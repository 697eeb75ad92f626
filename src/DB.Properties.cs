using System.Collections;
using System.Data.SQLite;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// Key/value settings in the props table of app.db, with reads served from an in-memory cache.
    /// </summary>
    public class AppDB
    {
        public static string PROP_KEY_ACCOUNT_LIST = "account.list";
        public static string PROP_KEY_PROXY_CONFIG = "proxy.config";
        public static string PROP_KEY_AMT_LIST = "amt.list";

        private SQLiteConnection conn;

        public AppDB() : this(XTGlobals.getAppDataPath() + "app.db")
        {
            // The app data path is used as a prefix with no separator added, so it must already
            // end in one.
        }

        protected AppDB(string dataPath)
        {
            conn = new SQLiteConnection();
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = dataPath;
            // With FailIfMissing off, opening creates app.db when it does not exist.
            builder.FailIfMissing = false;
            conn.ConnectionString = builder.ToString();

            initTable();
        }

        /// <summary>
        /// The single connection opens lazily and stays open afterwards.
        /// </summary>
        private SQLiteConnection getConnection()
        {
            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }
            return conn;
        }

        private void close()
        {
            if (conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
            }
        }

        private void initTable()
        {
            using (SQLiteCommand createPropTableCmd = getConnection().CreateCommand())
            {
                // propName is the primary key, so inserting an existing name fails; SetProperty
                // checks the cache first for that reason.
                string table = @"CREATE TABLE IF NOT EXISTS props (propName varchar(30) NOT NULL PRIMARY KEY, propValue varchar(255))";
                createPropTableCmd.CommandText = table;
                createPropTableCmd.ExecuteNonQuery();
            }
        }

        private Hashtable properties;

        /// <summary>
        /// Answers from the cache only; the table is read once, on first access.
        /// </summary>
        public string GetProperty(string name, string def = null)
        {
            if (GetProperties().ContainsKey(name))
            {
                return (string)GetProperties()[name];
            }
            else
            {
                return def;
            }
        }

        /// <summary>
        /// The cache decides between UPDATE and INSERT, so it must match the table.
        /// </summary>
        public void SetProperty(string name, string value)
        {
            using (SQLiteCommand cmd = getConnection().CreateCommand())
            {
                if (GetProperties().ContainsKey(name))
                {
                    cmd.CommandText = "UPDATE props SET propValue=@value WHERE propName=@name";
                    // A null value is stored as an empty string but cached as null, so GetProperty
                    // returns null until the next load.
                    cmd.Parameters.AddWithValue("@value", value ?? "");
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.ExecuteNonQuery();
                    GetProperties()[name] = value;
                }
                else
                {
                    cmd.CommandText = "INSERT INTO props VALUES (@name, @value)";
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@value", value ?? "");
                    cmd.ExecuteNonQuery();
                    GetProperties().Add(name, value);
                }
            }
        }

        /// <summary>
        /// Cache is filled on first call and never reloaded, so outside changes to the table go
        /// unseen.
        /// </summary>
        public Hashtable GetProperties()
        {
            if (properties == null)
            {
                properties = LoadProperties();
            }
            return properties;
        }

        /// <summary>
        /// Assigns the field directly as well as returning it.
        /// </summary>
        private Hashtable LoadProperties()
        {
            properties = new Hashtable();

            SQLiteCommand cmd = getConnection().CreateCommand();
            cmd.CommandText = "SELECT propName, propValue FROM props";
            SQLiteDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Values come back as the raw reader objects; GetProperty casts them to string.
                properties.Add(reader["propName"], reader["propValue"]);
            }

            return properties;
        }
    }
}
