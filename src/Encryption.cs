/*
 * Abstract base for string ciphers; RC4 overrides its encrypt and decrypt, each taking source text
 * and a key.
 */
namespace iQSAsst
{
    /// <summary>
    /// 加密解密基类，应用的加密解密类必须继承此类
    /// </summary>
    public abstract class Encryption
    {
        public abstract string decrypt(string source, string key);
        public abstract string encrypt(string source, string key);
    }
}
