// Stand-in for the design, catalogue and asset server: a loopback HTTP server that the app's HTTP clients reach as their proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StandIn
{
	public class StandInServer
	{
		private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public readonly string DataFolder;
		// Design number → the "data" field posted to the save address.
		public readonly Dictionary<string, string> Saved = new Dictionary<string, string>();

		private readonly int m_port;
		private readonly Dictionary<string, Func<Dictionary<string, string>, JsonNode>> m_routes;
		private TcpListener m_listener;
		private JsonObject m_catalogue;
		private List<JsonObject> m_items;
		private Dictionary<int, (JsonNode node, int parent)> m_categories;

		public StandInServer(string dataFolder = null, int port = 0)
		{
			DataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "Server", "data");
			m_port = port;
			m_routes = new Dictionary<string, Func<Dictionary<string, string>, JsonNode>>
			{
				["/api/v2/read/data/"] = Design,
				["/deco/item/multiple/"] = q => Records(q["noes"].Split(',').Select(Find).Where(r => r != null)),
				["/deco/category/tree/"] = q => q["id"] == m_catalogue["tree"]["id"].ToString() ? new JsonObject { ["record"] = m_catalogue["tree"].DeepClone() } : new JsonObject(),
				["/deco/item/list/"] = q => Page(q, m_items.Where(r => r["category_id"] != null && IsUnder((int)r["category_id"], int.Parse(q["category_id"])))),
				["/deco/item/favorites/"] = q => Page(q, m_catalogue["favorites"].AsArray().Select(n => Find((string)n))),
				["/deco/item/own/"] = q => Page(q, m_catalogue["own"].AsArray().Select(n => Find((string)n))),
				["/deco/item/search/"] = q => Page(q, m_items.Where(r => r["category_id"] != null && ((string)r["name"]).Contains(q["query"].Trim('"')))),
				["/deco/item/category/get/"] = CategoryOf,
				["/deco/item/detail/"] = q => Find(q["no"]) is JsonObject r ? new JsonObject { ["record"] = r.DeepClone() } : null,
				["/deco/design/save/"] = Save,
			};
		}

		// Starts listening and returns the proxy address, "http://127.0.0.1:port".
		public string Start()
		{
			m_catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "catalogue.json"))).AsObject();
			m_items = m_catalogue["items"].AsArray().SelectMany(Copies).Select(Record).ToList();
			m_categories = new Dictionary<int, (JsonNode, int)>();
			AddCategory(m_catalogue["tree"], -1);
			m_listener = new TcpListener(IPAddress.Loopback, m_port);
			m_listener.Start();
			Task.Run(Accept);
			return "http://" + m_listener.LocalEndpoint;
		}

		public void Stop()
		{
			m_listener.Stop();
		}

		// HttpClient reads these once, when its first instance is made.
		public static void SetProxy(string url)
		{
			Environment.SetEnvironmentVariable("http_proxy", url);
			Environment.SetEnvironmentVariable("HTTP_PROXY", url);
		}

		private async Task Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await m_listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				StringBuilder head = new StringBuilder();
				while (!head.ToString().EndsWith("\r\n\r\n"))
				{
					int b = stream.ReadByte();
					if (b < 0)
						return;
					head.Append((char)b);
				}
				string[] lines = head.ToString().Split("\r\n");
				Dictionary<string, string> headers = new Dictionary<string, string>();
				foreach (string line in lines.Skip(1).Where(l => l.Contains(':')))
					headers[line.Substring(0, line.IndexOf(':')).Trim().ToLowerInvariant()] = line.Substring(line.IndexOf(':') + 1).Trim();
				byte[] body = new byte[headers.TryGetValue("content-length", out string length) ? int.Parse(length) : 0];
				stream.ReadExactly(body);

				string target = lines[0].Split(' ')[1];
				Uri uri = new Uri(target.StartsWith("/") ? "http://host" + target : target);
				Dictionary<string, string> fields = new Dictionary<string, string>();
				AddFields(fields, uri.Query.TrimStart('?'), Uri.UnescapeDataString);
				if (headers.GetValueOrDefault("content-type", "").Contains("x-www-form-urlencoded"))
					AddFields(fields, Encoding.UTF8.GetString(body), WebUtility.UrlDecode);

				int status = 200;
				byte[] answer = new byte[0];
				string file = Path.Combine(DataFolder, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
				if (m_routes.TryGetValue(uri.AbsolutePath, out var route))
				{
					// The API answers "not logged in" without a token, and "unknown error" when a route has nothing to give.
					string token = headers.GetValueOrDefault("user-token", "");
					JsonNode data = token.Length > 0 ? route(fields) : null;
					JsonObject json = data is JsonObject error && error.ContainsKey("code") ? error : data != null ? new JsonObject { ["code"] = 0, ["data"] = data } : new JsonObject { ["code"] = token.Length > 0 ? 10009 : 10005 };
					answer = Encoding.UTF8.GetBytes(json.ToJsonString(s_json));
				}
				else if (uri.AbsolutePath.StartsWith("/deco/item/") && File.Exists(file))
					answer = File.ReadAllBytes(file);
				else
					status = 404;
				string reply = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n";
				stream.Write(Encoding.ASCII.GetBytes(reply));
				stream.Write(answer);
			}
		}

		private static void AddFields(Dictionary<string, string> fields, string text, Func<string, string> decode)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				fields[decode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : decode(pair.Substring(eq + 1));
			}
		}

		// The last saved design, else the design's file.
		private JsonNode Design(Dictionary<string, string> q)
		{
			lock (Saved)
				if (Saved.TryGetValue(q["no"], out string saved))
					return JsonNode.Parse(Decrypt(saved));
			string file = Path.Combine(DataFolder, "designs", q["no"] + ".json");
			return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonObject();
		}

		// An unknown design answers the error with the server's own message.
		private JsonNode Save(Dictionary<string, string> q)
		{
			if (!File.Exists(Path.Combine(DataFolder, "designs", q["no"] + ".json")))
				return new JsonObject { ["code"] = 11000, ["msg"] = "方案" + q["no"] + "不存在" };
			lock (Saved)
				Saved[q["no"]] = q["data"];
			return new JsonObject { ["no"] = q["no"] };
		}

		// Reads posted design data as the save protocol writes it: base64 of DES-CBC (the app's key and IV) over zlib.
		private static string Decrypt(string data)
		{
			using (DES des = DES.Create())
			{
				des.Key = Encoding.ASCII.GetBytes("DES_KEY_PLACEHOLDER".Substring(0, 8));
				byte[] zlib = des.DecryptCbc(Convert.FromBase64String(data), Encoding.ASCII.GetBytes("DES_IV_PLACEHOLDER".Substring(0, 8)));
				using (StreamReader reader = new StreamReader(new ZLibStream(new MemoryStream(zlib), CompressionMode.Decompress)))
					return reader.ReadToEnd();
			}
		}

		private JsonNode CategoryOf(Dictionary<string, string> q)
		{
			JsonObject item = Find(q["no"]);
			if (item == null || item["category_id"] == null)
				return new JsonObject { ["records"] = new JsonArray() };
			var (node, parent) = m_categories[(int)item["category_id"]];
			JsonObject record = new JsonObject { ["id"] = node["id"].DeepClone(), ["parent_id"] = parent, ["depth"] = node["depth"].DeepClone(), ["name"] = node["name"].DeepClone(), ["alias_name"] = node["alias_name"].DeepClone() };
			return new JsonObject { ["records"] = new JsonArray(record) };
		}

		private static JsonObject Page(Dictionary<string, string> q, IEnumerable<JsonObject> items)
		{
			return Records(items.Skip(int.Parse(q.GetValueOrDefault("start_index", "0"))).Take(int.Parse(q.GetValueOrDefault("count", "24"))));
		}

		private static JsonObject Records(IEnumerable<JsonObject> items)
		{
			return new JsonObject { ["records"] = new JsonArray(items.Select(r => r.DeepClone()).ToArray()) };
		}

		private JsonObject Find(string no)
		{
			return m_items.FirstOrDefault(r => (string)r["no"] == no);
		}

		// An item with "copies": n is listed n times, the copies numbered after it (enough items for several pages).
		private static IEnumerable<JsonNode> Copies(JsonNode item)
		{
			JsonObject first = item.DeepClone().AsObject();
			first.Remove("copies");
			yield return first;
			for (int i = 2; i <= ((int?)item["copies"] ?? 1); i++)
			{
				JsonNode copy = first.DeepClone();
				copy["no"] = ((string)first["no"]).Substring(0, 30) + i.ToString("x2");
				copy["name"] = (string)first["name"] + i;
				yield return copy;
			}
		}

		// An item record: the catalogue's default fields, the item's own, and its picture addresses.
		private JsonObject Record(JsonNode item)
		{
			JsonObject record = m_catalogue["record"].DeepClone().AsObject();
			foreach (var field in item.AsObject())
				record[field.Key] = field.Value.DeepClone();
			string picture = "http://images.example/deco/item/" + (string)record["asset_no"] + "/top.png";
			record["preview_url"] = picture;
			record["top_url"] = picture;
			return record;
		}

		private void AddCategory(JsonNode node, int parent)
		{
			m_categories[(int)node["id"]] = (node, parent);
			foreach (JsonNode child in node["children"]?.AsArray() ?? new JsonArray())
				AddCategory(child, (int)node["id"]);
		}

		private bool IsUnder(int category, int id)
		{
			while (category != id && m_categories.TryGetValue(category, out var c))
				category = c.parent;
			return category == id;
		}
	}
}
