/*
 * Abstracts file storage so shared code avoids platform file APIs. Logger appends lines to
 * logs.txt, and SettingsService checks, reads and saves settings.dat as UTF-8 bytes.
 */
namespace ObtaRen.Utils
{
    public interface IFileSystem
    {
        string GetFullPath(string filePath);
        string[] GetFilesIn(string filePath);
        string SaveToFile(string filePath, byte[] bytes);
        void AppendToFile(string filePath, string text);
        /// <summary>
        /// Logger calls this on every twelfth append, passing 1331200 as the limit and 819200 as
        /// the size to keep.
        /// </summary>
        void TruncFile(string filePath, long maxSizeBytes, long sizeBytesAfterTrunc);
        byte[] ReadFromFile(string fileName);
        void DeleteFile(string filePath);
        bool CreateDirectory(string directoryName);
        bool FileExists(string filePath);
        bool DirectoryExists(string dirPath);
        void DeleteDirectory(string dirPath);
        bool RenameDirectory(string dirPath, string newDirPath);
        bool RenameFile(string filePath, string newFilePath);
    }
}
