/*
 * Executes an analysed Program over one byte array that holds both data and a stack growing down
 * from its end, with SP at the top item. Step runs the instruction at IP through Current, moves IP
 * on, and turns any exception into State.Exception.Info, which makes Error and Finished true.
 * Values take 2 bytes for i, 4 for f and 1 for b. Integer writes that change the value are logged
 * as incidences on the current step.
 */
using System;
using System.Collections.Generic;
using GVM.Instructions;

namespace GVM.StateModule
{
	/// <summary>The runtime error: Info is null while there is none.</summary>
	public class RuntimeError { public string Info; }

	/// <summary>Memory and registers of a VirtualMachine.</summary>
	public class State
	{
		public byte[] Memory;
		public int SP, IP;
		public RuntimeError Exception = new RuntimeError();
	}

	/// <summary>The incidences of a step.</summary>
	public class Incidence { public List<string> Incidences = new List<string>(); }

	/// <summary>The step of an instruction.</summary>
	public class StateChange
	{
		public Instruction Instruction;
		public Incidence Incidence = new Incidence();

		public int IncidencesCount { get { return Incidence.Incidences.Count; } }
	}

	/// <summary>Runs a Program; the stack starts at the top of memory and grows down.</summary>
	public class VirtualMachine
	{
		Program program;
		ESManager es;
		StateChange current;
		public State State = new State();

		public VirtualMachine(Program program, int memorySize, ESManager es)
		{
			this.program = program;
			this.es = es;
			State.Memory = new byte[memorySize];
			State.SP = memorySize;
		}

		public bool Error { get { return State.Exception.Info != null; } }

		public bool Finished { get { return Error || State.IP >= program.Instructions.Count; } }

		/// <summary>The change of the instruction the next Step executes.</summary>
		public StateChange Current { get { return current ?? (current = new StateChange { Instruction = program.Instructions[State.IP] }); } }

		public void Step()
		{
			// Step needs Finished to be false, because Current indexes Instructions by IP outside
			// the try. Reading Current here also creates the change that Write logs incidences
			// into.
			Instruction instruction = Current.Instruction;
			string op = instruction.Operation;
			char t = instruction.Type;
			double a, b;
			// IP moves before the operation runs so that jumps and halt can overwrite it.
			State.IP++;
			try {
				switch (op) {
				case "push": Push(t, instruction.Operand); break;
				case "load": Push(t, Read((int)Pop('i'), t)); break;
				// The value is on top, so it is popped before the address beneath it.
				case "store": b = Pop(t); Write((int)Pop('i'), t, b); break;
				case "pop": Pop(t); break;
				case "dup": b = Pop(t); Push(t, b); Push(t, b); break;
				case "in": Push(t, t == 'i' ? es.ReadInt() : t == 'b' ? es.ReadByte() : es.ReadReal()); break;
				case "out":
					b = Pop(t);
					if (t == 'f') es.WriteReal((float)b); else if (t == 'i') es.WriteInt((int)b); else es.WriteByte((int)b);
					break;
				case "not": Push('i', Pop('i') == 0 ? 1 : 0); break;
				case "b2i":
				case "i2b":
				case "i2f":
				// The first letter names the popped type and the third the pushed type; for
				// example, i2f pops 2 bytes and pushes 4.
				case "f2i": Push(op[2], Pop(op[0])); break;
				case "jmp": State.IP = (int)instruction.Operand; break;
				case "jz":
				case "jnz": if ((Pop('i') == 0) == (op == "jz")) State.IP = (int)instruction.Operand; break;
				case "halt": State.IP = program.Instructions.Count; break;
				// Arithmetic and comparisons pop b first, so push 2, push 3, lt gives 1 for 2 < 3.
				// The math is done on doubles, so division by zero is checked by hand to raise an
				// error.
				default:
					b = Pop(t);
					a = Pop(t);
					if (b == 0 && (op == "div" || op == "mod")) throw new DivideByZeroException();
					if (op == "eq" || op == "lt" || op == "gt") Push('i', (op == "eq" ? a == b : op == "lt" ? a < b : a > b) ? 1 : 0);
					else Push(t, op == "add" ? a + b : op == "sub" ? a - b : op == "mul" ? a * b : op == "div" ? a / b : a % b);
					break;
				}
			} catch (Exception e) {
				State.Exception.Info = e.Message;
			}
			current = null;
		}

		static int Size(char t) { return t == 'i' ? 2 : t == 'f' ? 4 : 1; }

		void Push(char t, double value)
		{
			State.SP -= Size(t);
			Write(State.SP, t, value);
		}

		double Pop(char t)
		{
			double value = Read(State.SP, t);
			State.SP += Size(t);
			return value;
		}

		byte[] Memory(int a, char t)
		{
			if (a < 0 || a + Size(t) > State.Memory.Length) throw new IndexOutOfRangeException("Address " + a + " outside memory.");
			return State.Memory;
		}

		double Read(int a, char t)
		{
			byte[] m = Memory(a, t);
			return t == 'i' ? BitConverter.ToInt16(m, a) : t == 'f' ? BitConverter.ToSingle(m, a) : m[a];
		}

		/// <summary>Writes value as type t: the low bytes of an integer or byte, with an incidence when it does not fit.</summary>
		void Write(int a, char t, double value)
		{
			Array.Copy(t == 'f' ? BitConverter.GetBytes((float)value) : BitConverter.GetBytes((long)value), 0, Memory(a, t), a, Size(t));
			// The first Size(t) bytes of the 64-bit integer are copied and read back to detect a
			// change; pushi 70000 stores 4464 and logs that.
			if (t != 'f' && Read(a, t) != (long)value) current.Incidence.Incidences.Add(value + " truncated to " + Read(a, t) + ".");
		}
	}
}
