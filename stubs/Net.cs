// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net (System Link and Xbox Live sessions): the sessions live in
// this process. Each NetworkSession object is one machine's view of a shared session, with its own local gamers;
// a session created here is found by BeginFind and joined by BeginJoin through another NetworkSession object.
// As in XNA, data sent goes out on the sender's next Update to every gamer in the session (the sender's own local
// gamers included) or to one gamer; GamerJoined and GamerLeft are raised from Update; the callbacks of the Begin*
// calls run from GamerServicesComponent.Update (RaiseCompletedCallbacks), on the game's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// This stub defines only SystemLink and PlayerMatch; XNA also has Local and Ranked sessions.
    /// </summary>
    public enum NetworkSessionType { SystemLink = 1, PlayerMatch = 2 }

    public enum NetworkSessionState { Lobby, Playing, Ended }

    [Flags]
    public enum SendDataOptions { Reliable = 1, InOrder = 2, ReliableInOrder = Reliable | InOrder }

    /// <summary>Eight integer slots that describe a session; a search matches every slot that is not null.</summary>
    public sealed class NetworkSessionProperties : IList<int?>
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public int Count
        {
            get { return values.Length; }
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            values.CopyTo(copy.values, 0);
            return copy;
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null) return true;
            for (int i = 0; i < values.Length; i++)
                if (search.values[i] != null && search.values[i] != values[i]) return false;
            return true;
        }

        int IList<int?>.IndexOf(int? item) { return Array.IndexOf(values, item); }
        void IList<int?>.Insert(int index, int? item) { throw new NotSupportedException(); }
        void IList<int?>.RemoveAt(int index) { throw new NotSupportedException(); }
        void ICollection<int?>.Add(int? item) { throw new NotSupportedException(); }
        void ICollection<int?>.Clear() { throw new NotSupportedException(); }
        bool ICollection<int?>.Contains(int? item) { return Array.IndexOf(values, item) >= 0; }
        void ICollection<int?>.CopyTo(int?[] array, int arrayIndex) { values.CopyTo(array, arrayIndex); }
        bool ICollection<int?>.Remove(int? item) { throw new NotSupportedException(); }
        bool ICollection<int?>.IsReadOnly { get { return false; } }
        IEnumerator<int?> IEnumerable<int?>.GetEnumerator() { return ((IEnumerable<int?>)values).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        /// <summary>Copies what has been written and empties the writer, as SendData does.</summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>Replaces the contents with one received packet, read from its start.</summary>
        internal void SetData(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>A gamer in a session, as one machine (one NetworkSession object) sees it.</summary>
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly NetworkSession.Member Member;

        internal NetworkGamer(NetworkSession session, NetworkSession.Member member)
        {
            Session = session;
            Member = member;
            Gamertag = member.Gamertag;
        }

        public byte Id
        {
            get { return Member.Id; }
        }

        public bool IsLocal
        {
            get { return Member.Owner == Session; }
        }

        public bool IsHost
        {
            get { return Session.SharedSession.Host == Member; }
        }

        /// <summary>Only a local gamer's flag can be changed; every machine in the session sees the change.</summary>
        public bool IsReady
        {
            get { return Member.IsReady; }
            set
            {
                if (!IsLocal) throw new InvalidOperationException("Only a local gamer can change its ready state.");
                lock (NetworkSession.Sync) Member.IsReady = value;
            }
        }

        /// <summary>There is no voice chat.</summary>
        public bool IsTalking
        {
            get { return false; }
        }

        public bool IsMutedByLocalUser
        {
            // Always false in this stub; in XNA it tells whether a local gamer has muted this
            // gamer.
            get { return false; }
        }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession session, NetworkSession.Member member) : base(session, member) { }

        public bool IsDataAvailable
        {
            get
            {
                lock (NetworkSession.Sync) return NextPacket() >= 0;
            }
        }

        /// <summary>Reads the oldest packet that has arrived into data; sender is the gamer who sent it (null if they have left the session since). Returns its length (0 if none).</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (data == null) throw new ArgumentNullException("data");
            lock (NetworkSession.Sync)
            {
                Session.CheckNotDisposed();
                int index = NextPacket();
                if (index < 0)
                {
                    data.SetData(new byte[0]);
                    sender = null;
                    return 0;
                }
                NetworkSession.Packet packet = Member.Inbox[index];
                Member.Inbox.RemoveAt(index);
                data.SetData(packet.Data);
                sender = Session.SharedSession.Members.Contains(packet.Sender) ? Session.GamerFor(packet.Sender) : null;
                return packet.Data.Length;
            }
        }

        /// <summary>Sends to every gamer in the session, this one included, on the session's next Update. Empties data.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Send(data, options, null);
        }

        /// <summary>Sends to one gamer on the session's next Update. Empties data.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            if (recipient == null) throw new ArgumentNullException("recipient");
            Send(data, options, recipient.Member);
        }

        /// <summary>
        /// Does nothing in this stub; in XNA it turns voice sent to that gamer on or off.
        /// </summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        void Send(PacketWriter data, SendDataOptions options, NetworkSession.Member recipient)
        {
            if (data == null) throw new ArgumentNullException("data");
            lock (NetworkSession.Sync)
            {
                Session.CheckNotDisposed();
                Session.Outbox.Add(new NetworkSession.Outgoing(Member, recipient, data.TakeData(), options));
            }
        }

        int NextPacket()
        {
            long now = Stopwatch.GetTimestamp();
            for (int i = 0; i < Member.Inbox.Count; i++)
                if (Member.Inbox[i].DueTime <= now) return i;
            return -1;
        }
    }

    public sealed class AvailableNetworkSession
    {
        internal readonly NetworkSession.Shared Session;
        internal readonly List<SignedInGamer> LocalGamers;

        internal AvailableNetworkSession(NetworkSession.Shared session, List<SignedInGamer> localGamers)
        {
            Session = session;
            LocalGamers = localGamers;
            CurrentGamerCount = session.Members.Count;
            HostGamertag = session.Host.Gamertag;
            OpenPrivateGamerSlots = session.OpenPrivateSlots;
            OpenPublicGamerSlots = session.OpenPublicSlots;
            SessionProperties = session.Properties.Copy();
        }

        public int CurrentGamerCount { get; private set; }
        public string HostGamertag { get; private set; }
        public int OpenPrivateGamerSlots { get; private set; }
        public int OpenPublicGamerSlots { get; private set; }
        public NetworkSessionProperties SessionProperties { get; private set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> sessions) : base(sessions) { }

        /// <summary>The results hold nothing that needs releasing.</summary>
        public void Dispose()
        {
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        /// <summary>Guards every session's shared state; the game sends from its own threads too.</summary>
        internal static readonly object Sync = new object();
        static readonly List<Shared> sessions = new List<Shared>();
        static readonly Queue<Operation> completedOperations = new Queue<Operation>();
        static readonly Random packetLoss = new Random();
        static Shared invitedSession;

        /// <summary>A session as the whole network knows it: its settings, its gamers in join order, and every machine's view.</summary>
        internal sealed class Shared
        {
            internal NetworkSessionType Type;
            internal int MaxGamers, PrivateSlots;
            internal NetworkSessionProperties Properties;
            internal NetworkSessionState State = NetworkSessionState.Lobby;
            internal bool AllowJoinInProgress, AllowHostMigration;
            internal readonly List<Member> Members = new List<Member>();
            internal readonly List<NetworkSession> Views = new List<NetworkSession>();
            internal Member Host;
            byte nextId;

            internal int OpenPrivateSlots
            {
                get { return PrivateSlots - Members.FindAll(m => m.InPrivateSlot).Count; }
            }

            internal int OpenPublicSlots
            {
                get { return MaxGamers - PrivateSlots - Members.FindAll(m => !m.InPrivateSlot).Count; }
            }

            /// <summary>Adds a gamer owned by the machine owner; the other machines hear of it on their next Update.</summary>
            internal Member Join(string gamertag, NetworkSession owner, bool privateSlotFirst)
            {
                byte id = nextId;
                while (Members.Exists(m => m.Id == id)) id++;
                nextId = (byte)(id + 1);

                Member member = new Member(id, gamertag, owner, privateSlotFirst && OpenPrivateSlots > 0);
                Members.Add(member);
                foreach (NetworkSession view in Views)
                    view.Notify(member, true);
                return member;
            }

            /// <summary>Takes a machine's gamers out. The host moves to the first gamer left if migration is allowed; otherwise, or if nobody is left, the session ends.</summary>
            internal void Leave(NetworkSession owner)
            {
                Views.Remove(owner);
                bool hostLeft = false;
                foreach (Member member in Members.FindAll(m => m.Owner == owner))
                {
                    Members.Remove(member);
                    member.Inbox.Clear();
                    hostLeft |= member == Host;
                    foreach (NetworkSession view in Views)
                        view.Notify(member, false);
                }

                if (Members.Count == 0 || (hostLeft && !AllowHostMigration))
                {
                    State = NetworkSessionState.Ended;
                    sessions.Remove(this);
                }
                else if (hostLeft)
                {
                    Host = Members[0];
                }
            }
        }

        internal sealed class Member
        {
            internal readonly byte Id;
            internal readonly string Gamertag;
            internal readonly NetworkSession Owner;
            internal readonly bool InPrivateSlot;
            internal bool IsReady;
            internal readonly List<Packet> Inbox = new List<Packet>();

            internal Member(byte id, string gamertag, NetworkSession owner, bool inPrivateSlot)
            {
                Id = id;
                Gamertag = gamertag;
                Owner = owner;
                InPrivateSlot = inPrivateSlot;
            }
        }

        internal struct Packet
        {
            internal byte[] Data;
            internal Member Sender;
            internal long DueTime;
        }

        internal struct Outgoing
        {
            internal readonly Member Sender, Recipient;
            internal readonly byte[] Data;
            internal readonly SendDataOptions Options;

            internal Outgoing(Member sender, Member recipient, byte[] data, SendDataOptions options)
            {
                Sender = sender;
                Recipient = recipient;
                Data = data;
                Options = options;
            }
        }

        struct Change
        {
            internal Member Member;
            internal bool Joined;
        }

        /// <summary>The IAsyncResult of the Begin* calls: the work is done inside Begin*; the callback waits for RaiseCompletedCallbacks.</summary>
        sealed class Operation : IAsyncResult
        {
            internal AsyncCallback Callback;
            internal object Result;
            internal Exception Error;
            ManualResetEvent waitHandle;

            public object AsyncState { get; internal set; }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return true; } }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    lock (this)
                    {
                        if (waitHandle == null) waitHandle = new ManualResetEvent(true);
                        return waitHandle;
                    }
                }
            }
        }

        internal readonly Shared SharedSession;
        internal readonly List<Outgoing> Outbox = new List<Outgoing>();
        readonly Dictionary<Member, NetworkGamer> gamers = new Dictionary<Member, NetworkGamer>();
        readonly List<NetworkGamer> allGamerList = new List<NetworkGamer>();
        readonly Queue<Change> changes = new Queue<Change>();
        GamerCollection<NetworkGamer> allGamers, remoteGamers;
        readonly GamerCollection<LocalNetworkGamer> localGamers;
        bool disposed;
        long measureStart = Stopwatch.GetTimestamp();
        int bytesSent, bytesReceived;

        /// <summary>Joins the gamers to the session as one new machine. Its view starts with every gamer already there and raises GamerJoined for each of them, its own included, on its first Update.</summary>
        NetworkSession(Shared session, List<SignedInGamer> signedInGamers, bool privateSlotFirst)
        {
            SharedSession = session;
            List<LocalNetworkGamer> locals = new List<LocalNetworkGamer>();
            foreach (SignedInGamer gamer in signedInGamers)
                locals.Add((LocalNetworkGamer)GamerFor(session.Join(gamer.Gamertag, this, privateSlotFirst)));
            session.Views.Add(this);
            if (session.Host == null) session.Host = locals[0].Member;

            foreach (Member member in session.Members)
            {
                allGamerList.Add(GamerFor(member));
                changes.Enqueue(new Change { Member = member, Joined = true });
            }
            localGamers = new GamerCollection<LocalNetworkGamer>(locals);
            Publish();
        }

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return allGamers; }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return remoteGamers; }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return localGamers; }
        }

        public bool AllowHostMigration
        {
            get { return SharedSession.AllowHostMigration; }
            set
            {
                lock (Sync)
                {
                    CheckHost();
                    SharedSession.AllowHostMigration = value;
                }
            }
        }

        public bool AllowJoinInProgress
        {
            get { return SharedSession.AllowJoinInProgress; }
            set
            {
                lock (Sync)
                {
                    CheckHost();
                    SharedSession.AllowJoinInProgress = value;
                }
            }
        }

        public int BytesPerSecondReceived { get; private set; }

        public int BytesPerSecondSent { get; private set; }

        /// <summary>Delay added to the packets this machine sends to other machines.</summary>
        public TimeSpan SimulatedLatency { get; set; }

        /// <summary>Share of the packets this machine sends to other machines without SendDataOptions.Reliable that are lost.</summary>
        public float SimulatedPacketLoss { get; set; }

        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in allGamers)
                    if (!gamer.IsReady) return false;
                return true;
            }
        }

        public bool IsHost
        {
            get { return !disposed && SharedSession.Host != null && SharedSession.Host.Owner == this; }
        }

        public NetworkSessionProperties SessionProperties
        {
            get { return SharedSession.Properties; }
        }

        public NetworkSessionState SessionState
        {
            get { return disposed ? NetworkSessionState.Ended : SharedSession.State; }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = CheckLocalGamers(sessionType, localGamers);
            if (maxGamers < 2 || maxGamers > 31) throw new ArgumentOutOfRangeException("maxGamers");
            if (privateGamerSlots < 0 || privateGamerSlots > maxGamers) throw new ArgumentOutOfRangeException("privateGamerSlots");
            if (gamers.Count > maxGamers) throw new ArgumentOutOfRangeException("localGamers");

            NetworkSession session;
            lock (Sync)
            {
                Shared shared = new Shared();
                shared.Type = sessionType;
                shared.MaxGamers = maxGamers;
                shared.PrivateSlots = privateGamerSlots;
                shared.Properties = sessionProperties == null ? new NetworkSessionProperties() : sessionProperties.Copy();
                sessions.Add(shared);
                session = new NetworkSession(shared, gamers, true);
            }
            return Complete(session, null, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>Lists the sessions of this type whose properties match every non-null search property, that have public
        /// slots for the local gamers, and that are in their lobby or allow joining a game in progress.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = CheckLocalGamers(sessionType, localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (Sync)
            {
                foreach (Shared shared in sessions)
                    if (shared.Type == sessionType && Joinable(shared) && shared.OpenPublicSlots >= gamers.Count && shared.Properties.Matches(searchProperties))
                        found.Add(new AvailableNetworkSession(shared, gamers));
            }
            return Complete(new AvailableNetworkSessionCollection(found), null, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        /// <summary>Joins the gamers given to BeginFind into the session; EndJoin throws if it has ended, started without join in progress, or filled up.</summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            if (availableSession == null) throw new ArgumentNullException("availableSession");
            NetworkSession session = null;
            Exception error;
            lock (Sync)
            {
                Shared shared = availableSession.Session;
                error = JoinError(shared, shared.OpenPublicSlots, availableSession.LocalGamers.Count);
                if (error == null) session = new NetworkSession(shared, availableSession.LocalGamers, false);
            }
            return Complete(session, error, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>Joins the session of the last accepted invitation (see RaiseInviteAccepted), into its private slots first.</summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            NetworkSession session = null;
            Exception error;
            lock (Sync)
            {
                Shared shared = invitedSession;
                List<SignedInGamer> gamers = CheckLocalGamers(shared == null ? NetworkSessionType.SystemLink : shared.Type, localGamers);
                invitedSession = null;
                if (shared == null)
                    error = new InvalidOperationException("There is no accepted invitation to join.");
                else
                    error = JoinError(shared, shared.OpenPublicSlots + shared.OpenPrivateSlots, gamers.Count);
                if (error == null) session = new NetworkSession(shared, gamers, true);
            }
            return Complete(session, error, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>Plays a gamer of this machine accepting an invitation, from the guide, into the session that inviter is in: raises InviteAccepted.</summary>
        internal static void RaiseInviteAccepted(SignedInGamer gamer, NetworkSession inviter)
        {
            lock (Sync) invitedSession = inviter.SharedSession;
            EventHandler<InviteAcceptedEventArgs> handler = InviteAccepted;
            if (handler != null) handler(null, new InviteAcceptedEventArgs(gamer));
        }

        /// <summary>Runs the callbacks of the Begin* calls made since the last call. GamerServicesComponent.Update calls it each frame.</summary>
        internal static void RaiseCompletedCallbacks()
        {
            int count;
            lock (completedOperations) count = completedOperations.Count;
            for (int i = 0; i < count; i++)
            {
                Operation operation;
                lock (completedOperations) operation = completedOperations.Dequeue();
                operation.Callback(operation);
            }
        }

        /// <summary>Only the host may start: the session goes from Lobby to Playing.</summary>
        public void StartGame()
        {
            lock (Sync)
            {
                CheckHost();
                if (SharedSession.State != NetworkSessionState.Lobby) throw new InvalidOperationException("The session is not in its lobby.");
                SharedSession.State = NetworkSessionState.Playing;
            }
        }

        /// <summary>Only the host may end the game: the session goes back from Playing to Lobby and nobody is ready.</summary>
        public void EndGame()
        {
            lock (Sync)
            {
                CheckHost();
                if (SharedSession.State != NetworkSessionState.Playing) throw new InvalidOperationException("The session is not playing.");
                SharedSession.State = NetworkSessionState.Lobby;
                foreach (Member member in SharedSession.Members)
                    member.IsReady = false;
            }
        }

        /// <summary>Only the host may, in the lobby: every gamer becomes not ready.</summary>
        public void ResetReady()
        {
            lock (Sync)
            {
                CheckHost();
                if (SharedSession.State != NetworkSessionState.Lobby) throw new InvalidOperationException("The session is not in its lobby.");
                foreach (Member member in SharedSession.Members)
                    member.IsReady = false;
            }
        }

        /// <summary>Sends what this machine's gamers have sent since the last Update, then applies the gamers who joined
        /// or left, one at a time, raising GamerJoined or GamerLeft for each.</summary>
        public void Update()
        {
            lock (Sync)
            {
                CheckNotDisposed();
                if (SharedSession.State != NetworkSessionState.Ended)
                    foreach (Outgoing packet in Outbox)
                    {
                        if (packet.Recipient != null)
                            Deliver(packet, packet.Recipient);
                        else
                            foreach (Member member in SharedSession.Members)
                                Deliver(packet, member);
                    }
                Outbox.Clear();

                long now = Stopwatch.GetTimestamp();
                double seconds = (double)(now - measureStart) / Stopwatch.Frequency;
                if (seconds >= 1)
                {
                    BytesPerSecondSent = (int)(bytesSent / seconds);
                    BytesPerSecondReceived = (int)(bytesReceived / seconds);
                    bytesSent = bytesReceived = 0;
                    measureStart = now;
                }
            }

            while (true)
            {
                Change change;
                NetworkGamer gamer;
                lock (Sync)
                {
                    if (disposed || changes.Count == 0) return;
                    change = changes.Dequeue();
                    gamer = GamerFor(change.Member);
                    if (!change.Joined)
                        allGamerList.Remove(gamer);
                    else if (!allGamerList.Contains(gamer))
                        allGamerList.Add(gamer);
                    Publish();
                }

                if (change.Joined)
                {
                    EventHandler<GamerJoinedEventArgs> handler = GamerJoined;
                    if (handler != null) handler(this, new GamerJoinedEventArgs(gamer));
                }
                else
                {
                    EventHandler<GamerLeftEventArgs> handler = GamerLeft;
                    if (handler != null) handler(this, new GamerLeftEventArgs(gamer));
                }
            }
        }

        /// <summary>Leaves the session: the other machines see this machine's gamers leave.</summary>
        public void Dispose()
        {
            lock (Sync)
            {
                if (disposed) return;
                disposed = true;
                SharedSession.Leave(this);
                Outbox.Clear();
                changes.Clear();
            }
        }

        /// <summary>This machine's object for a gamer of the session (made on first use, so the same object comes back every time).</summary>
        internal NetworkGamer GamerFor(Member member)
        {
            NetworkGamer gamer;
            if (!gamers.TryGetValue(member, out gamer))
            {
                gamer = member.Owner == this ? new LocalNetworkGamer(this, member) : new NetworkGamer(this, member);
                gamers.Add(member, gamer);
            }
            return gamer;
        }

        internal void CheckNotDisposed()
        {
            if (disposed) throw new ObjectDisposedException("NetworkSession");
        }

        void CheckHost()
        {
            CheckNotDisposed();
            if (!IsHost) throw new InvalidOperationException("Only the host can do this.");
        }

        /// <summary>Called by Shared when a gamer joins or leaves: applied on this machine's next Update.</summary>
        void Notify(Member member, bool joined)
        {
            GamerFor(member);
            changes.Enqueue(new Change { Member = member, Joined = joined });
        }

        /// <summary>Replaces the collections, so that readers on other threads keep a whole list.</summary>
        void Publish()
        {
            List<NetworkGamer> remote = allGamerList.FindAll(g => !g.IsLocal);
            allGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>(allGamerList));
            remoteGamers = new GamerCollection<NetworkGamer>(remote);
        }

        void Deliver(Outgoing packet, Member recipient)
        {
            if (!SharedSession.Members.Contains(recipient)) return;
            long due = Stopwatch.GetTimestamp();
            if (recipient.Owner != this)
            {
                if ((packet.Options & SendDataOptions.Reliable) == 0 && packetLoss.NextDouble() < SimulatedPacketLoss) return;
                due += (long)(SimulatedLatency.TotalSeconds * Stopwatch.Frequency);
                bytesSent += packet.Data.Length;
                recipient.Owner.bytesReceived += packet.Data.Length;
            }
            recipient.Inbox.Add(new Packet { Data = packet.Data, Sender = packet.Sender, DueTime = due });
        }

        static bool Joinable(Shared shared)
        {
            return shared.State == NetworkSessionState.Lobby || (shared.State == NetworkSessionState.Playing && shared.AllowJoinInProgress);
        }

        static Exception JoinError(Shared shared, int openSlots, int gamerCount)
        {
            if (shared.State == NetworkSessionState.Ended) return new InvalidOperationException("The session has ended.");
            if (!Joinable(shared)) return new InvalidOperationException("The session's game has started and it does not allow joining in progress.");
            if (openSlots < gamerCount) return new InvalidOperationException("The session is full.");
            return null;
        }

        /// <summary>One to four gamers; Xbox Live sessions need gamers signed in to Xbox Live and allowed online sessions.</summary>
        static List<SignedInGamer> CheckLocalGamers(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers)
        {
            if (localGamers == null) throw new ArgumentNullException("localGamers");
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            if (gamers.Count < 1 || gamers.Count > 4) throw new ArgumentOutOfRangeException("localGamers");
            foreach (SignedInGamer gamer in gamers)
            {
                if (gamer == null) throw new ArgumentNullException("localGamers");
                if (sessionType == NetworkSessionType.PlayerMatch && !(gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions))
                    throw new GamerPrivilegeException(gamer.Gamertag + " is not allowed to play online.");
            }
            return gamers;
        }

        static IAsyncResult Complete(object result, Exception error, AsyncCallback callback, object asyncState)
        {
            Operation operation = new Operation { Result = result, Error = error, Callback = callback, AsyncState = asyncState };
            if (callback != null)
                lock (completedOperations) completedOperations.Enqueue(operation);
            return operation;
        }

        static T End<T>(IAsyncResult result)
        {
            Operation operation = result as Operation;
            if (operation == null) throw new ArgumentException("The IAsyncResult did not come from the matching Begin call.", "result");
            if (operation.Error != null) throw operation.Error;
            return (T)operation.Result;
        }
    }
}
