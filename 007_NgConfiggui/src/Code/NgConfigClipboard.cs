/*
 * Holds one shared list of GuiNode objects, created on first access to Instance; assigning
 * Instance replaces that shared object.
 */
using System.Collections.Generic;

namespace NgConfig.gui.Code
{
	internal class NgConfigClipboard
	{
		private static NgConfigClipboard instance;

		private NgConfigClipboard()
		{
		}

		public static NgConfigClipboard Instance { get { return instance ?? (instance = new NgConfigClipboard()); } set { instance = value; } }
		public List<GuiNode> Nodes = new List<GuiNode>();
	}
}
