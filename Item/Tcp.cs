/*
 * Abstract TCP client that connects to a host, sends text or bytes, and splits the incoming byte
 * stream into messages. It raises events for connect, disconnect, each received message, each sent
 * string and errors. One 2048-byte buffer collects bytes across asynchronous reads, and
 * totallength carries the count of unframed bytes at its start into the next callback. clientlock
 * guards the client across Connect, Disconnect, Send and the timer's CheckAlive, which runs every
 * 500 ms. The subclass's ExportCommand decides which framing rule a message uses.
 */
namespace Item
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Net.Sockets;

    public abstract class Tcp : IDisposable
    {
        public const string Ack = "ACK";
        public const string Nak = "NAK";
        /// <summary>
        /// Counts the bytes at the front of buff that did not form a complete message in the
        /// previous callback.
        /// </summary>
        private int totallength;

        /// <summary>
        /// A message longer than this buffer can never be framed, so the full-buffer check in
        /// ReadCallback discards it.
        /// </summary>
        private byte[] buff = new byte[2048];
        private object clientlock = new object();

        private TcpClient client;

        private bool disposed = false;

        public delegate void ConnectEvent(IPAddress address, int port);
        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check even
        /// when nobody subscribed.
        /// </summary>
        private event ConnectEvent notifyConnect = (a, p) => { };
        private event ConnectEvent notifyDisconnect = (a, p) => { };
        public delegate void RecvEvent(byte[] data, int length);
        private event RecvEvent notifyRecving = (d, l) => { };
        public delegate void ErrorEvent(string message, string stackTrace);
        private event ErrorEvent notifySending = (m, s) => { };
        private event ErrorEvent notifyError = (m, s) => { };

        private Timer timer;

        public Tcp()
        {
            // The timer is created stopped. Connect starts it, and Disconnect stops it.
            this.timer = new Timer(new TimerCallback(this.CheckAlive));
        }

        public abstract string ExportCommand
        {
            get;
        }

        public event ConnectEvent NotifyConnect
        {
            add { this.notifyConnect += value; }
            remove { this.notifyConnect -= value; }
        }

        public event ConnectEvent NotifyDisconnect
        {
            add { this.notifyDisconnect += value; }
            remove { this.notifyDisconnect -= value; }
        }

        public event RecvEvent NotifyRecving
        {
            add { this.notifyRecving += value; }
            remove { this.notifyRecving -= value; }
        }

        public event ErrorEvent NotifySending
        {
            add { this.notifySending += value; }
            remove { this.notifySending -= value; }
        }

        public event ErrorEvent NotifyError
        {
            add { this.notifyError += value; }
            remove { this.notifyError -= value; }
        }

        public void Connect(string address, string portno)
        {
            lock (this.clientlock)
            {
                // Connect does nothing while a client already exists. A port string that is not a
                // number throws before any state changes.
                if (this.client == null)
                {
                    this.client = new TcpClient(address.Trim(), Convert.ToInt32(portno.Trim()));
                    var ep = this.client.Client.RemoteEndPoint as IPEndPoint;
                    // Handlers run inside clientlock, before the timeouts are set and before
                    // reading starts.
                    this.notifyConnect(ep.Address, ep.Port);
                    this.client.ReceiveTimeout = 100;
                    // SendTimeout bounds each synchronous Write in Send and CheckAlive.
                    this.client.SendTimeout = 100;
                    // Bytes left over from an earlier connection are not carried into this one.
                    this.totallength = 0;
                    // The client is passed as state, so the callback keeps using the connection
                    // this read began on.
                    this.client.GetStream().BeginRead(this.buff, 0, this.buff.Length, new AsyncCallback(this.ReadCallback), this.client);
                    // The first check runs after 500 ms, and later checks repeat every 500 ms.
                    this.timer.Change(500, 500);
                }
            }
        }

        public void Disconnect()
        {
            lock (this.clientlock)
            {
                if (this.client != null)
                {
                    // Stopping the timer first keeps new checks from starting. A check already
                    // waiting on the lock then finds client null, and its call to Disconnect does
                    // nothing.
                    this.timer.Change(Timeout.Infinite, Timeout.Infinite);

                    try
                    {
                        var ep = this.client.Client.RemoteEndPoint as IPEndPoint;
                        this.client.Close();
                        this.client = null;
                        // Handlers run after the field is cleared but still inside the lock.
                        this.notifyDisconnect(ep.Address, ep.Port);
                    }
                    catch (Exception e)
                    {
                        this.notifyError(e.Message, e.StackTrace);
                        // A reset socket can refuse its endpoint before Close; it is closed all
                        // the same, so a later Connect can open a new one.
                        if (this.client != null)
                        {
                            this.client.Close();
                            this.client = null;
                        }
                    }
                }
            }
        }

        public void Send(string s)
        {
            // Text is sent as UTF-8. NotifySending fires only after the write returns, so a failed
            // send raises no event.
            byte[] snd = Encoding.UTF8.GetBytes(s);
            this.Send(snd, snd.Length);
            this.notifySending(s, string.Empty);
        }

        public void Send(byte[] data, int length)
        {
            lock (this.clientlock)
            {
                if (this.client != null)
                {
                    this.client.GetStream().Write(data, 0, length);
                }
                else
                {
                    // Both a missing connection and a failing stream Write surface to the caller
                    // as exceptions.
                    throw new Exception("not connected");
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose closes the socket and the timer without raising NotifyDisconnect and without
        /// taking clientlock.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.client != null)
                    {
                        this.client.Close();
                        this.client = null;
                    }

                    if (this.timer != null)
                    {
                        this.timer.Dispose();
                        this.timer = null;
                    }
                }
            }

            this.disposed = true;
        }

        /// <summary>
        /// Disconnects when there is no client, when the socket reports itself disconnected, or
        /// when the probe throws. The lock is reentrant, so Disconnect could also have run inside
        /// it.
        /// </summary>
        private void CheckAlive(object state)
        {
            lock (this.clientlock)
            {
                if (this.client != null && this.client.Connected)
                {
                    byte[] testdata = new byte[] { };

                    try
                    {
                        // A zero-length write is the probe, and it sends no payload bytes.
                        this.client.GetStream().Write(testdata, 0, 0);
                        return;
                    }
                    catch (Exception e)
                    {
                        this.notifyError(e.Message, e.StackTrace);
                    }
                }
            }

            this.Disconnect();
        }

        /// <summary>
        /// Expects a header of the form "A,B,N," followed by N bytes and one terminator; for
        /// "X,Y,10," the header is 7 bytes and the total is 7+10+1=18, so the terminator's index 17
        /// is returned. Returns -1 until that many bytes have arrived.
        /// </summary>
        private int GetBinaryLength(byte[] buff, int length)
        {
            var result = -1;
            // Empty fields are removed, so the three fields used are the first three non-empty
            // ones. Fewer fields, or a non-numeric third field, throws to the caller.
            var elements = Encoding.UTF8.GetString(buff, 0, length).Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var size = Convert.ToInt32(elements[2]);
            // The header length is rebuilt from the three field lengths plus one comma after each.
            var headerLen = elements[0].Length + 1 + elements[1].Length + 1 + elements[2].Length + 1;
            var totalLen = headerLen + size + 1;
            if (length >= totalLen)
            {
                result = totalLen - 1;
            }

            return result;
        }

        /// <summary>受信データ読み取りコールバック</summary>
        /// <param name="ar">非同期オペレーション</param>
        private void ReadCallback(IAsyncResult ar)
        {
            TcpClient tc = (TcpClient)ar.AsyncState;
            try
            {
                NetworkStream ns = tc.GetStream();
                var read = ns.EndRead(ar);
                if (read == 0)
                {
                    // 相手が接続を閉じたので、受信を止めて切断する
                    this.Disconnect();
                    return;
                }

                // The read started right after the leftover bytes, so with 10 left over and 20
                // read, buff[0..29] holds 30 bytes to frame.
                var remain = read + this.totallength;

                // Each pass frames at most one message from the front of the buffer.
                while (remain > 0)
                {
                    var position = -1;

                    // Nothing is framed from 5 bytes or fewer, nor when no space follows a
                    // non-empty first word. In those cases the loop waits for more bytes.
                    if (remain > 5)
                    {
                        StringBuilder sb = new StringBuilder();

                        // 先ずは空白文字を探す
                        var index = Array.FindIndex(this.buff, 0, remain, c => c == 0x20);

                        // バッファ内で空白文字座位置が見つかった?
                        if (index > 0)
                        {
                            // バッファ先頭から空白文字までを文字列に変換しExportCommandと比較
                            Array.ForEach(this.buff.Take(index).ToArray(), c => sb.Append(Convert.ToChar(c)));
                            // When the first word matches ExportCommand, an ACK or NAK reply ends
                            // at the first carriage return. Any other reply to that command is
                            // sized by its header. A message with a different first word also ends
                            // at the first carriage return.
                            if (sb.ToString() == this.ExportCommand)
                            {
                                if (remain >= 13)
                                {
                                    sb.Clear();
                                    // Takes the three bytes that follow the space.
                                    Array.ForEach(this.buff.Skip(index + 1).Take(3).ToArray(), c => sb.Append(Convert.ToChar(c)));
                                    if (sb.ToString() == Nak || sb.ToString() == Ack)
                                    {
                                        position = Array.FindIndex(this.buff, 0, remain, b => b == 0x0d);
                                    }
                                }

                                // This path also runs when an ACK or NAK has no carriage return
                                // yet.
                                if (position == -1 && remain > 35)
                                {
                                    try
                                    {
                                        position = this.GetBinaryLength(this.buff, remain);
                                    }
                                    catch (Exception e)
                                    {
                                        this.notifyError(e.Message, e.StackTrace);
                                        position = -1;
                                        // On a header that fails to parse, setting remain to 0
                                        // drops every buffered byte.
                                        remain = 0;
                                    }
                                }
                            }
                            else
                            {
                                position = Array.FindIndex(this.buff, 0, remain, b => b == 0x0d);
                            }
                        }
                    }

                    if (position < 0)
                    {
                        break;
                    }

                    // The message end is included in the count. Handlers get the shared buffer,
                    // which later shifts and reads overwrite, so any data they keep must be
                    // copied. With 30 bytes and a carriage return at index 11, the handlers see 12
                    // bytes, and the remaining 18 move to index 0.
                    if (position >= 0)
                    {
                        // データ受信通知発生
                        this.notifyRecving(this.buff, position + 1);

                        // 受信できなかったデータ分のSHIFT
                        if (position + 1 < remain)
                        {
                            // 残りデータの長さ(これ以上読み込めない文字=データ長)
                            remain -= position + 1;
                            // バッファ先頭にデータをずらす？(バッファ再確保しないで詰めて格納しなおす)
                            Array.Copy(this.buff, position + 1, this.buff, 0, remain);
                        }
                        else
                        {
                            // The message used every buffered byte, so nothing is left to shift.
                            remain = 0;
                        }
                    }
                }

                // This holds only when 2048 bytes remain and none of them formed a message.
                if (remain == this.buff.Length)
                {
                    // A full buffer that holds no complete message is thrown away, so the next
                    // read has room.
                    this.notifyError("receive buffer full", string.Empty);
                    remain = 0;
                }

                // バッファに残った文字数数をTCPData読込数にセット
                this.totallength = remain;
                // 非同期受信 データ受信済みバッファのオフセットと残容量を使って再受信開始
                ns.BeginRead(this.buff, remain, this.buff.Length - remain, new AsyncCallback(this.ReadCallback), tc);
                // The next read appends after the leftover bytes and fills only the buffer space
                // still free.
                return;
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // 送信接続断時は、送信後受信リトライで失敗する
            }
            catch (Exception e)
            {
                // No new read starts after this, so no further messages arrive on this connection.
                this.notifyError(e.Message, e.StackTrace);
            }
        }
    }
}
