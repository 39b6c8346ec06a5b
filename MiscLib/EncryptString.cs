using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MiscLib
{
    public class EncryptString
    {
        /// <summary>
        /// Returns the middle field only when the decrypted text has exactly three '|'-separated
        /// fields and the last is "valid". Otherwise it returns "". Every exception is swallowed,
        /// so failures in hex parsing, decryption or padding also give "".
        /// </summary>
        public static string GetKeyname(string releaseKey, byte[] key)
        {
            try
            {

                byte[] b2 = HexToByteArray(releaseKey);
                // The same bytes act as both DES key and IV, so key must be 8 bytes; any other
                // length throws and ends in "".
                string roundTrip = DecryptStringFromBytes(b2, key, key);
                string[] words = roundTrip.Split('|');
                if ((words.Length == 3) && (words[2] == "valid"))
                    return words[1];
            }
            catch
            {
            }
            return "";
        }

        public static string ByteArrayToHex(byte[] bytes)
        {
            // Each byte becomes two lowercase hex digits, so {10, 255} gives "0aff".
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.AppendFormat("{0:x2}", b);
            return sb.ToString();
        }

        /// <summary>
        /// A trailing odd character is dropped and any invalid pair becomes 0. For example, " 0azz1
        /// " trims to 5 characters, giving 2 bytes: {0x0a, 0x00}.
        /// </summary>
        public static byte[] HexToByteArray(string s)
        {
            s = s.Trim();
            int length = s.Length >> 1;
            byte[] array = new byte[length];
            for (int i = 0; i < length; i++)
            {
                try
                {
                    array[i] = System.Convert.ToByte(s.Substring(i * 2, 2), 16);
                }
                catch
                {
                    array[i] = 0;
                }
            }
            return array;
        }
        public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");
            byte[] encrypted;
            // Create an DESCryptoServiceProvider object 
            // with the specified key and IV.
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Key = Key;
                des.IV = IV;
                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = des.CreateEncryptor(Key, IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // This must come after the writer is disposed. Disposing it closes the
                        // CryptoStream, which writes the final padded block; reading earlier would
                        // lose that block. ToArray still works on a closed MemoryStream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");

            // Declare the string used to hold 
            // the decrypted text.
            string plaintext = null;

            // Create an DESCryptoServiceProvider object
            // with the specified key and IV.
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Key = Key;
                des.IV = IV;
                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = des.CreateDecryptor(Key, IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // The default UTF-8 decoding matches the StreamWriter default used by
                        // EncryptStringToBytes.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
