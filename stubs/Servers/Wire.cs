// Stand-in for the game's servers: the TCP side. Frames as AppProtoParser reads them (12-byte
// big-endian header: length incl. header, sequence, message id, room number, checksum 0; then
// the protobuf body by MessageSerializer). A message id maps to its type by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using obritia.MessageId;

namespace Servers
{
    /// <summary>One received or sent message: its id, room number and body.</summary>
    public class Frame
    {
        public ushort Seq;
        public MessageId Id;
        public ushort RoomNo;
        public object Body;
        public byte[] Raw;
    }

    public static class Wire
    {
        public static readonly MessageSerializer Serializer = new MessageSerializer();

        // Ids whose type the name alone doesn't give.
        static readonly Dictionary<string, string> TypeOverrides = new Dictionary<string, string>
        {
            { "LOGIN_BY_KEY_ANS", "obritia.Login.LoginAns" },
            { "COMM_FRIEND_RECOMMEND_FRIEND_REQ", "obritia.Comm.FriendRecommendReq" },
            { "COMM_FRIEND_RECOMMEND_FRIEND_ANS", "obritia.Comm.FriendRecommendAns" },
        };

        static readonly Dictionary<string, Type> ByKey = typeof(MessageSerializer).Assembly.GetTypes()
            .Where(t => t.Namespace != null && t.Namespace.StartsWith("obritia.") && !t.IsNested && !t.IsEnum)
            .GroupBy(t => t.Namespace + "|" + t.Name.ToUpperInvariant())
            .ToDictionary(g => g.Key, g => g.First());

        /// <summary>Every name of an id: some ids are spelled two ways (ENTER_ROOM_ANS, MESSAGE_ID_ENTER_ROOM_ANS).</summary>
        public static IEnumerable<string> Names(MessageId id)
        {
            return NamesOf.TryGetValue(id, out string[] names) ? names : new[] { id.ToString() };
        }

        static readonly Dictionary<MessageId, string[]> NamesOf = Enum.GetNames(typeof(MessageId))
            .GroupBy(n => (MessageId)Enum.Parse(typeof(MessageId), n)).ToDictionary(g => g.Key, g => g.ToArray());

        /// <summary>
        /// LOGIN_REQ -> obritia.Login.LoginReq: a name of the id without underscores matches a type's
        /// name, COMM_* first in obritia.Comm, GAME_* also without its prefix. Null when none matches.
        /// </summary>
        public static Type TypeOf(MessageId id)
        {
            foreach (string name in Names(id))
            {
                if (TypeOverrides.TryGetValue(name, out string full))
                    return typeof(MessageSerializer).Assembly.GetType(full);
                var names = new List<string> { name };
                if (name.StartsWith("COMM_")) names.Insert(0, name.Substring(5));
                if (name.StartsWith("GAME_")) names.Add(name.Substring(5));
                string[] spaces = name.StartsWith("COMM_")
                    ? new[] { "obritia.Comm", "obritia.Game", "obritia.Login", "obritia.Shop", "obritia.Common" }
                    : new[] { "obritia.Game", "obritia.Login", "obritia.Shop", "obritia.Comm", "obritia.Common" };
                foreach (string ns in spaces)
                    foreach (string n in names)
                        if (ByKey.TryGetValue(ns + "|" + n.Replace("_", ""), out Type t))
                            return t;
            }
            return null;
        }

        /// <summary>The id a request is answered with: its name with _ANS for _REQ.</summary>
        public static MessageId? AnswerOf(MessageId id)
        {
            return Names(id).Where(n => n.EndsWith("_REQ")).Select(n => IdOf(n.Substring(0, n.Length - 3) + "ANS")).FirstOrDefault(a => a.HasValue);
        }

        public static MessageId? IdOf(string name)
        {
            return Enum.TryParse(name, out MessageId id) ? id : (MessageId?)null;
        }

