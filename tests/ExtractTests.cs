using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Tests
{
    public class ExtractTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ex-" + Guid.NewGuid().ToString("N"));

        public ExtractTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>Makes a zip holding each (name, text) pair; names may hold folders.</summary>
        public static string Zip(string path, params string[] nameAndText)
        {
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                for (int index = 0; index < nameAndText.Length; index += 2)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(nameAndText[index]).Open()))
                    {
                        writer.Write(nameAndText[index + 1]);
                    }
                }
            }
            return path;
        }

        [Fact]
        public void ExtractPutsEveryPackageIntoTheInstallFolderOverwriting()
        {
            string a = Zip(Path.Combine(folder, "a.zip"), "one.txt", "a", "sub/two.txt", "a2");
            string b = Zip(Path.Combine(folder, "b.zip"), "one.txt", "b", "three.txt", "b3");
            string target = Path.Combine(folder, "out");

            FormRunner run = FormRunner.Run(new[] { "Extract", "pkg=" + a, "pkg=" + b, "dir=" + target });

            Assert.Equal(0, run.Result);
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "one.txt")));
            Assert.Equal("a2", File.ReadAllText(Path.Combine(target, "sub", "two.txt")));
            Assert.Equal("b3", File.ReadAllText(Path.Combine(target, "three.txt")));
            Assert.Contains(run.Statuses, s => s.EndsWith("b.zip"));
        }

        [Fact]
        public void ExtractAndOpenUnpacksBesideTheArchive()
        {
            string a = Zip(Path.Combine(folder, "a.zip"), "docs/readme.txt", "hello");

            FormRunner run = FormRunner.Run(new[] { "ExtractAndOpen", "pkg=" + a });

            Assert.Equal(0, run.Result);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "a", "docs", "readme.txt")));
        }

        [Fact]
        public void ABrokenArchiveEndsTheRunWithResult5()
        {
            string broken = Path.Combine(folder, "broken.zip");
            File.WriteAllText(broken, "not a zip");
            string good = Zip(Path.Combine(folder, "good.zip"), "x.txt", "x");
            string target = Path.Combine(folder, "out");

            FormRunner run = FormRunner.Run(new[] { "Extract", "pkg=" + broken, "pkg=" + good, "dir=" + target, "Finish" });

            Assert.Equal(5, run.Result);
            Assert.False(File.Exists(Path.Combine(target, "x.txt")));
            Assert.DoesNotContain(110, run.Codes);
        }
    }
}
