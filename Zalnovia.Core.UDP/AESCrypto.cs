/*
 * Wraps AES in CBC mode with PKCS7 padding as two static helpers that push a whole buffer through
 * a CryptoStream into a MemoryStream. The caller supplies both the key and the 16-byte IV, and
 * decryption must use the same pair that encryption used. Encrypted output is always a whole
 * number of 16-byte blocks. If decryption fails while the stream is being finished, the caller
 * gets an empty array instead of an exception.
 */
using System.Security.Cryptography;
using System.IO;

namespace Zalnovia.Core.UDP
{
    public class AESCrypto
    {
        // Encrypt a byte array into a byte array using a key and an IV 
        public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes,byte[] IV)
        {
            // Create encryptor    
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.BlockSize = 128;
                // Key and IV are taken from the caller as given. Aes rejects a key that is not 16,
                // 24 or 32 bytes, and an IV that is not 16 bytes, so the caller must size them
                // correctly.
                aes.Key = passwordBytes;
                aes.IV = IV;
                aes.Padding = PaddingMode.PKCS7;
                aes.Mode = CipherMode.CBC;

                // Create a MemoryStream that is going to accept the
                // encrypted bytes 
                using (MemoryStream ms = new MemoryStream())
                {
                    // Create a CryptoStream through which we are going to be
                    // pumping our data. 
                    // CryptoStreamMode.Write means that we are going to be
                    // writing data to the stream and the output will be written
                    // in the MemoryStream we have provided. 
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Write the data and make it do the encryption 
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // Disposing here writes the final padded block into ms before ToArray
                        // reads it. For example, a 10-byte input comes out as 16 bytes and a
                        // 16-byte input as 32. ToArray still works after the CryptoStream has
                        // closed the MemoryStream.
                        cs.Dispose();
                    }

                    return ms.ToArray();
                }
            }
        }

        // Decrypt a byte array into a byte array using a key and an IV 
        public static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes,byte[] IV)
        {
            using (Aes decryptor = Aes.Create())
            {
                decryptor.KeySize = 256;
                decryptor.BlockSize = 128;
                // Same settings as encryption; any difference in key, IV, mode or padding makes
                // the output wrong or the padding check fail.
                decryptor.Key = passwordBytes;
                decryptor.IV = IV;
                decryptor.Padding = PaddingMode.PKCS7;
                decryptor.Mode = CipherMode.CBC;

                // Create a MemoryStream that is going to accept the
                // decrypted bytes 
                using (MemoryStream ms = new MemoryStream())
                {
                    // Create a CryptoStream through which we are going to be
                    // pumping our data. 
                    // CryptoStreamMode.Write means that we are going to be
                    // writing data to the stream and the output will be written
                    // in the MemoryStream we have provided.

                    using (CryptoStream cs = new CryptoStream(ms, decryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        // Write the data and make it do the decryption 
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        try
                        {
                            cs.Dispose();
                        }
                        catch
                        {
                            // Finishing decryption strips the PKCS7 padding. A wrong key, a wrong
                            // IV or damaged input usually fails that check and throws. Returning
                            // an empty array lets callers test Length == 0 instead of catching.
                            return new byte[0];
                        }
                    }

                    return ms.ToArray();
                }
            }
        }

    }
}
