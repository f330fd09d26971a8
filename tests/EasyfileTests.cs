/*
 * Tests Easyfile's split, merge and encoding detection against files in a temporary folder, which
 * Dispose deletes along with its contents. Text cases encode one shared string with or without its
 * encoding's preamble, split it, collect the numbered parts and compare their contents or the
 * merged bytes with the input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SplitMergeFile.Tests
{
    public class EasyfileTests : IDisposable
    {
        // 😀 是一个代理对，占下标8和9，正好跨过每份3个或9个字符的分界
        private const string Text = "第一行 face😀 split\n第二行 merge\r\n第三行 end";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("easyfile").FullName;
        private readonly Easyfile easyfile = new Easyfile();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, byte[] data)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static byte[] Encode(string webname, bool mark)
        {
            var encoding = Encoding.GetEncoding(webname);
            var body = encoding.GetBytes(Text);
            // When mark is true, the encoding's preamble is placed in front of the body, so the
            // same text can be written with or without one.
            return mark ? encoding.GetPreamble().Concat(body).ToArray() : body;
        }

        // 按编号列出分割后的文件 name_1.ext, name_2.ext ...
        private static List<string> Parts(string folder, string name, string ext)
        {
            var parts = new List<string>();
            for (var i = 1; File.Exists(Path.Combine(folder, name + "_" + i + ext)); i++)
            {
                parts.Add(Path.Combine(folder, name + "_" + i + ext));
            }
            return parts;
        }

        [Theory]
        [InlineData(9, 12)]
        [InlineData(2, 34)]
        public void TextSplitWritesNumberedPartsEachWithTheMark(int maxsize, int count)
        {
            // The input is UTF-8 with its preamble. Every part must start with those same three
            // bytes, and the parts' text must join back to Text.
            var file = Write("a.txt", Encode("utf-8", true));
            var folder = Path.Combine(dir, "parts");

            var split = Task.Run(() => easyfile.SplitFile(file, folder, maxsize, "a.txt", true));
            if (!split.Wait(TimeSpan.FromSeconds(5)))
            {
                // 分割停不下来时移走文件夹，让它写不下去而返回false
                Directory.Move(folder, folder + "_stop");
            }
            // split.Result waits for the task to end. A split stopped by moving the folder yields
            // false and fails here instead of hanging the run.
            Assert.True(split.Result);

            var parts = Parts(folder, "a", ".txt");
            Assert.Equal(count, parts.Count);
            Assert.All(parts, p => Assert.Equal(Encoding.UTF8.GetPreamble(), File.ReadAllBytes(p).Take(3)));
            Assert.Equal(Text, string.Concat(parts.Select(p => File.ReadAllText(p))));
        }

        [Fact]
        public void ByteSplitCutsFixedSizeParts()
        {
            var data = new byte[2500];
            new Random(1).NextBytes(data);
            var file = Write("a.bin", data);

            Assert.True(easyfile.SplitFile(file, dir, 1000, "p.bin", false));

            var parts = Parts(dir, "p", ".bin");
            // At 1000 bytes per part, 2500 bytes give two full parts and a 500-byte remainder, and
            // the parts joined in order must equal the random input.
            Assert.Equal(new long[] { 1000, 1000, 500 }, parts.Select(p => new FileInfo(p).Length));
            Assert.Equal(data, parts.SelectMany(File.ReadAllBytes));
        }

        [Theory]
        [InlineData("utf-8", true)]
        [InlineData("utf-8", false)]
        [InlineData("utf-16", true)]
        public void TextSplitThenMergeGivesTheFileBack(string webname, bool mark)
        {
            var data = Encode(webname, mark);
            var file = Write("a.txt", data);
            var folder = Path.Combine(dir, "parts");
            var merged = Path.Combine(dir, "merged.txt");

            // A maximum of 9 must yield more than one part, so the merge really joins pieces and
            // must return the input bytes, preamble included.
            Assert.True(easyfile.SplitFile(file, folder, 9, "a.txt"));
            var parts = Parts(folder, "a", ".txt");
            Assert.True(parts.Count > 1);
            Assert.True(easyfile.MergeFile(parts, merged, true));

            Assert.Equal(data, File.ReadAllBytes(merged));
        }

        [Fact]
        public void ByteMergeJoinsPartsInOrder()
        {
            var random = new Random(2);
            // The first chunk is 100 bytes over 1 MiB, so the merge must handle a part larger than
            // that, and the small chunks after it check the order.
            var chunks = new[] { new byte[1048576 + 100], new byte[10], new byte[300] };
            var parts = new List<string>();
            for (var i = 0; i < chunks.Length; i++)
            {
                random.NextBytes(chunks[i]);
                parts.Add(Write("p" + i, chunks[i]));
            }
            var merged = Path.Combine(dir, "merged.bin");

            Assert.True(easyfile.MergeFile(parts, merged, false));

            Assert.Equal(chunks.SelectMany(c => c), File.ReadAllBytes(merged));
        }

        /// <summary>
        /// Each row holds the file bytes, the flag passed to GetFileEncodeType and the expected
        /// result. In the last four rows the expected result is Encoding.Default when the flag is
        /// true and null when it is false, including for an empty file.
        /// </summary>
        public static TheoryData<byte[], bool, Encoding> Marks => new TheoryData<byte[], bool, Encoding>
        {
            { new byte[] { 0xEF, 0xBB, 0xBF, 0x61 }, false, Encoding.UTF8 },
            { new byte[] { 0xFF, 0xFE, 0x61, 0x00 }, false, Encoding.Unicode },
            { new byte[] { 0xFE, 0xFF, 0x00, 0x61 }, false, Encoding.BigEndianUnicode },
            { new byte[] { 0x61, 0x62 }, true, Encoding.Default },
            { new byte[] { 0x61, 0x62 }, false, null },
            { new byte[0], true, Encoding.Default },
            { new byte[] { 0xFF }, false, null },
        };

        [Theory]
        [MemberData(nameof(Marks))]
        public void GetFileEncodeTypeReadsTheMark(byte[] data, bool flag, Encoding expected)
        {
            // Assert.Same checks identity, so the method must return these exact shared Encoding
            // instances, not equal copies.
            Assert.Same(expected, easyfile.GetFileEncodeType(Write("e.txt", data), flag));
        }

        [Fact]
        public void TextMergeRefusesPartsOfDifferentEncodings()
        {
            var parts = new List<string> { Write("u8.txt", Encode("utf-8", true)), Write("u16.txt", Encode("utf-16", true)) };

            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            Assert.Throws<Exception>(() => easyfile.MergeFile(parts, Path.Combine(dir, "merged.txt"), true));
        }

        [Fact]
        public void MergeTxtFileRefusesAFileWithNoMarkWhenNotText()
        {
            var parts = new List<string> { Write("plain.txt", Encode("utf-8", false)) };

            // An unmarked UTF-8 part with false as the third argument must raise a plain
            // Exception.
            Assert.Throws<Exception>(() => easyfile.MergeTxtFile(parts, Path.Combine(dir, "merged.txt"), false));
        }

        [Fact]
        public void TextSplitReturnsFalseWhenAPartCannotBeWritten()
        {
            var file = Write("a.txt", Encode("utf-8", true));
            // A directory with the first part's name takes that path, so writing the part fails
            // and SplitFile must return false rather than throw.
            Directory.CreateDirectory(Path.Combine(dir, "a_1.txt"));

            Assert.False(easyfile.SplitFile(file, dir, 9, "a.txt"));
        }
    }
}
