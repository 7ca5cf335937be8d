using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// A file or folder of a file tree: a changed file found by a scan, or a node of a restore
    /// tree (root, one child per backup set, below it the job's source flagged IsRoot).
    /// </summary>
    public class FileObject
    {
        public enum CopyResult
        {
            Success,
            Error,
            FileAlreadyExists,
            FileWasDeleted,
            FileIsLocked
        }

        private bool _IsEnabled = true;

        public string Name { get; set; } = "";
        /// <summary>
        /// The parent folder.
        /// </summary>
        public string Path { get; set; } = "";
        public string FullPath => string.IsNullOrEmpty(Path) ? Name : System.IO.Path.Combine(Path, Name);
        public FileObject Parent { get; set; }
        public List<FileObject> Children { get; } = new List<FileObject>();
        public bool IsFolder { get; set; }
        public bool IsFile => !IsFolder;
        public bool IsRoot { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public DateTime LastWriteTime => LastWriteTimeUtc == default(DateTime) ? default(DateTime) : LastWriteTimeUtc.ToLocalTime();
        /// <summary>
        /// The path of the file relative to its job's source, as stored in a backup set.
        /// </summary>
        public string RelativePath { get; set; } = "";
        /// <summary>
        /// Set on the nodes of a restore tree that stand for one backup set.
        /// </summary>
        public BackupSet BackupSet { get; set; }

        /// <summary>
        /// Setting it on a folder sets every file and folder below.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                foreach (var child in Children)
                {
                    child.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// All files below this node, at any depth.
        /// </summary>
        public IEnumerable<FileObject> GetFiles()
        {
            foreach (var child in Children)
            {
                if (child.IsFile)
                {
                    yield return child;
                }
                foreach (var file in child.GetFiles())
                {
                    yield return file;
                }
            }
        }

        /// <summary>
        /// The enabled files of this node: itself when it is an enabled file, else those below.
        /// </summary>
        public IEnumerable<FileObject> GetEnabledFiles()
        {
            return (IsFile ? new[] { this } : GetFiles()).Where(f => f.IsEnabled);
        }

        public long ChildrenCount => GetFiles().LongCount();
        public long ChildrenCountEnabled => GetFiles().LongCount(f => f.IsEnabled);
        public long ChildrenLength => GetFiles().Sum(f => f.Length);
        public DateTime ChildrenMaxLastWriteTime => GetFiles().Select(f => f.LastWriteTime).DefaultIfEmpty().Max();

        public FileObject AddChild(FileObject child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// Root, then one node per set, then the set's source flagged IsRoot with its files below.
        /// </summary>
        public static FileObject CreateRestoreTree(IEnumerable<BackupSet> backupSets)
        {
            var root = new FileObject { IsFolder = true };
            foreach (var backupSet in backupSets)
            {
                var setNode = root.AddChild(new FileObject { Name = backupSet.CreationTime.ToString("s"), IsFolder = true, BackupSet = backupSet });
                string source = FileOperations.RemoveLastDirectorySeperator(backupSet.Source);
                var sourceNode = setNode.AddChild(new FileObject
                {
                    Name = System.IO.Path.GetFileName(source) is string name && name.Length > 0 ? name : backupSet.Source,
                    Path = System.IO.Path.GetDirectoryName(source) ?? "",
                    IsFolder = backupSet.SourceType == BackupJob.Type.Folder,
                    IsRoot = true
                });
                foreach (var file in backupSet.Files)
                {
                    if (sourceNode.IsFile)
                    {
                        sourceNode.Length = file.Length;
                        sourceNode.LastWriteTimeUtc = file.LastWriteTimeUtc;
                        sourceNode.RelativePath = file.RelativePath;
                        continue;
                    }
                    var folder = sourceNode;
                    string[] parts = file.RelativePath.Split(System.IO.Path.DirectorySeparatorChar);
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        folder = folder.Children.FirstOrDefault(c => c.IsFolder && c.Name == parts[i])
                            ?? folder.AddChild(new FileObject { Name = parts[i], Path = folder.FullPath, IsFolder = true });
                    }
                    folder.AddChild(new FileObject
                    {
                        Name = parts[parts.Length - 1],
                        Path = folder.FullPath,
                        Length = file.Length,
                        LastWriteTimeUtc = file.LastWriteTimeUtc,
                        RelativePath = file.RelativePath
                    });
                }
            }
            return root;
        }
    }
}
