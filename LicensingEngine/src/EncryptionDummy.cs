using Newtonsoft.Json;

namespace LicensingEngine
{
    /// <summary>
    /// This class is used for testing licensing engine
    /// </summary>
    public class EncryptionDummy<TObject>:IEncryption<TObject>
    {
        /// <summary>
        /// Not used here; output is plain JSON.
        /// </summary>
        public string Password { get; set; }

        public string Encrypt(TObject license)
        {
            return JsonSerializer.Serialize(license, true);
        }

        public TObject Decrypt(string encryptedText)
        {
            return JsonSerializer.Deserialize<TObject>(encryptedText);
        }
    }
}
