using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using MiraNeoGuiBasic;

namespace DataManagement
{
    /// <summary>
    /// operace s mereni
    /// </summary>
    public class MeasurementOperationsHelper
    {
        /// <summary>
        /// Static, so IDs are unique across all helper instances in the process; the increment is
        /// not synchronised between threads.
        /// </summary>
        private static int NEXT_ID = 0;
        private const string AUTO_SAVED_PREFIX = "auto-saved_";
        /// <summary>
        /// adresar do ktereho se ukladaji defaultni pojmenovana mereni tj. auto ulozene
        /// </summary>
        private readonly string AutoSavedFolderName;
        /// <summary>
        /// kam se mereni uklada
        /// </summary>
        private readonly string _basePath;
        /// <summary>
        /// jake slozky se preskakuji pro vypocet jmene a cesty slozky
        /// </summary>
        private readonly List<string> FolderNamesToSkip;

        /// <summary>
        /// kazdy hlavni meneni dostane unikatni ID - tim se strasne zjednodusuji porovnavani a jinaci stavy - protoze to pak muze bejt i sloka tmp
        /// </summary>
        /// <returns></returns>
        protected int GetNexId()
        {
            return NEXT_ID++;
        }


        /// <summary>
        /// jak se jmenuje temp slozka
        /// </summary>
        private string TempFolderName { get; }

        /// <summary>
        /// ctor
        /// </summary>
        public MeasurementOperationsHelper(string basePath, string tempFolderPrefix, string tempFolderName = "tmp")
        {
            _basePath = basePath;
            // The temp folder sits under the prefix; its bare name is what GetAvailableFolders
            // filters out.
            TempFolderName = Path.Combine(tempFolderPrefix, tempFolderName);
            AutoSavedFolderName = Path.Combine(tempFolderPrefix, AUTO_SAVED_PREFIX);
            FolderNamesToSkip = new List<string> { tempFolderName };
        }

        /// <summary>
        /// convrert folders to (IDataItemModel)measurements
        /// </summary>
        /// <param name="folders"></param>
        /// <returns></returns>
        public List<DataItemModel> GetMeasurementsFromFileSystem(List<string> folders)
        {
            List<DataItemModel> data = new List<DataItemModel>();

            if (folders == null)
                return data;

            //first create measurements from disk
            foreach (string folder in folders)
            {
                if (!string.IsNullOrEmpty(Path.GetFileName(folder)))
                {
                    // The stored name is the path relative to the base, with the backslash
                    // separator assumed.
                    data.Add(new DataItemModel(GetNexId(), folder.Replace(_basePath + "\\", ""), GetFolderDate(folder)));
                }
            }

            return data;
        }

