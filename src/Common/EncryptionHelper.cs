/*
 * Selects one of two keys and offers reversible DES encryption of strings to uppercase hex and
 * back, plus a salted MD5 hex digest. The constructor copies key A or key B into keyu.
 * EncryptString and DecryptString both pass keyu to the private DES routines, so text only
 * decrypts with a helper built for the same key. The MD5 digest ignores the selected key and
 * always wraps the input in the fixed prefix and suffix fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace OpcUaGateway.Common
{
    public class EncryptionHelper
    {
        private string key128a = "YOUR_KEY_A";
        private string key128b = "YOUR_KEY_B";
        private string key1 = "YOUR_HASH_PREFIX";
        private string key2 = "YOUR_HASH_SUFFIX";
        /// <summary>
        /// This is the key actually handed to DES. It stays empty if GetKeyA receives an enum value
        /// other than KeyA or KeyB.
        /// </summary>
        private string keyu = string.Empty;
        public EncryptionHelper()
        {
            // Building with no argument is the same as choosing KeyA.
            GetKeyA(EncryptionKeyEnum.KeyA);
        }
        public EncryptionHelper(EncryptionKeyEnum key)
        {
            GetKeyA(key);
        }
        /// <summary>
        /// 获取指定Key
        /// </summary>
        /// <param name="key"></param>
        private void GetKeyA(EncryptionKeyEnum key = EncryptionKeyEnum.KeyA)
        {
            switch (key)
            {
                case EncryptionKeyEnum.KeyA:
                    keyu = key128a;
                    break;
                case EncryptionKeyEnum.KeyB:
                    keyu = key128b;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// DES 加密字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string EncryptString(string str)
        {
            return DesEncrypt(str, keyu);
        }

        /// <summary>
        /// DES 解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string DecryptString(string str)
        {
            return DesDecrypt(str, keyu);
        }

        /// <summary>
        /// 获取MD5值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string GetMD5String(string str)
        {
            // The prefix and suffix are joined around the input before hashing, so the digest
            // differs from a plain MD5 of str.
            str = key1 + str + key2;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] hashBytes = md5.ComputeHash(bytes);

            string returnString = string.Empty;
            foreach (byte b in hashBytes)
            {
                // Each byte becomes two lowercase hex digits, so the 16-byte MD5 hash gives a
                // 32-character string.
                returnString = returnString + b.ToString("x2");
            }
            return returnString;
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="k">加密密钥</param>
        /// <returns></returns>       
        private string DesEncrypt(string str, string k)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Plaintext is encoded with the platform default encoding, and DesDecrypt decodes with
            // the same one, so both sides must run with matching defaults.
            byte[] inputByteArray = System.Text.Encoding.Default.GetBytes(str);

            des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(k);
            // The same ASCII key bytes serve as both key and IV, so equal plaintexts under one key
            // always encrypt to equal output.
            des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(k);

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padded last block; reading ms before this call would miss
            // the tail of the ciphertext.
            cs.FlushFinalBlock();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // Each byte becomes two uppercase hex digits, which DesDecrypt parses back in
                // pairs; for example "0A" becomes byte 10.
                sb.AppendFormat("{0:X2}", b);
            }
            sb.ToString();
            return sb.ToString();
        }
        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="str">解密字符串</param>
        /// <param name="k">解密密钥</param>
        private string DesDecrypt(string str, string k)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Input is read two characters at a time, so with an odd length the last character
                // is ignored.
                byte[] inputByteArray = new byte[str.Length / 2];
                for (int x = 0; x < str.Length / 2; x++)
                {
                    int i = Convert.ToInt32(str.Substring(x * 2, 2), 16);
                    inputByteArray[x] = (byte)i;
                }
                des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(k);
                des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(k);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                System.Text.StringBuilder ret = new System.Text.StringBuilder();
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
            catch (Exception)
            {
                // Bad hex, a wrong key or a padding error all end here, so callers must expect
                // null rather than an exception.
                return null;
            }
        }
    }
}
