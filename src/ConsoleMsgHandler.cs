using System;
using GVM.Compiler;

namespace TextVM
{
	/// <summary>
	/// MessageHandler which write directly on console text recieved from Analizer.
	/// </summary>
	class ConsoleMsgHandler : MessagesHandler
	{
		int count;
		string prefix;
		/// <summary>
		/// Constructor of ConsoleMsgHandler.
		/// </summary>
		/// <param name="prefix">Prefix of messages. Indentifies the kind of message.</param>
		public ConsoleMsgHandler(string prefix)
		{
			this.prefix = prefix;
		}
		
		/// <summary>
		/// Prints one line per message without the code, and counts it.
		/// </summary>
		public void AddMessage(string code, int line, string info)
		{
			Console.WriteLine(this.prefix+". line "+line+": "+info);
			count ++;
		}
		
		/// <summary>
		/// Total of messages received since construction; it is never reset.
		/// </summary>
		public int Count {
			get {
				return count;
			}
		}
	}
}