        /// <summary>
        /// vsechny slozky v default _basePath, rekuzivne
        /// </summary>
        /// <returns></returns>
        public List<string> GetAvailableFolders()
        {
            List<string> paths;
            try
            {
                //who does not exists??
                if (!Directory.Exists(_basePath))
                {
                    return null;
                }

                paths = new List<string> { _basePath };
                paths.AddRange(Directory.GetDirectories(_basePath, "*", SearchOption.AllDirectories).ToList());

                var folderNamesToSkip = GetFolderNamesToSkip();
                // A folder is hidden if any segment of its path matches a skip name, so all
                // subfolders of tmp are hidden too.
                return paths.Where(f => !f.Split('\\').Any(folderNamesToSkip.Contains)).ToList();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in GetMeasurementsFromFileSystem(). Keep on working. " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// vrati datum vytvoreni slozky
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private DateTime GetFolderDate(string folderPath)
        {
            return Directory.GetCreationTime(folderPath);
        }

        /// <summary>
        /// vrati plnou cestu ke slozce
        /// </summary>
        /// <param name="folderName"></param>
        public string GetFullFolderPath(string folderName)
        {
            return Path.Combine(_basePath, folderName);
        }

        /// <summary>
        /// odstranit slozku
        /// </summary>
        /// <param name="folderName"></param>
        public void RemoveMeasurementFolder(string folderName)
        {
            string folderPath = GetFullFolderPath(folderName);

            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }

        /// <summary>
        /// remove autosaved tmp folder
        /// </summary>
        public void RemoveAutosavedTempMeasurementFolder()
        {
            RemoveMeasurementFolder(TempFolderName);
        }

        /// <summary>
        /// vyrobit novou slozku. pokud jiz existuje a removeIfExists=true, smaze ji, pak znovu vyrobi
        /// </summary>
        /// <param name="folderName">nazev slozky</param>
        /// <param name="removeIfExists">pokud je true, pak existujici slozku smaze</param>
        /// <returns></returns>
        public DataItemModel CreateMeasurementFolder(string folderName, bool removeIfExists = false)
        {
            string folderPath = GetFullFolderPath(folderName);

            if (removeIfExists && Directory.Exists(folderPath))
                Directory.Delete(folderPath, true);

            Directory.CreateDirectory(folderPath);

            return new DataItemModel(GetNexId(), folderName, GetFolderDate(folderPath));
        }

        /// <summary>
        /// vytvorit temp slozku
        /// </summary>
        /// <returns></returns>
        public DataItemModel CreateTempMeasurementFolder()
        {
            var ret = CreateMeasurementFolder(TempFolderName);
            ret.IsAutoSaved = true;
            return ret;
        }

        /// <summary>
        /// pojmenuje slozku automaticky jako auto saved measurements a datem
        /// </summary>
        public DataItemModel CreateAutosavedMeasurementFolder()
        {
            string auto_saved_name = CreateAutosavedName();
            //create folder
            return CreateMeasurementFolder(auto_saved_name);
        }

        /// <summary>
        /// prejmenuje slozku
        /// </summary>
        /// <param name="srcFolderName"></param>
        /// <param name="dstFolderName"></param>
        public bool RenameMeasurementFolder(string srcFolderName, string dstFolderName)
        {
            string srcFolder = GetFullFolderPath(srcFolderName);

            if (Directory.Exists(srcFolder))
            {
                string dstFolder = GetFullFolderPath(dstFolderName);

                try
                {
                    // A failed move is logged and false comes back.
                    Directory.Move(srcFolder, dstFolder);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Unable to rename measurement folder. Exception: " + ex.Message);
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// vezme tmp slozku a prejmenuje ji - pokud nether srcobe, pak se srcNameVYpocita. lze tedy volat pouze metodu RenameTmpFolder()
        /// </summary>
        /// <param name="dstFolderName">Nazev noveho adresare - pokud nemena, vypocita se aut</param>
        public DataItemModel RenameTmpFolder(string dstFolderName = null)
        {
            if (string.IsNullOrEmpty(dstFolderName))
            {
                dstFolderName = CreateAutosavedName();
            }
            RenameMeasurementFolder(TempFolderName, dstFolderName);
            string folder = GetFullFolderPath(dstFolderName);

            // Folder date is read after the move; if the move failed, reading a missing folder's
            // creation time may throw or give a default date.
            return new DataItemModel(GetNexId(), dstFolderName, GetFolderDate(folder));
        }

        /// <summary>
        /// slozka existuje?
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public bool IsMeasurementExists(string folderName)
        {
            return Directory.Exists(GetFullFolderPath(folderName));
        }
        /// <summary>
        /// existuje auto saved measurment slozka?
        /// </summary>
        /// <returns></returns>
        public bool IsAutoSavedMeasurementExists()
        {
            return IsMeasurementExists(TempFolderName);
        }

        /// <summary>
        /// vytvoreni slozku pro mapu - dir v dir v dir se spolecnym parentem
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public string CreateMapShotFolder(string folderName, int x, int y)
        {
            string folderPath = GetFullFolderPath(folderName);
            string secondName = x.ToString() + "_" + y.ToString();

            string fullPath = Path.Combine(folderPath, secondName);

            FileSystemHelper.CreateDirectoryIfNotExists(fullPath);

            return fullPath;
        }

        /// <summary>
        /// nastaveni map shots - jen 1 slozka aktualni pro current shot
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public void RemoveMapShotFolder(string folderName, int x, int y)
        {
            string folderPath = GetFullFolderPath(folderName);
            string secondName = x.ToString() + "_" + y.ToString();

            string full_path = Path.Combine(folderPath, secondName);

            try
            {
                if (Directory.Exists(full_path))
                {
                    Directory.Delete(full_path, true);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Unable to delete folder '" + full_path + "', exception: " + ex.Message);
                // The warning is logged and then rethrown, so callers must handle a failed delete.
                throw;
            }
        }

        /// <summary>
        /// Vytvorit autosaved nazev adresare
        /// </summary>
        /// <returns></returns>
        public string CreateAutosavedName()
        {
            // Names have a resolution of one second, so two autosaves within the same second get
            // the same name.
            return AutoSavedFolderName + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// vrati adresare, ktery se v metode GetAvailableFolders preskakuji - nechteji se zobrazit napr. tmp
        /// </summary>
        /// <returns></returns>
        public List<string> GetFolderNamesToSkip()
        {
            // The live list is returned, so changes by callers affect later filtering.
            return FolderNamesToSkip;
        }

        /// <summary>
        /// pridat casto pouzivany adresar, ktery se ma skryvat mezi temi, ktere se prochazi
        /// </summary>
        /// <param name="folderName"></param>
        public void AddFolderNameToSkip(string folderName)
        {
            if (!FolderNamesToSkip.Contains(folderName))
                FolderNamesToSkip.Add(folderName);
        }

        /// <summary>
        /// zkopirovat adresar do nekam
        /// </summary>
        /// <param name="dataName"></param>
        /// <param name="path"></param>
        public void CopyMeasurementFolder(string dataName, string path)
        {
            string folder = GetFullFolderPath(dataName);
            if (Directory.Exists(folder) && Directory.Exists(path))
            {
                try
                {
                    CopyFolderRecursively(folder, Path.Combine(path, dataName));
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("An exception occurred in CopyMeasurementFolder(" + dataName + "," + path + "): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// utility, zkopiruje adresar do jineho, obsahuje i son obsahy: podadresare a jejich subor/subdir
        /// If the destination  directory does not exist, it will be created.
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="dstFolder"></param>
        protected void CopyFolderRecursively(string srcFolder, string dstFolder)
        {
            if (!Directory.Exists(srcFolder))
                return;

            if (!Directory.Exists(dstFolder))
                Directory.CreateDirectory(dstFolder);

            //copy files
            foreach (string file in Directory.GetFiles(srcFolder))
            {
                string fileName = Path.GetFileName(file);
                string destFileName = Path.Combine(dstFolder, fileName);

                // File.Copy does not overwrite, so copying into a destination that already has the
                // files throws; CopyMeasurementFolder catches and logs it.
                File.Copy(file, destFileName);
            }

            //recursively - copy subfolders
            foreach (string subFolder in Directory.GetDirectories(srcFolder))
            {
                string subFileName = Path.GetFileName(subFolder);
                string newDstFolder = Path.Combine(dstFolder, subFileName);

                CopyFolderRecursively(subFolder, newDstFolder);
            }
        }
    }
}
