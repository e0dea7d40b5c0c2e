using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SAV
{
	public class Logout : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Clearing this key ends the login: every page that finds no config in session
			// redirects back to WebDrive.aspx.
			Session["CurentUserConfig"] = null;
			Response.Redirect("WebDrive.aspx");
		}

		#region Code généré par le Concepteur Web Form
		/// <summary>
		/// InitializeComponent runs before base.OnInit so Page_Load is wired before Load fires.
		/// </summary>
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
