/*
 * Adapts a FileObject for a file or folder grid, computing display values from its fields.
 * IsEnabled is tri-state: a folder reports true, false or null depending on how many of its
 * children are enabled. A row flagged IsSpecialGoParent reports null and ignores writes to
 * IsEnabled. Unset dates and the counts of non-folders come back as null so their cells stay
 * blank.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.LibUI.MicroMVVM;
using System;
using System.Collections.Generic;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class FileObjectViewModel : ObservableObject
    {
        public FileObject FileObject { get; set; }

        /// <summary>
        /// Set by the code that builds this row; when true, IsEnabled returns null and its setter
        /// does nothing.
        /// </summary>
        public bool IsSpecialGoParent { get; set; }

        public bool IsRoot
        {
            get
            {
                return FileObject.IsRoot;
            }
        }

        public bool IsFolder
        {
            get
            {
                return FileObject.IsFolder;
            }
        }

        public bool IsFile
        {
            get
            {
                return FileObject.IsFile;
            }
        }

        public bool? IsEnabled
        {
            get
            {
                if (IsSpecialGoParent)
                {
                    return null;
                }
                if (IsFile)
                {
                    return FileObject.IsEnabled;
                }
                // A folder with no children uses its own flag, since the count comparisons below
                // would call it fully enabled.
                if (FileObject.ChildrenCount == 0L)
                {
                    return FileObject.IsEnabled;
                }
                // Example: with 5 children, 5 enabled gives true, 0 gives false, and 2 gives null,
                // the mixed state.
                if (FileObject.ChildrenCount == FileObject.ChildrenCountEnabled)
                {
                    return true;
                }
                if (FileObject.ChildrenCountEnabled == 0L)
                {
                    return false;
                }
                return null;
            }
            set
            {
                if (!IsSpecialGoParent)
                {
                    // Compares against the computed state, null included. A null value is stored as
                    // false.
                    if (IsEnabled != value)
                    {
                        FileObject.IsEnabled = value == true;
                        RaisePropertyChanged("IsEnabled");
                    }
                }
            }
        }

        public string Name
        {
            get
            {
                return FileObject.Name;
            }
        }

        public string Path
        {
            get
            {
                return FileObject.Path;
            }
        }

        public string FullPath
        {
            get
            {
                return FileObject.FullPath;
            }
        }

        public DateTime? LastWriteTime
        {
            get
            {
                // Roots show the newest write time among their children; files and folders show
                // their own.
                DateTime dateTime = (FileObject.IsRoot ? FileObject.ChildrenMaxLastWriteTime : FileObject.LastWriteTime);
                // An unset default DateTime becomes null so the cell shows nothing.
                if (dateTime == default(DateTime))
                {
                    return null;
                }
                return dateTime;
            }
        }

        public long? ChildrenCount
        {
            get
            {
                if (!FileObject.IsFolder)
                {
                    return null;
                }
                return FileObject.ChildrenCount;
            }
        }

        public long? ChildrenLength
        {
            get
            {
                // Folders report their ChildrenLength; files report their own Length.
                return FileObject.IsFolder ? FileObject.ChildrenLength : FileObject.Length;
            }
        }
    }
}
