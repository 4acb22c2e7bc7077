// Stand-in for the game's PHP login server: a small HTTP server on a loopback port that answers
// playerLogin.php, getRank.php, getLeaders.php, callback.php and playerUpdate.php the way the
// game reads them, from accounts it keeps itself (in memory, or in a file it is given).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class LoginServer
{
	class Account { public string password, email, nickname; public int xp; }

	readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	readonly string hash, accountsFile, newsFile;
	readonly HttpListener listener = new HttpListener();

	public LoginServer(string hash, string accountsFile, string newsFile)
	{
		this.hash = hash;
		this.accountsFile = accountsFile;
		this.newsFile = newsFile;
		if (accountsFile != null && File.Exists(accountsFile))
			foreach (string[] f in File.ReadAllLines(accountsFile).Select(l => l.Split('\t')).Where(f => f.Length == 5))
				accounts[f[0]] = new Account { password = f[1], email = f[2], nickname = f[3], xp = int.Parse(f[4]) };
	}

	/// <summary>Serves on 127.0.0.1 at the port (a free one for 0) and returns the base address.</summary>
	public string Start(int port)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		string prefix = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(prefix);
		listener.Start();
		Task.Run(Serve);
		return prefix;
	}

	public void Stop() { listener.Close(); }

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext c;
			try { c = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			string body = new StreamReader(c.Request.InputStream).ReadToEnd();
			Dictionary<string, string> form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
				.ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
			string answer;
			lock (accounts) answer = Answer(c.Request.Url.Segments.Last(), form);
			byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
			c.Response.StatusCode = answer == null ? 404 : 200;
			c.Response.OutputStream.Write(bytes, 0, bytes.Length);
			c.Response.Close();
		}
	}

	/// <summary>The answer to one request: the script's name and the form's fields.</summary>
	public string Answer(string script, Dictionary<string, string> form)
	{
		string Field(string name) { string v; return form.TryGetValue(name, out v) ? v : ""; }
		Account account;
		switch (script)
		{
			case "playerLogin.php":
				if (Field("hash") != hash) return "dberror";
				string login = Field("formLogin"), password = Field("formPassword");
				if (Field("guiMode") == "newAccount")
				{
					if (login == "" || password == "") return "missingLoginOrPass";
					if (accounts.ContainsKey(login)) return "accountAlreadyExists";
					accounts[login] = new Account { password = password, email = Field("formEmail"), nickname = login };
					Save();
					return "createdAccount";
				}
				if (login == "" || password == "") return "missingLoginOrPass";
				if (!accounts.TryGetValue(login, out account)) return "noAccount";
				if (account.password != password) return "wrongPassword";
				return account.nickname + "~" + account.xp;
			case "getRank.php":
				int xp = accounts.TryGetValue(Field("loginName"), out account) ? account.xp : 0;
				return accounts.Values.Select(a => a.xp).Where(x => x > xp).Distinct().Count().ToString();
			case "getLeaders.php":
				return string.Join("~", accounts.Values.OrderByDescending(a => a.xp).Select(a => a.nickname + "," + a.xp));
			case "callback.php":
				if (Field("hash") != hash) return "dberror";
				return Field("callback") == "getNews" && File.Exists(newsFile) ? File.ReadAllText(newsFile) : "dberror";
			case "playerUpdate.php":
				if (Field("hash") != hash || !accounts.TryGetValue(Field("loginName"), out account)) return "dberror";
				account.xp = int.Parse(Field("honorPoints"));
				Save();
				return "updated";
		}
		return null;
	}

	void Save()
	{
		if (accountsFile != null)
			File.WriteAllLines(accountsFile, accounts.Select(a => string.Join("\t", a.Key, a.Value.password, a.Value.email, a.Value.nickname, a.Value.xp)));
	}

	/// <summary>Usage: LoginServer [PORT] [--hash HASH] [--accounts FILE]</summary>
	public static void Main(string[] args)
	{
		List<string> a = args.ToList();
		string Option(string name, string fallback) { int i = a.IndexOf(name); return i >= 0 && i + 1 < a.Count ? a[i + 1] : fallback; }
		int port = a.Count > 0 && char.IsDigit(a[0][0]) ? int.Parse(a[0]) : 8099;
		LoginServer server = new LoginServer(Option("--hash", "YOUR_SERVER_HASH"), Option("--accounts", null), Path.Combine(AppContext.BaseDirectory, "news.txt"));
		Console.WriteLine("login server stand-in at " + server.Start(port));
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}
}
