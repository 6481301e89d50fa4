/*
 * Selects one of three symmetric ciphers: DES, TripleDES or Rijndael.
 */
namespace RalneLio.CE.OS
{
    /// <summary>
    /// 对称加密算法
    /// </summary>
    public enum SymmetricAlgorithmType
    {
        DES,
        TripleDES,
        Rijndael
    }
}
