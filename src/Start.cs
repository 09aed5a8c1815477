/*
 * Runs a compiled text assembler program named by the single command-line argument. CreateVM reads
 * the file and compiles it, printing errors and warnings to the console, then builds a
 * VirtualMachine that uses console input and output. Run steps the machine until it finishes,
 * printing each step's incidences and finally the exception if execution ended in error.
 */
using System;
using System.IO;
using System.Text;
using GVM.StateModule;
using GVM.Compiler;
using GVM.Instructions;

namespace TextVM
{
	class Start
	{
		/// <summary>
		/// Start-up procedure.
		/// </summary>
		static void Main(string[] args)
		{
			// Any argument count other than exactly one prints usage and exits without running
			// anything.
			if (args.Length != 1) {
				Console.WriteLine("TextVM (Text Virtual Machine), version {0}.", "1.4");
				Console.WriteLine("Text interface of the MAPL virtual machine.");
				Console.WriteLine("Implemented by Jane Doe (jane.doe@example.com).");
				Console.WriteLine("Example University (Spain).");
				Console.WriteLine();
				Console.WriteLine("*** Error: the input text file to execute must be passed as a parameter.");
				Console.WriteLine();
				Console.WriteLine("Syntax: ");
				Console.WriteLine("  TextVM <filename.txt>");
				Console.WriteLine();
				return;
			}
			string filename = args[0];

			VirtualMachine vm = null;
			try {
				StreamReader sr = new StreamReader(filename,Encoding.Default);
				vm = CreateVM(sr);
				sr.Close();
			} catch (Exception e){
				Console.WriteLine("The input file could not be opened.");
				Console.WriteLine(e.Message);
			}
			// vm is also null when CreateVM reported compiler errors.
			if (vm == null) return;

			Run(vm);
		}
		
		
		private static void Run(VirtualMachine vm)
		{
			StateChange step = null;
			while (!vm.Finished) {
				// The state change is captured before Step, so its incidences and instruction
				// describe the step just executed.
				step = vm.Current;
				vm.Step();
				if (step.IncidencesCount>0) {
					Console.WriteLine("\n- Incidence in line "+step.Instruction.FileLine+": "+step.Instruction);
					foreach(string s in step.Incidence.Incidences) {
						Console.WriteLine("\t"+s);
					}
				}
			}
			
			// step still holds the last executed instruction, the one that raised the exception.
			if (vm.Error) {
				Console.WriteLine("\nException in line "+step.Instruction.FileLine+": "+step.Instruction+". "+vm.State.Exception.Info + "]");
			}
		}
	
		/// <summary> Create a virtual machine. Receives the file and prints on console possible
		///  compiler mistakes and warnings.
		/// </summary>
		/// <param name="reader">Virtual machine assembler file</param>
		/// <returns>The virtual machine recently created or null if errors were produced on compiling.</returns>
		private static VirtualMachine CreateVM(TextReader reader)
		{
			Analyzer analyzer;
			Program program = default(Program);
			MessagesHandler e = new ConsoleMsgHandler("Error");
			MessagesHandler w = new ConsoleMsgHandler("Warning");
			int memorysize;
			
			analyzer= new Analyzer(e,w);
			// Analize fills program through ref; a false result means errors were already printed
			// through handler e.
			if (! analyzer.Analize(reader, ref program)) {
				// Error -> Return null
				Console.WriteLine("File not executed due to compiler errors.\n");
				return null;
			}
			
			memorysize = program.SymbolicInfo.MemorySize;
			// A memory size of zero falls back to 1024.
			if (memorysize == 0) memorysize=1024;
			return new VirtualMachine(program, memorysize, new ConsoleESManager());
		}
	}
}
