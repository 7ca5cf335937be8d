namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// A number of files and their total length in bytes.
    /// </summary>
    public class FileStats
    {
        public long Count { get; set; }
        public long Length { get; set; }

        public void Add(long length)
        {
            Count++;
            Length += length;
        }

        public FileStats Clone()
        {
            return new FileStats { Count = Count, Length = Length };
        }
    }
}
