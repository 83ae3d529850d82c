using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace LicensingEngine
{
    public class Encryption<TObject> : IEncryption<TObject>
    {
        /// <summary>
        /// The salt is fixed, so the same password always yields the same key and IV.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public string Password { get; set; }

        /// <summary>
        /// Text is encoded as UTF-16 before encryption; DecryptString must decode with the same
        /// encoding.
        /// </summary>
        private static string EncryptString(string clearText, string password)
        {
            if (password == null) throw new ArgumentNullException("password");
            // First we need to turn the input string into a byte array.
            byte[] clearBytes = new UnicodeEncoding().GetBytes(clearText);

            // Then, we need to turn the password into Key and IV
            // We are using salt to make it harder to guess our key
            // using a dictionary attack.
            var pdb = new Rfc2898DeriveBytes(password, Salt);
            

            // Now get the key/IV and do the encryption using the
            // function that accepts byte arrays.
            // Using Rfc2898DeriveBytes object we are first getting
            // 32 bytes for the Key
            // (the default Rijndael key length is 256bit = 32bytes)
            // and then 16 bytes for the IV.
            // IV should always be the block size, which is by default
            // 16 bytes (128 bit) for Rijndael.
            byte[] encryptedData = EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            // Base64 keeps the ciphertext storable as text in the license file.
            return Convert.ToBase64String(encryptedData);
        }

        private static byte[] EncryptString(byte[] clearText, byte[] key, byte[] iv)
        {
            // Create a MemoryStream that is going to accept the
            // encrypted bytes
            var ms = new MemoryStream();

            // Create a symmetric algorithm.
            using (var alg = Rijndael.Create())
            {
                // Now set the key and the IV.
                // We need the IV (Initialization Vector) because
                // the algorithm is operating in its default
                // mode called CBC (Cipher Block Chaining).
                alg.Key = key;
                // The key and IV come from one derivation stream in order: the first 32 bytes are
                // the key, the next 16 the IV; swapping the calls changes both.
                alg.IV = iv;

                // Create a CryptoStream through which we are going to be
                // pumping our data.
                // CryptoStreamMode.Write means that we are going to be
                // writing data to the stream and the output will be written
                // in the MemoryStream we have provided.
                using (var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // Write the data and make it do the encryption
                    cs.Write(clearText, 0, clearText.Length);

                    // Close the crypto stream (or do FlushFinalBlock).
                    // This will tell it that we have done our encryption and
                    // there is no more data coming in,
                    // and it is now a good time to apply the padding and
                    // finalize the encryption process.
                    cs.FlushFinalBlock();
                    
                    // Flushing after FlushFinalBlock adds nothing; the padded ciphertext is
                    // already complete in the MemoryStream.
                    cs.Flush();

                    // Now get the encrypted data from the MemoryStream.
                    return ms.ToArray();
                }
            }
        }


        /// <summary>
        /// Decrypt string
        /// </summary>
        /// <param name="cipherText">string to decrypt</param>
        /// <param name="password">password used to derive key and IV</param>
        /// <returns>decrypted string</returns>
        private static string DecryptString(string cipherText, string password)
        {
            // Throws FormatException if the stored text is not valid Base64.
            if (password == null) throw new ArgumentNullException("password");
            // First we need to turn the input string into a byte array.
            // We presume that Base64 encoding was used
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // Then, we need to turn the password into Key and IV
            // We are using salt to make it harder to guess our key
            // using a dictionary attack -
            // trying to guess a password by enumerating all possible words.
            var pdb = new Rfc2898DeriveBytes(password, Salt);

            // Now get the key/IV and do the decryption using
            // the function that accepts byte arrays.
            // Using Rfc2898DeriveBytes object we are first getting
            // 32 bytes for the Key
            // (the default Rijndael key length is 256bit = 32bytes)
            // and then 16 bytes for the IV.
            // IV should always be the block size, which is by default
            // 16 bytes (128 bit) for Rijndael.
            byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));

            // Now we need to turn the resulting byte array into a string.
            return new UnicodeEncoding().GetString(decryptedData);
        }

        private static byte[] DecryptString(byte[] cipherData, byte[] key, byte[] iv)
        {
            // Create a symmetric algorithm.
            using (var alg = Rijndael.Create())
            {
                using (var ms = new MemoryStream())
                {
                    // Now set the key and the IV.
                    // We need the IV (Initialization Vector)
                    // because the algorithm is operating
                    // in its default mode called CBC (Cipher Block Chaining).
                    alg.Key = key;
                    alg.IV = iv;

                    // Create a CryptoStream through which we are going to
                    // be reading the decrypted data
                    // from the MemoryStream we have provided.
                    using (var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // Put the encrypted data into the memory stream
                        ms.Write(cipherData, 0, cipherData.Length);
                        // The stream must be rewound so the CryptoStream reads the ciphertext from
                        // its start.
                        ms.Seek(0, SeekOrigin.Begin);

                        // Read the decrypted data into a byte array
                        var buffer = new byte[ms.Length];
                        // The buffer has the ciphertext length, which is at least the plaintext
                        // length, so padding-length bytes may remain as trailing zeros and a
                        // single Read may return fewer bytes than asked.
                        cs.Read(buffer, 0, buffer.Length);
                        return buffer;
                    }
                }
            }
        }
        public string Encrypt(TObject license)
        {
            // The object is serialised to JSON first, then encrypted with Password, which must be
            // set or the call throws.
            return EncryptString(JsonSerializer.Serialize(license, true), Password);

        }

        public TObject Decrypt(string encryptedText)
        {
            return JsonSerializer.Deserialize<TObject>(DecryptString(encryptedText, Password));
        }
    }
}
