using System;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;

namespace MimeTro.Tests
{
    // Another member's phone: calls the backend stand-in directly with that member's token.
    public sealed class Backend
    {
        readonly HttpClient http;

        /// <summary>
        /// Request paths are relative with no leading slash, so they resolve against this base.
        /// </summary>
        public Backend(string url) => http = new HttpClient { BaseAddress = new Uri(url) };

        public string Token { get; private set; }

        public int Id { get; private set; }

        // Signs up a new adult with a mob of their own (or the mob that invited the email).
        public Backend SignUp(string email, string password = "secret1", string firstName = "Bob") =>
            Keep(Send("POST", "api/security/register", new JsonObject { ["email"] = email, ["password"] = password, ["first_name"] = firstName, ["last_name"] = "Other", ["role"] = "parent" }));

        public Backend SignIn(string name, string password) =>
            Keep(Send("POST", "api/security/login", new JsonObject { ["username"] = name, ["password"] = password }));

        // Adds a child to this member's mob; the reply is the child.
        public JsonNode AddChild(string name, string username, string password) =>
            Send("POST", "api/children/add", new JsonObject { ["name"] = name, ["username"] = username, ["password"] = password });

        // Sends a JSON body (or none) and returns the reply; a failure throws with the server's message.
        public JsonNode Send(string method, string path, JsonNode body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path);
            // Before SignUp or SignIn there is no token, and the request goes without the header.
            if (Token != null)
                request.Headers.Add("Token", Token);
            if (body != null)
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            // A synchronous send keeps the test helpers free of async.
            var response = http.Send(request);
            var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // The reply text becomes the exception message, so a failing test shows what the
            // server said.
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(text);
            return JsonNode.Parse(text);
        }

        /// <summary>
        /// The reply must hold "token" and "id"; if either is missing the casts throw.
        /// </summary>
        Backend Keep(JsonNode user)
        {
            // Every later Send carries this token, so this object acts as this member from now on.
            Token = (string)user["token"];
            Id = (int)user["id"];
            return this;
        }
    }
}
