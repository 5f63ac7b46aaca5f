/*
 * Wraps the Encryption class so callers can encrypt or decrypt a string with one static call. Each
 * call builds a new Encryption object from a passphrase and a salt.
 */
using System;

namespace VelroZo
{
    public class Encrypt
    {
        public static String doEncrypt(String value)
        {
            // doDecrypt builds its object from these same passphrase and salt literals. A change
            // here must be copied there, or the two methods will no longer use the same settings.
            String encrypted = "";
            String passPhrase = "YOUR_PASSPHRASE_HERE";        // can be any string
            String saltValue = "YOUR_SALT_VALUE_HERE";        // can be any string
            Encryption objEncrypt = new Encryption(passPhrase, saltValue);
            encrypted = objEncrypt.Encrypt(value);
            return encrypted;
        }

        public static String doDecrypt(String value)
        {
            String decrypted = "";
            String passPhrase = "YOUR_PASSPHRASE_HERE";        // can be any string
            String saltValue = "YOUR_SALT_VALUE_HERE";        // can be any string
            Encryption objEncrypt = new Encryption(passPhrase, saltValue);
            decrypted = objEncrypt.Decrypt(value);
            return decrypted;
        }
    }
}
