/*
 * Wraps a FileGroup for editing in the UI. It shows the group's extensions as comma-separated text
 * and, on write, checks the text against a pattern and turns it into a list of upper-case
 * extensions with duplicates removed. Name falls back to a localized label for the group's content
 * type when no name is set. Enabled is a selection flag held only on this view model, not on the
 * FileGroup.
 */
using MelsaRa.FileBackup.LibEngine.DataStructures;
using MelsaRa.Shared.LibUI.MicroMVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class FileGroupViewModel : ObservableObject
    {
        /// <summary>
        /// Accepts one or more ASCII letters, digits, commas, spaces, CR or LF characters; text
        /// with a dot or a wildcard fails.
        /// </summary>
        private static readonly Regex _regex = new Regex("^[0-9a-zA-Z,\r\n ]+$");

        public FileGroup FileGroup { get; private set; }

        public string FileExtensions
        {
            get
            {
                if (FileGroup.FileExtensions == null)
                {
                    return "";
                }
                return string.Join(", ", FileGroup.FileExtensions);
            }
            set
            {
                // Example: "jpg, Png\r\nJPG" loses its spaces, has CRLF turned into commas to give
                // "jpg,Png,JPG", and yields [JPG, PNG]. Empty parts from doubled commas are
                // skipped. Null, empty or rejected text sets the list to null, which the getter
                // shows as "".
                if (value != null && IsTextAllowedInFileExtensions(value))
                {
                    string normalized = value.Replace(" ", "").Replace("\r\n", ",");
                    string[] parts = normalized.Split(',');
                    FileGroup.FileExtensions = new List<string>();
                    foreach (string text in parts)
                    {
                        if (!string.IsNullOrEmpty(text) && !FileGroup.FileExtensions.Contains(text.ToUpperInvariant()))
                        {
                            FileGroup.FileExtensions.Add(text.ToUpperInvariant());
                        }
                    }
                }
                else
                {
                    FileGroup.FileExtensions = null;
                }
            }
        }

        public static bool IsTextAllowedInFileExtensions(string text)
        {
            return _regex.IsMatch(text);
        }

        public FileGroup.ContentType FileType
        {
            get
            {
                return FileGroup.FileType;
            }
        }

        /// <summary>
        /// Starts true, so a newly built view model counts as selected until SetEnabled changes it.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(FileGroup.Name))
                {
                    return GetTextFromType(FileGroup.FileType);
                }
                return FileGroup.Name;
            }
            set
            {
                FileGroup.Name = value;
            }
        }

        public static string GetTextFromType(FileGroup.ContentType fileType)
        {
            switch (fileType)
            {
                // Content types not listed below get an empty label.
                default:
                    return "";
                case FileGroup.ContentType.None:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_AllFiles;
                case FileGroup.ContentType.Photo:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_Photo;
                case FileGroup.ContentType.PhotoRaw:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_PhotoRaw;
                case FileGroup.ContentType.Picture:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_Pictures;
                case FileGroup.ContentType.Video:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_Video;
                case FileGroup.ContentType.Music:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_Music;
                case FileGroup.ContentType.Office:
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroup_Type_Office;
            }
        }

        public FileGroupViewModel(FileGroup fileGroup)
        {
            FileGroup = fileGroup;
        }
    }
}
