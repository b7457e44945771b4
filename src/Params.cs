using System;
using System.Xml.Serialization;
using DALMELIO.Model.Common;

namespace DALMELIO.Model.VideoShare
{
    /// <summary>
    /// Serialized with XmlSerializer, so property names become element names in the message.
    /// Renaming a property changes what peers receive.
    /// </summary>
    [Serializable]
    public class Params
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 行政区域父ID（设备编码由父构成）
        /// </summary>
        public string ParentID { get; set; }

        /// <summary>
        /// 所属区域名称
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// 分享时间
        /// </summary>
        public string ShareTime { get; set; }

        /// <summary>
        /// 分享人的IP
        /// </summary>
        public string LocalIPAddress { get; set; }
        /// <summary>
        /// 本地用户名称
        /// </summary>
        public string LocalUserName { get; set; }

    }
}
