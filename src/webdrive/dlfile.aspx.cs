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
	public class DLFile : System.Web.UI.Page
	{
		public string LocalServerPath="";
		byte[] data=null;
		Stream s=null;
		int blocksize=1000;
		int index=0;
		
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

			string fname=Server.UrlDecode(Request.QueryString["dlfile"].ToString());
			Response.ContentType="application/octet-stream";
			Response.AddHeader("Content-Disposition","attachment;filename="+fname);
			// Headers are set before the first flush; once body bytes are sent they can no longer
			// change.
			s=Response.OutputStream;
			
			data=null;
			try
			{
				// The whole file is read into memory before sending, so memory use grows with file
				// size.
				FileStream fs=File.OpenRead(LocalServerPath+Path.GetFileName(fname));
				data = new byte[fs.Length];
				fs.Read(data,0,data.Length);
				fs.Close();
			}
			catch(Exception ex)
			{
				Console.WriteLine (ex.Message);
				// Rethrow keeps the original stack trace after logging the message.
				throw;
			}
			Response.Flush();
			
			/*If SpeedLimit is 0, data is sent in blocks of 2048 bytes without any pause,
			else a block of SpeedLimit*100 bytes is sent every 100 milliseconds*/
			if (wc.SpeedLimit==0)
				blocksize=2048;
			else
				blocksize=wc.SpeedLimit*100;
			
			while (this.index < data.Length)
			{
				// Count is clamped to what is left: a 5000-byte file in 2048-byte blocks goes out
				// as 2048, 2048 and 904.
				int count=Math.Min(blocksize,data.Length-this.index);
				s.Write(data,this.index,count);
				this.index=this.index+blocksize;
				s.Flush();
				Response.Flush();
				// With SpeedLimit 10, 1000 bytes go out every 100 ms, about 10000 bytes per
				// second.
				if (wc.SpeedLimit!=0)
				{
					//Pause for 100 milliseconds
					System.Threading.Thread.Sleep(100);
				}
				
			}
			s.Close();
			return;
				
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
