using System.IO;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// File operations on local paths and on UNC paths of a target's share alike, through
    /// System.IO. The share is reached through the path itself; the connection (null for local
    /// paths) is the one the caller opened for it.
    /// </summary>
    public static class FileIOHelper
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(FileIOHelper)));

        /// <summary>Copies source to target, replacing an existing target.</summary>
        public static void Copy(WNetConnection connection, string source, string target)
        {
            Copy(connection, source, target, false);
        }

        /// <summary>
        /// Copies source to target, replacing an existing target, read-only or not; with readOnly
        /// the copy is then marked read-only.
        /// </summary>
        public static void Copy(WNetConnection connection, string source, string target, bool readOnly)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Copy: {0} -> {1} (read-only: {2})", source, target, readOnly);
            }
            if (File.Exists(NativePath(target)))
            {
                File.SetAttributes(NativePath(target), FileAttributes.Normal);
            }
            File.Copy(NativePath(source), NativePath(target), true);
            if (readOnly)
            {
                File.SetAttributes(NativePath(target), FileAttributes.ReadOnly);
            }
        }

        /// <summary>Copies a file from a share to a local path, creating the local folder.</summary>
        public static void CopyFromShare(WNetConnection connection, string source, string target)
        {
            CreateParentDirectory(target);
            Copy(connection, source, target);
        }

        public static void CreateDiretory(WNetConnection connection, string path)
        {
            Directory.CreateDirectory(NativePath(path));
        }

        public static void Delete(WNetConnection connection, string path)
        {
            File.Delete(NativePath(path));
        }

        /// <summary>Removes an empty folder.</summary>
        public static void DeleteDirectory(WNetConnection connection, string path)
        {
            Directory.Delete(NativePath(path));
        }

        public static bool DirectoryExists(WNetConnection connection, string path)
        {
            return Directory.Exists(NativePath(path));
        }

        public static bool FileExists(WNetConnection connection, string path)
        {
            return File.Exists(NativePath(path));
        }

        /// <summary>Creates the folder that holds the file path.</summary>
        internal static void CreateParentDirectory(string path)
        {
            string folder = Path.GetDirectoryName(NativePath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// The path as this machine names it. Under Unix "\" becomes "/", so \\host\share\x is
        /// /host/share/x and C:\x the relative C:/x, as MONO_IOMAP=all maps file access (Mono
        /// does not map a relative path when it creates a folder).
        /// </summary>
        internal static string NativePath(string path)
        {
            if (Path.DirectorySeparatorChar == '\\' || path == null)
            {
                return path;
            }
            path = path.Replace('\\', '/');
            return path.StartsWith("//") ? "/" + path.TrimStart('/') : path;
        }
    }
}
