// Stand-in for the game's cloud server (Ivy's leaderboard, name and user data service
// that IvyCloudNew and IvyCloud talk to): an HttpListener on 127.0.0.1 at a free port,
// keeping scores (best = lowest per uid and tag), player info, user data and uids in
// memory. Start() points RiseSdk's IvyBaseUrl setting (env IVY_BASE_URL) at it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public class CloudServer {
	class Score {
		public string uid;
		public long score;
		public long seq;
	}

	static readonly JsonSerializerOptions relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	readonly HttpListener listener = new HttpListener ();
	readonly Dictionary<string, List<Score>> boards = new Dictionary<string, List<Score>> ();
	readonly Dictionary<string, JsonObject> infos = new Dictionary<string, JsonObject> ();
	readonly Dictionary<string, string> userData = new Dictionary<string, string> ();
	readonly Dictionary<string, string> uids = new Dictionary<string, string> ();
	long seq;

	public string BaseUrl { get; private set; }
	// The notice that IvyCloud's a=notice hands out, as an operator sets it.
	public string Notice = "";

	public static CloudServer Start () {
		TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
		probe.Start ();
		int port = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop ();
		CloudServer server = new CloudServer ();
		server.BaseUrl = "http://127.0.0.1:" + port;
		server.listener.Prefixes.Add (server.BaseUrl + "/");
		server.listener.Start ();
		Thread thread = new Thread (server.serve);
		thread.IsBackground = true;
		thread.Start ();
		Environment.SetEnvironmentVariable ("IVY_BASE_URL", server.BaseUrl);
		return server;
	}

	public void Stop () {
		listener.Close ();
	}

	// One request at a time, so the stores need no lock.
	void serve () {
		while (true) {
			HttpListenerContext ctx;
			try {
				ctx = listener.GetContext ();
			} catch (Exception) {
				return;
			}
			int code = 200;
			string body;
			try {
				NameValueCollection f = HttpUtility.ParseQueryString (ctx.Request.Url.Query);
				using (StreamReader reader = new StreamReader (ctx.Request.InputStream, Encoding.UTF8))
					f.Add (HttpUtility.ParseQueryString (reader.ReadToEnd ()));
				body = answer (ctx.Request.Url.AbsolutePath, f);
				if (body == null) {
					code = 404;
					body = status (0);
				}
			} catch (Exception) {
				code = 400;
				body = status (0);
			}
			byte[] bytes = Encoding.UTF8.GetBytes (body);
			ctx.Response.StatusCode = code;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			try {
				ctx.Response.OutputStream.Write (bytes, 0, bytes.Length);
				ctx.Response.Close ();
			} catch (Exception) {
				// the caller went away
			}
		}
	}

	string answer (string path, NameValueCollection f) {
		switch (path) {
		case "/index/gettime":
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds ().ToString (CultureInfo.InvariantCulture);
		case "/index/getname":
			return nick (need (f, "uuid"));
		case "/index/mobile_sv":
			return board (need (f, "tag"), need (f, "uid"), int.Parse (need (f, "start")), int.Parse (need (f, "end")), false);
		case "/index/commit":
			return commit (need (f, "tag"), need (f, "uid"), long.Parse (need (f, "score")), f["info"]);
		case "/index/commit_info":
			if (f["info"] != null)
				mergeInfo (need (f, "uid"), f["info"]);
			return status (1);
		case "/index/upname":
			info (need (f, "uuid"))["nick"] = need (f, "nick");
			return status (1);
		case "/":
			return action (need (f, "a"), f);
		}
		return null;
	}

	// IvyCloud: every call posts field `a` to the base URL.
	string action (string a, NameValueCollection f) {
		switch (a) {
		case "uid":
			string unicode = need (f, "unicode");
			if (!uids.ContainsKey (unicode))
				uids[unicode] = "cloud" + (uids.Count + 1);
			return uids[unicode];
		case "rank":
			return board (need (f, "tag"), need (f, "uid"), int.Parse (need (f, "start")), int.Parse (need (f, "end")), f["asc"] == "0");
		case "submit":
			return commit (need (f, "tag"), need (f, "uid"), long.Parse (need (f, "score")), f["info"]);
		case "name":
			if (f["name"] == null)
				return nick (need (f, "uid"));
			info (need (f, "uid"))["nick"] = f["name"];
			return status (1);
		case "userdata":
			string uid = need (f, "uid");
			if (f["data"] != null) {
				userData[uid] = f["data"];
				return status (1);
			}
			return userData.ContainsKey (uid) ? userData[uid] : "{}";
		case "notice":
			return "{\"notice\":" + ascii (JsonSerializer.Serialize (Notice, relaxed)) + "}";
		case "verify":
		case "mail_get":
			return status (0);
		case "msectime":
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ().ToString (CultureInfo.InvariantCulture);
		}
		return null;
	}

	// The asker's own row first (when they have a score), then ranks start..end (0-based), best time
	// first, or highest score first when descending.
	string board (string tag, string uid, int start, int end, bool descending) {
		List<Score> list = boards.ContainsKey (tag) ? new List<Score> (boards[tag]) : new List<Score> ();
		if (descending)
			list.Sort ((a, b) => a.score != b.score ? b.score.CompareTo (a.score) : a.seq.CompareTo (b.seq));
		StringBuilder sb = new StringBuilder ("[");
		int own = list.FindIndex (s => s.uid == uid);
		if (own >= 0)
			row (sb, own, list[own]);
		for (int i = Math.Max (start, 0); i <= end && i < list.Count; i++)
			row (sb, i, list[i]);
		return sb.Append (']').ToString ();
	}

	void row (StringBuilder sb, int idx, Score s) {
		if (sb.Length > 1)
			sb.Append (',');
		string infoText = infos.ContainsKey (s.uid) ? ascii (infos[s.uid].ToJsonString (relaxed)) : "{}";
		sb.Append ("{\"r\":").Append (idx + 1).Append (",\"u\":").Append (quote (s.uid))
			.Append (",\"i\":").Append (quote (infoText)).Append (",\"s\":").Append (s.score).Append ('}');
	}

	string commit (string tag, string uid, long score, string infoJson) {
		if (!boards.ContainsKey (tag))
			boards[tag] = new List<Score> ();
		List<Score> list = boards[tag];
		Score mine = list.Find (s => s.uid == uid);
		if (mine != null && mine.score <= score)
			return status (0);
		if (mine == null) {
			mine = new Score ();
			mine.uid = uid;
			list.Add (mine);
		}
		mine.score = score;
		mine.seq = ++seq;
		list.Sort ((a, b) => a.score != b.score ? a.score.CompareTo (b.score) : a.seq.CompareTo (b.seq));
		if (!string.IsNullOrEmpty (infoJson))
			mergeInfo (uid, infoJson);
		return status (1);
	}

	// A player's info is one JSON object: each commit or register adds its fields (nick, cid, car, <tag>_car).
	JsonObject info (string uid) {
		if (!infos.ContainsKey (uid))
			infos[uid] = new JsonObject ();
		return infos[uid];
	}

	void mergeInfo (string uid, string json) {
		JsonObject target = info (uid);
		foreach (KeyValuePair<string, JsonNode> p in JsonNode.Parse (json).AsObject ())
			target[p.Key] = p.Value == null ? null : p.Value.DeepClone ();
	}

	string nick (string uid) {
		if (!infos.ContainsKey (uid) || infos[uid]["nick"] == null)
			return status (0);
		return "{\"nick\":" + ascii (quote (infos[uid]["nick"].GetValue<string> ())) + "}";
	}

	static string need (NameValueCollection f, string key) {
		string v = f[key];
		if (v == null)
			throw new ArgumentException ("missing field " + key);
		return v;
	}

	static string status (int s) {
		return "{\"status\":" + s + "}";
	}

	// Non-ASCII characters written as \uXXXX, as the real server sends them.
	static string ascii (string s) {
		StringBuilder sb = new StringBuilder ();
		foreach (char c in s) {
			if (c > 127)
				sb.Append ("\\u").Append (((int) c).ToString ("x4"));
			else
				sb.Append (c);
		}
		return sb.ToString ();
	}

	static string quote (string s) {
		return "\"" + s.Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"";
	}
}
