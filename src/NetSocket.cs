using UnityEngine;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The connection to the game server, on the scene object "GUI_Mgr". A reader thread queues the
/// lines that arrive; each frame Update has Net_ST hand them on, so every reply reaches the game
/// on the main thread.
/// </summary>
public class NetSocket : MonoBehaviour
{
	private readonly object m_lock = new object();
	private TcpClient m_client;
	private Stream m_stream;
	private bool m_open;
	private int m_generation;
	private Task<TcpClient> m_opening;
	private readonly ConcurrentQueue<Received> m_lines = new ConcurrentQueue<Received>();
	private readonly AutoResetEvent m_arrived = new AutoResetEvent(false);

	private struct Received
	{
		public int m_generation;
		public string m_line;
	}

	void Update()
	{
		Net_ST.I.Pump();
	}

	void OnDestroy()
	{
		Close();
	}

	public bool IsOpen
	{
		get { lock (m_lock) { return m_open; } }
	}

	public bool IsOpening
	{
		get { return m_opening != null; }
	}

	/// <summary>
	/// Connects now, waiting at most _timeoutMs; false when the server cannot be reached.
	/// </summary>
	public bool Open(string _host, int _port, int _timeoutMs)
	{
		Close();
		TcpClient _client = Connect_Client(_host, _port, _timeoutMs);
		if (_client == null)
		{
			return false;
		}
		Attach(_client);
		return true;
	}

	/// <summary>
	/// Connects in the background; Poll_Opened tells when it is done.
	/// </summary>
	public void Open_Async(string _host, int _port, int _timeoutMs)
	{
		if (m_opening != null)
		{
			return;
		}
		Close();
		m_opening = Task.Run(() => Connect_Client(_host, _port, _timeoutMs));
	}

	/// <summary>
	/// True once, on the first call after an Open_Async has connected.
	/// </summary>
	public bool Poll_Opened()
	{
		if (m_opening == null || m_opening.IsCompleted == false)
		{
			return false;
		}
		TcpClient _client = m_opening.Result;
		m_opening = null;
		if (_client == null)
		{
			return false;
		}
		Attach(_client);
		return true;
	}

	/// <summary>
	/// Sends one line; false (and the connection counts as lost) when it cannot be written.
	/// </summary>
	public bool Send(string _line)
	{
		lock (m_lock)
		{
			if (m_open == false)
			{
				return false;
			}
			try
			{
				byte[] _bytes = Encoding.UTF8.GetBytes(_line + "\n");
				m_stream.Write(_bytes, 0, _bytes.Length);
				m_stream.Flush();
				return true;
			}
			catch (Exception e)
			{
				Debug.LogWarning("NetSocket.Send: " + e.Message);
				m_open = false;
				return false;
			}
		}
	}

	/// <summary>
	/// The next line received on the present connection, if any.
	/// </summary>
	public bool TryReceive(out string _line)
	{
		Received _item;
		while (m_lines.TryDequeue(out _item))
		{
			if (_item.m_generation == m_generation)
			{
				_line = _item.m_line;
				return true;
			}
		}
		_line = null;
		return false;
	}

	/// <summary>
	/// Waits at most _ms for a line (or the connection's end); true when something arrived.
	/// </summary>
	public bool WaitReceive(int _ms)
	{
		if (m_lines.IsEmpty == false)
		{
			return true;
		}
		return m_arrived.WaitOne(_ms);
	}

	public void Close()
	{
		Task<TcpClient> _opening = m_opening;
		m_opening = null;
		if (_opening != null)
		{
			_opening.ContinueWith(t => { if (t.Result != null) t.Result.Dispose(); });
		}

		lock (m_lock)
		{
			m_open = false;
			m_generation++;
			if (m_client != null)
			{
				m_client.Dispose();
				m_client = null;
				m_stream = null;
			}
		}
		Received _item;
		while (m_lines.TryDequeue(out _item)) { }
	}

	//============================================================
	// 내부
	//============================================================
	private static TcpClient Connect_Client(string _host, int _port, int _timeoutMs)
	{
		TcpClient _client = new TcpClient();
		try
		{
			_client.NoDelay = true;
			if (_client.ConnectAsync(_host, _port).Wait(_timeoutMs) == false)
			{
				_client.Dispose();
				return null;
			}
			return _client;
		}
		catch (Exception)
		{
			_client.Dispose();
			return null;
		}
	}

	private void Attach(TcpClient _client)
	{
		int _generation;
		lock (m_lock)
		{
			m_client = _client;
			m_stream = _client.GetStream();
			m_open = true;
			_generation = ++m_generation;
		}
		Thread _reader = new Thread(() => Read_Loop(_client, _generation));
		_reader.IsBackground = true;
		_reader.Name = "NetSocket reader";
		_reader.Start();
	}

	private void Read_Loop(TcpClient _client, int _generation)
	{
		try
		{
			StreamReader _reader = new StreamReader(_client.GetStream(), new UTF8Encoding(false));
			string _line;
			while ((_line = _reader.ReadLine()) != null)
			{
				Received _item;
				_item.m_generation = _generation;
				_item.m_line = _line;
				m_lines.Enqueue(_item);
				m_arrived.Set();
			}
		}
		catch (Exception) { }

		lock (m_lock)
		{
			if (_generation == m_generation)
			{
				m_open = false;
			}
		}
		m_arrived.Set();
	}
}
