/*
 * xUnit tests that drive MSignalingControl over loopback UDP. They check the XML request built
 * from an entity and the login user, the binary frame layout, which nodes a send reaches, and
 * which receiver nodes get the receive event under their time conditions. They also check that
 * restarting still works and that disposing frees the port. Most tests share the fixed listening
 * port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using DALMELIO.Model.Data;
using DALMELIO.Model.ISDK;
using DALMELIO.Model.VideoShare;
using Xunit;

namespace VideoShare.Tests
{
    /// <summary>
    /// 信令控制块测试（仅使用 127.0.0.1，接收端口为默认 LocalPort 11119）
    /// </summary>
    public class MSignalingControlTests
    {
        const string ListenIp = "127.0.0.1:11119";

        static MNodeInfo Node(NodeType type, bool isCheck, string ip = ListenIp)
        {
            return new MNodeInfo() { Type = type, IsCheck = isCheck, Ip = ip };
        }

        /// <summary>
        /// Subscribes a collecting handler, starts reception and waits briefly so datagrams sent
        /// afterwards are not missed; the lock serializes adds made by the handler.
        /// </summary>
        static List<Tuple<string, MNodeInfo>> Listen(MSignalingControl control, List<MNodeInfo> nodes)
        {
            var received = new List<Tuple<string, MNodeInfo>>();
            control.ReceiveAction += (xml, node) => { lock (received) received.Add(Tuple.Create(xml, node)); };
            control.StartReceive(nodes);
            Thread.Sleep(300);
            return received;
        }

        static MIEntity Entity(string code, string name)
        {
            // The last path segment is the device code that the request is expected to carry as
            // DeviceID.
            return new MIEntity() { ObjName = "root/area/" + code, Name = name };
        }

        [Fact]
        public void SendAndReceiveOnLoopback()
        {
            GlobalSDKData.EntityA.HostServer.LoginInfo.UserName = "admin";
            var nodes = new List<MNodeInfo>() { Node(NodeType.sender, true), Node(NodeType.receiver, true) };
            using (var control = new MSignalingControl())
            {
                var received = Listen(control, nodes);
                control.SendMessage(Entity("13010000001320000001", "Gate 1"), nodes);
                // A 19-digit code gets no received message, so only the two 20-digit codes arrive
                // and received holds two entries.
                control.SendMessage(Entity("1301000000132000000", "Short"), nodes);
                control.SendMessage(Entity("13020000001320000002", "Gate 2"), nodes);
                Thread.Sleep(500);

                Assert.Equal(2, received.Count);
                string[] ids = { "13010000001320000001", "13020000001320000002" };
                string[] names = { "Gate 1", "Gate 2" };
                for (int i = 0; i < 2; i++)
                {
                    // Events must carry the checked receiver node object itself, not a copy.
                    Assert.Same(nodes[1], received[i].Item2);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(received[i].Item1);
                    XmlElement p = doc["Message"]["Params"];
                    Assert.Equal("VIDEOSHARE_REQ", doc["Message"]["Command"].InnerText);
                    Assert.Equal(ids[i], p["DeviceID"].InnerText);
                    Assert.Equal(names[i], p["Name"].InnerText);
                    // ParentID is expected to be the first four digits of the device code, e.g.
                    // 1301 for 13010000001320000001.
                    Assert.Equal(ids[i].Substring(0, 4), p["ParentID"].InnerText);
                    Assert.Equal("石家庄市", p["ParentName"].InnerText);
                    Assert.Equal("admin", p["LocalUserName"].InnerText);
                    Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(p["LocalIPAddress"].InnerText).AddressFamily);
                }
            }
        }

        [Fact]
        public void FrameGoesOnlyToCheckedSenders()
        {
            // Two loopback sockets on free ports act as peers: target belongs to the only checked
            // sender node, other to an unchecked sender and a receiver.
            using (var target = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                target.Client.ReceiveTimeout = 2000;
                string targetIp = "127.0.0.1:" + ((IPEndPoint)target.Client.LocalEndPoint).Port;
                string otherIp = "127.0.0.1:" + ((IPEndPoint)other.Client.LocalEndPoint).Port;
                var nodes = new List<MNodeInfo>()
                {
                    Node(NodeType.sender, false, otherIp),
                    Node(NodeType.receiver, true, otherIp),
                    Node(NodeType.sender, true, targetIp)
                };
                // Sending works here without StartReceive.
                var control = new MSignalingControl();
                control.SendMessage(Entity("13010000001320000001", "Gate 1"), nodes);
                control.SendMessage(Entity("13010000001320000001", "Gate 1"), nodes);

                IPEndPoint remote = null;
                byte[] first = target.Receive(ref remote);
                byte[] second = target.Receive(ref remote);
                Thread.Sleep(200);
                // After both frames arrive, other must have nothing queued, so neither the
                // unchecked sender nor the receiver node was sent to.
                Assert.Equal(0, other.Available);

                // Frame layout: four ASCII tag bytes, a big-endian total length covering the whole
                // datagram, a big-endian sequence number, the bytes 1,0,0,0, then UTF-8 XML from
                // offset 16.
                Assert.Equal("HBS$", Encoding.ASCII.GetString(first, 0, 4));
                Assert.Equal(first.Length, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(first, 4)));
                int sequence = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(first, 8));
                // Consecutive sends from one control must number their frames one apart.
                Assert.Equal(sequence + 1, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(second, 8)));
                Assert.Equal(new byte[] { 1, 0, 0, 0 }, first.Skip(12).Take(4).ToArray());

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Encoding.UTF8.GetString(first, 16, first.Length - 16));
                // The XML must start with a UTF-8 declaration, and its Message root must have no
                // attributes.
                Assert.Equal("version=\"1.0\" encoding=\"UTF-8\"", doc.FirstChild.Value);
                Assert.Equal(0, doc["Message"].Attributes.Count);
            }
        }

        [Fact]
        public void ReceiveRaisesOnlyForCheckedReceiversWhoseTimeHolds()
        {
            DateTime now = DateTime.Now;
            // A begin and end that are both two hours away leave a window that the current time
            // falls outside.
            string away = now.AddHours(2).ToString("HH:mm:ss");
            Func<DateUnitTypes, MNodeInfo> timed = type =>
            {
                MNodeInfo node = Node(NodeType.receiver, true);
                node.DateTimeA.DateUnitType = type;
                // A whole-day window, so only the date or weekday rule decides for these nodes.
                node.DateTimeA.BeginTime = "00:00:00";
                node.DateTimeA.EndTime = "23:59:59";
                node.DateTimeA.OneDayA.OneDay = now;
                return node;
            };
            // Its DateUnitType stays at the default 不指定, so no time condition applies and it is
            // expected to receive.
            MNodeInfo plain = Node(NodeType.receiver, true);
            MNodeInfo today = timed(DateUnitTypes.单天);
            MNodeInfo otherDay = timed(DateUnitTypes.单天);
            otherDay.DateTimeA.OneDayA.OneDay = now.AddDays(1);
            MNodeInfo weekly = timed(DateUnitTypes.每周);
            weekly.DateTimeA.WeekDayA.WeekDays.Add(now.DayOfWeek);
            MNodeInfo otherWeekDay = timed(DateUnitTypes.每周);
            otherWeekDay.DateTimeA.WeekDayA.WeekDays.Add(now.AddDays(1).DayOfWeek);
            MNodeInfo outside = timed(DateUnitTypes.单天);
            outside.DateTimeA.BeginTime = away;
            outside.DateTimeA.EndTime = away;
            // Only plain, today and weekly should get events; the other nodes are unchecked,
            // senders, on the wrong date or weekday, or outside the window.
            var nodes = new List<MNodeInfo>()
            {
                Node(NodeType.receiver, false), Node(NodeType.sender, true),
                plain, today, otherDay, weekly, otherWeekDay, outside
            };

            using (var control = new MSignalingControl())
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Sixteen zero header bytes followed by XML; the handler is expected to get only
                // the XML text after the header.
                byte[] frame = new byte[16].Concat(Encoding.UTF8.GetBytes("<Message />")).ToArray();
                control.StartReceive(nodes);
                Thread.Sleep(300);
                peer.Send(frame, frame.Length, "127.0.0.1", 11119); //尚未订阅 ReceiveAction，接收线程须继续监听
                Thread.Sleep(200);
                var received = new List<Tuple<string, MNodeInfo>>();
                control.ReceiveAction += (xml, node) => received.Add(Tuple.Create(xml, node));
                // A 10-byte datagram, shorter than the header, must raise nothing and must not
                // stop reception of the frame that follows.
                peer.Send(new byte[10], 10, "127.0.0.1", 11119);
                peer.Send(frame, frame.Length, "127.0.0.1", 11119);
                Thread.Sleep(500);

                Assert.Equal(new[] { plain, today, weekly }, received.Select(x => x.Item2).ToArray());
                Assert.All(received, x => Assert.Equal("<Message />", x.Item1));
            }
        }

        [Fact]
        public void RestartStillReceivesAndDisposeFreesThePort()
        {
            var nodes = new List<MNodeInfo>() { Node(NodeType.sender, true), Node(NodeType.receiver, true) };
            var control = new MSignalingControl();
            var received = Listen(control, nodes);
            // Starting a second time on the same control must still receive, and only once: the
            // send yields exactly one event.
            control.StartReceive(nodes);
            Thread.Sleep(300);
            control.SendMessage(Entity("13010000001320000001", "Gate 1"), nodes);
            Thread.Sleep(500);
            Assert.Single(received);

            control.Dispose();
            Thread.Sleep(100);
            // The exclusive bind on the port succeeds only if Dispose released the listening
            // socket.
            using (var again = new UdpClient() { ExclusiveAddressUse = true })
            {
                again.Client.Bind(new IPEndPoint(IPAddress.Any, 11119));
            }
        }
    }
}
