/*
 * Encrypts or decrypts strings with DES in the provider's default mode, using an ASCII key and IV
 * supplied on each call, with ciphertext carried as Base64. DESMethod picks the direction from its
 * mode argument and calls Encode or Decode.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace iQSAsst
{
    /// <summary>
    /// 使用DES加密解密方式
    /// 加密与解密方式可以一样
    /// </summary>
    public class ClsDES
    {
        public ClsDES()
        {
        }
        /// <summary>
        /// Any mode other than 'ENCRYPT', compared case-insensitively, decrypts.
        /// </summary>
        public string DESMethod(string key, string IV, string data, string MODE)
        {
            if (MODE.ToUpper() == "ENCRYPT")
            {
                return Encode(key, IV, data);
            }
            else
            {
                return Decode(key, IV, data);
            }
        }
        // 加密         
        private string Encode(string key, string IV, string data)
        {
            // Key and IV are taken as ASCII bytes; DES needs exactly 8 bytes of each, and
            // CreateEncryptor throws for other lengths.
            byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(key);
            byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(IV);

            DESCryptoServiceProvider objDES = new DESCryptoServiceProvider();
            MemoryStream me = new MemoryStream();
            CryptoStream cstream = new CryptoStream(me, objDES.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cstream);
            sw.Write(data);
            sw.Flush();
            // FlushFinalBlock writes the padded last block; without it the ciphertext would be cut
            // short.
            cstream.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can be longer than the data written, so only me.Length bytes are encoded.
            return Convert.ToBase64String(me.GetBuffer(), 0, (int)me.Length);
        }

        // 解密 
        private string Decode(string key, string IV, string data)
        {
            string strRet = "";
            try
            {
                byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(key);
                byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(IV);
                byte[] byEnc;
                try
                {
                    byEnc = Convert.FromBase64String(data);
                }
                catch
                {
                    // Text that is not valid Base64 returns '0' instead of throwing, so numeric
                    // callers get a parseable zero.
                    return "0";
                }

                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream(byEnc);
                CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cst);
                strRet = sr.ReadToEnd();
                return strRet;
            }
            catch
            {
                // Any other failure, such as a wrong key or bad padding, returns the empty string.
                return strRet;
            }
        }
    }
}
