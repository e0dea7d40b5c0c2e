/*
 * Integration tests that launch the site through the repository's start script and drive it over
 * HTTP with cookie-keeping clients. Site is an xUnit class fixture: its constructor walks up from
 * the test binary's folder to find the script, starts it, and polls the login page until it
 * answers. SiteTests shares that one running site across its tests, logs in through ASP.NET
 * postback helpers, and checks results both in responses and in files under the site's folder.
 * Both tests that change the config file restore it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SAV.Tests
{
	// Runs the README's start command (./start) and stops it, and all it started, at the end.
	public class Site : IDisposable
	{
		/// <summary>
		/// The trailing slash matters: relative page names such as "WebDrive.aspx" resolve under
		/// this base address instead of replacing its last segment.
		/// </summary>
		public const string Url="http://127.0.0.1:8080/";
		public string SitePath;
		public string ConfigFile;
		Process start;

		public Site()
		{
			string root=AppContext.BaseDirectory;
			// AppContext.BaseDirectory ends with a separator, so the slash is trimmed first;
			// otherwise GetDirectoryName would only drop the slash and the loop would never move
			// up.
			while (!File.Exists(Path.Combine(root,"start")))
			{
				root=Path.GetDirectoryName(root.TrimEnd('/'));
			}
			SitePath=Path.Combine(root,"src","webdrive");
			ConfigFile=Path.Combine(SitePath,"WebDriveConfig.xml");
			// The script runs from the folder that holds it, not from the test binary's folder.
			start=Process.Start(new ProcessStartInfo(Path.Combine(root,"start")) { WorkingDirectory=root });
			HttpClient client=new HttpClient();
			// Polls once a second for up to three minutes, and stops early if the script exits;
			// connection errors while the server is still starting are swallowed by the empty
			// catch.
			for (DateTime end=DateTime.Now.AddMinutes(3);DateTime.Now<end && !start.HasExited;Thread.Sleep(1000))
			{
				try
				{
					if (client.GetAsync(Url+"WebDrive.aspx").Result.StatusCode==HttpStatusCode.OK)
						return;
				}
				catch (Exception)
				{
				}
			}
			// If the constructor throws, no fixture exists for xUnit to dispose, so anything
			// already started is stopped here first.
			Dispose();
			throw new Exception("./start did not serve "+Url);
		}

		public void Dispose()
		{
			// Kill(true) ends the whole process tree, so servers launched by the script stop too,
			// not just the script.
			start.Kill(true);
			start.WaitForExit();
		}
	}

	/// <summary>
	/// IClassFixture gives all tests in this class one shared Site, so the server starts once.
	/// </summary>
	public class SiteTests : IClassFixture<Site>
	{
		Site site;

		public SiteTests(Site site)
		{
			this.site=site;
		}

		static HttpClient NewClient()
		{
			// The cookie container keeps the session cookie between requests; turning off
			// auto-redirect lets tests read the 302 Found status and its Location header.
			HttpClientHandler handler=new HttpClientHandler { CookieContainer=new CookieContainer(), AllowAutoRedirect=false };
			return new HttpClient(handler) { BaseAddress=new Uri(Site.Url) };
		}

		static string Get(HttpClient client,string page)
		{
			return client.GetStringAsync(page).Result;
		}

		// Posts the page's form back with its __VIEWSTATE and __EVENTVALIDATION and the given fields.
		static HttpResponseMessage PostBack(HttpClient client,string page,MultipartFormDataContent fields)
		{
			string html=Get(client,page);
			foreach (string hidden in new string[] { "__VIEWSTATE","__EVENTVALIDATION" })
			{
				// The regex takes the hidden input's value by its id; if none matches,
				// Groups[1].Value is empty and the field is still sent.
				fields.Add(new StringContent(Regex.Match(html,"id=\""+hidden+"\" value=\"([^\"]*)\"").Groups[1].Value),hidden);
			}
			return client.PostAsync(page,fields).Result;
		}

		static HttpResponseMessage Login(HttpClient client,string login,string password)
		{
			MultipartFormDataContent fields=new MultipartFormDataContent();
			fields.Add(new StringContent(login),"flogin");
			fields.Add(new StringContent(password),"fpassword");
			// Button1 carries the clicked button's value, so the postback runs the login handler.
			fields.Add(new StringContent("Login"),"Button1");
			return PostBack(client,"WebDrive.aspx",fields);
		}

		static HttpClient LoggedIn(string login)
		{
			HttpClient client=NewClient();
			// These test users have a password equal to their login, and a 302 Found is what a
			// successful login returns.
			Assert.Equal(HttpStatusCode.Found,Login(client,login,login).StatusCode);
			return client;
		}

		static string Upload(HttpClient client,string fileName,byte[] data)
		{
			MultipartFormDataContent fields=new MultipartFormDataContent();
			ByteArrayContent file=new ByteArrayContent(data);
			// The header is set by hand so any name, even an empty one, goes into filename exactly
			// as given.
			file.Headers.ContentDisposition=ContentDispositionHeaderValue.Parse("form-data; name=\"File1\"; filename=\""+fileName+"\"");
			fields.Add(file);
			fields.Add(new StringContent("Upload"),"Button1");
			// Returns the HTML after upload, which holds the file listing and any error message.
			return PostBack(client,"MyWebDrive.aspx",fields).Content.ReadAsStringAsync().Result;
		}

		static void Delete(HttpClient client,string fileName)
		{
			// UrlEncode turns spaces into +; the response is not checked.
			client.GetAsync("delete.aspx?fdel="+WebUtility.UrlEncode(fileName)).Wait();
		}

		string UserFile(string login,string fileName)
		{
			// Mirrors the default DataPath that the last test expects: a webdrive folder in the
			// site folder, then one folder per login.
			return Path.Combine(site.SitePath,"webdrive",login,fileName);
		}

		[Fact]
		public void LoginRejectsWrongPasswordAndAcceptsRightOne()
		{
			HttpClient client=NewClient();
			HttpResponseMessage wrong=Login(client,"demo","nope");
			Assert.Equal(HttpStatusCode.OK,wrong.StatusCode);
			Assert.Contains("Invalid Login/Password",wrong.Content.ReadAsStringAsync().Result);
			// the store holds no password as it is typed
			string stored=XDocument.Load(Path.Combine(site.SitePath,"Users.xml")).Root.Element("Users").Element("password").Value;
			Assert.Contains("Invalid Login/Password",Login(client,"demo",stored).Content.ReadAsStringAsync().Result);
			HttpResponseMessage right=Login(client,"demo","demo");
			Assert.Equal(HttpStatusCode.Found,right.StatusCode);
			Assert.EndsWith("/MyWebDrive.aspx",right.Headers.Location.ToString());
		}

		[Fact]
		public void MyDriveShowsOwnRightsAndOnlyOwnFiles()
		{
			HttpClient demo=LoggedIn("demo");
			Upload(demo,"demo only.txt",new byte[] { 1 });
			string guestPage=Get(LoggedIn("guest"),"MyWebDrive.aspx");
			Assert.Contains("Upload : No",guestPage);
			Assert.DoesNotContain("Quota",guestPage);
			Assert.DoesNotContain("demo only.txt",guestPage);
			Assert.Contains("Quota : 100 MB",Get(demo,"MyWebDrive.aspx"));
			Delete(demo,"demo only.txt");
		}

		[Fact]
		public void UploadSavesAndListsEachFileAndReportsAnEmptyOne()
		{
			HttpClient client=LoggedIn("demo");
			Upload(client,"up one.txt",new byte[] { 1,2,3 });
			string page=Upload(client,"up2.bin",new byte[] { 4 });
			Assert.Contains("<a href=\"dlfile.aspx?dlfile=up+one.txt\">up one.txt</a>",page);
			Assert.Contains("<a href=\"delete.aspx?fdel=up2.bin\">",page);
			Assert.Equal(new byte[] { 1,2,3 },File.ReadAllBytes(UserFile("demo","up one.txt")));
			// An empty name and no bytes yield the error text, with the empty name leaving a
			// double space.
			Assert.Contains("<font color='Red'>Uploading of file  failed </font>",Upload(client,"",new byte[0]));
			Delete(client,"up one.txt");
			Delete(client,"up2.bin");
		}

		[Fact]
		public void DownloadSendsTheSameBytesAlsoWhenThrottled()
		{
			HttpClient client=LoggedIn("demo");
			byte[] data=new byte[5000];
			// Seed 1 makes the 5000 bytes the same on every run.
			new Random(1).NextBytes(data);
			Upload(client,"dl file.bin",data);
			HttpResponseMessage response=client.GetAsync("dlfile.aspx?dlfile=dl+file.bin").Result;
			// NonValidated returns the header as sent, without parsing the unquoted filename that
			// contains a space.
			Assert.Equal("attachment;filename=dl file.bin",response.Content.Headers.NonValidated["Content-Disposition"].ToString());
			Assert.Equal(data,response.Content.ReadAsByteArrayAsync().Result);
			Assert.False(client.GetAsync("dlfile.aspx?dlfile=missing.bin").Result.IsSuccessStatusCode);

			string config=site.ConfigFile;
			string saved=File.ReadAllText(config);
			try
			{
				// SpeedLimit 10: blocks of 1000 bytes every 100 ms, the last one short
				File.WriteAllText(config,Regex.Replace(saved,"<SpeedLimit>\\d+</SpeedLimit>","<SpeedLimit>10</SpeedLimit>"));
				// 2500 bytes make three blocks, 1000, 1000 and 500, and the timing check below
				// requires at least 250 ms.
				Array.Resize(ref data,2500);
				Upload(client,"dl file.bin",data);
				Stopwatch watch=Stopwatch.StartNew();
				Assert.Equal(data,client.GetByteArrayAsync("dlfile.aspx?dlfile=dl+file.bin").Result);
				Assert.True(watch.ElapsedMilliseconds>=250);
			}
			finally
			{
				// Runs even when an assertion fails, so later tests see the original settings and
				// no leftover file.
				File.WriteAllText(config,saved);
				Delete(client,"dl file.bin");
			}
		}

		[Fact]
		public void DeleteRemovesOnlyTheNamedFileOfTheUser()
		{
			HttpClient demo=LoggedIn("demo");
			Upload(demo,"del.txt",new byte[] { 1 });
			// The guest names a relative path out of its own folder; demo's file must survive it.
			Delete(LoggedIn("guest"),"../demo/del.txt");
			Assert.True(File.Exists(UserFile("demo","del.txt")));
			HttpResponseMessage response=demo.GetAsync("delete.aspx?fdel=del.txt").Result;
			Assert.EndsWith("/MyWebDrive.aspx",response.Headers.Location.ToString());
			Assert.False(File.Exists(UserFile("demo","del.txt")));
			Assert.DoesNotContain("del.txt",Get(demo,"MyWebDrive.aspx"));
		}

		[Fact]
		public void LogoutEndsTheSession()
		{
			HttpClient client=LoggedIn("demo");
			Assert.Equal(HttpStatusCode.OK,client.GetAsync("MyWebDrive.aspx").Result.StatusCode);
			Assert.EndsWith("/WebDrive.aspx",client.GetAsync("Logout.aspx").Result.Headers.Location.ToString());
			// After logout every protected page, including download and delete, must redirect to
			// the login page.
			foreach (string page in new string[] { "MyWebDrive.aspx","dlfile.aspx?dlfile=x","delete.aspx?fdel=x" })
			{
				Assert.EndsWith("/WebDrive.aspx",client.GetAsync(page).Result.Headers.Location.ToString());
			}
		}

		[Fact]
		public void FirstRequestWritesTheDefaultSettings()
		{
			string config=site.ConfigFile;
			string saved=File.ReadAllText(config);
			try
			{
				// With the file gone, the first request must write it again with default settings.
				File.Delete(config);
				Get(NewClient(),"WebDrive.aspx");
				XElement row=XDocument.Load(config).Root.Element("Config");
				Assert.Equal(Path.Combine(site.SitePath,"webdrive"),row.Element("DataPath").Value);
				Assert.Equal("0",row.Element("SpeedLimit").Value);
			}
			finally
			{
				File.WriteAllText(config,saved);
			}
		}
	}
}
