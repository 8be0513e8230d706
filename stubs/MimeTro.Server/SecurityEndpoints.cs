// Stand-in for the MimeTro backend: sign-up, login, token check, logout, password reset and devices.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static MimeTro.Server.ServerApp;

namespace MimeTro.Server
{
    public static class SecurityEndpoints
    {
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder api, Store s)
        {
            open.MapPost("/security/register", async (HttpContext c) =>
            {
                var b = await Body(c);
                var email = b.Str("email")?.Trim();
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(b.Str("password")) || string.IsNullOrWhiteSpace(b.Str("first_name")))
                    throw new Fail("First name, email address and password are required.");
                if (s.NameTaken(email))
                    throw new Fail("This email address is already in use.");
                var u = new UserRec { Id = s.Next(), Type = "parent", Password = b.Str("password") };
                u["first_name"] = b.Str("first_name");
                u["last_name"] = b.Str("last_name");
                u["email"] = email;
                u["role"] = b.Str("role");
                s.Users.Add(u);
                var family = new FamilyRec { Id = s.Next(), Name = string.IsNullOrWhiteSpace(u["last_name"]) ? u["first_name"] : u["last_name"] };
                s.Families.Add(family);
                s.Join(u, family.Id, true);
                if (s.Invites.Remove(email, out var invited))
                    foreach (var familyId in invited.Distinct())
                        s.Join(u, familyId, false);
                return s.UserJson(u, family.Id, NewToken(s, u));
            });

            open.MapPost("/security/login", async (HttpContext c) =>
            {
                var b = await Body(c);
                var name = (b.Str("username") ?? b.Str("email"))?.Trim();
                var u = s.Users.FirstOrDefault(x => !x.Deleted && name != null && x.Password == b.Str("password") &&
                    (string.Equals(x["email"], name, StringComparison.OrdinalIgnoreCase) || string.Equals(x["username"], name, StringComparison.OrdinalIgnoreCase)));
                if (u == null)
                    throw new Fail("The username or password is incorrect.");
                return s.UserJson(u, s.Active(u)?.FamilyId ?? 0, NewToken(s, u));
            });

            open.MapPost("/security/reset", async (HttpContext c) =>
            {
                var email = (await Body(c)).Str("email")?.Trim();
                var u = s.Users.FirstOrDefault(x => !x.Deleted && string.Equals(x["email"], email, StringComparison.OrdinalIgnoreCase))
                    ?? throw new Fail("That email address is not known.");
                // A new password, sent by email: here the email is written to the console.
                u.Password = Guid.NewGuid().ToString("N").Substring(0, 8);
                Console.WriteLine("Email to {0}: Your new MimeTro password is {1}", u["email"], u.Password);
                return (object)true;
            });

            api.MapGet("/security/check", (HttpContext c) => (object)true);

            api.MapPost("/security/logout", (HttpContext c) =>
            {
                s.Tokens.Remove(c.Request.Headers["Token"].ToString());
                return (object)true;
            });

            api.MapPost("/security/device/add", async (HttpContext c) =>
            {
                var b = await Body(c);
                var me = Me(c);
                s.Devices.RemoveAll(d => d.Uid == b.Str("uid"));
                s.Devices.Add((me.Id, b.Str("uid"), b.Str("platform")));
                return (object)true;
            });
        }

        static string NewToken(Store s, UserRec u)
        {
            var token = Guid.NewGuid().ToString("N");
            s.Tokens[token] = u.Id;
            return token;
        }
    }
}
