/*
 * Shared file-writing base for the savers. The constructor creates the root directory if it is
 * missing, and SaveFile creates its target directory on demand and writes several byte arrays, in
 * order, into one file. Both catch every exception and only trace it, so no failure reaches the
 * caller.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DataFileOperations
{
    public abstract class BaseDataSaver
    {
        #region FIELDS
        protected readonly string _rootDirectoryToSave;
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// A failure to create the directory is traced, not thrown, so the object is still built.
        /// </summary>
        protected BaseDataSaver(string rootDirectoryToSave)
        {
            _rootDirectoryToSave = rootDirectoryToSave;

            try
            {
                if(!Directory.Exists(_rootDirectoryToSave))
                {
                    Trace.TraceInformation($"Directory to save data does not exist. Create \'{_rootDirectoryToSave}\'");
                    Directory.CreateDirectory(_rootDirectoryToSave);
                }
            }
            catch(Exception e)
            {
                Trace.TraceError($"An exception occured in constructor of {nameof(BaseDataSaver)}: {e.Message}");
            }

        }
        #endregion

        #region METHODS

        /// <summary>
        /// File.Create replaces any existing file of that name. Arrays are written raw, with no
        /// length prefix, so data {h, d} gives h's bytes followed by d's. A null array throws
        /// inside the try, and the file keeps whatever was written before it.
        /// </summary>
        protected void SaveFile(string dirToSave, string fileName, params byte[][] data)
        {
            try
            {
                if(!Directory.Exists(dirToSave))
                {
                    Directory.CreateDirectory(dirToSave);
                }

                using(BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(dirToSave, fileName))))
                {
                    foreach(byte[] arr in data)
                    {
                        writer.Write(arr);
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceError($"Saving data caused an exception: {e.Message}");
            }

        }

        #endregion
    }
}
