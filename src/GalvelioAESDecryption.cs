/*
 * Decrypts AES-CBC data with PKCS7 padding and converts between numbers and lowercase base-36
 * strings. The constructor fixes the mode, padding and a 16-byte IV once, and each AESDecrypt128
 * call installs a new key on that shared cipher before decrypting. The base-36 helpers are static
 * and use the digit table Clist.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

class GalvelioAESDecryption {
    private const string Clist = "0123456789abcdefghijklmnopqrstuvwxyz";
    private static readonly char[] Clistarr = Clist.ToCharArray();

    /////////////////////////////////////////
    private RijndaelManaged RijndaelCipher;
    /// <summary>
    /// A null argument leaves an all-zero IV; otherwise the ASCII bytes are copied from index 2 and
    /// wrapped cyclically until 16 bytes fill, so "abcdef" yields "cdefabcdefabcdef".
    /// </summary>
    public GalvelioAESDecryption(string ivCandidateString = null) {
        RijndaelCipher = new RijndaelManaged();
        // 16byte IV 생성 (RijndaelManaged은 스트링에서 IV를 만드는 GetBytes가 없다)

        byte[] rgb = new byte[16];
        if (ivCandidateString == null) {
            for (int i = 0; i < rgb.Length; i++) {
                rgb[i] = 0;
            }
        } else {
            byte[] ivCand = Encoding.ASCII.GetBytes(ivCandidateString);

            int rgblen = rgb.Length;
            int ivCandlen = ivCand.Length;
            int idxivCand = 2;
            int idxrgb = 0;
            while (idxrgb < rgblen) {
                if (idxivCand >= ivCandlen) {
                    idxivCand = idxivCand % ivCandlen;
                }
                int checklen = Math.Min(ivCandlen - idxivCand, rgblen - idxrgb);
                Array.Copy(ivCand, idxivCand, rgb, idxrgb, checklen);
                idxivCand += checklen;
                idxrgb += checklen;
            }
        }
        RijndaelCipher.Mode = CipherMode.CBC;
        RijndaelCipher.Padding = PaddingMode.PKCS7;// 안드로이드나 IOS와의 호환성을 위해 PKCS5대신 7
        RijndaelCipher.IV = rgb;
    }

    /////////////////////////////////////////
    public byte[] AESDecrypt128(byte[] Input, string skey) {
        // The key arrives as Base64, and its decoded length sets the AES key size, such as 16
        // bytes for AES-128.
        byte[] key = Convert.FromBase64String(skey);

        RijndaelCipher.Key = key;

        ICryptoTransform decrypto = RijndaelCipher.CreateDecryptor();
        MemoryStream msDecrypt = new MemoryStream(Input);
        CryptoStream csDecrypt = new CryptoStream(msDecrypt, decrypto, CryptoStreamMode.Read);
        // Removing padding makes the plaintext no longer than the ciphertext, so an Input-sized
        // buffer holds it all.
        byte[] fromEncrypt = new byte[Input.Length];
        int iNoBytes = 0, iRead; //(*복호화 된 바이트 길이는 리턴값으로 출력*)
        while ((iRead = csDecrypt.Read(fromEncrypt, iNoBytes, fromEncrypt.Length - iNoBytes)) > 0) {
            iNoBytes += iRead;
        }
        // Trims the buffer to the bytes actually read, which drops the space the padding took.
        Array.Resize(ref fromEncrypt, iNoBytes);

        msDecrypt.Close();
        csDecrypt.Close();

        return fromEncrypt;
    }

    /////////////////////////////////////////
    public static long Base36Decode(String inputString)
    {
        long result = 0;
        int idx = 0;
        for (int i = inputString.Length - 1; i >= 0; --i)
        {
            char c = inputString[i];
            int pos = Clist.IndexOf(c);
            if (pos > -1)
            {
                // Digits are read right to left, so "1z" gives 35 + 1×36 = 71, and any character
                // outside Clist returns -1.
                result += pos * (long)Math.Pow(Clist.Length, idx);
            } else {
                return -1;
            }
            ++idx;
        }
        return result;
    }

    public static String Base36Encode(UInt64 inputNumber)
    {
        StringBuilder sb = new StringBuilder();
        // A do-while loop makes zero encode as "0", and digits come out least significant first,
        // hence the Reverse.
        do
        {
            sb.Append(Clistarr[inputNumber % (ulong)Clist.Length]);
            inputNumber /= (ulong)Clist.Length;
        } while (inputNumber != 0);
        return Reverse(sb.ToString());
    }
    public static String Reverse(String s) {
        char[] charArray = s.ToCharArray();
        Array.Reverse(charArray);
        return new String(charArray);
    }
}
