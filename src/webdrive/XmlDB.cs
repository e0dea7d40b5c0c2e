/*
 * Loads the site's XML data into one DataSet: either the Users and Rights tables from a file named
 * in the constructor, or the Config table read beside the requested page. A login check re-derives
 * a PBKDF2 hash with the stored salt and compares the result as text, and rights come back as a
 * name-to-value table per user id. Callers use a parameterless instance for the config, then a new
 * instance built from its XmlPath for users and rights.
 */
using System;
using System.Web;
using System.Collections;
using System.Data;
using System.IO;
using System.Security.Cryptography;

namespace SAV
{
	public class XmlDB
	{
		DataSet CurDB=new DataSet();
		
		public XmlDB()
		{
		}

		public XmlDB(string dbfilepath)
		{
			CurDB.ReadXml(dbfilepath);
		}
		
		public UserInfo UserExist(string flogin,string fpassword)
		{
			DataRowCollection mymembers;
			string Id;
			string Login;
			string Password;
			// Rows are scanned in file order, and the first matching login and hash wins.
			mymembers=CurDB.Tables["Users"].Rows;
 
			foreach(DataRow dr in mymembers)
			{

				Id=(string) dr["id"];
				Login=(string) dr["login"];
				Password=(string)dr["password"];

				// The salt is the text before ':'. Re-hashing the entered password with it
				// rebuilds the full "salt:hash" text, so a plain string compare checks the
				// password.
				if (Login==flogin && Password==HashPassword(fpassword,Password.Split(':')[0]))
				{
					UserInfo myUserInfo=new UserInfo();
					myUserInfo.id=Id;
					myUserInfo.login=Login;
					myUserInfo.password=Password;
					return(myUserInfo);
				}
			}
			// No match returns "-1" in every field instead of null.
			UserInfo retval=new UserInfo();
			retval.id="-1";
			retval.login="-1";
			retval.password="-1";
			return(retval);
		}

		//A password is stored as "salt:hash", both in base64, the hash being PBKDF2-SHA256 of 100000 rounds
		static string HashPassword(string password,string salt)
		{
			Rfc2898DeriveBytes myHash=new Rfc2898DeriveBytes(password,Convert.FromBase64String(salt),100000,HashAlgorithmName.SHA256);
			return salt+":"+Convert.ToBase64String(myHash.GetBytes(32));
		}
		
		public UserConfig GetUserConfig(string id)
		{
			DataRowCollection myrights=CurDB.Tables["Rights"].Rows;
			UserConfig myuserconfig=new UserConfig();
			string Name;
			string Val;
			foreach(DataRow dr in myrights)
			{
				if ((string)(dr["Id"]) ==id)
				{
					Name=(string) dr["Name"];
					Val=(string)dr["Val"];
					// Hashtable.Add throws if one id has two rows with the same Name.
					myuserconfig.Config.Add(Name,Val);
				}
			}
			return myuserconfig;
		}

		public WebDriveConfig GetWebDriveConfig(string PagePath)
		{
			string myFilePath=PagePath;
			string path="";

			string[] arr=myFilePath.Split(Path.DirectorySeparatorChar);
			// Drops the last segment, the page file, and keeps the folder with a trailing
			// separator: "C:\site\MyWebDrive.aspx" gives "C:\site\".
			for (int i=0;i<arr.Length-1;i++)
			{
				path=path+arr[i]+Path.DirectorySeparatorChar;
			}
			
			myFilePath=path+"WebDriveConfig.xml";

			// A missing config file is created with DataPath set to the "webdrive" folder beside
			// the page and SpeedLimit "0".
			if (!File.Exists(myFilePath))
			{
				DataSet myDS=new DataSet();
				myDS.Tables.Add("Config");
				myDS.Tables["Config"].Columns.Add("DataPath");
				myDS.Tables["Config"].Columns.Add("SpeedLimit");

				DataRow dr;
				dr=myDS.Tables["Config"].NewRow();
				dr["DataPath"]=path+"webdrive";
				dr["SpeedLimit"]="0";
				myDS.Tables["Config"].Rows.Add(dr);

				myDS.WriteXml(myFilePath);
			}
			
		
			CurDB.ReadXml(myFilePath);
			DataRowCollection myconfigrows=CurDB.Tables["Config"].Rows;
			string myXmlPath="";
			string myDataPath="";		
			string mySpeedLimit="";
	
			// When the table has several rows, the last row's values are the ones kept.
			foreach (DataRow myrow in myconfigrows)
			{
				myXmlPath=path+"Users.xml";
				myDataPath=(string)myrow["DataPath"];
				mySpeedLimit=(string)myrow["SpeedLimit"];
			}
			WebDriveConfig myConfig=new WebDriveConfig();
			myConfig.XmlPath=myXmlPath;
			myConfig.DataPath=myDataPath;
			myConfig.SpeedLimit=Convert.ToInt32(mySpeedLimit);

			return myConfig;
		}
	}

	public class WebDriveConfig
	{
		public string XmlPath="";
		public string DataPath="";
		public string ImagesPath="";
		public Int32 SpeedLimit=0;
	}
	
	public class UserInfo
	{
		public string id="";
		public string login="";
		public string password="";
	}

	public class UserConfig
	{
		//Hashtable which contain the rights
		public Hashtable Config=new Hashtable();
	}
}
