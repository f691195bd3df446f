using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>The calls every test makes through the site, and small helpers for the loss-event (event frame) jobs.</summary>
    internal static class EventFrameHttp
    {
        public const string AreaA = "22222222-0000-0000-0000-000000000001", AreaB = "22222222-0000-0000-0000-000000000002";
        public const string Mecanica = "44444444-0000-0000-0000-000000000001", Operacao = "44444444-0000-0000-0000-000000000003";
        public const string NaoPlanejada = "55555555-0000-0000-0000-000000000002";
        public static readonly Guid Unknown = new Guid("ef000000-0000-0000-0000-0000000000ff");

        /// <summary>The days of January 2025 on which the loss-event tests put their events, each test on its own.</summary>
        public static DateTime Day(int day, int hour, int minute = 0) => new DateTime(2025, 1, day, hour, minute, 0);

        /// <summary>
        /// GET path, or POST body (HttpContent as it is, a string as it is, else as JSON), or the given method;
        /// the status and the parsed reply.
        /// </summary>
        public static async Task<(HttpStatusCode Status, JToken Body)> Call(this HttpClient client, string path, object body = null, HttpMethod method = null)
        {
            var request = new HttpRequestMessage(method ?? (body == null ? HttpMethod.Get : HttpMethod.Post), path);
            if (body != null)
                request.Content = body as HttpContent ?? new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        /// <summary>Asserts a 200 and gives the parsed reply.</summary>
        public static async Task<JToken> Ok(this HttpClient client, string path, object body = null, HttpMethod method = null)
        {
            var (status, reply) = await client.Call(path, body, method);
            Assert.True(status == HttpStatusCode.OK, path + " gave " + status + ": " + reply);
            return reply;
        }

        /// <summary>Asserts a 400 (or the given status) whose message is the expected one.</summary>
        public static void Refused(this (HttpStatusCode Status, JToken Body) reply, string message, HttpStatusCode status = HttpStatusCode.BadRequest)
        {
            Assert.Equal(status, reply.Status);
            Assert.Equal(message, (string)reply.Body["message"]);
        }

        public static object Attr(string name, object value, string reference = null) => new { name, value, valueReference = reference };

        public static object Window(DateTime start, DateTime end, params object[] attributeList) => new { startTime = start, endTime = end, attributeList };

        /// <summary>Creates a manual loss event (job 27) and returns its id, found by listing its own period.</summary>
        public static async Task<Guid> Create(this HttpClient client, string line, DateTime start, DateTime end, params object[] attributes)
        {
            var reply = await client.Call("api/eventframe/create", new { line, startTime = start, endTime = end, attributes });
            Assert.Equal(HttpStatusCode.OK, reply.Status);
            var listed = await client.Call("api/eventframe/list", Window(start, end));
            return (Guid)listed.Body.Single(e => (DateTime)e["StartTime"] == start && (DateTime)e["EndTime"] == end && Value(e, "Linha") == line)["ID"];
        }

        public static async Task<JToken> Get(this HttpClient client, Guid id) => (await client.Call("api/eventframe/get/" + id)).Body;

        /// <summary>The value of the named attribute of an event, as text.</summary>
        public static string Value(JToken eventFrame, string name)
            => (string)eventFrame["Attributes"].FirstOrDefault(a => a.Type == JTokenType.Object && (string)a["Name"] == name)?["Value"];

        public static string[] Names(JToken attributes) => attributes.Select(a => (string)a["Name"]).ToArray();

        /// <summary>Points or details an event (job 32) with the given status.</summary>
        public static Task<(HttpStatusCode Status, JToken Body)> Point(this HttpClient client, Guid id, DateTime start, DateTime? end, int status, params object[] attributes)
            => client.Call("api/eventframe/point", new { id, startTime = start, endTime = end, statusEvent = status, attributes });
    }
}
