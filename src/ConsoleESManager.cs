using System;
using System.Globalization;
using GVM.Instructions;

namespace TextVM
{

	/// <summary>
	/// ESManager implemented on the console level for a VirtualMachine.
	/// </summary>
	class ConsoleESManager : ESManager
	{
		/// <summary>
		/// Holds the unread rest of the current [inb] line; null means the next ReadByte prompts
		/// for a new line.
		/// </summary>
		string lastLine;
		
		/// <summary>
		/// Factory method that reads from Console.In en take a new line..
		/// </summary>
		/// <returns>New line from Console.</returns>
		string NewLine() {
			// Drops any pending [inb] characters, so a whole-line read starts fresh input.
			lastLine = null;
			return Console.ReadLine();
		}
		
		/// <summary>
		/// Read an interger from Console.In.
		/// </summary>
		/// <returns>The integer.</returns>
		public int ReadInt()
		{
			bool cont = true;
			int value = 0;
			while (cont) {
				Console.Write("\r\n[ini] Integer value: ");
				try {
					// Parsed as short, so only values from -32768 to 32767 are accepted; "40000"
					// re-prompts.
					value = short.Parse(NewLine());
					cont = false;
				} catch (FormatException) {
					Console.WriteLine("Wrong integer format. Try again.");
				}
				catch (OverflowException) {
					Console.WriteLine("Too big value for an integer. Try again.");
				}
			}
			return value;
		}
		
		/// <summary>
		/// Read a byte fro Console.In
		/// </summary>
		/// <returns>A byte read.</returns>
		public byte ReadByte()
		{
			if (lastLine == null) {
				Console.Write("\r\n[inb] String value: ");
				lastLine = Console.ReadLine();
			}
			byte value = 0;
			// An exhausted line yields 10 once and clears the buffer; "ab" gives 'a', 'b', 10,
			// then a new prompt.
			if (lastLine.Length == 0) {
				value = 10;
				lastLine=null;
			} else {
				// The cast keeps only the low 8 bits of characters above 255.
				value = (byte)lastLine[0];
				lastLine = lastLine.Substring(1);
			}
			return value;
		}
		
		/// <summary>
		/// Read a float  presicion number from Console.In.
		/// </summary>
		/// <returns>The float number.</returns>
		public float ReadReal()
		{
			bool cont = true;
			float value = 0;
			while (cont) {
				Console.Write("\r\n[inf] Float value: ");
				try {
					// Commas become dots, so "3,5" and "3.5" both parse as 3.5 whatever the
					// current culture.
					value = float.Parse(NewLine().Replace(',','.'), CultureInfo.InvariantCulture);
					cont = false;
				} catch (FormatException) {
					Console.WriteLine("Wrong float format. Try again.");
				}
				catch (OverflowException) {
					Console.WriteLine("Too big value for a float number. Try again.");
				}
			}
			return value;
		}
		
		/// <summary>
		/// Write an integer on Console.Out.
		/// </summary>
		/// <param name="value">Integer to write.</param>
		public void WriteInt(int value)
		{
			Console.Write(value);
		}
		
		/// <summary>
		/// Writer a byte on Console.Out.
		/// </summary>
		/// <param name="value">The byte.</param>
		public void WriteByte(int value)
		{
			Console.Write((char) value);
		}
		
		/// <summary>
		/// Write a float  presicion number on Console.Out.
		/// </summary>
		/// <param name="value">Float number to write.</param>
		public void WriteReal(float value)
		{
			Console.Write(value);
		}
		
		/// <summary>
		/// Reset any internal existing buffer.
		/// </summary>
		public void Reset()
		{
			lastLine = null;
		}
	}
}
