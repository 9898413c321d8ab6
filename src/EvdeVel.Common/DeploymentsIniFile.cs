using System;
using System.IO;

namespace EvdeVel.Common
{
	/// <summary>
	/// Management for Deployments.ini file
	/// It's both used by client deployment by EvdeVel and PELROBEX setup.
	/// </summary>
	public class DeploymentsIniFile : IniFile
	{
		//The default location of Deployments.ini should be: %LOCALAPPDATA%\IXVEVO\PELROBEX-Client\Deployments.ini
		private const string DEPLOYMENTS_INI_FILE_LOCATION = @"IXVEVO\PELROBEX-Client";
		private const string DEPLOYMENTS_INI_FILE_NAME = @"Deployments.ini";

		//The section is a server's URL (including protocol and hostname), e.g.:
		//[http://almserver.example:9876/qcbin/], after the section name should come key-value pairs,
		//e.g.:
		//CreatedBy=PELROBEX
		private const string FOLDER_VALUE = @"Folder";
		private const string SHARED_DEPLOYMENT_VALUE = @"SharedDeployment";

		/// <summary>
		/// When commonMode == true, means it is under all user
		/// When commonMode == false, means it is under current user
		/// </summary>
		/// <param name="commonMode"></param>
		public DeploymentsIniFile(bool commonMode = false)
		{
			string folder = string.Empty;
			if (!commonMode)
			{
				folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			}
			else
			{
				folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
			this.FilePath = Path.Combine(folder, DEPLOYMENTS_INI_FILE_LOCATION, DEPLOYMENTS_INI_FILE_NAME);
		}

		public void WriteServerSection(string sectionName, string folderValue)
		{
			this.IniWriteValue(sectionName, FOLDER_VALUE, folderValue);
		}

		public string GetFolderValue(string versionOrName)
		{
			// The Folder value stored in the server's section, or an empty string when there is none.
			return this.IniReadValue(versionOrName, FOLDER_VALUE);
		}

		/// <summary>
		/// Always returns false, whatever the name and whatever the file holds.
		/// </summary>
		public bool IsSectionExist(string name)
		{
			return false;
		}
	}
}
