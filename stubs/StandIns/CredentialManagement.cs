// Replacement for CredentialManagement, the Windows Credential Manager wrapper, which is not served
// here. A login is kept under its Target in a file in the user's application data folder, protected
// for the current user.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CredentialManagement
{
    public enum CredentialType { Generic = 1 }

    public enum PersistanceType { Session = 1, LocalComputer = 2, Enterprise = 3 }

    public class Credential : IDisposable
    {
        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public CredentialType Type { get; set; }
        public PersistanceType PersistanceType { get; set; }

        private string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Credentials",
            Convert.ToBase64String(Encoding.UTF8.GetBytes(Target)).Replace('/', '_'));

        /// <summary>
        /// Fills Username and Password; false when nothing is stored under Target.
        /// </summary>
        public bool Load()
        {
            if (!File.Exists(FilePath))
                return false;
            byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(FilePath), null, DataProtectionScope.CurrentUser);
            string[] login = Encoding.UTF8.GetString(data).Split(new[] { '\n' }, 2);
            Username = login[0];
            Password = login[1];
            return true;
        }

        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            byte[] data = Encoding.UTF8.GetBytes(Username + "\n" + Password);
            File.WriteAllBytes(FilePath, ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
            return true;
        }

        public void Dispose()
        {
            Password = null;
        }
    }
}