        const int MaxFrame = 0x3FFF, Split = 0x4000;

        /// <summary>
        /// The frames of a message: a body longer than one frame holds goes in pieces, each with the
        /// same header fields and, but for the last, the split bit in its length (AppProtoParser).
        /// </summary>
        public static byte[] Encode(Frame f)
        {
            var body = new MemoryStream();
            if (f.Raw != null) body.Write(f.Raw, 0, f.Raw.Length);
            else if (f.Body != null) Serializer.Serialize(body, f.Body);
            byte[] b = body.ToArray();
            var frames = new MemoryStream();
            int off = 0;
            do
            {
                int n = Math.Min(b.Length - off, MaxFrame - 12);
                bool more = off + n < b.Length;
                var head = new byte[12];
                Put(head, 0, (12 + n) | (more ? Split : 0));
                Put(head, 2, f.Seq);
                Put(head, 4, (int)f.Id);
                Put(head, 6, f.RoomNo);
                frames.Write(head, 0, 12);
                frames.Write(b, off, n);
                off += n;
            }
            while (off < b.Length);
            return frames.ToArray();
        }

        static void Put(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 8);
            b[at + 1] = (byte)v;
        }

        /// <summary>Reads one message, joining split frames; null at the end of the stream. The body stays undecoded when its type is unknown.</summary>
        public static Frame Read(Stream s)
        {
            var head = new byte[12];
            var body = new MemoryStream();
            int len;
            do
            {
                if (!ReadAll(s, head)) return null;
                len = (head[0] << 8) | head[1];
                var part = new byte[Math.Max(0, (len & MaxFrame) - 12)];
                if (!ReadAll(s, part)) return null;
                body.Write(part, 0, part.Length);
            }
            while ((len & Split) != 0);
            var f = new Frame
            {
                Seq = (ushort)((head[2] << 8) | head[3]),
                Id = (MessageId)((head[4] << 8) | head[5]),
                RoomNo = (ushort)((head[6] << 8) | head[7]),
                Raw = body.ToArray(),
            };
            Type t = TypeOf(f.Id);
            try
            {
                if (t != null) f.Body = Serializer.Deserialize(new MemoryStream(f.Raw), null, t);
            }
            catch (Exception e) when (e is ProtoBuf.ProtoException || e is InvalidOperationException || e is EndOfStreamException || e is OverflowException)
            {
                Console.WriteLine("servers: {0} not read as {1} ({2})", f.Id, t.Name, e.Message);
            }
            return f;
        }

