/*
 * Runs the bhrt program as a separate dotnet process against three ASCII files in a fresh temp
 * folder, then checks its console output and whether file1 was rewritten. Each test writes its
 * files with Files, passes their paths to Run, and reads file1 back with Read. xUnit builds a new
 * instance per test, so each test gets its own folder, which Dispose removes.
 */
namespace ConsoleApplication29.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Xunit;

    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance, so tests never share files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("bhrt").FullName;

        public void Dispose()
        {
            // Recursive delete also removes the three files that Files wrote.
            Directory.Delete(dir, true);
        }

        // Writes file1, file2 and file3 into the temp folder and returns their paths.
        private string[] Files(string source, string search, string replace)
        {
            string[] contents = { source, search, replace };
            string[] paths = new string[3];
            for (int i = 0; i < 3; i++)
            {
                paths[i] = Path.Combine(dir, "file" + (i + 1));
                // ASCII gives one byte per character, so tests can compare file bytes as plain
                // strings.
                File.WriteAllBytes(paths[i], Encoding.ASCII.GetBytes(contents[i]));
            }
            return paths;
        }

        // Starts bhrt as a user does; redirected input makes its key pause throw right away.
        private static string Run(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // bhrt.dll is expected to sit beside the test assembly in its output folder.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "bhrt.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                // Stderr is drained in the background so a full error pipe cannot stall the child
                // while stdout is read to its end.
                process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string Read(string path)
        {
            return Encoding.ASCII.GetString(File.ReadAllBytes(path));
        }

        [Fact]
        public void PatchReplacesOnlyTheFirstFullMatch()
        {
            // "AB" at index 1 is followed by x, so the first full "ABC" starts at index 4 and
            // becomes "123"; the one at index 8 stays.
            string[] files = Files("xABxABCyABCz", "ABC", "123");
            Assert.Contains("Patch completed!", Run(files));
            Assert.Equal("xABx123yABCz", Read(files[0]));
        }

        [Fact]
        public void WrongArgumentCountAsksForThreeFiles()
        {
            string[] files = Files("xABCx", "ABC", "123");
            Assert.Contains("Please input 3 file names", Run(files[0], files[1]));
        }

        [Fact]
        public void LengthMismatchLeavesFile1Unchanged()
        {
            string[] files = Files("xABCx", "ABC", "12");
            Assert.Contains("Search file length is NOT equal to replace file", Run(files));
            Assert.Equal("xABCx", Read(files[0]));
        }

        [Fact]
        public void NoMatchLeavesFile1Unchanged()
        {
            string[] files = Files("xABxBCx", "ABC", "123");
            Assert.Contains("Can't find the data in your source file", Run(files));
            Assert.Equal("xABxBCx", Read(files[0]));
        }

        [Fact]
        public void MissingFilePrintsItsErrorThenExiting()
        {
            string[] files = Files("xABCx", "ABC", "123");
            File.Delete(files[1]);
            string[] lines = Run(files).Split('\n');
            // TrimEnd drops a trailing "\r" left by the split on Windows line endings.
            int exiting = Array.FindIndex(lines, line => line.TrimEnd() == "Exiting");
            // Requiring an index above zero guarantees there is a previous line, which must hold
            // the deleted file2 path.
            Assert.True(exiting > 0);
            Assert.Contains(files[1], lines[exiting - 1]);
            Assert.Equal("xABCx", Read(files[0]));
        }

        [Theory]
        [InlineData("xyAz", "A", "9", "xy9z", "Patch completed!")]
        [InlineData("xyABC", "ABC", "123", "xy123", "Patch completed!")]
        [InlineData("xyABC", "", "", "xyABC", "Can't find the data in your source file")]
        public void SearchRules(string source, string search, string replace, string expected, string message)
        {
            string[] files = Files(source, search, replace);
            Assert.Contains(message, Run(files));
            Assert.Equal(expected, Read(files[0]));
        }
    }
}
