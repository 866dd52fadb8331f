/*
 * Wraps a TCP socket in the SocketAsyncEventArgs pattern: it connects, sends and receives
 * asynchronously, and passes received bytes, errors and closing to abstract hooks that a subclass
 * implements. SetEndPoint must run before BeginConnect, which resolves the host, opens an IPv4 or
 * IPv6 socket and starts the connect. A successful connect starts the receive loop, which reads
 * into one reused buffer and calls DataReceived for each chunk until a zero-length read or an
 * error. Sends run one at a time: currentSend is in flight, later buffers wait in sendQueue under
 * sendLock, and each completion either continues a partial send or takes the next one. All
 * completion callbacks are static and find their client through SocketAsyncEventArgsData.client.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;

public abstract class BaseTcpClient
{
	/// <summary>
	/// One outgoing buffer: bytes from index 0 up to length are to be sent, and offset counts how
	/// many the socket has already taken.
	/// </summary>
	private class SendStateObject
	{
		public byte[] data;

		public int length;

		public int offset;
	}
	/// <summary>
	/// The two buffer sizes are applied to the socket in BeginConnect; ReceiveChunkSize sizes
	/// receiveBuffer and is the most that one receive completion can deliver.
	/// </summary>
	private const int SendBufferSize = 20480;

	private const int ReceiveBufferSize = 40960;

	private const int ReceiveChunkSize = 4096;

	private Socket socket;

	protected bool  m_ipv6;

	protected IPEndPoint m_epoint;

	/// <summary>
	/// Every receive reads into this array, and its contents are overwritten by the next read,
	/// which starts only after DataReceived returns.
	/// </summary>
	private byte[] receiveBuffer = new byte[ReceiveChunkSize];

	/// <summary>
	/// FIFO of sends that arrived while another send was in flight; guarded by sendLock together
	/// with isSending.
	/// </summary>
	private System.Collections.Generic.List<BaseTcpClient.SendStateObject> sendQueue = new System.Collections.Generic.List<BaseTcpClient.SendStateObject>();

	private object sendLock = new object();

	private BaseTcpClient.SendStateObject currentSend;

	/// <summary>
	/// Set when SendCurrent starts a send and cleared when OnDataSent finds the queue empty; Send
	/// checks it to choose between sending now and queuing.
	/// </summary>
	private bool isSending;

	/// <summary>
	/// Built lazily on first use and set back to null by BeginConnect, so each connection gets args
	/// whose UserToken is its own socket.
	/// </summary>
	private SocketAsyncEventArgsData sendArgs;

	private SocketAsyncEventArgsData receiveArgs;

    protected abstract void DataReceived(byte[] data, int length);

	public bool IsConnected
	{
		get
		{
            if (this.socket == null)
            {
                return false;
            }
            // Socket.Connected reflects the state as of the last socket operation, not a live
            // check of the peer.
            return this.socket.Connected;
		}
	}

	/// <summary>
	/// Returns true once the connect has been issued, not when it succeeds, and false if setup
	/// threw; the outcome arrives later in OnConnectCompleted.
	/// </summary>
	public bool BeginConnect()
	{
		try
		{
			// The previous socket is closed directly rather than through Close, so OnClose is not
			// raised for it here.
			if (this.socket != null)
			{
				this.socket.Close();
			}
			this.sendArgs = null;
			this.receiveArgs = null;
            this.ResolveEndPoint();
			if (!this.m_ipv6)
			{
				this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			}
			else
			{
				this.socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
			}
			this.socket.SendBufferSize = SendBufferSize;
			this.socket.ReceiveBufferSize = ReceiveBufferSize;
			// NoDelay turns off Nagle buffering, so small frames go out at once.
			this.socket.NoDelay = true;
			SocketAsyncEventArgsData socketAsyncEventArgsData = new SocketAsyncEventArgsData();
            socketAsyncEventArgsData.UserToken = this.socket;
            socketAsyncEventArgsData.RemoteEndPoint = m_epoint;
			socketAsyncEventArgsData.client = this;
			socketAsyncEventArgsData.Completed += new System.EventHandler<SocketAsyncEventArgs>(BaseTcpClient.OnConnectCompleted);
			// ConnectAsync returns false when it completed synchronously, and Completed is then
			// not raised, so the handler is called by hand; sends and receives follow the same
			// pattern.
			if (!this.socket.ConnectAsync(socketAsyncEventArgsData)) BaseTcpClient.OnConnectCompleted(this.socket, socketAsyncEventArgsData);
		}
		catch (System.Exception ex)
		{
			this.ExceptionOccurred("StartConnect error" + ex.ToString());
			this.Close();
			return false;
		}
		return true;
	}

    protected abstract void ExceptionOccurred(string message);

    protected abstract void OnClose();

	/// <summary>
	/// Acts only while a socket exists, so OnClose fires once per socket; clearing the queue and
	/// flag means a later connection starts with no stale sends, and any exception is ignored.
	/// </summary>
	public void Close()
	{
		try
		{
			if (this.socket != null)
			{
				this.socket.Close();
				this.socket = null;
				lock (this.sendLock)
				{
					this.isSending = false;
					this.sendQueue.Clear();
				}
				this.OnClose();
			}
		}
		catch (System.Exception)
		{
		}
	}

	/// <summary>
	/// Reads host and port set by SetEndPoint; GetIPType gives the address text and whether it is
	/// IPv6, which picks the socket family, and a parse failure throws into BeginConnect's catch.
	/// </summary>
	private void ResolveEndPoint()
	{
		this.m_ipv6 = false;
		string address;
		IPV6Help.GetIPType(this.host, this.port, out address, out this.m_ipv6);
        m_epoint = new IPEndPoint(IPAddress.Parse(address), this.port);
	}

	/// <summary>
	/// If the bytes sent cover what remained of currentSend, it takes the next queued buffer or
	/// clears isSending; otherwise it advances offset and sends the rest. Example: length 100,
	/// offset 0, 60 sent gives offset 60 and a send of the remaining 40.
	/// </summary>
	private void OnDataSent(int bytesSent)
	{
		try
		{
			if (this.IsConnected)
			{
				if (bytesSent >= this.currentSend.length - this.currentSend.offset)
				{
					// The empty check and the isSending reset happen under the same lock Send
					// uses, so a buffer queued at that moment is picked up rather than left
					// waiting.
					lock (this.sendLock)
					{
						if (this.sendQueue.Count <= 0)
						{
							this.isSending = false;
						}
						else
						{
							this.currentSend = this.sendQueue[0];
							this.sendQueue.RemoveAt(0);
							this.SendCurrent();
						}
					}
				}
				else
				{
					this.currentSend.offset += bytesSent;
					this.SendCurrent();
				}
			}
		}
		catch (SocketException ex)
		{
			this.ExceptionOccurred(ex.ToString());
			this.Close();
		}
	}

	/// <summary>
	/// Points sendArgs at the unsent part of currentSend, from offset to length, and starts an
	/// async send; callers assign currentSend first.
	/// </summary>
	private void SendCurrent()
	{
		try
		{
			this.isSending = true;
			if (this.sendArgs == null)
			{
				this.sendArgs = new SocketAsyncEventArgsData();
				this.sendArgs.UserToken = this.socket;
				this.sendArgs.RemoteEndPoint = m_epoint;
				this.sendArgs.client = this;
				this.sendArgs.Completed += new System.EventHandler<SocketAsyncEventArgs>(BaseTcpClient.OnSendCompleted);
			}
			this.sendArgs.SetBuffer(this.currentSend.data, this.currentSend.offset, this.currentSend.length - this.currentSend.offset);
			if (!this.socket.SendAsync(this.sendArgs)) BaseTcpClient.OnSendCompleted(this.socket, this.sendArgs);
		}
		catch (System.Exception ex)
		{
			this.ExceptionOccurred(ex.ToString());
			this.Close();
		}
	}

	private void BeginReceive()
	{
		// Once disconnected no further read is issued, which ends the receive loop.
		if (!this.IsConnected)
		{
			return;
		}
		if (this.receiveArgs == null)
		{
			this.receiveArgs = new SocketAsyncEventArgsData();
			this.receiveArgs.UserToken = this.socket;
			this.receiveArgs.RemoteEndPoint = m_epoint;
			this.receiveArgs.client = this;
			this.receiveArgs.Completed += new System.EventHandler<SocketAsyncEventArgs>(BaseTcpClient.OnReceiveCompleted);
			// The buffer is bound once, when the args are created, and every later read reuses it.
			this.receiveArgs.SetBuffer(this.receiveBuffer, 0, ReceiveChunkSize);
		}
		if (!this.socket.ReceiveAsync(this.receiveArgs)) BaseTcpClient.OnReceiveCompleted(this.socket, this.receiveArgs);
	}

	/// <summary>
	/// Keeps a reference to data, not a copy, until it is fully sent, so the caller must not reuse
	/// the array before then; calls made while disconnected are dropped.
	/// </summary>
	public void Send(byte[] data, int length)
	{
		if (!this.IsConnected)
		{
			return;
		}
		BaseTcpClient.SendStateObject sendStateObject = new BaseTcpClient.SendStateObject();
		sendStateObject.data = data;
		sendStateObject.length = length;
		sendStateObject.offset = 0;
		lock (this.sendLock)
		{
			// Deciding under sendLock keeps at most one send in flight, so bytes from different
			// calls are never interleaved on the stream.
			if (!this.isSending)
			{
				this.currentSend = sendStateObject;
				this.SendCurrent();
			}
			else
			{
				this.sendQueue.Add(sendStateObject);
			}
		}
	}

	public void SetEndPoint(string host, int port)
	{
		this.host = host;
		this.port = port;
	}

	/// <summary>
	/// Zero bytes or any socket error counts as a dead connection and shuts the socket down;
	/// otherwise the count goes to OnDataSent.
	/// </summary>
	private static void OnSendCompleted(object sender, SocketAsyncEventArgs e)
	{
		SocketAsyncEventArgsData socketAsyncEventArgsData = e as SocketAsyncEventArgsData;
		try
		{
			if (e.LastOperation == SocketAsyncOperation.Send)
			{
				if (e.BytesTransferred <= 0 || e.SocketError != SocketError.Success)
				{
					BaseTcpClient.ShutdownSocket(e);
				}
				else
				{
					socketAsyncEventArgsData.client.OnDataSent(e.BytesTransferred);
				}
			}
		}
		catch (System.Exception ex)
		{
			socketAsyncEventArgsData.client.ExceptionOccurred(ex.ToString());
			BaseTcpClient.ShutdownSocket(e);
		}
	}

	/// <summary>
	/// Each successful read is passed to DataReceived, and the next read is issued from here, which
	/// forms the receive loop; zero bytes means the peer closed.
	/// </summary>
	private static void OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
	{
		SocketAsyncEventArgsData socketAsyncEventArgsData = e as SocketAsyncEventArgsData;
		try
		{
			if (e.LastOperation == SocketAsyncOperation.Receive)
			{
				if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
				{
					socketAsyncEventArgsData.client.DataReceived(e.Buffer, e.BytesTransferred);
					socketAsyncEventArgsData.client.BeginReceive();
				}
				else
				{
					BaseTcpClient.ShutdownSocket(e);
				}
			}
		}
		catch (System.Exception ex)
		{
			Debug.Log(ex.ToString());
			socketAsyncEventArgsData.client.ExceptionOccurred(ex.ToString());
			BaseTcpClient.ShutdownSocket(e);
		}
	}

	/// <summary>
	/// On success starts the receive loop; on failure reports through ExceptionOccurred and shuts
	/// the socket down.
	/// </summary>
	private static void OnConnectCompleted(object sender, SocketAsyncEventArgs e)
	{
		if (e.SocketError == SocketError.Success)
		{
			SocketAsyncEventArgsData socketAsyncEventArgsData = e as SocketAsyncEventArgsData;
			if (socketAsyncEventArgsData.client.IsConnected)
			{
				socketAsyncEventArgsData.client.BeginReceive();
			}
		}
		else
		{
			(e as SocketAsyncEventArgsData).client.ExceptionOccurred("Connect error " + e.SocketError);
			BaseTcpClient.ShutdownSocket(e);
		}
	}

	/// <summary>
	/// Shuts down and closes the socket carried in UserToken. If it is still the client's current
	/// socket, Close runs so send state is cleared and OnClose fires; a socket from an earlier
	/// connection is only closed, leaving the newer connection untouched.
	/// </summary>
	private static void ShutdownSocket(SocketAsyncEventArgs args)
	{
		Socket socket = (Socket)args.UserToken;
		if (socket.Connected)
		{
			try
			{
				socket.Shutdown(SocketShutdown.Both);
			}
			catch (System.Exception)
			{
			}
			finally
			{
				if (socket.Connected)
				{
					socket.Close();
				}
			}
		}
		BaseTcpClient client = (args as SocketAsyncEventArgsData).client;
		if (client.socket == socket)
		{
			client.Close();
		}
		else
		{
			socket.Close();
		}
	}

    /// <summary>
    /// Set through SetEndPoint and read when BeginConnect resolves the endpoint.
    /// </summary>
    public string host;

    public int port;
}
