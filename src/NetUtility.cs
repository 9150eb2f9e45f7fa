/*
 * Provides request signing and GZip decompression. Sign reads an object's public fields by
 * reflection, skips the one named signCode and sorts the names. It joins them as name=value pairs
 * with '&', wraps the result in parentheses after the stored key, and returns the uppercase hex
 * MD5 of its UTF-8 bytes. Decompress inflates a whole GZip byte array into a new array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class NetUtility
{
    private static string secretKey = "YOUR_SIGN_SECRET";

    public static string Sign(object obj)
    {
        string signCode = string.Empty;
        try
        {
            if (obj == null)
            {
                return signCode;
            }
            string origin = "";
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            List<string> keys = new List<string>();
            keyValuePairs.Clear();
            keys.Clear();
            var fields = obj.GetType().GetFields();
            if (fields == null)
            {
                return signCode;
            }

            for (int i = 0; i < fields.Length; i++)
            {
                String keyItem = fields[i].Name;
                if (keyItem.Equals("signCode"))
                {
                    continue;
                }

                // A field holding null makes ToString throw; the catch below logs it and Sign
                // returns an empty string.
                keyValuePairs.Add(keyItem, fields[i].GetValue(obj).ToString());
                keys.Add(keyItem);
            }

            // Keys sort with the default string comparer, so fields b=2 and a=1 give the text
            // a=1&b=2; the last pair gets no trailing '&'.
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                string seg = "&";
                if (i == keys.Count - 1)
                {
                    seg = "";
                }

                if (keyValuePairs.ContainsKey(keys[i]))
                {
                    origin += keys[i] + "=" + keyValuePairs[keys[i]] + seg;
                }
            }

            origin = secretKey + "(" + origin + ")";
            byte[] inputBytes = Encoding.UTF8.GetBytes(origin);
            var md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(inputBytes);
            // MD5 gives 16 bytes, so the result is 32 hex characters once the dashes are removed.
            signCode = BitConverter.ToString(hash).Replace("-", "").ToUpper();
        }
        catch (Exception e)
        {
            Debug.LogError("Sign Error: " + e.Message);
        }

        return signCode;
    }

    public static byte[] Decompress(byte[] bytes)
    {
        using (MemoryStream ms = new MemoryStream(bytes))
        {
            using (GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress))
            {
                using (MemoryStream decompressed = new MemoryStream())
                {
                    gzip.CopyTo(decompressed);
                    return decompressed.ToArray();
                }
            }
        }
    }
}
