/*
 * Reads and writes one parameters object as a JSON file. Subclasses supply the file name and may
 * supply a fallback value. The path-less LoadParameters and SaveParameters combine RootPath with
 * that name, so RootPath must be set first. Loading swallows errors and falls back to
 * GetDefaultParameters, while saving logs and rethrows.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DataManagement
{
    /// <summary>
    /// Provide access to operations with parameters instance
    /// </summary>
    /// <typeparam name="TParameters">parameters type</typeparam>
    public abstract class ParametersManager<TParameters>
       where TParameters : class
    {
        protected abstract string ParametersFileName { get; }
        /// <summary>
        /// The root path for parameter files, e.g. @"C:\Data\"
        /// </summary>
        public string RootPath { get; set; }

        protected string ParametersFilePath
        {
            get
            {
                // A null or empty root throws here, so both path-less calls fail before touching
                // the disk.
                if (string.IsNullOrEmpty(RootPath))
                {
                    throw new ArgumentNullException(nameof(RootPath), "Root path is not set prior use!!!");
                }
                return Path.Combine(RootPath, ParametersFileName);
            }
        }

        protected ParametersManager(string rootPath = null)
        {
            RootPath = rootPath;
        }

        protected virtual TParameters GetDefaultParameters()
        {
            return default;
        }
                
        public virtual TParameters LoadParameters(string filePath)
        {
            try
            {
                // A missing file is not treated as an error and goes straight to the default
                // below.
                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    return SerializerHelper.Deserialize<TParameters>(json);
                }
            }
            catch (Exception exc)
            {
                // Read and parse failures are only traced, not rethrown, so a corrupt file also
                // yields the default.
                Trace.TraceError($"An error occurred in ParametersManager.LoadParams, exception: {exc.Message}");
            }
            return GetDefaultParameters();
        }

        public void SaveParameters(TParameters parameters, string filePath)
        {
            try
            {
                string serialize = SerializerHelper.Serialize(parameters, true);

                // For "C:\Data\app.json" this gives "C:\Data", which is created if absent so that
                // a first save succeeds.
                string fileDir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }
                File.WriteAllText(filePath, serialize);

            }
            catch (Exception exception)
            {
                Trace.TraceError($"An error occurred in ParametersManager.SaveParams, exception: {exception.Message}");
                // Unlike loading, a failed save reaches the caller after it is logged.
                throw;
            }
        }

        public TParameters LoadParameters()
        {
            return LoadParameters(ParametersFilePath);
        }

        public virtual void SaveParameters(TParameters config)
        {
            SaveParameters(config, ParametersFilePath);
        }

    }
}
