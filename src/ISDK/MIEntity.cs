namespace DALMELIO.Model.ISDK
{
    /// <summary>
    /// SDK 实体（设备）
    /// </summary>
    public class MIEntity
    {
        /// <summary>
        /// 实体路径（以 / 分隔，最后一段为设备编码）
        /// </summary>
        public string ObjName { get; set; }

        /// <summary>
        /// 实体名称
        /// </summary>
        public string Name { get; set; }
    }
}
