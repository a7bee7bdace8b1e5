/*
 * Gives the 32-character MD5 hex of a string; a null string throws ArgumentNullException from
 * GetBytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Plugins.Scripts.Util
{
    public static class Md5Util
    {
        /// <summary>
        /// UTF-8字节的md5，小写十六进制
        /// </summary>
        public static string CreateMd5(string str)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(str)));
        }
    }
}