        static bool ReadAll(Stream s, byte[] buf)
        {
            int off = 0;
            while (off < buf.Length)
            {
                int n = s.Read(buf, off, buf.Length - off);
                if (n <= 0) return false;
                off += n;
            }
            return true;
        }
    }

    /// <summary>One client connection; handlers answer through it and may push notifications.</summary>
    public class Session
    {
        public Account Account;
        public ushort RoomNo;
        public uint StageIndex, Room, AvatarGrade;   // the room entered (EnterRoomReq), its stage, an AI match's difficulty
        public obritia.Game.RoomType RoomType;
        public List<obritia.Game.CharacterTotalInfo> Avatars = new List<obritia.Game.CharacterTotalInfo>();   // an AI match's opponents (StartGameReq)
        public bool Closed;
        public bool GameInvite;   // a community connection's player takes game invitations (CommLoginReq, SetOnlineStateReq)
        public uint Channel;   // a community connection's chat channel (CommLoginReq, ChangeChatChannelReq)
        public bool Ready;   // ready in its room (EnterRoomReq, ReadyGameReq)
        public bool Loaded;   // its room's scene loaded (LoadSceneCompleteReq): told of the players who load it after
        public List<obritia.Game.ChangeOptionReq.OptionInfo> Options = new List<obritia.Game.ChangeOptionReq.OptionInfo>();   // its room's options, as host (ChangeOptionReq)
        readonly Stream _stream;
        readonly object _lock = new object();

        readonly List<Frame> _later = new List<Frame>();

        public Session(Stream stream) { _stream = stream; }

        /// <summary>A notification that goes out after the answer to the request being handled.</summary>
        public void SendAfter(string id, object body)
        {
            MessageId? known = Wire.IdOf(id);
            if (known.HasValue) _later.Add(new Frame { Id = known.Value, Body = body });
        }

        public void Flush()
        {
            foreach (Frame f in _later) Send(f.Id, f.Body);
            _later.Clear();
        }

        public void Send(MessageId id, object body, ushort seq = 0)
        {
            byte[] bytes = Wire.Encode(new Frame { Id = id, Body = body, Raw = body as byte[], Seq = seq, RoomNo = RoomNo });
            try
            {
                lock (_lock) _stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Closed = true;
            }
        }
    }

    /// <summary>
    /// A TCP server: each request frame goes to the handler registered for its type; a request
    /// with no handler gets the answer type of its *_ANS id, built by Answers.Make.
    /// </summary>
    public class TcpServer
    {
        public delegate object Handler(Session s, object req);

        readonly string _name;
        readonly int _port;
        readonly Dictionary<Type, Handler> _handlers = new Dictionary<Type, Handler>();

        public TcpServer(string name, int port) { _name = name; _port = port; }

        /// <summary>Called (under Store.Lock) when a client's connection ends.</summary>
        public Action<Session> Closed;

        public void On<T>(Func<Session, T, object> handler)
        {
            _handlers[typeof(T)] = (s, r) => handler(s, (T)r);
        }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, _port);
            listener.Start();
            Console.WriteLine("{0} server on 127.0.0.1:{1}", _name, _port);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    Console.WriteLine("{0} server: a client connected", _name);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient c)
        {
            c.NoDelay = true;
            Stream stream = c.GetStream();
            var session = new Session(stream);
            try
            {
                Frame f;
                while ((f = Wire.Read(stream)) != null)
                {
                    bool request = Wire.Names(f.Id).Any(n => n.EndsWith("_REQ"));
                    if (f.Body == null || !request && !_handlers.ContainsKey(f.Body.GetType())) continue;
                    session.RoomNo = f.RoomNo;
                    // A keep-alive comes back as it went.
                    bool echo = Wire.Names(f.Id).Any(n => n.EndsWith("KEEP_ALIVE_REQ"));
                    MessageId? ansId = echo ? f.Id : Wire.AnswerOf(f.Id);
                    object ans;
                    Type ansType = ansId.HasValue ? Wire.TypeOf(ansId.Value) : null;
                    lock (Store.Lock)
                    {
                        try
                        {
                            ans = _handlers.TryGetValue(f.Body.GetType(), out Handler h) ? h(session, f.Body)
                                : echo ? f.Raw
                                : ansType != null ? Answers.Echo(Answers.Make(ansType), f.Body, session.Account) : null;
                        }
                        catch (Exception e) when (e is NullReferenceException || e is InvalidOperationException || e is ArgumentException)
                        {
                            // A request out of turn (no account or character yet): an answer that says so.
                            Console.WriteLine("{0} server: {1} answered INVALID_REQUEST ({2})", _name, f.Body.GetType().Name, e.Message);
                            ans = ansType == null ? null : Answers.Set(Answers.Make(ansType), new { errorCode = obritia.Common.ErrorCode.INVALID_REQUEST });
                        }
                        // The answer (and what follows it) goes out before another request's handler can tell this session
                        // anything: a player told of a room's newcomer is told so after its own entry's answer.
                        if (ans != null && ansId.HasValue) session.Send(ansId.Value, ans, f.Seq);
                        session.Flush();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} server: {1}", _name, e);
            }
            c.Close();
            session.Closed = true;
            lock (Store.Lock) Closed?.Invoke(session);
        }
    }
}
