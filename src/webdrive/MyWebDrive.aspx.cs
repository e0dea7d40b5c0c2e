/*
 * Serves the signed-in user's own storage folder. On load, it reads the site config beside the
 * page and takes the user table that the login page put in the session. From these it derives the
 * user's folder under the data path, creating the folder if needed. The markup then lists files
 * with GenLine, shows rights with GetStringRights and saves posted files with UploadFile, all
 * relying on LocalServerPath and CurentUserConfig set by Page_Load.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace SAV
{
	public class MyWebDrive : System.Web.UI.Page
	{
		public WebDriveConfig	wc=new WebDriveConfig();
		public Hashtable CurentUserConfig=new Hashtable();
		public string LocalServerPath="";
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			XmlDB mydb=new XmlDB();
			
			String PATH_TRANSLATED;
			
			PATH_TRANSLATED=Request.ServerVariables["PATH_TRANSLATED"];
			
			wc=mydb.GetWebDriveConfig(PATH_TRANSLATED);

			CurentUserConfig=(Hashtable) Session["CurentUserConfig"];
			
			// With no session table the user is sent back to the login page; Redirect ends the
			// response, so the lines below are not reached.
			if (CurentUserConfig==null)
			{
				Response.Redirect("WebDrive.aspx");
			}

			// For example, DataPath "C:\site\webdrive" and login "bob" give
			// "C:\site\webdrive\bob\"; the trailing separator lets file names be appended
			// directly.
			LocalServerPath=wc.DataPath+Path.DirectorySeparatorChar+(string) CurentUserConfig["Login"]+Path.DirectorySeparatorChar;
			
			if (!Directory.Exists(LocalServerPath))
			{
				Directory.CreateDirectory(LocalServerPath);
			}
		}

		public ArrayList getfileslist(string login)
		{
			ArrayList myarr=new ArrayList();
			string[] fileArray = Directory.GetFiles(LocalServerPath);
			foreach (string fi in fileArray)
			{
				myarr.Add(fi);
			}
			return myarr;
				
		}

		public void GenLine()
		{
			ArrayList myarr=getfileslist((string) CurentUserConfig["Login"]);
			foreach(string myfile in myarr)
			{
				string fname=getfilefromfullpath(myfile);
				// The name is URL-encoded for the query string; the download page decodes it, and
				// both target pages keep only its file-name part.
				string url=Server.UrlEncode(fname);
				Response.Write("<a href=\"dlfile.aspx?dlfile="+url+"\">"+fname+"</a> <a href=\"delete.aspx?fdel="+url+"\">delete</a><br>");
			}
		}

		public string getfilefromfullpath(string s)
		{
			string[] arr=s.Split(Path.DirectorySeparatorChar);
			return arr[arr.Length-1];
			
		}
		
		public void UploadFile(object Sender,EventArgs E)
		{
			for (int i = 0; i < Request.Files.Count; i++)
				{

				HttpPostedFile file = Request.Files[i];
				if ( file == null )
				{
					//Nothing to do
				}
				else
				{
				// Get a few props of the posted file
		
				string fileName = file.FileName.Substring( file.FileName.LastIndexOf( "\\" ) + 1 );
				int contentLength = file.ContentLength;
				
				// A zero length means an empty or absent upload, which is reported in red and not
				// saved.
				if ( contentLength <= 0 )
				{
					Response.Write(" <font color='Red'>Uploading of file " + fileName + " failed </font><br>");
				}
				else
				{
					file.SaveAs(LocalServerPath+Path.GetFileName(fileName));
				}
			}
			}
		}

		public string GetStringRights()
		{
			string myStr="";
			foreach(string mykey in CurentUserConfig.Keys)
			{
				if (mykey!="Login" && mykey!="Password")
				{
					// With Id "3" and a right Read "1" this yields "Id : 3  | Read : 1  | ";
					// Hashtable key order is not fixed.
					myStr=myStr+mykey+" : "+CurentUserConfig[mykey].ToString()+"  | ";
				}
			}
			return(myStr);
		}
		
		#region Code généré par le Concepteur Web Form
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN : Cet appel est requis par le Concepteur Web Form ASP.NET.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
