// Stand-in for the game API's database: the users, rooms and results that requests stored, in
// memory for the life of the server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GameServer
{
    public class ApiUser
    {
        public int id;
        public string termid = "";
        public string nickname = "";
        public string friendCode = "";
        public string transferCode = "";
        public int transferCount;
        public string osver = "";
        public string device = "";
        public int userStatus;
        public byte nameStatus = 10;
        public byte iconStatus;
        public byte[] icon;
        public short iconVersion;
        public DateTime created;
        public readonly List<DateTime> nameChanges = new List<DateTime>();
        public readonly List<DateTime> iconChanges = new List<DateTime>();

        // lives
        public int lives;
        public DateTime livesBase;
        public DateTime adStarted;
        public DateTime adLast;
        public readonly List<DateTime> adViews = new List<DateTime>();

        // game
        public int joinRoom;
        public int joinLobby;
        public int goodGiven;
        public int goodReceived;
        public readonly Dictionary<(int gametype, int group), ApiRecord> records = new Dictionary<(int, int), ApiRecord>();
        public readonly List<(DateTime date, int gametype, int points)> scores = new List<(DateTime, int, int)>();
        public int localPlays;

        // purchases and content
        public readonly HashSet<int> characters = new HashSet<int>();
        public bool roleSet;
        public readonly HashSet<int> readNews = new HashSet<int>();
        public readonly HashSet<int> readNotices = new HashSet<int>();
        public readonly HashSet<int> readGifts = new HashSet<int>();
        public readonly Dictionary<int, (int enable, int result, DateTime last)> triggers = new Dictionary<int, (int, int, DateTime)>();
        public readonly Dictionary<string, int> purchases = new Dictionary<string, int>();

        // friends: the other user's id -> state as seen from this user
        public readonly Dictionary<int, int> friendStatus = new Dictionary<int, int>();
        public readonly Dictionary<int, int> blocking = new Dictionary<int, int>();
    }

    public class ApiRecord
    {
        public int play, win, lose, dead, deadVote, deadWolf, alive, maxJoin, maxPlayTime, totalPlayTime;
    }

    public class ApiRoom
    {
        public int id;
        public string name = "";
        public int owner;
        public int lobby;
        public int playerNum;
        public int playTime;
        public string charas = "";
        public string rules = "";
        public bool started;
        public bool closed;
        public DateTime created;
        /// <summary>Joined user id -> avatar (player) id.</summary>
        public readonly Dictionary<int, int> members = new Dictionary<int, int>();
        public readonly HashSet<int> entered = new HashSet<int>();
        public readonly List<string> log = new List<string>();
    }

    public static class ApiState
    {
        public static readonly object Lock = new object();

        public static readonly Dictionary<int, ApiUser> users = new Dictionary<int, ApiUser>();
        public static readonly Dictionary<int, ApiRoom> rooms = new Dictionary<int, ApiRoom>();
        public static readonly List<string> results = new List<string>();
        static int nextUserId = 1;
        static int nextRoomId = 1;
        static int nextTransaction = 1;
        static readonly Random random = new Random();

        /// <summary>Server time, to the second.</summary>
        public static DateTime Now
        {
            get
            {
                DateTime now = DateTime.Now;
                return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
        }

        public static string DateText(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static ApiUser NewUser()
        {
            var user = new ApiUser { id = nextUserId++, created = Now };
            user.friendCode = NewFriendCode();
            user.transferCode = NewTransferCode();
            users.Add(user.id, user);
            return user;
        }

        public static ApiUser User(int id)
        {
            return users.TryGetValue(id, out ApiUser u) ? u : null;
        }

        public static ApiUser UserByFriendCode(string code)
        {
            code = (code ?? "").Replace(" ", "");
            return users.Values.FirstOrDefault(u => u.friendCode == code);
        }

        public static ApiRoom NewRoom()
        {
            var room = new ApiRoom { id = nextRoomId++, created = Now };
            rooms.Add(room.id, room);
            return room;
        }

        public static ApiRoom Room(int id)
        {
            return rooms.TryGetValue(id, out ApiRoom r) ? r : null;
        }

        public static string NewTransactionId()
        {
            return "tr" + Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + (nextTransaction++).ToString("D6", CultureInfo.InvariantCulture);
        }

        /// <summary>Nine digits, unique, not starting with 0.</summary>
        static string NewFriendCode()
        {
            while (true)
            {
                string code = random.Next(100000000, 1000000000).ToString(CultureInfo.InvariantCulture);
                if (users.Values.All(u => u.friendCode != code)) return code;
            }
        }

        /// <summary>Ten letters and digits that are hard to confuse, unique.</summary>
        public static string NewTransferCode()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            while (true)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < 10; i++) sb.Append(chars[random.Next(chars.Length)]);
                string code = sb.ToString();
                if (users.Values.All(u => u.transferCode != code)) return code;
            }
        }

        public static int Random(int max) { return random.Next(max); }
    }
}
