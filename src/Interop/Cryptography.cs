/*
 * Encrypts and decrypts strings with Rijndael (AES) in its default CBC mode and PKCS7 padding,
 * using one key and IV set in the constructor and shared by both methods. EncryptString turns
 * UTF-8 text into Base64 ciphertext and DecryptString reverses it. On any exception each method
 * logs through the injected Log and returns an empty string, so callers see a failure only as an
 * empty result.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

using ElneBex;

namespace ZennoTo.Interop
{
    /// <summary>
    /// AES暗号ライブラリクラス
    /// </summary>
    public class Cryptography
    {
        /// <summary>エンクリプションキー</summary>
        private byte[] m_bytesKey;
        /// <summary>エンクリプションベクター</summary>
        private byte[] m_bytesIV;
        /// <summary>Logオブジェクト</summary>
        private Log m_log;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="log"></param>
        public Cryptography(ref Log log)
        {
            // The byte length of this ASCII string sets the key size; CreateEncryptor and
            // CreateDecryptor reject lengths Rijndael does not support, and that error is caught
            // and logged in each method.
            m_bytesKey = System.Text.Encoding.ASCII.GetBytes("REPLACE-WITH-32-BYTE-SECRET-KEY!");
            // The IV length must equal the 16-byte default block size, and decryption only
            // succeeds with the same key and IV that encrypted the text.
            m_bytesIV = System.Text.Encoding.ASCII.GetBytes("REPLACE-WITH-IV!");

            m_log = log;
        }

        /// <summary>
        /// 通常文字列を暗号化し、暗号化した文字列を返す
        /// </summary>
        /// <param name="rawString">暗号化する文字列</param>
        /// <returns>暗号化した文字列</returns>
        public string EncryptString(string rawString)
        {
            try
            {
                //暗号化する文字列をUTF8でByte配列に変換する
                byte[] rawBytes = System.Text.Encoding.UTF8.GetBytes(rawString);
            
                using (RijndaelManaged rijndael = new RijndaelManaged())
                using(MemoryStream msStream = new MemoryStream())
                using (CryptoStream encStream = new CryptoStream(msStream, rijndael.CreateEncryptor(m_bytesKey, m_bytesIV), CryptoStreamMode.Write))
                {
                    // Even an empty string produces one full padding block, so its result is
                    // non-empty Base64; a null rawString has already thrown at GetBytes and is
                    // logged below.
                    encStream.Write(rawBytes, 0, rawBytes.Length);
                    // Closing flushes the final padded block into msStream, and ToArray still
                    // works on a closed MemoryStream, so the whole ciphertext is read.
                    encStream.Close();
                    return Convert.ToBase64String(msStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                m_log.Write(1, string.Format("Cryptography Error : {0}", ex.ToString()), "Cryptography::EncryptString");
                return string.Empty;
            }
        }

        /// <summary>
        /// 暗号化された文字列を復号化し、元の文字列を返す
        /// </summary>
        /// <param name="encryptedString">暗号化された文字列</param>
        /// <returns>暗号化処理前の元の文字列</returns>
        public string DecryptString(string encryptedString)
        {
            try
            {
                // Null or empty input returns empty without logging, whereas malformed Base64
                // throws FormatException and is logged below.
                if (string.IsNullOrEmpty(encryptedString))
                {
                    return string.Empty;
                }

                //暗号化された文字列をByte型の配列型に変換する
                byte[] encryptedBytes = Convert.FromBase64String(encryptedString);
                using (RijndaelManaged rijdael = new RijndaelManaged())
                using (MemoryStream msStream = new MemoryStream())
                using (CryptoStream decStream = new CryptoStream(msStream, rijdael.CreateDecryptor(m_bytesKey, m_bytesIV), CryptoStreamMode.Write))
                {
                    decStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                    // Close processes the last block and strips the padding; a wrong key or
                    // damaged data usually throws CryptographicException here.
                    decStream.Close();
                    return System.Text.Encoding.UTF8.GetString(msStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                m_log.Write(1, string.Format("Cryptography Error : {0}", ex.ToString()), "Cryptography::DecryptString");
                return string.Empty;
            }
        }
    }
}
