/*
 * Turns program text into a Program in two passes. The first pass builds one instruction for each
 * code line and records each label as the index of the next instruction. The second pass replaces
 * each jump's label with that index, so a jump may name a label defined further down. The call
 * succeeds only if no error was added while it ran.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GVM.Instructions;

namespace GVM.Compiler
{
	/// <summary>Receives the errors or the warnings of an Analyzer.</summary>
	public interface MessagesHandler
	{
		void AddMessage(string code, int line, string info);
		int Count { get; }
	}

	/// <summary>Assembles the text of a program.</summary>
	public class Analyzer
	{
		/// <summary>
		/// Names are matched as whole words by padding them with spaces, and only the Typed ones
		/// accept an i, b or f suffix.
		/// </summary>
		const string Typed = " push load store pop dup in out add sub mul div mod eq lt gt ", Untyped = " not b2i i2b i2f f2i jmp jz jnz halt #memory ";
		MessagesHandler errors, warnings;

		public Analyzer(MessagesHandler errors, MessagesHandler warnings)
		{
			this.errors = errors;
			this.warnings = warnings;
		}

		/// <summary>Reads the whole text into program; false when an error was sent.</summary>
		public bool Analize(TextReader reader, ref Program program)
		{
			int count = errors.Count, target;
			program = new Program();
			List<Instruction> code = program.Instructions;
			Dictionary<string, int> labels = new Dictionary<string, int>();
			string line;
			for (int n = 1; (line = reader.ReadLine()) != null; n++) {
				string text = line.Split('\'')[0].Trim();
				string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				// A label is a lone word ending in a colon, and defining the same name again keeps
				// the last index.
				if (words.Length == 1 && text.EndsWith(":")) {
					labels[text.Remove(text.Length - 1)] = code.Count;
					continue;
				}
				string op = words[0];
				char type = op[op.Length - 1];
				// A bare name gets type i; otherwise a trailing i, b or f is split off a typed
				// name, so pushb becomes push with type b.
				if (Typed.Contains(" " + op + " ") || Untyped.Contains(" " + op + " ")) type = 'i';
				else if ("ibf".IndexOf(type) >= 0 && Typed.Contains(" " + op.Remove(op.Length - 1) + " ")) op = op.Remove(op.Length - 1);
				else {
					errors.AddMessage("instruction", n, "Unknown instruction " + op + ".");
					continue;
				}
				// Only jmp, jz and jnz start with j, and these three, push and #memory each take
				// exactly one operand.
				bool jump = op[0] == 'j', operand = jump || op == "push" || op == "#memory";
				double value = 0;
				if (words.Length != (operand ? 2 : 1)) {
					errors.AddMessage("operands", n, "Wrong number of operands.");
					continue;
				}
				if (operand && !jump && !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
					errors.AddMessage("number", n, words[1] + " is not a number.");
					continue;
				}
				if (op == "#memory") {
					program.SymbolicInfo.MemorySize = (int)value;
					continue;
				}
				// Integer constants outside -32768..32767 and byte constants outside 0..255 only
				// warn here; the machine truncates them when they are written.
				if (op == "push" && (type == 'i' ? value < -32768 || value > 32767 : type == 'b' && (value < 0 || value > 255)))
					warnings.AddMessage("range", n, "Constant " + words[1] + " will be truncated.");
				code.Add(new Instruction { FileLine = n, Text = text, Operation = op, Type = type, Operand = value, Label = jump ? words[1] : null });
			}
			foreach (Instruction instruction in code) {
				if (instruction.Label == null) continue;
				if (labels.TryGetValue(instruction.Label, out target)) instruction.Operand = target;
				else errors.AddMessage("label", instruction.FileLine, "Undefined label " + instruction.Label + ".");
			}
			return errors.Count == count;
		}
	}
}
