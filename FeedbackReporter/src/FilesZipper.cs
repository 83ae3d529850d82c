/*
 * Packs a list of files into one zip archive and unpacks an archive into a folder, both flat: only
 * file names are kept, never folder paths. ZipFiles needs ArchiveFileName set first and writes to
 * ZipFilesDirectory joined with it, staging each file as a temporary copy before adding it.
 * RemoveZipFile deletes that same path. UnzipFiles works independently of both properties.
 * Failures are mostly reported through trace warnings and null returns rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace FeedbackReporter
{
    class FilesZipper
    {
        /// <summary>
        /// Defaults to the system temp folder; callers that want the archive elsewhere overwrite it
        /// before calling ZipFiles or RemoveZipFile.
        /// </summary>
        public string ZipFilesDirectory { get; set; } = Path.GetTempPath();
        public string ArchiveFileName { get; set; }

        /// <summary>
        /// Returns the full paths written, in archive entry order, or null when zipPath is null or
        /// empty. The target folder is created unless createFolderIfNotExist is false, in which
        /// case a missing folder throws DirectoryNotFoundException.
        /// </summary>
        public List<string> UnzipFiles(string zipPath, string folderToUnzip, bool createFolderIfNotExist = true)
        {
            if (string.IsNullOrEmpty(zipPath))
            {
                System.Diagnostics.Trace.TraceWarning("FilesZipper: UnzipFiles zipPath is null or empty");
                return null;
            }
            if (!Directory.Exists(folderToUnzip))
            {
                if (createFolderIfNotExist)
                {
                    Directory.CreateDirectory(folderToUnzip);
                }
                else
                {
                    throw new DirectoryNotFoundException($"Directory to unzip '{folderToUnzip}' not found and flag to create is false");
                }
            }
            List<string> unzippedFiles = new List<string>();
            using (FileStream stream = new FileStream(zipPath, FileMode.Open, FileAccess.Read))
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Only the entry's file name is used, so entries from subfolders land
                        // directly in folderToUnzip, and two entries with the same name leave the
                        // later one's content because File.Create truncates.
                        string fileName = entry.Name;
                        string destFileName = Path.Combine(folderToUnzip, fileName);
                        using (Stream outStream = entry.Open())
                        {
                            using (FileStream outFileStream = File.Create(destFileName))
                            {
                                outStream.CopyTo(outFileStream);
                            }
                        }
                        unzippedFiles.Add(destFileName);
                    }
                }
            }
            return unzippedFiles;
        }

        /// <summary>
        /// Returns the archive path on success, or null when ArchiveFileName is empty or the
        /// archive could not be written. Paths that do not exist are skipped without a warning; a
        /// failure on one file is traced and the remaining files are still packed.
        /// </summary>
        public string ZipFiles(List<string> filesToStore)
        {
            if (string.IsNullOrEmpty(ArchiveFileName))
            {
                System.Diagnostics.Trace.TraceWarning("FilesZipper: ArchiveFileName is null or empty");
                return null;
            }
            string filePath = GetZipFilePath();
            try
            {
                // FileMode.Create replaces any existing archive at the same path.
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
                    {
                        bool isValidCache = false;
                        string tempCache = null;
                        // Picks random folder names under the temp path until one that does not
                        // exist yet is found, so the staging folder belongs to this call alone.
                        while (!isValidCache)
                        {
                            tempCache = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                            if (!Directory.Exists(tempCache))
                            {
                                isValidCache = true;
                            }
                        }
                        Directory.CreateDirectory(tempCache);
                        try
                        {
                            foreach(var fp in filesToStore)
                            {
                                try
                                {
                                    if (!File.Exists(fp))
                                    {
                                        continue;
                                    }
                                    string fileNameInArchive = Path.GetFileName(fp);
                                    string fileToCopy = null;
                                    try
                                    {
                                        // Each file is copied into the staging folder under its
                                        // bare name and added from there, so the archive entry is
                                        // read from the copy, not from the source path.
                                        fileToCopy = Path.Combine(tempCache, fileNameInArchive);
                                        // A read-only leftover copy would make the overwriting
                                        // File.Copy below throw, so its read-only flag is cleared
                                        // first.
                                        if (File.Exists(fileToCopy))
                                        {
                                            // Unset readonly flag
                                            var attributes = File.GetAttributes(fileToCopy);
                                            if (attributes.HasFlag(FileAttributes.ReadOnly))
                                            {
                                                File.SetAttributes(fileToCopy, attributes & ~FileAttributes.ReadOnly);
                                            }
                                        }
                                        File.Copy(fp, fileToCopy, true);
                                        // Two source files with the same name in different folders
                                        // produce two entries with the same name in the archive.
                                        archive.CreateEntryFromFile(fileToCopy, fileNameInArchive, CompressionLevel.Fastest);
                                    }
                                    finally
                                    {
                                        // The staged copy is removed after every file, whether
                                        // packing it worked or not; a failed delete is ignored
                                        // here.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(fileToCopy))
                                            {
                                                File.Delete(fileToCopy);
                                            }
                                        }
                                        catch (Exception) { }
                                    }
                                } catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.TraceWarning($"Exception on packing file {fp}: {ex.Message}");
                                }
                            }

                        }
                        finally
                        {
                            // This delete is not recursive and succeeds only when every staged
                            // copy was removed; if it throws, the outer catch traces the failure
                            // and ZipFiles returns null.
                            Directory.Delete(tempCache);
                        }
                    }
                }
            } 
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning($"Unable to create an archive '{filePath}': {ex.Message}");
                return null;
            }
            return filePath;
        }

        private string GetZipFilePath()
        {
            return Path.Combine(ZipFilesDirectory, ArchiveFileName);
        }
        /// <summary>
        /// Deletes the archive at the current ZipFilesDirectory and ArchiveFileName; File.Delete
        /// does not throw for a missing file, and any other error is only traced.
        /// </summary>
        public void RemoveZipFile()
        {
            try
            {
                File.Delete(GetZipFilePath());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning($"RemoveZipFile(): unable to delete file, exception {ex.Message}");
                return;
            }
        }
    }
}
