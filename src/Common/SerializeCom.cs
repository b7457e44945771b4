/*
 * Writes any object as XML to a file, creating the target folder first.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace DALMELIO.Model.Common
{
    /// <summary>
    /// 序列化公共方法
    /// </summary>
    public static class SerializeCom
    {
        /// <summary>
        /// 将对象序列化为 XML 文件（目录不存在时创建）
        /// </summary>
        public static void XmlSerialize(string fileName, object obj)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // Append is off, so an existing file is overwritten.
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                // The serializer is built from the runtime type, so subclass members are written
                // too.
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
        }
    }
}
