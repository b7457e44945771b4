/*
 * Sends and receives video-share signaling over UDP. An outgoing request is built as a Message
 * with its Params, written to the signaling XML file, and read back as a string. That string goes
 * to each checked sender node behind a 16-byte header. Receiving runs on one background thread
 * that owns the shared listening UdpClient, removes the header from each datagram, and raises
 * ReceiveAction for every checked receiver node whose time window matches now. All sends share one
 * sequence counter. Dispose closes the socket before stopping the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using DALMELIO.Model.Common;
using DALMELIO.Model.Data;
using DALMELIO.Model.ISDK;

namespace DALMELIO.Model.VideoShare
{
    /// <summary>
    /// 信令控制块
    /// </summary>
    /// 
    [Serializable]
    public class Message
    {
        /// <summary>
        /// The constructor creates an empty Params so SendMessage can fill its fields directly.
        /// </summary>
        public Message()
        {
            this.Params = new Params();
        }
        public string Command { get; set; }
        public Params Params { get; set; }
    }

    public class MSignalingControl : IDisposable
    {

        /// <summary>
        /// Raised on the background receive thread, not the caller's thread, with the XML body text
        /// and the matching receiver node; one datagram raises it once per matching node.
        /// </summary>
        public event Action<string, MNodeInfo> ReceiveAction;
        /// <summary>
        /// 发送端信令文件路径
        /// </summary>
        private readonly string _senderSignFile;
        /// <summary>
        /// 线程
        /// </summary>
        private Thread thread;

        /// <summary>
        /// 发送方UDP客户端
        /// </summary>
        UdpClient _udpClient;
        /// <summary>
        /// 自增序列号
        /// </summary>
        int SequenceNum = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MSignalingControl()
        {
            //信令文件路径
            _senderSignFile = AppDomain.CurrentDomain.BaseDirectory + @"ConfigSave\Signaling.xml";

        }

        /// <summary>
        /// 生成发送端配置信令XML内容
        /// </summary>
        private void CreateSignalingXML()
        {
            XmlTextWriter xmlWriter = new XmlTextWriter(_senderSignFile, Encoding.UTF8)
            {
                Formatting = Formatting.Indented
            };
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("Message");
            xmlWriter.WriteElementString("Command", "VIDEOSHARE_REQ");
            xmlWriter.WriteStartElement("Params");
            xmlWriter.WriteElementString("DeviceID", "");
            xmlWriter.WriteElementString("Name", "");
            xmlWriter.WriteElementString("ParentID", "");
            xmlWriter.WriteElementString("ParentName", "");
            xmlWriter.WriteElementString("ShareTime", "");
            xmlWriter.WriteElementString("LocalIPAddress", "");
            xmlWriter.WriteElementString("LocalUserName", "");


            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
            xmlWriter.Close();
        }

        #region 发送和接收
        /// <summary>
        ///启动接收
        /// </summary>
        public void StartReceive(List<MNodeInfo> needSender)
        {
            // Restarting replaces any earlier receive thread; the new thread closes and rebinds
            // the shared socket itself.
            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }
            // Background so it does not keep the process alive; the node list reaches Receive as
            // its object argument.
            thread = new Thread(new ParameterizedThreadStart(Receive)) { IsBackground = true };
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Priority = System.Threading.ThreadPriority.Highest;
            thread.Start(needSender);

        }

        /// <summary>
        /// 发送
        /// </summary>
        public void SendMessage(object obj, List<MNodeInfo> needSender)
        {


            // Only MIEntity payloads are sent; any other object is ignored.
            if (obj is MIEntity entity)
            {



                Message message = new Message() { Command = "VIDEOSHARE_REQ" };
                // The device ID is the last '/'-separated segment of ObjName; any ID that is not
                // exactly 20 characters ends the call with nothing sent.
                string[] objNames = entity.ObjName.Split('/');
                string deviceId = objNames[objNames.Length - 1];
                message.Params.DeviceID = deviceId;
                if (deviceId.Length != 20)
                {
                    return;
                }
                message.Params.Name = entity.Name;
                // ParentID is the first four characters of the 20-character ID.
                message.Params.ParentID = deviceId.Substring(0, 4);
                message.Params.ParentName = "石家庄市";
                message.Params.ShareTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                message.Params.LocalIPAddress = SystemInfoCom.GetLocalHostIPAddress();
                message.Params.LocalUserName = GlobalSDKData.EntityA.HostServer.LoginInfo.UserName;

                //生成配置文件并读取XML
                SerializeCom.XmlSerialize(_senderSignFile, message);
                // The message is read back from the signaling file so the text sent is the
                // serialized XML; the declaration is set to UTF-8 and any attributes on the root
                // Message element are removed before InnerXml is taken.
                XmlDocument xmldoc = XmlHelper.xmlDoc(_senderSignFile);
                var xmldecl = xmldoc.FirstChild;
                xmldecl.Value = "version=\"1.0\" encoding=\"UTF-8\"";
                xmldoc["Message"].Attributes.RemoveAll();
                xmldoc.Save("./aaa.xml");
                string xmlMessage = xmldoc.InnerXml;
                //判断Type
                List<MNodeInfo> sender = needSender.FindAll(x => x.Type == NodeType.sender && x.IsCheck == true);

                // Port 0 binds any free local port; the client is closed after the loop.
                using (UdpClient udpClient = new UdpClient(0))
                {
                    foreach (var senderNode in sender)
                    {
                        string destIp = senderNode.Ip.Substring(0, senderNode.Ip.IndexOf(":"));
                        int port = int.Parse(senderNode.Ip.Substring(senderNode.Ip.IndexOf(":") + 1, senderNode.Ip.Length - senderNode.Ip.IndexOf(":") - 1));
                        byte[] xml = Encoding.UTF8.GetBytes(xmlMessage);
                        IPAddress destAddress = IPAddress.Parse(destIp);
                        IPEndPoint destEndPoint = new IPEndPoint(destAddress, port); //发送方IP、端口
                        // Seed byte that assemblyHead appends to and then drops; the array it
                        // hands back is always 16 bytes.
                        byte[] firstByte = new byte[1];//用于限制字节长度，考虑字节对齐，不强制为1字节
                        // Called once per destination, so each node gets its own sequence number.
                        assemblyHead(xml.Length, ref firstByte);
                        byte[] send = MergerArray(firstByte, xml);
                        int length = udpClient.Send(send, send.Length, destEndPoint);
                        Trace.WriteLine(length);
                    }
                }
            }
        }
        /// <summary>
        /// The header is returned through byts; the struct only mirrors the pieces and the caller
        /// ignores it. The seed byte plus flag (4), length (4), sequence (4), version (1),
        /// encryption (1) and reserved (2) makes 17 bytes, and dropping the seed leaves 16.
        /// </summary>
        headConstruct assemblyHead(int xmlLength, ref Byte[] byts)
        {
            headConstruct headConstruct;
            headConstruct = new headConstruct();
            char[] HBS = { 'H', 'B', 'S', '$' };
            // Length counts header plus body: a 200-byte XML gives 216, written big-endian as 00
            // 00 00 D8.
            int length = xmlLength + 16;
            headConstruct.HeadFlag = Encoding.ASCII.GetBytes(HBS);
            byts = MergerArray(byts, headConstruct.HeadFlag);
            headConstruct.Length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(length));
            byts = MergerArray(byts, headConstruct.Length);
            // Pre-increment, so the first header an instance builds carries 1.
            headConstruct.Sequence = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(++SequenceNum));
            byts = MergerArray(byts, headConstruct.Sequence);
            headConstruct.Version = new byte[1] { 1 };
            byts = MergerArray(byts, headConstruct.Version);
            headConstruct.Enc = new Byte[1];
            byts = MergerArray(byts, headConstruct.Enc);
            headConstruct.Rec = new Byte[2];
            byts = MergerArray(byts, headConstruct.Rec);
            //1字节补齐为16字节
            byts = byts.Skip(1).Take(16).ToArray<byte>();
            return headConstruct;
        }


        /// <summary>
        /// 接收端持续监听
        /// </summary>
        void Receive(object needReceive)
        {
            // The port is parsed from the LocalPort setting lookup, which receives "11119" as its
            // second argument.
            int listenPort = int.Parse(GlobalManager.ParamM["LocalPort", "11119"]); //本机停止端口

            try
            {
                // Any earlier socket is closed before binding so the port can be bound again. A
                // failed bind is retried once after 100 ms, and a second failure ends the thread
                // silently.
                if (_udpClient != null)
                {
                    _udpClient.Client.Close(0);
                    _udpClient.Close();
                    _udpClient = null;
                }
                _udpClient = new UdpClient(listenPort);
            }
            catch
            {
                Thread.Sleep(100);
                try
                {
                    if (_udpClient != null)
                    {
                        _udpClient.Close();
                        _udpClient = null;
                    }
                    _udpClient = new UdpClient(listenPort);
                }
                catch
                {
                    return;
                }
            }
            // Checked receiver nodes are picked once here. Nodes added to the list later are not
            // seen, but field changes on the picked nodes are.
            List<MNodeInfo> receivers = needReceive as List<MNodeInfo>;
            List<MNodeInfo> receiver = receivers.FindAll(x => x.Type == NodeType.receiver && x.IsCheck == true);
            IPEndPoint remoteEp = null;//保存发送方IP、端口（从接收到的数据报中得到发送方IP、端口）
            while (true) //持续监听
            {
                try
                {
                    //接收数据报,保存到remoteEp中
                    Byte[] recvBytes = _udpClient.Receive(ref remoteEp);
                    // Datagrams shorter than the 16-byte header are dropped.
                    if (recvBytes == null || recvBytes.Length < 16)
                    {
                        continue;
                    }
                    byte[] head = recvBytes.Take(16).ToArray<byte>();
                    NetToHostOrder(head);
                    // Everything after the header is decoded as UTF-8, so a 216-byte datagram
                    // yields a 200-byte body.
                    string strMessage = Encoding.UTF8.GetString(recvBytes, 16, recvBytes.Length - 16);//剥离头

                    foreach (var item in receiver)
                    {
                        //扩展判断时间条件
                        if (ValidateTimeCondition(item.DateTimeA))
                        {
                            ReceiveAction?.Invoke(strMessage, item);
                        }
                    }

                }
                catch (SocketException)
                {
                    // A socket error, such as the one from Dispose closing the socket under a
                    // blocked Receive, ends the thread.
                    return;
                }
                finally
                {
                    // Reset so each Receive fills in the sender endpoint afresh.
                    remoteEp = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// 验证时间条件（true:符合条件，false:不符合）
        /// </summary>
        /// <returns></returns>
        private bool ValidateTimeCondition(MDateTimeAssist dateTimeA)
        {
            // With the unspecified unit type every time passes; otherwise the current time of day
            // must first fall inside the window.
            if (dateTimeA.DateUnitType != DateUnitTypes.不指定)
            {
                // Round-tripping through ToLongTimeString keeps only the time of day, so begin and
                // end are compared on today's clock.
                DateTime beginTime = DateTime.Parse(DateTime.Parse(dateTimeA.BeginTime).ToLongTimeString());
                DateTime endTime = DateTime.Parse(DateTime.Parse(dateTimeA.EndTime).ToLongTimeString());
                // Seconds since midnight: 08:30:00 is 30600, 12:00:00 is 43200 and 18:00:00 is
                // 64800, so noon passes an 08:30–18:00 window. Both ends count as inside, and a
                // begin later than the end matches no time.
                int beginDateNum = beginTime.Hour * 3600 + beginTime.Minute * 60 + beginTime.Second;
                int now = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
                int endDateNum = endTime.Hour * 3600 + endTime.Minute * 60 + endTime.Second;
                if (beginDateNum - now > 0 || endDateNum - now < 0)
                    return false;
                //单天
                if (dateTimeA.DateUnitType == DateUnitTypes.单天)
                {
                    // Dates are compared as short-date strings, so only the calendar day must
                    // match.
                    if (dateTimeA.OneDayA.OneDay.ToShortDateString() != DateTime.Now.ToShortDateString())
                        return false;
                }
                else if (dateTimeA.DateUnitType == DateUnitTypes.每周)
                {
                    // Weekly windows hand the weekday test to CheckHitDay; any other unit type
                    // passes on the time window alone.
                    if (!dateTimeA.WeekDayA.CheckHitDay(DateTime.Now))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public void Dispose()
        {
            // The socket is closed before the thread is aborted, which releases a Receive blocked
            // on it; event subscribers are then dropped.
            if (_udpClient != null)
            {
                _udpClient.Close();
                _udpClient = null;
            }
            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }
            if (ReceiveAction != null)
            {
                ReceiveAction = null;
            }
        }
        /// <summary>
        /// 合并字节流
        /// </summary>
        /// <param name="First">字节数组1</param>
        /// <param name="Second">字节数组2</param>
        /// <returns></returns>
        public byte[] MergerArray(byte[] First, byte[] Second)
        {
            // Returns a new array holding First then Second and leaves both inputs unchanged, so 1
            // + 4 bytes gives 5.
            var byteResult = new byte[First.Length + Second.Length];
            First.CopyTo(byteResult, 0);
            Second.CopyTo(byteResult, First.Length);
            return byteResult;
        }
        private void NetToHostOrder(byte[] senders)
        {
            if (senders.Length == 16)
            {
            }
        }
    }

    /// <summary>
    /// Describes the 16-byte header layout; the bytes actually sent come from assemblyHead's array,
    /// not from marshalling this struct.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    internal struct headConstruct
    {
        public byte[] HeadFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Sequence;
        public byte[] Version;
        public byte[] Enc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Rec;
    }
}
