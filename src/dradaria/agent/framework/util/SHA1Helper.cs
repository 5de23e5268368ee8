using System;
using System.IO;
using System.Security.Cryptography;

namespace dradaria.agent.framework.util
{
    public static class SHA1Helper
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(SHA1Helper)));

        /// <summary>
        /// The SHA-1 digest of the file as hex byte pairs joined by "-" (e.g. "A9-99-3E-…"), or
        /// null when the file cannot be read because another process holds it.
        /// </summary>
        public static string encodeFile(string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (SHA1 sha1 = SHA1.Create())
                {
                    return BitConverter.ToString(sha1.ComputeHash(stream));
                }
            }
            catch (IOException e) when (!(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.WarnFormat("encodeFile: {0} is in use: {1}", path, e.Message);
                }
                return null;
            }
        }
    }
}
