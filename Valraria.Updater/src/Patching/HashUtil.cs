using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Valraria.Patching.PatchReader
{
    /// <summary>
    /// File hashes in the form that the update and repair info carry: lowercase hexadecimal MD5.
    /// </summary>
    public static class HashUtil
    {
        public static string GetMd5HashFile(FileInfo fileInfo)
        {
            var sb = new StringBuilder();

            using (var md5 = MD5.Create())
            using (var stream = fileInfo.OpenRead())
            {
                foreach (var b in md5.ComputeHash(stream))
                    sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
