using System.Collections.Generic;

namespace GVM.Instructions
{
	/// <summary>Input and output of a VirtualMachine.</summary>
	public interface ESManager
	{
		int ReadInt();
		byte ReadByte();
		float ReadReal();
		void WriteInt(int value);
		void WriteByte(int value);
		void WriteReal(float value);
		void Reset();
	}

	/// <summary>Directives of a program: MemorySize is 0 when the file sets none.</summary>
	public class SymbolicInfo { public int MemorySize; }

	/// <summary>An instruction; Operand is its constant or its jump's target.</summary>
	public class Instruction
	{
		public int FileLine;
		public string Text, Operation, Label;
		public char Type;
		public double Operand;

		public override string ToString() { return Text; }
	}

	/// <summary>An analysed program.</summary>
	public class Program
	{
		public List<Instruction> Instructions = new List<Instruction>();
		public SymbolicInfo SymbolicInfo = new SymbolicInfo();
	}
}
