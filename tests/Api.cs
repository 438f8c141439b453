using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One client of the service with its own session cookie.
    /// </summary>
    public class Api
    {
        public const string Token = "\"\\/Date(0)\\/\"";
        private static readonly string Base = Environment.GetEnvironmentVariable("SERVICE_URL") ?? "http://127.0.0.1:8080";
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Base) };

        public int Status { get; private set; }
        public JsonElement Body { get; private set; }
        public byte[] Bytes { get; private set; }
        public HttpResponseMessage Response { get; private set; }

        /// <summary>A name no other test uses, at most 20 characters.</summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 18 - prefix.Length);

        public static Api Admin() => LoggedIn("admin", "hhhhhh");

        public static Api LoggedIn(string name, string password)
        {
            Api api = new Api();
            Assert.Equal(200, api.Login(name, password).Status);
            return api;
        }

        public Api Login(string name, string password) =>
            Post("logins.ashx", "login", JsonSerializer.Serialize(new { LogName = name, LogPassword = password }));

        public Api Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, "/src/" + path));

        /// <summary>Posts one form field whose value is the JSON of model (a string is sent as it is).</summary>
        public Api Post(string path, string field, object model)
        {
            string json = model as string ?? JsonSerializer.Serialize(model);
            return Send(new HttpRequestMessage(HttpMethod.Post, "/src/" + path)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { { field, json } })
            });
        }

        /// <summary>Posts to a write handler with the action and a sync token from the start of time.</summary>
        public Api Write(string handler, string action, string field, object model, int id = 0) =>
            Post(handler + "?action=" + action + "&id=" + id + "&sync_token=" + Uri.EscapeDataString(Token), field, model);

        private Api Send(HttpRequestMessage request)
        {
            Response = http.Send(request);
            Status = (int)Response.StatusCode;
            Bytes = Response.Content.ReadAsByteArrayAsync().Result;
            try { Body = JsonDocument.Parse(Bytes).RootElement; }
            catch (JsonException) { Body = default; }
            return this;
        }

        /// <summary>The text of an error entry, or of all its entries joined.</summary>
        public string Error(string key = "ServerSideError")
        {
            Assert.Equal(422, Status);
            JsonElement e = Body.GetProperty("errors").GetProperty(key);
            return e.ValueKind == JsonValueKind.Array ? string.Join("|", e.EnumerateArray().Select(x => x.GetString())) : e.GetString();
        }

        public int Id(string key) => Body.GetProperty(key).GetProperty("Id").GetInt32();

        /// <summary>The rows of a list of the reply's changeset (or of another reply object).</summary>
        public IEnumerable<JsonElement> Rows(string list, string holder = "changeset") =>
            Body.GetProperty(holder).GetProperty(list).EnumerateArray();

        /// <summary>The row with that id in a list of the changeset, or null.</summary>
        public JsonElement? Row(string list, int id, string holder = "changeset") =>
            Rows(list, holder).Cast<JsonElement?>().FirstOrDefault(r => r.Value.GetProperty("Id").GetInt32() == id);
    }
}
