/*
 * Handles the login form. Each load reads the site config so the users file path is known, and on
 * submit the entered login and password are checked against that file. A match fills
 * CurentUserConfig with the id, login, stored password and every rights entry, then stores the
 * table in the session under "CurentUserConfig", where the other pages read it, and redirects to
 * the drive page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SAV
{
	public class WebDrive : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox flogin;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox fpassword;
		protected System.Web.UI.WebControls.Button Button1;
	
		public Hashtable CurentUserConfig=new Hashtable();
		public WebDriveConfig wc=new WebDriveConfig();

		private void Page_Load(object sender, System.EventArgs e)
		{
			XmlDB mydb=new XmlDB();
			String PATH_TRANSLATED;
			PATH_TRANSLATED=Request.ServerVariables["PATH_TRANSLATED"];
			wc=mydb.GetWebDriveConfig(PATH_TRANSLATED);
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
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		public void ReadUserConfig(string Id)
		{
			try
			{
				XmlDB mydb=new XmlDB(wc.XmlPath);
				// The id comes from the table, so UserExist must add "Id" first; rights keys join
				// the same table, so a right named like an existing key makes Add throw and lands
				// in the catch.
				Hashtable myHash=mydb.GetUserConfig((string) CurentUserConfig["Id"]).Config;
				foreach (string mykey in myHash.Keys)
				{
					CurentUserConfig.Add(mykey,myHash[mykey]);
				}
			}
			catch(Exception ex)
			{
				Response.Write("Error while reading user rights : "+ex.Message+"\r\n"+ex.StackTrace);
				CurentUserConfig.Add("LastError",ex.Message);
				// Ending the response stops the login, so no session entry is stored.
				Response.End();
			}
		}
		
		public bool UserExist(string flogin,string fpassword)
		{
			XmlDB mydb=new XmlDB(wc.XmlPath);
			UserInfo myuserinfo=mydb.UserExist(flogin,fpassword);//Donne l'id de l'utilisateur
			// "-1" is the value XmlDB returns in every field when no row matches.
			if (myuserinfo.id=="-1")
			{
				return false;
			}
			else
			{
				try
				{
					CurentUserConfig.Add("Id",myuserinfo.id);
					CurentUserConfig.Add("Login",myuserinfo.login);
					CurentUserConfig.Add("Password",myuserinfo.password);
					ReadUserConfig(myuserinfo.id);
					return true;
				}
				catch (Exception )
				{
					Response.Write("Invalid Login/Password");
					return false;
				}
			}
		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			if (UserExist(flogin.Text,fpassword.Text))
			{
				Session.Add("CurentUserConfig",CurentUserConfig);
				Response.Redirect("MyWebDrive.aspx");
			}
			else
			{
				Response.Write("Invalid Login/Password");
			}
		}
	}
}
