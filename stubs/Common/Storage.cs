// Stand-in for the host service's settings storage (Common.Storage), which is outside this project: the signed-in
// user's settings location, and a writer that stores each key's object under a location as a JSON file.
using System.IO;
using Common.IxtelinCentral.Accounts;
using Newtonsoft.Json;

namespace Common.Storage
{
    public class Utility
    {
        private readonly Accounts _accounts;
        private readonly string _root;

        /// <param name="accounts">Who is signed in.</param>
        /// <param name="root">The folder that holds each user's settings folder.</param>
        public Utility(Accounts accounts, string root)
        {
            _accounts = accounts;
            _root = root;
        }

        /// <summary>
        /// The signed-in user's settings folder, or null when nobody is signed in.
        /// </summary>
        public string GetAppSettings()
        {
            string user = _accounts.UserId;
            return string.IsNullOrEmpty(user) ? null : Path.Combine(_root, user);
        }
    }

    public interface IServerWriter
    {
        bool Read<T>(string location, string key, ref T value);
        bool Write<T>(string location, string key, T value);
        bool Delete(string location, string key);
    }

    /// <summary>
    /// Keeps the object of a key in the file "key.json" under the location; read and write errors are thrown.
    /// </summary>
    public class ServerWriter : IServerWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// False when the key has never been written or was deleted.
        /// </summary>
        public bool Read<T>(string location, string key, ref T value)
        {
            string file = FileOf(location, key);
            if (!File.Exists(file))
                return false;
            value = JsonConvert.DeserializeObject<T>(File.ReadAllText(file), Settings);
            return value != null;
        }

        public bool Write<T>(string location, string key, T value)
        {
            Directory.CreateDirectory(location);
            File.WriteAllText(FileOf(location, key), JsonConvert.SerializeObject(value, Settings));
            return true;
        }

        /// <summary>
        /// False when there was nothing stored under the key.
        /// </summary>
        public bool Delete(string location, string key)
        {
            string file = FileOf(location, key);
            if (!File.Exists(file))
                return false;
            File.Delete(file);
            return true;
        }

        private static string FileOf(string location, string key) => Path.Combine(location, key + ".json");
    }
}
