/*
 * Runs the TextVM entry point in the same process with Console input and output redirected, writes
 * each program to program.txt in the working directory, and compares the printed text. The tests
 * share the Console and that file, so they rely on xUnit running the tests of one class one after
 * another.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace TextVM.Tests
{
	/// <summary>Runs TextVM as a user does and checks what it printed.</summary>
	public class StartTests
	{
		static string Main(string input, params string[] args)
		{
			StringWriter output = new StringWriter();
			Console.SetIn(new StringReader(input));
			Console.SetOut(output);
			// The entry point receives args as its single argument, as if the arguments were typed
			// on the command line.
			Assembly.Load("TextVM").EntryPoint.Invoke(null, new object[] { args });
			return output.ToString();
		}

		static string Run(string program, string input = "")
		{
			File.WriteAllText("program.txt", program);
			return Main(input, "program.txt");
		}

		[Fact]
		public void NoArgumentPrintsUsage()
		{
			Assert.Contains("Syntax: \n  TextVM <filename.txt>", Main(""));
		}

		[Fact]
		public void MissingFileIsReported()
		{
			Assert.StartsWith("The input file could not be opened.\nCould not find file", Main("", "missing.txt"));
		}

		[Fact]
		public void ErrorsStopTheRun()
		{
			Assert.Equal("Warning. line 1: Constant 300 will be truncated.\nError. line 3: Unknown instruction foo.\n"
				+ "Error. line 4: Wrong number of operands.\nError. line 5: x is not a number.\n"
				+ "Error. line 6: Undefined label end.\nFile not executed due to compiler errors.\n\n",
				Run("pushb 300 ' comment\n\nfoo\nouti 2\npush x\njz end\noutb"));
		}

		[Fact]
		public void ExampleSumsIntegers()
		{
			string output = Main("3\nx\n4\n-2\n0\n", "../../../../example.txt");
			Assert.Contains("Wrong integer format. Try again.", output);
			Assert.EndsWith("Integer value: 5\n", output);
		}

		[Fact]
		public void StringsAndFloatsAreReadAndWritten()
		{
			// The two inb read h and then i, and the stack pops them back as ih; 2 times 2.5
			// prints 5.
			Assert.Equal("\r\n[inb] String value: ih\r\n[inf] Float value: 5", Run("inb\ninb\noutb\noutb\ninf\npushf 2.5\nmulf\noutf", "hi\n2\n"));
		}

		[Fact]
		public void TruncationIsAnIncidence()
		{
			// 200 times 200 is 40000, which keeps 16 bits as 40000 - 65536 = -25536.
			Assert.Equal("Warning. line 1: Constant 70000 will be truncated.\n\n- Incidence in line 1: pushi 70000\n\t70000 truncated to 4464.\n"
				+ "\n- Incidence in line 4: mul\n\t40000 truncated to -25536.\n-25536", Run("pushi 70000\npush 200\npush 200\nmul\nouti"));
		}

		[Fact]
		public void DivisionByZeroStopsTheRun()
		{
			Assert.Equal("\nException in line 3: div. Attempted to divide by zero.]\n", Run("push 1\npush 0\ndiv\nouti"));
		}

		[Fact]
		public void MemoryDirectiveSetsTheSize()
		{
			// With 4 bytes, two 2-byte pushes bring SP from 4 to 0, and the third brings it to -2.
			Assert.Equal("\nException in line 4: push 3. Address -2 outside memory.]\n", Run("#memory 4\npush 1\npush 2\npush 3"));
		}

		[Fact]
		public void JumpsFollowTheCondition()
		{
			// 2 < 3 leaves 1, so jnz skips halt.
			Assert.Equal("1", Run("push 2\npush 3\nlt\njnz yes\nhalt\nyes:\npush 1\nouti"));
		}
	}
}
