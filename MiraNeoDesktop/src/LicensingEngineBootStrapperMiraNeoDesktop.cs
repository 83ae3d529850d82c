/*
 * Tells the licensing engine which product it licenses, taking name, ID and alias from
 * A1040UIIdentification; LicenseChecker hands it to the licensing controller.
 */
using LicensingEngine;
using MiraNeoDiagnostics.Basic;

namespace MiraNeoDesktop
{
    class LicensingEngineBootStrapperMiraNeoDesktop : LicensingEngineBootStrapper
    {
        public LicensingEngineBootStrapperMiraNeoDesktop()
        {
            SupportedProduct = new LicensedProduct()
            {
                ProductName = A1040UIIdentification.HW_PUBLIC_NAME,
                ProductId = A1040UIIdentification.HW_ID,
                ProductNameAlias = A1040UIIdentification.HW_ALIAS_NAME
            };
        }
    }
}
