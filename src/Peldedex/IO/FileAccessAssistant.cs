using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Peldedex.IO
{
    /// <summary>
    /// Static front for file access. Initialize must run before any other call, or every method
    /// hits a null platform instance.
    /// </summary>
    public static class FileAccessAssistant
    {
        private static PlatformFileAccess _fileAccess;

        /// <summary>
        /// Separators shared with the save format in SaveData; changing one makes older save files
        /// unreadable.
        /// </summary>
        public const char IDENTIFIER_SEPARATOR = '>';
        public const char VARIABLE_SEPARATOR = ';';
        public const char VECTOR_SEPARATOR = '|';
        public const char LINE_SEPARATOR = '\n';
        public const char CLASS_SEPARATOR = '%';
        public const char LINE_ENDING = '\r';
        
        /// <summary>
        /// A fixed culture keeps number formats the same across player locales.
        /// </summary>
        private static CultureInfo _serializationCultureInfo = new CultureInfo("en-GB");
        
        public static CultureInfo DefaultCultureInfo => _serializationCultureInfo;
        
        /// <summary>
        /// This method is needed to get the file access class for the correct platform.
        /// If you need additional platform access implementations, be sure to add them to this method!!!
        /// </summary>
        public static void Initialize()
        {
            _fileAccess = new FileAccess();
        }

        public static void CreateDirectory(string path)
        {
            _fileAccess.CreateDirectory(path);
        }
        
        /// <summary>
        /// Save data as a text file.
        /// </summary>
        /// <param name="directory">The directory the file will be saved to. Use DataPath.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="data">The data being saved.</param>
        public static void Write(string directory, string fileName, string data)
        {
            _fileAccess.Write(directory, fileName, data);
        }
        
        /// <summary>
        /// Save data as a binary file.
        /// </summary>
        /// <param name="directory">The directory the file will be saved to. Use DataPath.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="data">The data being saved.</param>
        public static void Write(string directory, string fileName, byte[] data)
        {
            _fileAccess.Write(directory, fileName, data);
        }

        /// <summary>
        /// Read a text file from disk.
        /// </summary>
        /// <param name="directory">The directory the file will be read from. Use DataPath.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="onReadFinished">The calback event of a successful (bool: true) or failed read (bool: false).</param>
        public static void Read(string directory, string fileName, UnityAction<bool, string> onReadFinished)
        {
            _fileAccess.Read(directory, fileName, onReadFinished);
        }
        
        /// <summary>
        /// Read a binary file from disk.
        /// </summary>
        /// <param name="directory">The directory the file will be read from. Use DataPath.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="onReadFinished">The calback event of a successful (bool: true) or failed read (bool: false).</param>
        public static void Read(string directory, string fileName, UnityAction<bool, byte[]> onReadFinished)
        {
            _fileAccess.Read(directory, fileName, onReadFinished);
        }

        public static string ReadText(string directory, string fileName)
        {
            return _fileAccess.ReadText(directory, fileName);
        }

        public static byte[] ReadBytes(string directory, string fileName)
        {
            return _fileAccess.ReadBytes(directory, fileName);
        }

        public static void Copy(string directory, string newDirectory, string fileName, string newFileName)
        {
            _fileAccess.Copy(directory, newDirectory, fileName, newFileName);
        }
        
        /// <summary>
        /// Deletes a file if it exists.
        /// </summary>
        /// <param name="directory">The directory the file will be read from. Use DataPath.</param>
        /// <param name="fileName">The name of the file.</param>
        public static void Delete(string directory, string fileName)
        {
            _fileAccess.Delete(directory, fileName);
        }

        public static void DeleteAllFilesInDirectory(string directory)
        {
            _fileAccess.DeleteAllFilesInDirectory(directory);
        }

        public static void GetAllFileNamesInDirectory(string directory, bool searchSubDirectories, UnityAction<bool, List<string>> onDirectorySearchComplete)
        {
            _fileAccess.GetAllFileNamesInDirectory(directory, searchSubDirectories, onDirectorySearchComplete);
        }
        
        public static void GetAllDirectoryNamesInDirectory(string directory, UnityAction<bool, List<string>> onDirectorySearchComplete)
        {
            _fileAccess.GetAllDirectoryNamesInDirectory(directory, onDirectorySearchComplete);
        }
        
        /// <summary>
        /// Gets illegal characters for a file name, if you want to verify the name.
        /// </summary>
        /// <returns>A list of invalid characters.</returns>
        public static char[] GetInvalidFileNameChars() => FileAccess.GetInvalidFileNameChars();

        public static string ByteArrayToString(byte[] data)
        {
            // Reads the raw bytes that StringToByteArray returns.
            if (data == null)
                return null;

            return Encoding.Default.GetString(data);
        }

        public static byte[] StringToByteArray(string data)
        {
            // Empty or null input gives null rather than an empty array.
            return string.IsNullOrEmpty(data) ? null : Encoding.Default.GetBytes(data);
        }
    }
}
