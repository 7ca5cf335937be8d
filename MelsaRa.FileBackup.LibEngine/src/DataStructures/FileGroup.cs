using System;
using System.Collections.Generic;

namespace MelsaRa.FileBackup.LibEngine.DataStructures
{
    /// <summary>
    /// A named set of file extensions, stored upper case and without the dot.
    /// </summary>
    public class FileGroup
    {
        public enum ContentType
        {
            None,
            Photo,
            PhotoRaw,
            Picture,
            Video,
            Music,
            Office
        }

        public Guid ID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "";
        public ContentType FileType { get; set; }
        public List<string> FileExtensions { get; set; } = new List<string>();

        /// <summary>
        /// True when the file's extension is in the group.
        /// </summary>
        public bool Contains(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName ?? "").TrimStart('.').ToUpperInvariant();
            return FileExtensions != null && extension.Length > 0 && FileExtensions.Contains(extension);
        }

        /// <summary>
        /// One group per content type, with its usual extensions; the name stays empty so the UI
        /// shows the type's text.
        /// </summary>
        public static List<FileGroup> GetDefaultFileGroups()
        {
            return new List<FileGroup>
            {
                Create(ContentType.Photo, "JPG", "JPEG", "HEIC", "HEIF"),
                Create(ContentType.PhotoRaw, "CR2", "CR3", "NEF", "ARW", "DNG", "ORF", "RW2", "RAF", "PEF", "SRW"),
                Create(ContentType.Picture, "PNG", "GIF", "BMP", "TIF", "TIFF", "WEBP", "SVG", "ICO"),
                Create(ContentType.Video, "MP4", "MOV", "AVI", "MKV", "WMV", "MPG", "MPEG", "M4V", "3GP"),
                Create(ContentType.Music, "MP3", "WAV", "FLAC", "AAC", "M4A", "OGG", "WMA"),
                Create(ContentType.Office, "DOC", "DOCX", "XLS", "XLSX", "PPT", "PPTX", "ODT", "ODS", "ODP", "PDF", "TXT", "RTF", "CSV")
            };
        }

        private static FileGroup Create(ContentType type, params string[] extensions)
        {
            return new FileGroup { FileType = type, FileExtensions = new List<string>(extensions) };
        }
    }
}
