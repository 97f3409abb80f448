/*
 * Encrypts and decrypts with Rijndael in ECB mode with PKCS7 padding under one static key. String
 * overloads go through UTF-8 and Base64. Data is hashed to lowercase hex MD5.
 * DynamicResourceManager decrypts every manifest and resource with Decrypt(byte[]) and checks
 * downloads with GetMd5(byte[]).
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Encrypter
{
    private static readonly byte[] _keyDatas = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHARACTER_KEY___");

    public static byte[] Encrypt(byte[] toEncryptArray)
    {
        // With the default 128-bit block, PKCS7 pads to the next multiple of 16: 20 bytes encrypt
        // to 32, and 16 bytes also to 32 because a full padding block is added.
        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = _keyDatas;
        rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
        rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateEncryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        return resultArray;
    }

    /// <summary>
    /// Input of a ragged length or with bad padding throws CryptographicException, which the
    /// callers catch.
    /// </summary>
    public static byte[] Decrypt(byte[] toDecryptArray)
    {
        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = _keyDatas;
        rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
        rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateDecryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
        return resultArray;
    }

    public static string Encrypt(string text)
    {
        byte[] toEncryptArray = Encoding.UTF8.GetBytes(text);
        byte[] resultArray = Encrypt(toEncryptArray);
        string result = Convert.ToBase64String(resultArray);
        return result;
    }

    public static string Decrypt(string text)
    {
        byte[] toDecryptArray = Convert.FromBase64String(text);
        byte[] resultArray = Decrypt(toDecryptArray);
        string result = Encoding.UTF8.GetString(resultArray);
        return result;
    }

    public static string GetMd5(byte[] data)
    {
        MD5 md5 = new MD5CryptoServiceProvider();
        byte[] retVal = md5.ComputeHash(data);
        // Yields 32 lowercase hex characters with no dashes.
        string ret = BitConverter.ToString(retVal).Replace("-", String.Empty).ToLower(); ;

        return ret;
    }

    public static string GetMd5(string str)
    {
        return GetMd5(Encoding.UTF8.GetBytes(str));
    }
}
