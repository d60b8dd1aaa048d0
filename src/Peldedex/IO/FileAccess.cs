/*
 * Implements the platform file operations directly on System.IO, joining each path as directory
 * plus file name with no separator added, so directories are passed with a trailing separator, as
 * in "/Saves/" plus "data". Writes first create a missing directory and file, and retry once after
 * resetting attributes when access is denied. Reads and listings report through callbacks that run
 * before the method returns, giving false and null when the file or directory is absent, while
 * ReadText and ReadBytes return an empty string or null instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Peldedex.Logs;
using UnityEngine.Events;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Peldedex.IO
{
    public class FileAccess : PlatformFileAccess
    {
        public override void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Any exception other than UnauthorizedAccessException, such as an IOException from a
        /// locked file, is not caught and reaches the caller.
        /// </summary>
        public override void Write(string directory, string fileName, string data)
        {
            string savePath = directory + fileName;
            
            if (!File.Exists(savePath))
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // Create returns an open stream; closing it at once releases the handle so the
                // WriteAllText below can open the file.
                File.Create(savePath).Close();
            }
            
            try
            {
                File.WriteAllText(savePath, data);
            }
            catch (UnauthorizedAccessException e)
            {
                try
                {
                    // Resets attributes such as read-only and retries once; if the retry also
                    // fails, the message of the first exception is logged and nothing is thrown.
                    File.SetAttributes(savePath, FileAttributes.Normal);
                    File.WriteAllText(savePath, data);
                }
                catch (Exception )
                {
                    Log.PostError(e.Message);
                }
            }
        }

        /// <summary>
        /// Same steps as the text overload, writing raw bytes instead.
        /// </summary>
        public override void Write(string directory, string fileName, byte[] data)
        {
            string savePath = directory + fileName;
            
            if (!File.Exists(savePath))
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.Create(savePath).Close();
            }
            
            try
            {
                File.WriteAllBytes(savePath, data);
            }
            catch (UnauthorizedAccessException e)
            {
                try
                {
                    File.SetAttributes(savePath, FileAttributes.Normal);
                    File.WriteAllBytes(savePath, data);
                }
                catch (Exception )
                {
                    Log.PostError(e.Message);
                }
            }
        }

        public override void Read(string directory, string fileName, UnityAction<bool, string> onReadFinished)
        {
            string savePath = directory + fileName;
            
            if (!File.Exists(savePath))
            {
                // The callback runs synchronously, so callers see the result before this method
                // returns.
                onReadFinished?.Invoke(false, null);
                return;
            }
            
            string data = File.ReadAllText(savePath);
            onReadFinished?.Invoke(true, data);
        }

        public override void Read(string directory, string fileName, UnityAction<bool, byte[]> onReadFinished)
        {
            string savePath = directory + fileName;
            
            if (!File.Exists(savePath))
            {
                onReadFinished?.Invoke(false, null);
                return;
            }
            
            byte[] data = File.ReadAllBytes(savePath);
            onReadFinished?.Invoke(true, data);
        }

        public override string ReadText(string directory, string fileName)
        {
            string savePath = directory + fileName;
            
            // A missing file gives an empty string here but null from ReadBytes, so a missing file
            // and an empty one look the same to callers of this method.
            if (!File.Exists(savePath))
                return string.Empty;
            
            return File.ReadAllText(savePath);
        }

        public override byte[] ReadBytes(string directory, string fileName)
        {
            string savePath = directory + fileName;
            
            if (!File.Exists(savePath))
                return null;
            
            return File.ReadAllBytes(savePath);
        }

        public override void Copy(string directory, string newDirectory, string fileName, string newFileName)
        {
            string oldPath = directory + fileName,
                newPath = newDirectory + newFileName;
            
            // This overload of File.Copy does not overwrite, so an existing target file throws.
            File.Copy(oldPath, newPath);
        }

        public override void Delete(string directory, string fileName)
        {
            string savePath = directory + fileName;
            
            // Deleting an absent file does nothing.
            if (!File.Exists(savePath))
                return;
            
            File.Delete(savePath);
        }

        public override void DeleteAllFilesInDirectory(string directory)
        {
            var targetDirectory = new DirectoryInfo(directory);

            foreach (var file in targetDirectory.GetFiles())
            {
                File.Delete(file.FullName);
            }
            
            // Only top-level files are removed first, and this non-recursive delete throws if the
            // directory still holds subdirectories.
            Directory.Delete(targetDirectory.FullName);
        }

        public override void GetAllFileNamesInDirectory(string directory, bool searchSubDirectories, UnityAction<bool, List<string>> onDirectorySearchComplete)
        {
            if (!Directory.Exists(directory))
            {
                onDirectorySearchComplete?.Invoke(false, null);
                return;
            }
            
            var d = new DirectoryInfo(directory);
            var files = d.GetFiles();
            var fileNames = new List<string>();

            foreach (var file in files)
            {
                // Only bare names are collected, not paths, so equal names from different folders
                // appear more than once.
                fileNames.Add(file.Name);
            }

            // Searches just one level down, so files in deeper subdirectories are not listed; for
            // example, a.txt plus Sub/b.txt gives a.txt and b.txt.
            if (searchSubDirectories)
            {
                var subDirectories = d.GetDirectories();

                foreach (var subDirectory in subDirectories)
                {
                    foreach (var file in subDirectory.GetFiles())
                    {
                        fileNames.Add(file.Name);
                    }
                }
            }

            onDirectorySearchComplete?.Invoke(true, fileNames);
        }

        public override void GetAllDirectoryNamesInDirectory(string directory, UnityAction<bool,List<string>> onDirectorySearchComplete)
        {
            if (!Directory.Exists(directory))
            {
                onDirectorySearchComplete?.Invoke(false, null);
                return;
            }
            
            var directories = Directory.GetDirectories(directory);

            if (directories == null)
            {
                onDirectorySearchComplete?.Invoke(false, null);
                return;
            }
            
            var directoryNames = new List<string>(directories.Length);

            foreach (var dir in directories)
            {
                // GetDirectories returns paths that start with the given directory, and removing
                // that prefix leaves the bare name, so "Saves/" with "Saves/Slot1" gives "Slot1";
                // without a trailing separator on the argument, the separator stays in front of
                // each name.
                directoryNames.Add(dir.Remove(dir.IndexOf(directory), directory.Length));
            }
            
            onDirectorySearchComplete?.Invoke(true, directoryNames);
        }

        public static char[] GetInvalidFileNameChars() => Path.GetInvalidFileNameChars();
    }
}
