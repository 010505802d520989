/*
 * Joins a multicast group on a local port and passes each datagram to Notify subscribers. The next
 * asynchronous receive begins only after the previous callback has run. Each datagram first raises
 * NotifyError with the sender's address and port, then raises Notify with the data. Receiving
 * restarts after errors, and disposal ends the chain through ObjectDisposedException.
 */
namespace Item
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>UDP受信クラス</summary>
    public class Udp : IDisposable
    {
        public delegate void RecvEvent(byte[] data, int length);
        /// <summary>
        /// Both events start with empty handlers, so they can be raised without a null check.
        /// </summary>
        private event RecvEvent notify = (d, l) => { };
        public delegate void ErrorEvent(string message, string stackTrace);
        private event ErrorEvent notifyError = (m, s) => { };

        /// <summary>UDP通信クラス</summary>
        private UdpClient udp;

        private bool disposed = false;


        /// <summary>通知イベント</summary>
        public event RecvEvent Notify
        {
            add { this.notify += value; }
            remove { this.notify -= value; }
        }

        /// <summary>通知イベント</summary>
        public event ErrorEvent NotifyError
        {
            add { this.notifyError += value; }
            remove { this.notifyError -= value; }
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="address">マルチキャストアドレス</param>
        /// <param name="port">待受ポート番号</param>
        public Udp(byte[] address, int port)
        {
            // Binds the port on all local addresses, and throws if the port cannot be bound.
            this.udp = new UdpClient(port);
            // The byte array's length selects the family: 4 bytes give IPv4 and 16 give IPv6.
            this.udp.JoinMulticastGroup(new IPAddress(address));
            // The client is passed as state, so the callback does not depend on the field, which
            // Dispose sets to null.
            this.udp.BeginReceive(new AsyncCallback(this.UdpReadCallback), this.udp);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.udp != null)
                    {
                        // Closing makes the pending receive's callback hit
                        // ObjectDisposedException, and that ends the receive chain.
                        this.udp.Close();
                        this.udp = null;
                    }
                }
            }

            this.disposed = true;
        }

        /// <summary>UDP用非同期受信のコールバック</summary>
        /// <param name="ar">非同期オペレーション</param>
        private void UdpReadCallback(IAsyncResult ar)
        {
            UdpClient udp = (UdpClient)ar.AsyncState;
            IPEndPoint ip = null;
            try
            {
                // EndReceive fills ip with the sender's endpoint.
                byte[] recv = udp.EndReceive(ar, ref ip);
                // The message has the form "[address.port]", with a dot before the port.
                this.notifyError(string.Format("[{0}.{1}]", ip.Address, ip.Port), string.Empty);
                // EndReceive returns a new array for each datagram, which is passed whole.
                this.notify(recv, recv.Length);

                // 再度、非同期受信を開始
                udp.BeginReceive(new AsyncCallback(this.UdpReadCallback), udp);
                return;
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                // Errors other than disposal are reported, and then receiving restarts. If the
                // client was closed meanwhile, the chain stops quietly.
                this.notifyError(e.Message, e.StackTrace);
                try
                {
                    // エラーの後も受信を続ける
                    udp.BeginReceive(new AsyncCallback(this.UdpReadCallback), udp);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
