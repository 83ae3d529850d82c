/*
 * Contract for turning a license object into a string and back.
 */
namespace LicensingEngine
{
    public interface IEncryption<TObject>
    {
        string Encrypt(TObject license);
        TObject Decrypt(string encryptedText);
    }

    
}
