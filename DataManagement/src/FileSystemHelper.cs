/*
 * Creates a folder and any missing parent folders only if the folder is absent. If creation fails,
 * it logs a Trace warning with the exception message instead of throwing, so callers carry on.
 */
using System.Diagnostics;
using System.IO;
using System;

namespace DataManagement
{
    public static class FileSystemHelper
    {
        public static void CreateDirectoryIfNotExists(string pathToCreate)
        {
            try
            {
                if (!Directory.Exists(pathToCreate))
                {
                    Directory.CreateDirectory(pathToCreate);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Unable to create directory " + pathToCreate + ", exception " + e.Message);
            }

        }
    }
}
