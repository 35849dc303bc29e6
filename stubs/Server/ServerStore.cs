/*
 * Stand-in for the Belbeza server's data and the coring line: users and bales read from the data
 * files, the tokens handed out at login, and the tags sent to the coring line.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Belbeza.Server
{
    public class ServerStore
    {
        private readonly JsonArray users;
        private readonly JsonArray bales;
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<LineTag> line = new List<LineTag>();
        private readonly object sync = new object();

        public ServerStore(string dataFolder)
        {
            users = read(Path.Combine(dataFolder, "users.json"));
            bales = read(Path.Combine(dataFolder, "bales.json"));
        }

        private static JsonArray read(string file)
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
            return JsonNode.Parse(File.ReadAllText(file), documentOptions: options).AsArray();
        }

        /// <summary>
        /// Login answer: a new token on success, else success false and the reason.
        /// </summary>
        public JsonObject login(string userName, string password)
        {
            JsonNode user = users.FirstOrDefault(u => (string)u["userName"] == userName);
            if (user == null || (string)user["password"] != password)
            {
                return new JsonObject { ["success"] = false, ["Message"] = "Invalid login id or password" };
            }
            string token = Guid.NewGuid().ToString("N");
            lock (sync)
            {
                tokens.Add(token);
            }
            return new JsonObject
            {
                ["success"] = true,
                ["authToken"] = token,
                ["userName"] = (string)user["userName"],
                ["recNo"] = (string)user["recNo"]
            };
        }

        public bool isToken(string token)
        {
            lock (sync)
            {
                return !string.IsNullOrEmpty(token) && tokens.Contains(token);
            }
        }

        /// <summary>
        /// Users without their passwords.
        /// </summary>
        public JsonArray userList()
        {
            return new JsonArray(users.Select(u => (JsonNode)new JsonObject
            {
                ["success"] = true,
                ["userName"] = (string)u["userName"],
                ["recNo"] = (string)u["recNo"]
            }).ToArray());
        }

        /// <summary>
        /// Bales whose field equals one of the values, in file order.
        /// </summary>
        public JsonArray findBales(string field, IEnumerable<string> values)
        {
            var wanted = new HashSet<string>(values.Where(v => !string.IsNullOrEmpty(v)));
            return new JsonArray(bales.Where(b => wanted.Contains((string)b[field])).Select(b => b.DeepClone()).ToArray());
        }

        /// <summary>
        /// Puts the tags at the end of the line (once each) and answers the sequence of each.
        /// </summary>
        public JsonArray sendToLine(List<LineTag> tags)
        {
            lock (sync)
            {
                var accepted = new JsonArray();
                foreach (LineTag tag in tags)
                {
                    if (find(tag) == null)
                    {
                        line.Add(new LineTag { code = tag.code, sequence = tag.sequence });
                    }
                    accepted.Add(new JsonObject { ["sequence"] = tag.sequence });
                }
                return accepted;
            }
        }

        /// <summary>
        /// Cores the next tag waiting on the line, then answers those asked about that are cored.
        /// </summary>
        public JsonArray lineStatus(List<LineTag> tags)
        {
            lock (sync)
            {
                LineTag next = line.FirstOrDefault(t => t.cored == null);
                if (next != null)
                {
                    next.cored = DateTime.Now;
                }
                var cored = new JsonArray();
                foreach (LineTag tag in tags)
                {
                    LineTag onLine = find(tag);
                    if (onLine?.cored != null)
                    {
                        cored.Add(new JsonObject
                        {
                            ["sequence"] = tag.sequence,
                            ["timestamp"] = onLine.cored.Value.ToString("yyyy-MM-ddTHH:mm:ss")
                        });
                    }
                }
                return cored;
            }
        }

        public void clearLine()
        {
            lock (sync)
            {
                line.Clear();
            }
        }

        private LineTag find(LineTag tag)
        {
            return line.FirstOrDefault(t => t.code == tag.code && t.sequence == tag.sequence);
        }
    }

    /// <summary>
    /// A tag on the coring line: the app's code and row id, and when it was cored.
    /// </summary>
    public class LineTag
    {
        public string code { get; set; }
        public int sequence { get; set; }
        public DateTime? cored { get; set; }
    }
}
