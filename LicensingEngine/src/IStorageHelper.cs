/*
 * Stores, loads and deletes the saved license as raw text.
 */
namespace LicensingEngine
{
    public interface IStorageHelper
    {
        void DeleteLicenseFile();
        string LoadLicensingInfo(); 
        void SaveLicensingInfo(string textToSave);
    }
}
