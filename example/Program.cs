/*
 * Splits the file named on the command line into numbered parts in a folder, merges them back in
 * number order and reports whether the merged copy matches the original byte for byte. Text mode
 * is the default and also prints the detected encoding. A fourth argument of "bin" switches both
 * split and merge to byte mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SplitMergeFile.Example
{
    /// <summary>
    /// 示例：分割文件，再按编号合并，并与原文件比较
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("用法: dotnet run --project example -- FILE FOLDER MAXSIZE [bin]");
                // Exit code 2 marks a usage error, while 1 marks a failed split or any exception.
                return 2;
            }
            var file = args[0];
            var folder = args[1];
            var isTxt = !(args.Length > 3 && args[3] == "bin");
            var name = Path.GetFileName(file);
            var easyfile = new Easyfile();
            try
            {
                // A non-numeric size throws here, which the catch below turns into exit code 1.
                var maxsize = int.Parse(args[2]);
                if (isTxt)
                {
                    Console.WriteLine("编码: " + easyfile.GetFileEncodeType(file, true).WebName);
                }
                if (!easyfile.SplitFile(file, folder, maxsize, name, isTxt))
                {
                    Console.Error.WriteLine("分割失败");
                    return 1;
                }
                // 分割后的文件为 name_1.ext, name_2.ext ...，按编号顺序合并
                var parts = new List<string>();
                var firstname = Path.Combine(folder, Path.GetFileNameWithoutExtension(name));
                var lastname = Path.GetExtension(name);
                // The loop stops at the first missing number, so a gap ends the list early.
                // Because i starts at 1, parts[i - 1] is the entry just added.
                for (var i = 1; File.Exists(firstname + "_" + i + lastname); i++)
                {
                    parts.Add(firstname + "_" + i + lastname);
                    Console.WriteLine(parts[i - 1]);
                }
                var merged = Path.Combine(folder, "merged_" + name);
                easyfile.MergeFile(parts, merged, isTxt);
                var same = File.ReadAllBytes(merged).SequenceEqual(File.ReadAllBytes(file));
                Console.WriteLine(merged + (same ? " 与原文件相同" : " 与原文件不同"));
                // Returns 0 even when the merged copy differs; the difference shows only in the
                // printed line.
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
