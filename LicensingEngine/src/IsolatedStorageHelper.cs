/*
 * Keeps the license text in one file, named by FileName, inside the machine-wide isolated store
 * for the assembly. Each operation opens the store afresh and disposes of it. When the store
 * cannot be opened, the failure is logged: delete and save then do nothing, and load returns null,
 * the same as for a missing file.
 */
using log4net;
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace LicensingEngine
{
    public class IsolatedStorageHelper : IStorageHelper
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(IsolatedStorageHelper));

        public string FileName { get; set; }

        /// <summary>
        /// Returns null instead of throwing, so each of the three callers below checks for null
        /// before touching the store.
        /// </summary>
        private IsolatedStorageFile GetIsolatedStorage()
        {
            try
            {
                return IsolatedStorageFile.GetMachineStoreForAssembly();
            }
            catch (Exception e)
            {
                Log.Warn($"Unable to open isolated storage. Exception: {e}");
                return null;
            }
        }

        public void DeleteLicenseFile()
        {
            using var storage = GetIsolatedStorage();
            if (storage != null && storage.FileExists(FileName))
            {
                storage.DeleteFile(FileName);
            }
        }

        public string LoadLicensingInfo()
        {
            using var storage = GetIsolatedStorage();
            if (storage == null || !storage.FileExists(FileName))
            {
                return null;
            }
            using var stream = storage.OpenFile(FileName, FileMode.Open, FileAccess.Read);
            using var reader = new StreamReader(stream);                
            return reader.ReadToEnd();
        }

        public void SaveLicensingInfo(string textToSave)
        {
            using var storage = GetIsolatedStorage();
            if (storage != null)
            {
                // CreateFile replaces any existing file, so the previous license text is
                // overwritten rather than appended to.
                using var stream = storage.CreateFile(FileName);
                using var writer = new StreamWriter(stream);
                writer.Write(textToSave);
            }
        }

    }
}
