// Stands in for the Milky Way web server: serves, on 127.0.0.1 at the port given on the command
// line, the requests of MilkyWayWebClient (login, upload, statistics, the player's own clusters,
// cluster pages, full-data download, download feedback, delete, report) and of TestHttp (the JSON
// posts), keeps in memory what is uploaded and serves it back in the forms the client parses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace MilkyWayServer
{
	// One player's upload for one cluster seed.
	public class Record
	{
		public long seedKey;
		public long userId;
		public int platform;
		public string userName;
		public bool isAnonymous;
		public long clusterGeneration;
		public long dysonSphereCount;
		public long totalSail;
	}

	public static class Program
	{
		private static readonly Dictionary<(long, int, long), Record> records = new Dictionary<(long, int, long), Record>();
		private static readonly Dictionary<long, int> loginKeys = new Dictionary<long, int>();
		private static readonly List<string> reports = new List<string>();
		private static readonly Random random = new Random();
		// Names the current full data; it changes whenever the records change.
		private static long dataVersion = 1;

		public static int Main(string[] args)
		{
			if (args.Length < 1 || !int.TryParse(args[0], out int port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: MilkyWayServer PORT");
				return 2;
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Milky Way server listening on http://127.0.0.1:" + port + "/");
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					Send(context, 500, Encoding.UTF8.GetBytes(e.Message));
				}
			}
			return 0;
		}

		private static void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.Trim('/');
			NameValueCollection q = context.Request.QueryString;
			Console.WriteLine(context.Request.HttpMethod + " /" + path);
			if (path.StartsWith("download/"))
			{
				Send(context, 200, FullData());
				return;
			}
			switch (path)
			{
				case "login/header":
				{
					long userId = Long(q["user_id"]);
					if (userId <= 0)
					{
						Send(context, 400, Text("no user"));
						return;
					}
					if (!loginKeys.TryGetValue(userId, out int key))
					{
						key = random.Next(1, int.MaxValue);
						loginKeys[userId] = key;
					}
					Send(context, 200, Text(key + "," + dataVersion));
					return;
				}
				case "login/downloadfeedback":
					Send(context, 200, Text("0"));
					return;
				case "upload/record":
				{
					long userId = Long(q["user_id"]);
					if (!loginKeys.TryGetValue(userId, out int key) || key.ToString() != q["login_key"])
					{
						Send(context, 200, Text("1"));
						return;
					}
					Record record = new Record
					{
						seedKey = Long(q["seed"]),
						userId = userId,
						platform = (int)Long(q["platform"]),
						userName = q["user_name"] ?? "",
						isAnonymous = q["is_anonymous"] == "1",
						clusterGeneration = Long(q["cluster_generation"]),
						dysonSphereCount = Long(q["dyson_sphere_count"]),
						totalSail = Long(q["total_sail"])
					};
					Send(context, 200, Text(Store(record) ? "0" : "20"));
					return;
				}
				case "ux/report":
					reports.Add(context.Request.Url.Query);
					Send(context, 200, Text("0"));
					return;
				case "query/statisticdata":
					Send(context, 200, Binary(w => WriteStatistics(w)));
					return;
				case "query/alluserdata":
				{
					long userId = Long(q["user_id"]);
					int platform = (int)Long(q["platform"]);
					Send(context, 200, Binary(w => WritePlayers(w, records.Values.Where(r => r.userId == userId && r.platform == platform).OrderByDescending(r => r.clusterGeneration))));
					return;
				}
				case "query/clusteruserpage":
				{
					long seedKey = Long(q["seed"]);
					Send(context, 200, ClusterPage(seedKey, (int)Long(q["page_index"]), (int)Long(q["page_size"])));
					return;
				}
				case "query/deletealluserdata":
				{
					long userId = Long(q["user_id"]);
					int platform = (int)Long(q["platform"]);
					if (!loginKeys.TryGetValue(userId, out int key) || key.ToString() != q["login_key"])
					{
						Send(context, 403, Text("wrong login key"));
						return;
					}
					foreach ((long, int, long) k in records.Keys.Where(k => k.Item1 == userId && k.Item2 == platform).ToList())
					{
						records.Remove(k);
					}
					dataVersion++;
					Send(context, 200, Text("0"));
					return;
				}
				case "dsp/user/dysonSphereData-save":
				{
					JsonElement json = Json(context);
					Record record = new Record
					{
						seedKey = json.GetProperty("seedKey").GetInt64(),
						userId = (long)json.GetProperty("userId").GetUInt64(),
						platform = json.GetProperty("platform").GetInt32(),
						userName = json.GetProperty("userName").GetString() ?? "",
						clusterGeneration = (long)json.GetProperty("generatingCapacity").GetUInt64(),
						dysonSphereCount = json.GetProperty("dysonSphereCount").GetInt32(),
						totalSail = json.GetProperty("totalSailLaunchToDysonSphere").GetInt64()
					};
					Send(context, 200, Text(Store(record) ? "0" : "20"));
					return;
				}
				case "dsp/user/clusterUserPage":
				{
					JsonElement json = Json(context);
					Send(context, 200, ClusterPage(json.GetProperty("seedKey").GetInt64(), json.TryGetProperty("pageNum", out JsonElement page) ? page.GetInt32() : 0, 10));
					return;
				}
				case "dsp/galaxyIndex":
					Json(context);
					Send(context, 200, FullData());
					return;
				case "dsp/user/highlightUserData":
					Json(context);
					Send(context, 200, Binary(w => WritePlayers(w, TopTen())));
					return;
			}
			Send(context, 404, Text("not found"));
		}

		// True when the record is new, false when it replaced the player's earlier one for that seed.
		private static bool Store(Record record)
		{
			(long, int, long) key = (record.userId, record.platform, record.seedKey);
			bool added = !records.ContainsKey(key);
			records[key] = record;
			dataVersion++;
			return added;
		}

		private static IEnumerable<Record> TopTen()
		{
			return records.Values.OrderByDescending(r => r.clusterGeneration).Take(10);
		}

		// The gzip of: a 32-bit header, the top ten players, the totals, then every cluster (seed,
		// capacity of its best player, player count), largest first.
		private static byte[] FullData()
		{
			byte[] raw = Binary(w =>
			{
				w.Write((int)dataVersion);
				WritePlayers(w, TopTen());
				WriteStatistics(w);
				var clusters = records.Values.GroupBy(r => r.seedKey)
					.Select(g => (seed: g.Key, caps: g.Max(r => r.clusterGeneration), num: g.Count()))
					.OrderByDescending(c => c.caps).ToList();
				w.Write(clusters.Count);
				foreach (var c in clusters)
				{
					w.Write(c.seed);
					w.Write(c.caps);
					w.Write(c.num);
				}
			});
			using (MemoryStream ms = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress))
				{
					gzip.Write(raw, 0, raw.Length);
				}
				return ms.ToArray();
			}
		}

		// The seed, then one page of its players, largest first.
		private static byte[] ClusterPage(long seedKey, int pageIndex, int pageSize)
		{
			if (pageSize <= 0)
			{
				pageSize = 10;
			}
			IEnumerable<Record> page = records.Values.Where(r => r.seedKey == seedKey).OrderByDescending(r => r.clusterGeneration).Skip(Math.Max(pageIndex, 0) * pageSize).Take(pageSize);
			return Binary(w =>
			{
				w.Write(seedKey);
				WritePlayers(w, page);
			});
		}

		private static void WriteStatistics(BinaryWriter w)
		{
			w.Write(records.Values.Sum(r => r.dysonSphereCount));
			w.Write(records.Values.Sum(r => r.clusterGeneration));
			w.Write(records.Values.Sum(r => r.totalSail));
		}

		// A count, then each player: seed, name (empty when anonymous), capacity, anonymous flag.
		private static void WritePlayers(BinaryWriter w, IEnumerable<Record> players)
		{
			List<Record> list = players.ToList();
			w.Write(list.Count);
			foreach (Record r in list)
			{
				w.Write(r.seedKey);
				w.Write(r.isAnonymous ? "" : r.userName);
				w.Write(r.clusterGeneration);
				w.Write((byte)(r.isAnonymous ? 1 : 0));
			}
		}

		private static byte[] Binary(Action<BinaryWriter> write)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter w = new BinaryWriter(ms))
				{
					write(w);
				}
				return ms.ToArray();
			}
		}

		private static JsonElement Json(HttpListenerContext context)
		{
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				string body = reader.ReadToEnd();
				return JsonDocument.Parse(string.IsNullOrEmpty(body) ? "{}" : body).RootElement.Clone();
			}
		}

		private static long Long(string s)
		{
			long.TryParse(s, out long v);
			return v;
		}

		private static byte[] Text(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		private static void Send(HttpListenerContext context, int status, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.OutputStream.Close();
		}
	}
}
