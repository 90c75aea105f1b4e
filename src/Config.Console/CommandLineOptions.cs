using System;
using System.IO;
using System.Collections.Generic;

namespace Config.Console
{
	/// <summary>
	/// Parses the command line.
	/// </summary>
	public class CommandLineOptions
	{
		private IDictionary<string, string> _props = new Dictionary<string, string>();
		private string _infile;
		private string _outfile;
		private string _basedir;
		
		/// <summary>
		/// Private constructor
		/// </summary>
		private CommandLineOptions()
		{ }
		
		/// <summary>
		/// Gets the name of the input file.
		/// </summary>
		/// <value>The name of the input file.</value>
		public string InFile
		{ 
			get { return _infile; } 
		}
		
		/// <summary>
		/// Gets the name of the output file.
		/// </summary>
		/// <value>The name of the output file.</value>
		public string OutFile
		{ 
			get { return _outfile; } 
		}
		
		/// <summary>
		/// Gets the name of the base directory.
		/// </summary>
		/// <value>The name of the base directory.</value>
		public string BaseDirectory
		{
			get {return _basedir; }
		}
		
		/// <summary>
		/// Gets the dictionary of properties passed from the command line.
		/// </summary>
		public IDictionary<string, string> Properties
		{ 
			get { return _props; }
		}
		
		/// <summary>
		/// Parses the specified args.
		/// </summary>
		/// <param name="args">Args.</param>
		/// <returns></returns>
		public static CommandLineOptions Parse(string[] args)
		{
			CommandLineOptions opts = new CommandLineOptions();
			
			for(int i=0; i < args.Length; i++)
			{
				// Split at the first colon only, so a value may hold more colons, as in
				// "/infile:C:\cfg\app.xml".
				int colonIndex = args[i].IndexOf(":");
				if (colonIndex==-1)
					throw new Exception(string.Format("Badly formed command line option :{0}",args[i]));
				
				// Option names match case-insensitively; values keep their case.
				string name = args[i].Substring(0, colonIndex).ToLower();
				
				colonIndex++;
				string val = args[i].Substring(colonIndex, args[i].Length-colonIndex);
				
				switch(name)
				{
					case "/infile":
						// Relative paths resolve against the current directory at parse time,
						// before Main switches to any /basedir.
						opts._infile = new FileInfo(val).FullName;
						break;
					case "/outfile":
						opts._outfile = new FileInfo(val).FullName;
						break;
					case "/basedir":
						//Remove trailing quote (if it exists).
						if(val.EndsWith("\""))
							val = val.Substring(0,val.Length-1);
						
						opts._basedir = new DirectoryInfo(val).FullName;
						break;
					case "/prop":
						// A property takes two arguments: "/prop:host srv1" gives the key "host"
						// and the value "srv1".
						i++; //This should skip the ':' part of the command line.
						if (args.Length <= i)
						{
							throw new Exception("Invalid command line properties format.");
						}
						// Repeating a key throws from Add, which Main reports as an error.
						opts.Properties.Add(val, args[i]);
						break;
					default:
						throw new Exception(string.Format("Unrecognised command line option: {0}",name));
				}
			}
			
			return opts;
		}
	}
}
