namespace dradaria.agent.framework
{
    /// <summary>
    /// A file that a task brings along: its name on the server, type, size and SHA-1 digest.
    /// </summary>
    public class ExeFile
    {
        public ExeFile(string name, string fileType, long length, string digest)
        {
            Name = name;
            FileType = fileType;
            Length = length;
            Digest = digest;
        }

        public string Name { get; private set; }

        public string FileType { get; private set; }

        public long Length { get; private set; }

        public string Digest { get; private set; }
    }
}
