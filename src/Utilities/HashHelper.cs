namespace LormeRia.Utilities
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Xml.Serialization;

    public static class HashHelper
    {
        /// <summary>
        /// Hex SHA-256 of the object's XmlSerializer form, so two objects that would be saved
        /// alike hash alike.
        /// </summary>
        public static string GetObjectSHA256(object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            using (SHA256 sha256 = SHA256.Create())
            {
                serializer.Serialize(stream, obj);
                return BitConverter.ToString(sha256.ComputeHash(stream.ToArray())).Replace("-", "");
            }
        }
    }
}
