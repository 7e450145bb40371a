using System;
using System.IO;
using System.Xml.Serialization;

namespace Jam.Utils
{
    /// <summary>
    /// Turns objects into XML (UTF-8 bytes) and back with the XmlSerializer. A type the
    /// XmlSerializer cannot handle, or bytes that are no XML of the type, give an
    /// InvalidOperationException.
    /// </summary>
    public static class Converting
    {
        /// <summary>
        /// The XML of pObject as UTF-8 bytes; pExtraTypes are the other types it may hold.
        /// </summary>
        public static byte[] ObjectToByteArray(object pObject, Type[] pExtraTypes = null)
        {
            var lSerializer = new XmlSerializer(pObject.GetType(), pExtraTypes ?? Type.EmptyTypes);
            using (var lStream = new MemoryStream())
            {
                lSerializer.Serialize(lStream, pObject);
                return lStream.ToArray();
            }
        }

        /// <summary>
        /// The T read from the XML in pData.
        /// </summary>
        public static T ByteArrayToObject<T>(byte[] pData, Type[] pExtraTypes = null)
        {
            return (T)ByteArrayToObject(pData, typeof(T), pExtraTypes);
        }

        /// <summary>
        /// The pType object read from the XML in pData.
        /// </summary>
        public static object ByteArrayToObject(byte[] pData, Type pType, Type[] pExtraTypes)
        {
            var lSerializer = new XmlSerializer(pType, pExtraTypes ?? Type.EmptyTypes);
            using (var lStream = new MemoryStream(pData))
            {
                return lSerializer.Deserialize(lStream);
            }
        }
    }
}
