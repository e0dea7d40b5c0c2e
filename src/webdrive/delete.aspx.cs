using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;


namespace SAV
{
	public class delete : System.Web.UI.Page
	{
		public string LocalServerPath="";
		
		public Hashtable CurentUserConfig=new Hashtable();
		public WebDriveConfig wc=new WebDriveConfig();

		private void Page_Load(object sender, System.EventArgs e)
		{
			XmlDB mydb=new XmlDB();
			
			String PATH_TRANSLATED;
			
			PATH_TRANSLATED=Request.ServerVariables["PATH_TRANSLATED"];

			wc=mydb.GetWebDriveConfig(PATH_TRANSLATED);
			CurentUserConfig=(Hashtable) Session["CurentUserConfig"];	
			if (CurentUserConfig==null)
			{
				Response.Redirect("WebDrive.aspx");
			}

			LocalServerPath=wc.DataPath+Path.DirectorySeparatorChar+(string) CurentUserConfig["Login"]+Path.DirectorySeparatorChar;
			
			// The fdel parameter must be present.
			string fname=Request.QueryString["fdel"].ToString();
			// The returned message is not shown; the user always lands back on MyWebDrive.aspx.
			DeleteFile(fname);
			Response.Redirect("MyWebDrive.aspx");
		}
		
		public string DeleteFile(string filename)
		{
			try
			{
				// Path.GetFileName drops any directory part of the name, so only a file directly
				// in the user's folder is targeted. File.Delete does not throw when the file does
				// not exist.
				File.Delete(LocalServerPath+Path.GetFileName(filename));
			}
			catch(Exception ex)
			{
				return ex.Message;
			}
			return "File Deleted";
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
