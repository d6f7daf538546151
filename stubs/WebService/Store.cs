// Stand-in for the maker's web service (app2.bravodex.net), which cannot be had here.
// Its users and modules, kept in <data folder>/state.json; mail goes to <data folder>/outbox.txt instead of being sent.
// A module is blocked by setting IsBlocked and BlockedMessage in state.json (read at start).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WebService
{
    public class User
    {
        public int Id { get; set; }
        public string Email { get; set; } = "";
        public string Name { get; set; } = "";
        public string Address { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Country { get; set; } = "";
        public string Language { get; set; } = "";
        public string Platform { get; set; } = "";
        public string PasswordHash { get; set; } = "";
        public bool IsVerified { get; set; }
        public string VerifyToken { get; set; }
        public string ResetToken { get; set; }
    }

    public class Module
    {
        public int Id { get; set; }
        public string SerialNo { get; set; } = "";
        public string MacAddress { get; set; } = "";
        public string ModuleName { get; set; } = "";
        public int OwnerId { get; set; }
        public string PinHash { get; set; } = "";
        public bool IsBlocked { get; set; }
        public string BlockedMessage { get; set; } = "";
    }

    public class Store
    {
        public int NextUserId { get; set; } = 1;
        public int NextModuleId { get; set; } = 100; // the app takes ids below 22 for modules of the old server
        public List<User> Users { get; set; } = new List<User>();
        public List<Module> Modules { get; set; } = new List<Module>();

        [JsonIgnore]
        public string DataDir { get; private set; }

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        public static Store Load(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            string file = Path.Combine(dataDir, "state.json");
            Store s = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), Options) : new Store();
            s.DataDir = dataDir;
            return s;
        }

        public void Save()
        {
            string file = Path.Combine(DataDir, "state.json");
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(this, Options));
            File.Move(file + ".tmp", file, true);
        }

        public void Mail(string to, string subject, string body)
        {
            File.AppendAllText(Path.Combine(DataDir, "outbox.txt"),
                $"--- {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}\nTo: {to}\nSubject: {subject}\n{body}\n\n");
        }

        public User FindUser(string email)
        {
            return Users.Find(u => u.Email == email.Trim().ToLowerInvariant());
        }

        public User FindUser(int id)
        {
            return Users.Find(u => u.Id == id);
        }

        public Module FindModule(string serial)
        {
            return Modules.Find(m => m.SerialNo == serial);
        }

        // The maker's table holds every module built; here a serial joins it when it is first seen.
        public Module FindOrAddModule(string serial)
        {
            Module m = FindModule(serial);
            if (m == null)
            {
                m = new Module { Id = NextModuleId++, SerialNo = serial };
                Modules.Add(m);
            }
            return m;
        }

        public static string Token()
        {
            return RandomNumberGenerator.GetHexString(32, true);
        }

        public static string Hash(string secret)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(secret, salt, 100000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        public static bool Check(string secret, string stored)
        {
            string[] parts = (stored ?? "").Split(':');
            if (parts.Length != 2 || string.IsNullOrEmpty(secret))
            {
                return false;
            }
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(secret, Convert.FromBase64String(parts[0]), 100000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[1]));
        }
    }
}
