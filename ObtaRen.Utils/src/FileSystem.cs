/*
 * Wraps file and directory operations on paths taken relative to the user's documents folder,
 * which GetFullPath prepends in every method. Each operation catches its own exceptions, logs them
 * and reports failure through its return value: an empty array, false or null, or nothing for void
 * methods. AppendToFile and TruncFile together keep a line-based log file: each append adds a
 * line, and truncation drops the oldest lines once a size limit is passed.
 */
using System;
using System.IO;
using System.Linq;
using Environment = System.Environment;

namespace ObtaRen.Utils
{
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// Path.Combine returns filePath unchanged when it is already rooted, so absolute paths
        /// bypass the documents folder.
        /// </summary>
        public string GetFullPath(string filePath)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filePath);
        }

        /// <summary>
        /// Returns the full paths of the files directly in the folder, or an empty array when the
        /// folder is missing or cannot be read.
        /// </summary>
        public string[] GetFilesIn(string filePath)
        {
            try
            {
                return Directory.GetFiles(GetFullPath(filePath)) ?? new string[0];
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get list of files", ex);
                return new string[0];
            }
        }

        public bool FileExists(string filePath)
        {
            try
            {
                string path = GetFullPath(filePath);
                var exists = File.Exists(path);
                Logger.Info($"Check if file exits: {path}; result={exists}");
                return exists;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not check if file exits", ex);
                return false;
            }
        }

        public void AppendToFile(string filePath, string text)
        {
            try
            {
                // The newline goes before the text, so each call starts a new line and a freshly
                // created file begins with an empty line.
                File.AppendAllText(GetFullPath(filePath), "\r\n" + text);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while appending to file", ex);
            }
        }

        /// <summary>
        /// Once the file reaches maxSizeBytes, drops lines from the start until the estimated size
        /// is at most sizeBytesAfterTrunc; a missing or smaller file is left alone.
        /// </summary>
        public void TruncFile(string filePath, long maxSizeBytes, long sizeBytesAfterTrunc)
        {
            try
            {
                var path = GetFullPath(filePath);
                if (!File.Exists(path))
                    return;

                var fileInfo = new FileInfo(path);
                if (fileInfo.Length < maxSizeBytes)
                    return;

                // RemoveEmptyEntries also drops the empty first line that AppendToFile leaves at
                // the start of the file.
                var lines = File.ReadAllText(path).Split(new []{ "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var currentSize = fileInfo.Length;
                int i = 0;
                // The estimate subtracts each dropped line's character count: a 1200-byte file of
                // 100-character lines with a 600 target drops six lines, reaching 600 at i = 6.
                for (; i < lines.Length && currentSize > sizeBytesAfterTrunc; currentSize -= lines[i].Length, i++)
                { }

                // WriteAllLines rewrites the remaining lines, ending each one with the platform
                // newline.
                File.WriteAllLines(path, lines.Skip(i).ToArray());
            }
            catch (Exception ex)
            {
                Logger.Error("Error while truncating file", ex);
            }
        }

        /// <summary>
        /// Returns the full path written, or null on failure; an existing file is overwritten.
        /// </summary>
        public string SaveToFile(string filePath, byte[] bytes)
        {
            try
            {
                var path = GetFullPath(filePath);
                File.WriteAllBytes(path, bytes);
                Logger.Info("Saved file " + path);
                return path;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not save file", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null on any failure, including a missing file.
        /// </summary>
        public byte[] ReadFromFile(string filePath)
        {
            try
            {
                var path = GetFullPath(filePath);
                var data = File.ReadAllBytes(path);
                Logger.Info($"Read file {path}, length={data?.Length}");
                return data;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not read file", ex);
                return null;
            }
        }

        public void DeleteFile(string filePath)
        {
            try
            {
                var path = GetFullPath(filePath);
                File.Delete(path);
                Logger.Info("Deleted file " + path);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not delete file", ex);
            }
        }

        public bool RenameFile(string filePath, string newFilePath)
        {
            try
            {
                var path = GetFullPath(filePath);
                var newPath = GetFullPath(newFilePath);
                // File.Move fails when the target already exists, which is reported as false.
                File.Move(path, newPath);
                Logger.Info("Moved file from " + path + " to " + newPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not move file", ex);
                return false;
            }
        }

        public void DeleteDirectory(string dirPath)
        {
            try
            {
                var path = GetFullPath(dirPath);
                // Deletes recursively, including all contents.
                Directory.Delete(path, true);
                Logger.Info("Deleted directory " + path);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not delete directory", ex);
            }
        }

        public bool RenameDirectory(string dirPath, string newDirPath)
        {
            try
            {
                var path = GetFullPath(dirPath);
                var newPath = GetFullPath(newDirPath);
                Directory.Move(path, newPath);
                Logger.Info("Moved directory from " + path + " to " + newPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not move directory", ex);
                return false;
            }
        }

        public bool DirectoryExists(string dirPath)
        {
            try
            {
                var path = GetFullPath(dirPath);
                var exists = Directory.Exists(path);
                Logger.Info($"Check if directory exits: {path}; result={exists}");
                return exists;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not check if directory exits", ex);
                return false;
            }
        }

        public bool CreateDirectory(string directoryName)
        {
            try
            {
                // Builds the same path as GetFullPath; it also succeeds when the directory already
                // exists.
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), directoryName));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not create directory", ex);
                return false;
            }
        }
    }
}
