/*
 * Loads and saves one TParameters object as JSON at the path given to the constructor. Loading is
 * forgiving: a missing file, or any read or parse error, yields the defaults. Saving logs errors
 * and rethrows them to the caller. Subclasses can override the defaults, the load routine and the
 * public save.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace FeedbackReporter
{
    public class ParametersManager<TParameters> where TParameters : class, new()
    {
        protected string ParametersFilePath { get; set; }

        public ParametersManager(string parametersFullPath)
        {
            ParametersFilePath = parametersFullPath;      
        }


        protected virtual TParameters GetDefaultParameters()
        {
            return new TParameters();
        }

        protected virtual TParameters LoadParameters(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    // A file whose JSON is the literal null deserializes to null, and that null is
                    // returned as is rather than replaced by defaults.
                    var result = SerializerHelper.Deserialize<TParameters>(json);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("An error occurred in ParametersManager.LoadParams, exception: " + ex.Message);
            }

            return GetDefaultParameters();
        }



        public void SaveParameters(TParameters parameters, string filePath)
        {
            try
            {
                var json = SerializerHelper.Serialize(parameters, true);

                // The target folder is created first, so saving to a folder that does not exist
                // yet still succeeds.
                var dirName = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                File.WriteAllText(filePath, json);

            }
            catch (Exception ex)
            {
                Trace.TraceError("An error occurred in ParametersManager.SaveParams, exception: " + ex.Message);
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
