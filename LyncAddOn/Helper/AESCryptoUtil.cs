using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;


namespace LyncAddOn.Helper
{
    public class AESCryptoUtil
    {
        private const string StrKey = "PLACEHOLDER_KEY_";

        public static string Encrypt(string input)
        {
            string retVal = "";
            try
            {
                retVal = System.Convert.ToBase64String(Encrypt(Encoding.ASCII.GetBytes(input)));
            }
            catch (Exception ex)
            {
                Logging.LogMgr.LogException(ex, "AESCryptoUtil.Encrypt failed!");
            }
            return retVal;
        }

        private static byte[] Encrypt(byte[] input)
        {
            Byte[] key = Encoding.ASCII.GetBytes(StrKey);
            Byte[] iv = new byte[16];
            MemoryStream memoryStream = new MemoryStream();
            Aes aesProvider = new AesManaged();
            aesProvider.Key = key;
            aesProvider.IV = iv;
            aesProvider.Padding = PaddingMode.Zeros;
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(input, 0, input.Length);
            cryptoStream.Close();
            return memoryStream.ToArray();
        }

        public static string Decrypt(string input)
        {
            string retVal = "";
            try
            {
                retVal = UTF8Encoding.UTF8.GetString(Decrypt(System.Convert.FromBase64String(input))).TrimEnd('\0' );
            }
            catch (Exception ex)
            {
                Logging.LogMgr.LogException(ex, "AESCryptoUtil.Decrypt failed!");
            }
            return retVal;
        }

        private static byte[] Decrypt(byte[] input)
        {
            Byte[] key = Encoding.ASCII.GetBytes(StrKey);
            Byte[] iv = new byte[16];
            MemoryStream memoryStream = new MemoryStream();
            Aes aesProvider = new AesManaged();
            aesProvider.Padding = PaddingMode.Zeros;
            aesProvider.Key = key;
            aesProvider.IV = iv;
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesProvider.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(input, 0, input.Length);
            cryptoStream.Close();
            return memoryStream.ToArray();
        }
    }
}
