// Stand-in for the MimeTro backend: the in-memory data and the JSON shapes it is sent out in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace MimeTro.Server
{
    public record Pic(string uri, int width, int height);

    public class UserRec
    {
        public int Id;
        public string Type;
        public string Password;
        public DateTime? Birth;
        public bool Deleted;
        public Dictionary<string, string> F = new Dictionary<string, string>();
        public Dictionary<string, string> Profile = new Dictionary<string, string>();
        public List<Pic> Picture = new List<Pic>();
        public string this[string field] { get => F.GetValueOrDefault(field); set => F[field] = value; }
    }

    public class FamilyRec { public int Id; public string Name; }
    public class MobsterRec { public int Id, UserId, FamilyId; public string Color, Joined; public bool Active; }
    public class FridgeRec { public int Id, FamilyId, AuthorId, MagnetId; public string Added, Type, Text; public List<Pic> Image; }
    public class EventRec
    {
        public int Id, FamilyId, AuthorId, Recurring, Category;
        public string Title, Description, Start, End, Location, EndRecurring, Created;
        public List<int> Participates = new List<int>();
    }
    public class WeekRec { public int Id, ChildId; public string StartAt, EndAt; }
    public class DayRec { public int Id, WeekId, Day, ParentId; }
    public class RecurringRec { public int Id, ParentId, ChildId, Type; public string Start, End, RecurringEnd; }
    public class TopicRec { public int Id, FamilyId, AuthorId; public string Subject, Changed; public List<int> Participants = new List<int>(); }
    public class MessageRec { public int Id, TopicId, AuthorId; public string Text, Added; public List<Pic> Image; }
    public class WishRec { public int Id, ChildId; public string Category, Text; public bool Completed; }
    public class FavouriteRec { public int Id, ChildId; public string Category, Text; public List<int> Images = new List<int>(); }
    public class FavouriteImageRec { public int Id, ChildId; public List<Pic> Picture; }

    // A failure the client is told about: {"exception":true,"message":"…"} with the given status.
    public class Fail : Exception
    {
        public int Code { get; }
        public Fail(string message, int code = 400) : base(message) { Code = code; }
    }

    public class Store
    {
        public static readonly string[] TextFields = { "first_name", "last_name", "username", "email", "role", "status", "address", "mobile", "phone" };
        public static readonly string[] ProfileFields = { "school_head_teacher", "school_year", "school_class_teacher", "school_address", "school_phone", "school_email",
            "height", "shoe_size", "shirt_size", "pants_size", "medical_info_doctor_name", "medical_info_surgery", "medical_info_allergies",
            "medical_info_medication", "other_info", "favorites", "what_we_love" };
        static readonly string[] Colours = { "orange", "green", "red", "blue" };

        int nextId = 1000;
        public JsonObject Seed;
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly Dictionary<string, int> Tokens = new Dictionary<string, int>();
        public readonly Dictionary<string, List<int>> Invites = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        public readonly List<(int UserId, string Uid, string Platform)> Devices = new List<(int, string, string)>();
        public readonly List<UserRec> Users = new List<UserRec>();
        public readonly List<FamilyRec> Families = new List<FamilyRec>();
        public readonly List<MobsterRec> Mobsters = new List<MobsterRec>();
        public readonly List<FridgeRec> Fridge = new List<FridgeRec>();
        public readonly List<EventRec> Events = new List<EventRec>();
        public readonly List<WeekRec> Weeks = new List<WeekRec>();
        public readonly List<DayRec> Days = new List<DayRec>();
        public readonly List<RecurringRec> Recurring = new List<RecurringRec>();
        public readonly List<TopicRec> Topics = new List<TopicRec>();
        public readonly List<MessageRec> Messages = new List<MessageRec>();
        public readonly List<WishRec> Wishes = new List<WishRec>();
        public readonly List<FavouriteRec> Favourites = new List<FavouriteRec>();
        public readonly List<FavouriteImageRec> FavouriteImages = new List<FavouriteImageRec>();

        public int Next() => ++nextId;

        public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        // --- families and memberships ---

        public MobsterRec Active(UserRec u) => Mobsters.FirstOrDefault(m => m.UserId == u.Id && m.Active);

        public int FamilyOf(UserRec u) => (Active(u) ?? throw new Fail("You are not a member of a mob.")).FamilyId;

        public IEnumerable<UserRec> MembersOf(int familyId) =>
            Mobsters.Where(m => m.FamilyId == familyId).Select(m => User(m.UserId)).Where(u => u != null);

        public UserRec User(int id) => Users.FirstOrDefault(u => u.Id == id);

        // A member of the caller's active family, or 404.
        public UserRec Member(UserRec me, int id, string type = null)
        {
            var u = MembersOf(FamilyOf(me)).FirstOrDefault(x => x.Id == id);
            if (u == null || (type != null && u.Type != type))
                throw new Fail("No such member in your mob.", 404);
            return u;
        }

        public MobsterRec Join(UserRec u, int familyId, bool active)
        {
            var used = Mobsters.Where(m => m.FamilyId == familyId).Select(m => m.Color).ToList();
            var colour = Colours.FirstOrDefault(c => !used.Contains(c)) ?? Colours[used.Count % Colours.Length];
            if (active)
                Mobsters.Where(m => m.UserId == u.Id).ToList().ForEach(m => m.Active = false);
            var mob = new MobsterRec { Id = Next(), UserId = u.Id, FamilyId = familyId, Color = colour, Joined = Now(), Active = active };
            Mobsters.Add(mob);
            return mob;
        }

        public bool NameTaken(string name, UserRec except = null) =>
            !string.IsNullOrWhiteSpace(name) && Users.Any(u => u != except && !u.Deleted &&
                (string.Equals(u["email"], name.Trim(), StringComparison.OrdinalIgnoreCase) || string.Equals(u["username"], name.Trim(), StringComparison.OrdinalIgnoreCase)));

        // --- pictures ---

        // Stores an uploaded picture: the original first, then a 150 wide rendition when the original is wider.
        public List<Pic> SavePicture(byte[] data)
        {
            IImageInfo info = null;
            try { info = data == null || data.Length == 0 ? null : Image.Identify(data); } catch (Exception) { }
            if (info == null)
                throw new Fail("The picture could not be read.");
            int n = Next();
            var list = new List<Pic> { PutFile("pictures/" + n + ".jpg", data, info.Width, info.Height) };
            if (info.Width > 150)
            {
                using (var image = Image.Load(data))
                using (var ms = new MemoryStream())
                {
                    image.Mutate(x => x.Resize(150, 0));
                    image.SaveAsJpeg(ms);
                    list.Add(PutFile("pictures/" + n + "_150.jpg", ms.ToArray(), image.Width, image.Height));
                }
            }
            return list;
        }

        public Pic PutFile(string uri, byte[] data, int width, int height)
        {
            Files[uri] = data;
            return new Pic(uri, width, height);
        }

        // --- JSON shapes ---

        // A user as seen in a family: its colour is the one of its membership there.
        public JsonObject UserJson(UserRec u, int familyId, string token = null)
        {
            var o = new JsonObject { ["id"] = u.Id, ["type"] = u.Type };
            foreach (var f in TextFields)
                o[f] = u[f];
            o["birth_date"] = u.Birth?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            o["color"] = Mobsters.FirstOrDefault(m => m.UserId == u.Id && m.FamilyId == familyId)?.Color
                ?? Mobsters.FirstOrDefault(m => m.UserId == u.Id)?.Color ?? Colours[0];
            o["picture"] = Pics(u.Picture);
            var profile = new JsonObject();
            foreach (var f in ProfileFields)
                profile[f] = u.Profile.GetValueOrDefault(f);
            o["profile"] = profile;
            o["favorites"] = new JsonArray(Favourites.Where(x => x.ChildId == u.Id).Select(FavouriteJson).ToArray());
            o["wishes"] = new JsonArray(Wishes.Where(x => x.ChildId == u.Id).Select(WishJson).ToArray());
            if (token != null)
                o["token"] = token;
            return o;
        }

        public JsonNode UserJson(int id, int familyId)
        {
            var u = User(id);
            return u == null ? new JsonObject { ["id"] = id } : UserJson(u, familyId);
        }

        // Picture renditions, or null when there are none (the app takes the last of a non-null array).
        public static JsonArray Pics(IEnumerable<Pic> pics) =>
            pics == null || !pics.Any() ? null : new JsonArray(pics.Select(p => (JsonNode)new JsonObject { ["uri"] = p.uri, ["width"] = p.width, ["height"] = p.height }).ToArray());

        public JsonNode WishJson(WishRec w) =>
            new JsonObject { ["id"] = w.Id, ["category"] = w.Category, ["text"] = w.Text, ["completed"] = w.Completed };

        public JsonNode FavouriteImageJson(FavouriteImageRec i) => new JsonObject { ["id"] = i.Id, ["picture"] = Pics(i.Picture) };

        public JsonNode FavouriteJson(FavouriteRec f) => new JsonObject
        {
            ["id"] = f.Id, ["category"] = f.Category, ["text"] = f.Text,
            ["pictures"] = new JsonArray(f.Images.Select(id => FavouriteImages.FirstOrDefault(i => i.Id == id)).Where(i => i != null).Select(FavouriteImageJson).ToArray())
        };

        public JsonNode MobsterJson(MobsterRec m)
        {
            var family = Families.First(f => f.Id == m.FamilyId);
            return new JsonObject
            {
                ["id"] = m.Id, ["active"] = m.Active, ["color"] = m.Color, ["joined"] = m.Joined,
                ["member"] = UserJson(m.UserId, m.FamilyId),
                ["family"] = new JsonObject
                {
                    ["id"] = family.Id, ["name"] = family.Name,
                    ["members"] = new JsonArray(MembersOf(family.Id).Select(u => (JsonNode)UserJson(u, family.Id)).ToArray())
                }
            };
        }
    }
}
