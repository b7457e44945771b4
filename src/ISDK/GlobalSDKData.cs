// SDK 全局数据的简单替代：不连接主机服务器，登录用户名由程序在登录时设置。
namespace DALMELIO.Model.ISDK
{
    /// <summary>
    /// SDK 全局数据
    /// </summary>
    public static class GlobalSDKData
    {
        /// <summary>
        /// 全局实体
        /// </summary>
        public static MSDKEntity EntityA { get; set; } = new MSDKEntity();
    }

    /// <summary>
    /// SDK 全局实体
    /// </summary>
    public class MSDKEntity
    {
        public MSDKEntity()
        {
            this.HostServer = new MHostServer();
        }

        /// <summary>
        /// 主机服务器
        /// </summary>
        public MHostServer HostServer { get; set; }
    }

    /// <summary>
    /// 主机服务器
    /// </summary>
    public class MHostServer
    {
        public MHostServer()
        {
            this.LoginInfo = new MLoginInfo();
        }

        /// <summary>
        /// 登录信息
        /// </summary>
        public MLoginInfo LoginInfo { get; set; }
    }

    /// <summary>
    /// 登录信息
    /// </summary>
    public class MLoginInfo
    {
        /// <summary>
        /// 登录用户名（登录时由程序设置）
        /// </summary>
        public string UserName { get; set; }
    }
}
