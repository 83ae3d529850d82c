/*
 * Builds the per-user folder where settings files live: the local application-data folder combined
 * with fixed company and product subfolder names.
 */
using System;
using System.IO;

namespace DataManagement
{
    public static class ApplicationDataPathGetter
    {
        private const string CompanyName = "Northwind Devices";
        private const string ProductName = "MiraNeoDesktop";
        public static string ExpandAppDataPath()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(appDataPath, CompanyName, ProductName);
        }

    }
}
