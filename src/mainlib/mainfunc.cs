/*
 * Shared page helpers: a null-safe text conversion, a menu-permission check against the NEWPMS
 * database, and a pair of AES routines that turn text into Base64 ciphertext and back. Both AES
 * methods go through one private transform, so text encrypted with a key decrypts only with that
 * same key.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using dblib;

namespace mainlib
{
    public class mainfunc
    {
        #region ("ISDBNULLT")
        /// <summary>
        /// null 或 DBNull 傳回空字串，否則傳回其文字
        /// </summary>
        public String ISDBNULLT(Object value)
        {
            return (value == null || value == DBNull.Value) ? "" : value.ToString();
        }
        #endregion

        #region ("CheckUserMenu")
        /// <summary>
        /// 使用者擁有該選單的權限筆數，0 表示沒有權限
        /// </summary>
        public Int32 CheckUserMenu(String USER_ID, String MENU_ID)
        {
            // Each call opens its own context and disposes it once the count returns.
            using (NEWPMSEntities dbContext = new NEWPMSEntities())
            {
                // Translated into a SQL COUNT on the server rather than loading rows.
                return dbContext.SYS_usermenu.Count(a => (a.USER_ID == USER_ID) && (a.MENU_ID == MENU_ID));
            }
        }
        #endregion

        #region ("AES")
        /// <summary>
        /// AES-128-CBC 加密(金鑰同為 IV，PKCS7)，傳回 Base64
        /// </summary>
        public String aesEncryptBase64(String SourceStr, String CryptoKey)
        {
            return Convert.ToBase64String(aesTransform(Encoding.UTF8.GetBytes(SourceStr), CryptoKey, true));
        }

        /// <summary>
        /// 將 aesEncryptBase64 的 Base64 解密回文字
        /// </summary>
        public String aesDecryptBase64(String SourceStr, String CryptoKey)
        {
            return Encoding.UTF8.GetString(aesTransform(Convert.FromBase64String(SourceStr), CryptoKey, false));
        }

        private static byte[] aesTransform(byte[] data, String CryptoKey, Boolean encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                // The chained assignment sets IV first, then Key, from the same bytes; the IV must
                // be the 16-byte AES block, so the key must encode to exactly 16 UTF-8 bytes (e.g.
                // 16 ASCII characters), or setting it throws.
                aes.Key = aes.IV = Encoding.UTF8.GetBytes(CryptoKey);
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    // One call processes the whole buffer; on encryption it adds PKCS7 padding,
                    // the Aes default, so 5 input bytes become 16 output bytes. Decrypting with a
                    // wrong key or altered data usually fails the padding check and throws.
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
        #endregion
    }
}
