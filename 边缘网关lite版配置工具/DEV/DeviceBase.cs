/*
 * Runs the request and reply cycle shared by serial and TCP devices: init takes a stream from the
 * subclass's open, and Write sends a command and reads until the subclass's frameLength says a
 * whole frame has arrived. It then checks the frame's CRC with Func.countCRC_16 and lets parse
 * fill DeviceAnswer. All reads share readBuffer, so calls to Write must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using 边缘网关lite版配置工具.FUNC;

namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// 设备基类：串口和TCP共用的发送、按帧接收和CRC校验
    /// </summary>
    public abstract class DeviceBase : BasePropertyChange
    {
        private bool _IsOpen;
        public bool IsOpen
        {
            get { return _IsOpen; }
            set { _IsOpen = value; NotifyPropertyChanged("IsOpen"); }
        }

        // 打开时给定的来源：串口列表中的整项文字或IP
        public string devSource { get; private set; }

        // 最近一次Write的应答，应答中没有数值时为null
        public VFDNAnswer DeviceAnswer { get; private set; }

        // 每读到一帧应答时触发
        public event Action<DeviceBase, byte[]> MessageEvent;

        // 设备应答故障时触发：提示信息、详细内容、是否报警
        public event Action<string, string, bool> StatueChange;

        private Stream stream;
        // 超时未完成的读取留给下一次Write继续等待，避免同时有两个读取
        private Task<int> pendingRead;
        /// <summary>
        /// Every read fills this one buffer, so a single read yields at most 256 bytes and only one
        /// read may be in flight.
        /// </summary>
        private readonly byte[] readBuffer = new byte[256];

        /// <summary>
        /// 打开设备，失败时IsOpen保持false
        /// </summary>
        public void init(string source)
        {
            try
            {
                stream = open(source);
                // devSource and IsOpen change only after open succeeds; on failure the virtual
                // close also releases whatever the subclass had created.
                devSource = source;
                IsOpen = true;
            }
            catch (Exception)
            {
                close();
            }
        }

        /// <summary>
        /// 建立连接，返回收发用的数据流，失败时抛出异常
        /// </summary>
        protected abstract Stream open(string source);

        public virtual void close()
        {
            stream?.Close();
            stream = null;
            pendingRead = null;
            IsOpen = false;
        }

        /// <summary>
        /// 应答帧的总长度，已收到的字节还不足以判断时返回0
        /// </summary>
        protected abstract int frameLength(List<byte> frame);

        /// <summary>
        /// 解析CRC正确的应答帧，应答中没有数值时返回null
        /// </summary>
        protected abstract VFDNAnswer parse(byte[] frame);

        protected void raiseStatueChange(string info, string message, bool alert)
        {
            StatueChange?.Invoke(info, message, alert);
        }

        /// <summary>
        /// 发送已带CRC的命令帧，在timeout毫秒内等到一整帧CRC正确的应答时设置DeviceAnswer并返回true；
        /// 超时、CRC错误或读写失败返回false
        /// </summary>
        public async Task<bool> Write(byte[] cmd, int timeout)
        {
            // Cleared first so every false return leaves DeviceAnswer null.
            DeviceAnswer = null;
            try
            {
                // 上次超时后才到的数据已过期，丢弃
                if (pendingRead != null && pendingRead.IsCompleted)
                    pendingRead = null;
                await stream.WriteAsync(cmd, 0, cmd.Length);
                var frame = new List<byte>();
                var watch = Stopwatch.StartNew();
                // frameLength is asked again after each read because its answer can depend on
                // header bytes that arrive later.
                while (frameLength(frame) == 0 || frame.Count < frameLength(frame))
                {
                    if (pendingRead == null)
                        pendingRead = stream.ReadAsync(readBuffer, 0, readBuffer.Length);
                    // This is the remaining budget: with a timeout of 500 and 320 ms gone, it
                    // waits 180 ms, and once past the deadline it waits zero.
                    var wait = Task.Delay(Math.Max(0, timeout - (int)watch.ElapsedMilliseconds));
                    if (await Task.WhenAny(pendingRead, wait) != pendingRead)
                        return false;
                    int count = await pendingRead;
                    pendingRead = null;
                    if (count <= 0)
                        return false;
                    frame.AddRange(readBuffer.Take(count));
                }
                byte[] reply = frame.Take(frameLength(frame)).ToArray();
                // Raised before the CRC check, so subscribers also see frames that fail it.
                MessageEvent?.Invoke(this, reply);
                if (!Func.countCRC_16(reply.Take(reply.Length - 2).ToArray()).SequenceEqual(reply))
                    return false;
                // parse can return null, for example on a TCP exception reply, and Write still
                // returns true.
                DeviceAnswer = parse(reply);
                return true;
            }
            catch (Exception)
            {
                // Also covers Write on a closed device, where stream is null.
                return false;
            }
        }
    }
}
