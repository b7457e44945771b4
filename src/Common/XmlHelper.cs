using System.Xml;

namespace DALMELIO.Model.Common
{
    /// <summary>
    /// XML 帮助类
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// 加载 XML 文件
        /// </summary>
        public static XmlDocument xmlDoc(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            return doc;
        }
    }
}
