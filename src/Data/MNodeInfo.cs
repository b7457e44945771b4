namespace DALMELIO.Model.Data
{
    /// <summary>
    /// 节点类型
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// 发送端
        /// </summary>
        sender,
        /// <summary>
        /// 接收端
        /// </summary>
        receiver
    }

    /// <summary>
    /// 节点信息
    /// </summary>
    public class MNodeInfo
    {
        public MNodeInfo()
        {
            this.DateTimeA = new MDateTimeAssist();
        }

        /// <summary>
        /// 节点类型
        /// </summary>
        public NodeType Type { get; set; }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsCheck { get; set; }

        /// <summary>
        /// 地址（ip:port）
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 时间条件
        /// </summary>
        public MDateTimeAssist DateTimeA { get; set; }
    }
}
