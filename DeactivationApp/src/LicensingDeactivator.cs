/*
 * Builds a licensing engine that uses an internet operations handler and local license data kept
 * in isolated storage, then asks it to deactivate the license. Construction and the deactivation
 * call both run inside Task.Run, so the caller's thread stays free while it awaits the status.
 */
using System.Threading.Tasks;
using LicensingEngine;

namespace DeactivationApp
{
    public class LicensingDeactivator
    {
        public async Task<ELicenseStatus> Deactivate()
        {
            // Task.Run with an async lambda unwraps the inner task, so callers get the engine's
            // status directly rather than a nested task.
            return await Task.Run(async () =>
            {
            // The system identifier is used as the encryption password for the stored license
            // data.
            var identifier = SystemIdentifierGetter.SystemId;
            var filename = $"license.txt";
            var engine = new LicensingEngine.LicensingEngine
                         {
                             LicensingChecker = new LicensingChecker
                             {
                                 LicenseOperationsHandler = new LicenseOperationsHandlerInternet(),
                             },

                             DataManagement = new LicensingDataManagement
                                              {
                                                  Encryption = new Encryption<LicensingLocalDetails>
                                                               {
                                                                   Password = identifier,
                                                               },

                                                  StorageHelper = new IsolatedStorageHelper()
                                                                  {
                                                                      FileName = filename
                                                                  }
                                              }
                         };
                return await engine.DeactivateLicense();
            });
        }
    }
}
