using System;
using System.Security.Cryptography;
using System.Text;

namespace NordeRexSharedProject
{
    /// <summary>
    /// 保存データの暗号化・復号化クラス
    ///
    /// Text is encrypted with AES under the class's own fixed key; the result is Base64 of a
    /// random IV followed by the cipher text.
    /// </summary>
    public class AESHelper
    {
        private static readonly byte[] mKey = Encoding.ASCII.GetBytes("NordeRex-storage-key-0123456789!");

        public static AESHelper Instance { get; } = new AESHelper();

        private AESHelper()
        {
        }

        /// <summary>
        /// テキストを暗号化する
        /// </summary>
        /// <param name="text">平文</param>
        /// <returns>Base64 の暗号文</returns>
        public string EncryptTextToTextWithAES(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = mKey;
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// テキストを復号化する
        /// </summary>
        /// <param name="text">Base64 の暗号文</param>
        /// <returns>平文。復号できなければ null</returns>
        public string DecryptTextToTextWithAES(string text)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = mKey;
                    int ivLength = aes.BlockSize / 8;
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
            {
                return null;
            }
        }
    }
}
