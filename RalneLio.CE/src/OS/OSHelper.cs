/*
 * Wraps Windows WMI queries and .NET cryptography for string data. WmiManager reads the serial
 * number of the first disk WMI returns and sums core counts over all processors. EncryptManager
 * builds symmetric algorithm objects whose key is padded or cut to a valid length and whose IV is
 * fixed. It encrypts and decrypts strings through them as Base64, and wraps RSA key generation,
 * encryption and SHA1 signing with XML keys, plus an MD5 hex digest. Text is converted with UTF-8
 * throughout, so a counterpart must use the same encoding, key handling and IV.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace RalneLio.CE.OS
{
    /// <summary>
    /// 资源管理器系统对象Widows Management Instrumentation 管理
    /// </summary>
    public class WmiManager
    {
        /// <summary>
        /// 获得硬盘序列号（用于唯一标识设备）
        /// </summary>
        /// <returns></returns>
        public static String GetDiskSN()
        {
            // Returns the SerialNumber of the Win32_DiskDrive instance WMI enumerates first, or
            // String.Empty when there is none. Each ManagementObject is disposed as it is visited.
            using (ManagementClass managementClass = new ManagementClass("Win32_DiskDrive"))
            using (ManagementObjectCollection moc = managementClass.GetInstances())
                foreach (ManagementObject mo in moc)
                    using (mo)
                    {
                        return (String)mo.Properties["SerialNumber"].Value;
                    }
            return String.Empty;
        }

        /// <summary>
        /// 获得CPU核心总数及逻辑CPU数
        /// </summary>
        /// <param name="logicalCount">获得逻辑CPU数</param>
        /// <returns>获得CPU核心数</returns>
        public static Int32 GetCpuCount(out Int32 logicalCount)
        {
            // Sums over every Win32_Processor instance. Two instances with 4 cores and 8 logical
            // processors each return 8, with logicalCount 16.
            Int32 result = logicalCount = 0;
            using (ManagementClass mgmt = new ManagementClass("Win32_Processor"))
            using (ManagementObjectCollection moc = mgmt.GetInstances())
                foreach (ManagementObject mo in moc)
                    using (mo)
                    {
                        // The WMI values arrive boxed as UInt32, so they must be unboxed as UInt32
                        // first; a direct cast to Int32 would throw InvalidCastException.
                        result += (Int32)(UInt32)mo.Properties["NumberOfCores"].Value;
                        logicalCount += (Int32)(UInt32)mo.Properties["NumberOfLogicalProcessors"].Value;
                    }
            return result;
        }
    }

    /// <summary>
    /// 加密解密字符串（对称加密和非对称加密）
    /// </summary>
    public class EncryptManager
    {
        /// <summary>
        /// Chunk size for copying through the CryptoStream; it does not limit the length of the
        /// text.
        /// </summary>
        private const Int32 BufferSize = 1024;
        /// <summary>
        /// Default used by the one-argument SymmetricEncrypt and SymmetricDecrypt, so text
        /// encrypted by one decrypts with the other.
        /// </summary>
        public static SymmetricAlgorithm GetSymmetricAlgorithm()
        {
            return GetSymmetricAlgorithm(SymmetricAlgorithmType.TripleDES, String.Empty);
        }
        public static SymmetricAlgorithm GetSymmetricAlgorithm(SymmetricAlgorithmType symmetricAlgorithmType, String key)
        {
            String algorithmName;
            switch (symmetricAlgorithmType)
            {
                case SymmetricAlgorithmType.DES:
                    // DES needs 8 characters: "abc" is padded to "abcKeyPa", and a longer key
                    // keeps its first 8.
                    if (key.Length != 8) key = key.Length > 8 ? key.Substring(0, 8) : (key + "KeyPadding").Substring(0, 8);
                    algorithmName = "DES";
                    break;
                case SymmetricAlgorithmType.TripleDES:
                    // TripleDES keeps a key of 16 or 24 characters. Any other length is cut or
                    // padded to 24, so a 20-character key gains "KeyP" from the padding.
                    if (key.Length != 16 && key.Length != 24) key = key.Length > 24 ? key.Substring(0, 24) : (key + "KeyPaddingKeyPaddingKeyPadding").Substring(0, 24);
                    algorithmName = "TripleDES";
                    break;
                case SymmetricAlgorithmType.Rijndael:
                    // Rijndael keeps 16, 24 or 32 characters and otherwise cuts or pads to 32.
                    if (key.Length != 16 && key.Length != 24 && key.Length != 32) key = key.Length > 32 ? key.Substring(0, 32) : (key + "KeyPaddingKeyPaddingKeyPaddingKeyPadding").Substring(0, 32);
                    algorithmName = "Rijndael";
                    break;
                default:
                    // Any other algorithm is created by its enum name with the key unchanged, so
                    // the key must already have a size that algorithm accepts.
                    algorithmName = symmetricAlgorithmType.ToString();
                    break;
            }
            SymmetricAlgorithm sa = SymmetricAlgorithm.Create(algorithmName);
            // The lengths above count characters while the key bytes come from UTF-8, so they
            // match byte counts only when each character is one byte, as in ASCII.
            sa.Key = Encoding.UTF8.GetBytes(key);
            // The fixed 8-byte IV is repeated to the algorithm's block size (16 bytes for Rijndael).
            Byte[] iv = new Byte[sa.BlockSize / 8];
            for (int i = 0; i < iv.Length; i++) iv[i] = new Byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF }[i % 8];
            sa.IV = iv;
            return sa;
        }


        /// <summary>
        /// 使用对称加密算法(Symmetric Algorithm)加密数据。加密算法和密码为默认值。
        /// </summary>
        /// <param name="clearText">要进行加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static String SymmetricEncrypt(String clearText)
        {
            SymmetricAlgorithm sa = GetSymmetricAlgorithm();
            return SymmetricEncrypt(clearText, sa);
        }
        /// <summary>
        /// 使用 Triple DES 对称加密（Symmetric Algorithm）算法。
        /// </summary>
        /// <param name="clearText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static String SymmetricEncrypt(String clearText, String key)
        {
            SymmetricAlgorithm sa = GetSymmetricAlgorithm(SymmetricAlgorithmType.TripleDES, key);
            return SymmetricEncrypt(clearText, sa);
        }
        /// <summary>
        /// 使用对称加密（Symmetric Algorithm）算法及其密码进行加密。
        /// </summary>
        /// <param name="clearText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static String SymmetricEncrypt(String clearText, String key, SymmetricAlgorithmType symmetricAlgorithmType)
        {
            SymmetricAlgorithm sa = GetSymmetricAlgorithm(symmetricAlgorithmType, key);
            return SymmetricEncrypt(clearText, sa);
        }
        /// <summary>
        /// 使用某一对称加密（Symmetric Algorithm）算法及其密码进行加密。
        /// </summary>
        /// <param name="clearText"></param>
        /// <param name="symmetricAlgorithm"></param>
        /// <returns></returns>
        public static String SymmetricEncrypt(String clearText, SymmetricAlgorithm symmetricAlgorithm)
        {
            ICryptoTransform ct = symmetricAlgorithm.CreateEncryptor();
            Byte[] clearData = Encoding.UTF8.GetBytes(clearText);
            MemoryStream clearDataStream = new MemoryStream(clearData);

            MemoryStream encryptedStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(encryptedStream, ct, CryptoStreamMode.Write);

            Int32 len = 0;
            Byte[] buffer = new Byte[BufferSize];
            // The last pass reads 0 bytes and writes nothing, which ends the loop.
            do
            {
                len = clearDataStream.Read(buffer, 0, BufferSize);
                cryptoStream.Write(buffer, 0, len);
            } while (len > 0);

            // FlushFinalBlock writes the padded final block into encryptedStream; ToArray before
            // it would miss those bytes.
            cryptoStream.FlushFinalBlock();

            buffer = encryptedStream.ToArray();
            return Convert.ToBase64String(buffer);

        }

        /// <summary>
        /// 使用对称解密算法(Symmetric Algorithm)解密数据。解密算法和密钥为默认值。
        /// </summary>
        /// <param name="encryptedText">要解密的字符串</param>
        /// <returns>解密后字符串</returns>
        public static String SymmetricDecrypt(String encryptedText)
        {
            SymmetricAlgorithm sa = GetSymmetricAlgorithm();
            return SymmetricDecrypt(encryptedText, sa);
        }
        /// <summary>
        /// 使用 TripleDES 对称解密算法(Symmetric Algorithm)解密数据。
        /// </summary>
        /// <param name="encryptedText">要解密的字符串</param>
        /// <returns>解密后字符串</returns>
        public static String SymmetricDecrypt(String encryptedText, String key)
        {
            SymmetricAlgorithm sa = GetSymmetricAlgorithm(SymmetricAlgorithmType.TripleDES, key);
            return SymmetricDecrypt(encryptedText, sa);
        }
        /// <summary>
        /// 使用对称解密算法(Symmetric Algorithm)解密数据。
        /// </summary>
        /// <param name="encryptedText">要解密的字符串</param>
        /// <returns>解密后字符串</returns>
        public static String SymmetricDecrypt(String encryptedText, SymmetricAlgorithm symmetricAlgorithm)
        {
            // Throws FormatException when the text is not Base64.
            Byte[] buffer = Convert.FromBase64String(encryptedText);
            Stream encryptedStream = new MemoryStream(buffer);
            MemoryStream clearStream = new MemoryStream();

            ICryptoTransform ct = symmetricAlgorithm.CreateDecryptor();
            CryptoStream cryptoStream = new CryptoStream(encryptedStream, ct, CryptoStreamMode.Read);

            Int32 len = 0;
            Byte[] data = new Byte[BufferSize];
            do
            {
                // In Read mode the CryptoStream decrypts as it is read and strips the padding at
                // the end; a Read of 0 ends the loop.
                len = cryptoStream.Read(data, 0, BufferSize);
                clearStream.Write(data, 0, len);
            } while (len > 0);

            // GetBuffer returns the stream's whole internal array, which can be longer than what
            // was written, so decoding is bounded by clearStream.Length.
            data = clearStream.GetBuffer();

            return Encoding.UTF8.GetString(data, 0, (int)clearStream.Length);
        }

        /// <summary>
        /// 获取非对称加密算法(RSA)的密钥 分别保存为公钥和私钥
        /// </summary>
        /// <param name="publicKey">公钥</param>
        /// <param name="privateKey">私钥</param>
        public static void RSAGetKey(out String publicKey, out String privateKey)
        {
            // Generates a new 2048-bit key pair on every call.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            // 获取密钥 分别保存为公钥和私钥
            publicKey = rsa.ToXmlString(false);
            // With true, the XML also holds the private parameters, so this one string serves both
            // RSADecrypt and RSACreateSign.
            privateKey = rsa.ToXmlString(true);
        }

        /// <summary>
        /// 使用非对称加密算法(RSA)进行加密
        /// </summary>
        /// <param name="sourceText">原始字符串</param>
        /// <param name="publicKey">RSA公钥（在.Net下通常使用XML方式保存密钥）</param>
        /// <returns>加密后的字符串编码使用Base64</returns>
        public static String RSAEncrypt(String sourceText, String publicKey)
        {
            RSACryptoServiceProvider rsaServiceProvider = new RSACryptoServiceProvider();
            rsaServiceProvider.FromXmlString(publicKey);

            Byte[] data = Encoding.UTF8.GetBytes(sourceText);
            // false selects PKCS#1 v1.5 padding, which RSADecrypt also uses. With a 2048-bit key
            // from RSAGetKey, one call takes at most 245 bytes of UTF-8 (256 minus 11), and longer
            // text throws.
            Byte[] encryptedData = rsaServiceProvider.Encrypt(data, false);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// 使用非对称加密算法(RSA)进行解密
        /// </summary>
        /// <param name="rsaText">RSA加密字符串编码方式为Base64</param>
        /// <param name="privateKey">RSA私钥（在.Net下通常使用XML方式保存密钥）</param>
        /// <returns>解密后的字符串编码使用UTF8</returns>
        public static String RSADecrypt(String rsaText, String privateKey)
        {
            Byte[] data = Convert.FromBase64String(rsaText);

            RSACryptoServiceProvider rsaServiceProvider = new RSACryptoServiceProvider();
            rsaServiceProvider.FromXmlString(privateKey);

            // Decrypts with the same PKCS#1 v1.5 padding that RSAEncrypt applies, then reads the
            // bytes as UTF-8.
            Byte[] encryptedData = rsaServiceProvider.Decrypt(data, false);
            return Encoding.UTF8.GetString(encryptedData);
        }

        /// <summary>
        /// 使用RSA算法的DSA算法进行数据签名
        /// </summary>
        /// <param name="content">需要签名的内容</param>
        /// <param name="privateKey">需要签名的私钥</param>
        /// <returns>签名值</returns>
        public static Byte[] RSACreateSign(String content, String privateKey)
        {
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider();
            RSAProvider.FromXmlString(privateKey);
            Byte[] contentData = Encoding.UTF8.GetBytes(content);
            // Hashes the UTF-8 bytes with SHA1 and signs the hash with the private key;
            // RSAVerifySign must use the same hash name and encoding.
            return RSAProvider.SignData(contentData, "SHA1");
        }

        /// <summary>
        /// 使用RSA算法的DSA算法进行数据签名
        /// </summary>
        /// <param name="content">需要验证签名的内容内容</param>
        /// <param name="sign">需要验证的签名</param>
        /// <param name="publicKey">公钥（签名时使用的私钥对应的公钥）</param>
        /// <returns>验证结果；签名值不同时抛出System.Security.Cryptography.CryptographicException异常</returns>
        public static Boolean RSAVerifySign(String content, Byte[] sign, String publicKey)
        {
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider();
            RSAProvider.FromXmlString(publicKey);
            Byte[] contentData = Encoding.UTF8.GetBytes(content);
            // Recomputes the SHA1 hash of content's UTF-8 bytes and checks it against sign with
            // the public key, returning the result.
            return RSAProvider.VerifyData(contentData, "SHA1", sign);
        }

        /// <summary>
        /// 使用MD5加密字符串
        /// </summary>
        /// <param name="clearText">明文</param>
        /// <returns>密文</returns>
        public static String EncryptMD5(String clearText)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // "x2" writes each of the 16 hash bytes as two lowercase hex digits, giving 32
                // characters; a byte of 10 becomes "0a".
                Byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(clearText));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(data[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
