/*
 * Declares the add-in's entry class, which the platform constructs on load and whose Run returns
 * at once with no work.
 */
using System;

using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnSQL;


namespace Addin
{
	[AddInAttribute(MdlTaskID = "Addin", KeyinTree = "Addin.commands.xml")] //请将参数更改为能唯一标识该插件的内容
	public class Addin : AddIn
	{

		public static Addin s_addin = null;
		
		private Addin(System.IntPtr mdlDesc) : base (mdlDesc)
		{
			// Exposes the loaded instance to other code through the static field.
			s_addin = this;
		}

		 protected override int Run(string[] commandLine)
		 {
			return 0;
		 }
	}
}
