// Stand-in for the game's network, which can't run here: ZNet, its peers and their calls over TCP on
// loopback, with only the members that ServerSync and the example use. All that a ZNet handles runs
// under its lock, one call at a time, as on the game's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Each call crosses a loopback socket as its name, the byte length of its package and those bytes.
/// Every peer gets a background thread that reads calls, runs their handlers under the ZNet lock
/// and drops the peer once the stream ends. A server accepts peers on a thread of its own, and a
/// client sends PeerInfo as soon as it connects.
/// </summary>
public class ZPackage
{
    private readonly MemoryStream _stream;
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage() : this(new MemoryStream())
    {
    }

    public ZPackage(byte[] data) : this(new MemoryStream(data))
    {
    }

    private ZPackage(MemoryStream stream)
    {
        _stream = stream;
        _writer = new BinaryWriter(stream);
        _reader = new BinaryReader(stream);
    }

    public void Write(string value) => _writer.Write(value);
    public void Write(int value) => _writer.Write(value);
    public void Write(bool value) => _writer.Write(value);
    public string ReadString() => _reader.ReadString();
    public int ReadInt() => _reader.ReadInt32();
    public bool ReadBool() => _reader.ReadBoolean();
    public byte[] GetArray() => _stream.ToArray();
}

public class ZRpc
{
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> _handlers = new();
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    internal ZRpc(Stream stream)
    {
        _writer = new BinaryWriter(stream);
        _reader = new BinaryReader(stream);
    }

    public void Register(string name, Action<ZRpc, ZPackage> handler) => _handlers[name] = handler;

    public void Invoke(string name, ZPackage package)
    {
        byte[] data = package.GetArray();
        try
        {
            lock (_writer)
            {
                _writer.Write(name);
                _writer.Write(data.Length);
                _writer.Write(data);
                _writer.Flush();
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            // The connection is closed; its reading side disconnects the peer.
        }
    }

    // Runs the handler of the next call; false once the connection is closed.
    internal bool Receive(object gate)
    {
        string name;
        byte[] data;
        try
        {
            name = _reader.ReadString();
            data = _reader.ReadBytes(_reader.ReadInt32());
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            return false;
        }
        lock (gate)
        {
            if (_handlers.TryGetValue(name, out Action<ZRpc, ZPackage>? handler)) handler(this, new ZPackage(data));
        }
        return true;
    }
}

public class ZNetPeer
{
    public readonly ZRpc m_rpc;
    internal readonly TcpClient Socket;

    internal ZNetPeer(TcpClient socket)
    {
        Socket = socket;
        m_rpc = new ZRpc(socket.GetStream());
    }
}

public class ZNet
{
    public static ZNet? instance;

    private readonly bool _server;
    private readonly List<ZNetPeer> _peers = new();
    private TcpListener? _listener;

    private ZNet(bool server)
    {
        _server = server;
        instance = this;
    }

    public static ZNet StartServer(int port)
    {
        ZNet net = new(true);
        TcpListener listener = net._listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Run(() =>
        {
            try
            {
                while (true) net.AddPeer(listener.AcceptTcpClient());
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                // Shutdown stopped the listener.
            }
        });
        return net;
    }

    public static ZNet Connect(string host, int port)
    {
        ZNet net = new(false);
        net.AddPeer(new TcpClient(host, port));
        return net;
    }

    private static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

    private void AddPeer(TcpClient socket)
    {
        ZNetPeer peer = new(socket);
        lock (this)
        {
            _peers.Add(peer);
            OnNewConnection(peer);
            if (!_server) peer.m_rpc.Invoke("PeerInfo", new ZPackage());
        }
        Run(() =>
        {
            while (peer.m_rpc.Receive(this))
            {
            }
            lock (this) Disconnect(peer);
        });
    }

    public bool IsServer() => _server;

    public List<ZNetPeer> GetPeers()
    {
        lock (this) return _peers.ToList();
    }

    public void OnNewConnection(ZNetPeer peer) => peer.m_rpc.Register("PeerInfo", RPC_PeerInfo);

    // A server answers the PeerInfo of a client with its own.
    private void RPC_PeerInfo(ZRpc rpc, ZPackage package)
    {
        if (_server) rpc.Invoke("PeerInfo", new ZPackage());
    }

    public void Disconnect(ZNetPeer peer)
    {
        lock (this)
        {
            _peers.Remove(peer);
            peer.Socket.Close();
        }
    }

    public void Shutdown()
    {
        lock (this)
        {
            _listener?.Stop();
            foreach (ZNetPeer peer in _peers.ToList()) Disconnect(peer);
            instance = null;
        }
    }
}
