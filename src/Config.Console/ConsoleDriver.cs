using System;
using System.IO;
using System.Xml.Linq;

using Config.Core;

namespace Config.Console
{
	/// <summary>
	/// Command line driver for ConfigManager.
	/// </summary>
	public class ConsoleDriver
	{
		/// <summary>
		/// Driver entry point.
		/// </summary>
		/// <param name="args">Command line args.</param>
		public static void Main(string[] args)
		{ 
			try {
				if (args.Length == 0)
				{
					Usage();
					return;
				}
				
				// Paths are resolved here, before the base directory switch;
				// builtin.CurrentDirectory is read later, when the parser is created, so it holds
				// the base directory.
				CommandLineOptions opts = CommandLineOptions.Parse(args);
				
				if (string.IsNullOrEmpty(opts.InFile))
					throw new Exception("No input file was specified.");
				
				// Switch to the base directory if one was given.
				if (!string.IsNullOrEmpty(opts.BaseDirectory))
					Environment.CurrentDirectory = opts.BaseDirectory;
				
				// Open the source file first so we can actually find the xml doc.
				XDocument doc = XDocument.Load(opts.InFile);
				
				// Create the parser
				XmlParser p = new XmlParser() { BaseDirectory=opts.BaseDirectory };
				
				// Add the properties propagated from the command line.
				foreach (string key in opts.Properties.Keys)
				{
					// The prefix keeps these keys apart from the builtin and env properties.
					p.Props.Add("cmdline." + key, opts.Properties[key]);
				}
				
				// Parse the config file.
				p.Parse(doc);
				
				// Save the file.
				if (string.IsNullOrEmpty(opts.OutFile))
					doc.Save(opts.InFile);
				else
					doc.Save(opts.OutFile);
				
			} catch(Exception ex) {
				System.Console.Error.WriteLine("ConfigManager.Net error: " + ex.Message);
				// The document is only saved after every instruction ran, so an earlier failure
				// leaves the files as they were.
				Environment.ExitCode = 1;
				Usage();
			}
		}
		
		/// <summary>
		/// Displays the usage.txt file.
		/// </summary>
		public static void Usage()
		{
			try {
				//Assumes the usage.txt file is in the same location as the exe.
				string assDir = AppDomain.CurrentDomain.BaseDirectory;
				
				// Read from the application directory, since the current directory may have moved
				// to the base directory.
				using (StreamReader sr = new StreamReader(Path.Combine(assDir, "usage.txt")))
				{ 
					System.Console.WriteLine(sr.ReadToEnd());
				}
				
			} catch(Exception) {
				System.Console.Error.WriteLine(@"Could not find\read the usage file.");
			}
		}
		
	}
}
