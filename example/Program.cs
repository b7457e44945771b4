/*
 * Demo that records a login user name and listens through MSignalingControl with a sender node and
 * a receiver node on one address. It then sends one share request per object-name/name argument
 * pair and prints each message the receive handler reports.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DALMELIO.Model.Data;
using DALMELIO.Model.ISDK;
using DALMELIO.Model.VideoShare;

namespace VideoShare.Example
{
    /// <summary>
    /// 示例：登录、发送设备分享信令并接收
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Needs the user, the address and at least one object-name/name pair, and every pair
            // must be complete: four arguments pass, five fail.
            if (args.Length < 4 || args.Length % 2 != 0)
            {
                Console.WriteLine("Usage: mono Example.exe USER IP:PORT OBJNAME NAME [OBJNAME NAME ...]");
                return 1;
            }
            //登录用户
            GlobalSDKData.EntityA.HostServer.LoginInfo.UserName = args[0];
            List<MNodeInfo> nodes = new List<MNodeInfo>()
            {
                new MNodeInfo() { Type = NodeType.sender, IsCheck = true, Ip = args[1] },
                new MNodeInfo() { Type = NodeType.receiver, IsCheck = true, Ip = args[1] }
            };
            using (MSignalingControl control = new MSignalingControl())
            {
                control.ReceiveAction += (xml, node) => Console.WriteLine("{0} {1}: {2}", node.Type, node.Ip, xml);
                control.StartReceive(nodes);
                Thread.Sleep(300);
                for (int i = 2; i < args.Length; i += 2)
                {
                    control.SendMessage(new MIEntity() { ObjName = args[i], Name = args[i + 1] }, nodes);
                }
                // Waits so that looped-back messages can print before disposal stops reception.
                Thread.Sleep(1000);
            }
            return 0;
        }
    }
}
