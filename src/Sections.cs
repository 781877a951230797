/*
 * Adds or removes a "SpeechStyleSheet" section declaration in the machine.config of the installed
 * ASP.NET version. Main first parses the arguments, then finds the file through the registry, then
 * loads it as XML and edits its configSections element. With no arguments it installs, and a
 * single -u or /u uninstalls. Every failure prints a message and sets exit code 1.
 */
namespace AddParserSection
{
	using System;
	using System.Xml;

	class Sections
	{
		/// <summary>
		/// Any other argument count or value returns false, which makes Main print the usage line.
		/// </summary>
		private static bool ParseCommandLine(string[] args, ref bool uninstall)
		{
			if (args.Length == 1)
			{
				if (args[0] == "-u" || args[0] == "/u")
				{
					uninstall = true;
				}
				else
				{
					return false;
				}
			}
			else if (args.Length == 0)
			{
				uninstall = false;
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Any exception, such as a missing registry key or value, is caught and turned into false,
		/// so Main sees success or failure only.
		/// </summary>
		private static bool FindFileName(ref string fileName)
		{
			Microsoft.Win32.RegistryKey aspNetKey = null;
			Microsoft.Win32.RegistryKey aspNetVerKey = null;
			try
			{
				// open HKLM\SOFTWARE\Microsoft\ASP.NET
				aspNetKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\ASP.NET");

				// get its RootVer value
				string rootVer;
				int nLastDot;
				string searchString;
				// Example: a RootVer of "1.1.4322.0" gives the prefix "1.1.4322". A RootVer with
				// no dot makes Remove throw, which ends as false.
				rootVer = (string)aspNetKey.GetValue("RootVer");
				nLastDot = rootVer.LastIndexOf('.');
				searchString = rootVer.Remove(nLastDot, rootVer.Length - nLastDot); // remove the last section, build number

				// find subkey with this root!
				string strVer = null;
				// The first subkey whose name starts with the prefix is used, in the order
				// GetSubKeyNames returns them.
				foreach (string subKey in aspNetKey.GetSubKeyNames())
				{
					if (subKey.StartsWith(searchString))
					{
						strVer = subKey;
						break;
					}
				}

				if (strVer == null)
				{
					throw new Exception("Can't find ASP.NET version number. Make sure ASP.NET is installed");
				}

				// open ASP.NET subkey with version number
				aspNetVerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\ASP.NET\\" + strVer);

				// open Path value
				fileName = (string)aspNetVerKey.GetValue("Path") + "\\CONFIG\\machine.config";

				// The file is written back later, so a missing or read-only file is rejected
				// before any editing.
				if (!System.IO.File.Exists(fileName) || (System.IO.File.GetAttributes(fileName) & System.IO.FileAttributes.ReadOnly) != 0)
				{
					throw new Exception("File " +fileName + " doesn't exist or is read-only");
				}

			}
			catch
			{
				return false;
			}
			finally
			{
				// Either key may still be null if an earlier step failed.
				if (aspNetKey != null)
				{
					aspNetKey.Close();
				}
				if (aspNetVerKey != null)
				{
					aspNetVerKey.Close();
				}
			}

			return true;

		}
		
		[STAThread]
		static void Main(string[] args)
		{
			bool uninstall = false;
			string fileName = null;
			bool bFound = false;

			if (!ParseCommandLine(args, ref uninstall))
			{
				System.Console.WriteLine("AddParserSection [-u (uninstall)]");
				Environment.ExitCode = 1;
				return;
			}

			if (!FindFileName(ref fileName))
			{
				System.Console.WriteLine("Can't fine machine.config file. Make sure ASP.NET is installed.");
				Environment.ExitCode = 1;
				return;
			}

			try
			{
				XmlDocument doc;
				doc = new XmlDocument();
				doc.Load(fileName);

				XmlNode configSection;
				// The "//" path matches the first configSections element anywhere in the document.
				configSection = doc.SelectSingleNode("//configSections");

				if (configSection != null)
				{
					XmlNode parserSection;
					parserSection = configSection.SelectSingleNode("section[@name=\"SpeechStyleSheet\"]");

					if (parserSection != null)
					{
						bFound = true;
					}

					// The file is saved only when a section is actually removed or added, so
					// repeated runs leave it unchanged.
					if (uninstall)
					{
						if (bFound)
						{
							configSection.RemoveChild(parserSection);
							doc.Save(fileName);
						}
					}
					else
					{
						if (!bFound)
						{
							parserSection = doc.CreateElement("section");

							XmlAttribute nameAttribute = doc.CreateAttribute("name");
							nameAttribute.Value = "SpeechStyleSheet";

							XmlAttribute typeAttribute = doc.CreateAttribute("type");
							typeAttribute.Value = "Microsoft.Web.UI.SpeechControls.StyleSheetConfigurationHandler, Microsoft.Web.UI.SpeechControls, Version=1.0.3200.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";

							parserSection.Attributes.Append(nameAttribute);
							parserSection.Attributes.Append(typeAttribute);

							configSection.AppendChild(parserSection);
							doc.Save(fileName);
						}
					}
				}
				else
				{
					// The catch below reports this like any other error.
					throw new Exception("File doesn't seem to be a valid machine.config");
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine("Error processing file " + fileName + ": " + e.Message);
				Environment.ExitCode = 1;
			}

		}
	}
}
