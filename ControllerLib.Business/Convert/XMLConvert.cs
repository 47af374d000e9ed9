/*
 * Round-trips objects through XmlSerializer: into a memory stream and back for a deep copy, into a
 * file, or from a file into an object.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ControllerLib.Business.Convert
{
    public class XMLConvert
    {
        // 类去链接 DeepCopy
        public static T DeepCopy<T>(T obj)
        {
            object retval;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(ms, obj);
                // Rewinds the stream so Deserialize starts at the beginning; otherwise it would
                // read from the end of the written XML and fail.
                ms.Seek(0, SeekOrigin.Begin);
                retval = xml.Deserialize(ms);
            }
            return (T)retval;
        }

        // Class Data XML ClassConvertXMLFile
        public static void ClassConvertXMLFile<T>(T obj, string Path)
        {
            XmlSerializer xml = new XmlSerializer(typeof(T));
            //创建xml序列化的参数
            using (Stream fs = new FileStream(Path, FileMode.Create))
            {
                // FileMode.Create replaces any existing file at Path.
                xml.Serialize(fs, obj);
            }
        }

        // XML File Convert Class
        public static T XMLFileConvertClass<T>(string Path)
        {
            object retval;
            //创建xml序列化格式来读取XML文档
            XmlSerializer xml = new XmlSerializer(typeof(T));
            // FileMode.Open throws if no file exists at Path.
            using (FileStream fs = new FileStream(Path, FileMode.Open))
            {
                retval = xml.Deserialize(fs);
            }
            return (T)retval;
        }
    }
}
