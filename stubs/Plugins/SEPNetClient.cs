// Stand-in for SEPNetClient, the game's packet socket library: a real TCP client (and UDP for
// in-room traffic) using the frame of shared/DESIGN.md, which the servers stand-in shares:
// a 12-byte big-endian header (total length including the header, sequence, message id, room
// number, 4-byte checksum written as 0), then the protobuf body; a message over 16383 bytes is
// split over frames flagged 0x4000. Connecting and receiving run on
// background threads; received packets wait in a queue until RecvPacket takes them. A host name
// connects to GAME_HOST_ADDRESS where that setting is given (Addresses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class SEPNetClient
{
	public delegate void OnConnected(SocketError errorCode);

	public delegate void OnClosed();

	const int HeaderSize = 12;
	// A frame is at most MaxFrame bytes long. A longer message goes in several frames, each but
	// the last with SplitFlag set in its length (AppProtoParser.cs), and is joined on receipt.
	const int MaxFrame = 0x3FFF;
	const int SplitFlag = 0x4000;

	readonly object m_lock = new object();
	readonly Queue<KeyValuePair<ushort, MemoryStream>> m_received = new Queue<KeyValuePair<ushort, MemoryStream>>();
	TcpClient m_tcp;
	NetworkStream m_stream;
	UdpClient m_udp;
	IPAddress m_address;
	OnClosed m_onClosed;
	bool m_connected;
	bool m_closedUnseen;
	ushort m_seq;
	DateTime m_lastSend = DateTime.Now;
	DateTime m_lastRecv = DateTime.Now;

	/// <summary>
	/// Starts connecting to ip:port; onConnected is called from the connecting thread when the
	/// attempt ends, and onClosed (on the thread that next asks IsConnected, RecvPacket or calls
	/// Close) once the connection is lost or closed.
	/// </summary>
	public bool AsyncConnect(string ip, ushort port, OnConnected onConnected, OnClosed onClosed)
	{
		// A connection still standing is dropped without a report: the caller moves on.
		lock (m_lock)
			m_onClosed = null;
		Close();
		TcpClient tcp = new TcpClient();
		tcp.NoDelay = true;
		lock (m_lock)
		{
			m_tcp = tcp;
			m_onClosed = onClosed;
		}
		Thread t = new Thread(() => Connect(tcp, ip, port, onConnected));
		t.IsBackground = true;
		t.Start();
		return true;
	}

	void Connect(TcpClient tcp, string ip, ushort port, OnConnected onConnected)
	{
		SocketError result = SocketError.Success;
		try
		{
			tcp.Connect(Addresses(ip), port);
			lock (m_lock)
			{
				if (m_tcp != tcp)
					throw new SocketException((int)SocketError.OperationAborted);
				m_stream = tcp.GetStream();
				m_address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address;
				m_connected = true;
				m_seq = 0;
			}
			Thread reader = new Thread(() => ReadTcp(tcp));
			reader.IsBackground = true;
			reader.Start();
		}
		catch (SocketException e)
		{
			result = e.SocketErrorCode;
			tcp.Close();
		}
		catch (Exception)
		{
			result = SocketError.SocketError;
			tcp.Close();
		}
		if (onConnected != null)
			onConnected(result);
	}

	/// <summary>
	/// The addresses of the host the code names: a host name stands for GAME_HOST_ADDRESS (an
	/// address of this machine) where that is set, as GAME_HTTP_BASE does for WWW, so that no name the
	/// code gives is looked up by real DNS; an IP address, or a name with no setting, is looked up.
	/// </summary>
	static IPAddress[] Addresses(string host)
	{
		string local = Environment.GetEnvironmentVariable("GAME_HOST_ADDRESS");
		IPAddress ip;
		if (!string.IsNullOrEmpty(local) && !IPAddress.TryParse(host, out ip))
			host = local;
		return Dns.GetHostAddresses(host);
	}

	void ReadTcp(TcpClient tcp)
	{
		try
		{
			NetworkStream s = tcp.GetStream();
			byte[] header = new byte[HeaderSize];
			MemoryStream parts = new MemoryStream();
			while (ReadFully(s, header, HeaderSize))
			{
				int length = ReadUShort(header, 0);
				if ((length & SplitFlag) == 0 && length > MaxFrame)
					break;
				length &= MaxFrame;
				if (length < HeaderSize)
					break;
				byte[] body = new byte[length - HeaderSize];
				if (!ReadFully(s, body, body.Length))
					break;
				parts.Write(body, 0, body.Length);
				if ((ReadUShort(header, 0) & SplitFlag) != 0)
					continue;
				Enqueue(ReadUShort(header, 4), parts.GetBuffer(), (int)parts.Length);
				parts.SetLength(0);
			}
		}
		catch (Exception)
		{
		}
		lock (m_lock)
		{
			if (m_tcp != tcp)
				return;
			m_connected = false;
			m_closedUnseen = true;
		}
	}

	static bool ReadFully(Stream s, byte[] buf, int count)
	{
		int got = 0;
		while (got < count)
		{
			int n = s.Read(buf, got, count - got);
			if (n <= 0)
				return false;
			got += n;
		}
		return true;
	}

	static ushort ReadUShort(byte[] b, int offset)
	{
		return (ushort)((b[offset] << 8) | b[offset + 1]);
	}

	static void WriteUShort(byte[] b, int offset, int v)
	{
		b[offset] = (byte)(v >> 8);
		b[offset + 1] = (byte)v;
	}

	void Enqueue(ushort msgId, byte[] body, int length)
	{
		MemoryStream ms = new MemoryStream();
		ms.Write(body, 0, length);
		lock (m_lock)
		{
			m_received.Enqueue(new KeyValuePair<ushort, MemoryStream>(msgId, ms));
			m_lastRecv = DateTime.Now;
		}
	}

	/// <summary>True while the TCP connection stands. A loss seen here is reported to onClosed.</summary>
	public bool IsConnected()
	{
		ReportClosed();
		lock (m_lock)
			return m_connected;
	}

	void ReportClosed()
	{
		OnClosed onClosed = null;
		lock (m_lock)
		{
			if (m_closedUnseen)
			{
				m_closedUnseen = false;
				onClosed = m_onClosed;
			}
		}
		if (onClosed != null)
			onClosed();
	}

	/// <summary>Closes TCP and UDP; a connection that stood is reported to onClosed.</summary>
	public void Close()
	{
		TcpClient tcp;
		lock (m_lock)
		{
			tcp = m_tcp;
			m_tcp = null;
			m_stream = null;
			if (m_connected)
				m_closedUnseen = true;
			m_connected = false;
			m_received.Clear();
		}
		DisconnectUDP();
		if (tcp != null)
			tcp.Close();
		ReportClosed();
	}

	/// <summary>
	/// Sends one frame: msgId, the room (or channel) number and the first length bytes of buffer,
	/// by UDP when asked and UDP is connected, else by TCP. The frame carries no encryption.
	/// </summary>
	public bool SendPacket(ushort msgId, uint room, byte[] buffer, ushort length, bool udp, bool encrypt)
	{
		lock (m_lock)
		{
			if (!m_connected)
				return false;
			int offset = 0;
			do
			{
				int part = Math.Min(length - offset, MaxFrame - HeaderSize);
				bool more = offset + part < length;
				byte[] frame = new byte[HeaderSize + part];
				WriteUShort(frame, 0, frame.Length | (more ? SplitFlag : 0));
				WriteUShort(frame, 2, m_seq++);
				WriteUShort(frame, 4, msgId);
				WriteUShort(frame, 6, (int)room);
				Buffer.BlockCopy(buffer, offset, frame, HeaderSize, part);
				try
				{
					if (udp && m_udp != null && length <= MaxFrame - HeaderSize)
						m_udp.Send(frame, frame.Length);
					else
						m_stream.Write(frame, 0, frame.Length);
				}
				catch (Exception)
				{
					return false;
				}
				offset += part;
			}
			while (offset < length);
			m_lastSend = DateTime.Now;
		}
		return true;
	}

	/// <summary>The oldest received packet's body, with its message id; null when none waits.</summary>
	public MemoryStream RecvPacket(ref ushort messageType)
	{
		ReportClosed();
		lock (m_lock)
		{
			if (m_received.Count == 0)
				return null;
			KeyValuePair<ushort, MemoryStream> p = m_received.Dequeue();
			messageType = p.Key;
			return p.Value;
		}
	}

	/// <summary>Opens UDP to the connected server's port and receives its frames as from TCP.</summary>
	public bool ConnectUDP(ushort port)
	{
		DisconnectUDP();
		UdpClient udp;
		lock (m_lock)
		{
			if (!m_connected)
				return false;
			try
			{
				udp = new UdpClient(m_address.AddressFamily);
				udp.Connect(m_address, port);
			}
			catch (SocketException)
			{
				return false;
			}
			m_udp = udp;
		}
		Thread reader = new Thread(() => ReadUdp(udp));
		reader.IsBackground = true;
		reader.Start();
		return true;
	}

	void ReadUdp(UdpClient udp)
	{
		try
		{
			IPEndPoint from = null;
			while (true)
			{
				byte[] d = udp.Receive(ref from);
				if (d.Length < HeaderSize)
					continue;
				int length = Math.Min(ReadUShort(d, 0) & MaxFrame, d.Length);
				if (length < HeaderSize)
					continue;
				byte[] body = new byte[length - HeaderSize];
				Buffer.BlockCopy(d, HeaderSize, body, 0, body.Length);
				Enqueue(ReadUShort(d, 4), body, body.Length);
			}
		}
		catch (Exception)
		{
		}
	}

	public void DisconnectUDP()
	{
		UdpClient udp;
		lock (m_lock)
		{
			udp = m_udp;
			m_udp = null;
		}
		if (udp != null)
			udp.Close();
	}

	public DateTime GetLastSendTime()
	{
		lock (m_lock)
			return m_lastSend;
	}

	public DateTime GetLastRecvTime()
	{
		lock (m_lock)
			return m_lastRecv;
	}

	public void SetLastSendTime()
	{
		lock (m_lock)
			m_lastSend = DateTime.Now;
	}

	public void SetLastRecvTime()
	{
		lock (m_lock)
			m_lastRecv = DateTime.Now;
	}
}
