/*
 * Splits one file into numbered part files in a target folder and joins an ordered list of files
 * back into one, either as text read through a detected encoding or as raw bytes. The public
 * SplitFile and MergeFile pick a path from their IsTxt flag and hand off to private or overloaded
 * workers. The text paths first call GetFileEncodeType, which reads the first two bytes of a file
 * to choose an encoding. Both split paths build part names with GetFileFirstName and
 * GetFileLastName, giving names such as part_1.txt, part_2.txt. Large inputs are streamed in
 * chunks of up to 1MB or maxsize, so the whole file is never held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace SplitMergeFile
{    
    /// <summary>
    /// 分割与合并文件的封装库
    /// </summary>
    public class Easyfile
    {
        /// <summary>
        /// Holds the IsTxt value of the latest SplitFile call, which chooses between text and byte
        /// splitting.
        /// </summary>
        private bool isTxtS = true;
        private bool isTxtM = true;

        /// <summary>
        /// 注册代码页编码，使GB2312等编码可用
        /// </summary>
        static Easyfile()
        {
            // The static constructor runs once, before first use, so that
            // Encoding.GetEncoding("gb2312") in SplitTxt can resolve a code page encoding instead
            // of throwing.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// 分割文件
        /// </summary>
        /// <param name="filepath">文件完整路径</param>
        /// <param name="newpath">分割后的文件存放路径</param>
        /// <param name="maxsize">如果是文本分割按照字符数,其他文件按照字节</param>
        /// <param name="newname">分割后的文件名</param>
        /// <param name="IsTxt">默认为true，如果为false可以分割非文本文件</param>
        /// <returns>是否分割成功</returns>
        public bool SplitFile(string filepath, string newpath, int maxsize,string newname="newfile",bool IsTxt=true)
        {
            isTxtS = IsTxt;
            if (isTxtS)
            {
                var type = GetFileEncodeType(filepath, IsTxt);
                if (type == null)
                {
                    throw new Exception("暂不支持非文本格式的分割！");
                }
                // The result is SplitTxt's own value, which is false if anything throws while the
                // parts are being written.
                return SplitTxt(filepath, newpath, maxsize, newname, type);
            }
            else
            {
                // With four arguments, the private overload below is chosen over this public one,
                // because C# prefers the candidate that needs no omitted optional parameter. Its
                // return value is not used.
                SplitFile(filepath, newpath, maxsize, newname);
            }
            // The byte split shows its failures as exceptions.
            return true;
        }

        /// <summary>
        /// 合并文件
        /// </summary>
        /// <param name="filepath">每一个文件的完整路径，传入的List一次按照顺序传入文件，合并方法时按此List的顺序去合并文件</param>
        /// <param name="newfile">合并后的新文件名称</param>
        /// <param name="isTxt">可以合并Txt文本和其他的类型的文件</param>
        /// <returns>是否合并成功，合并时请注意顺序引起的错误问题，可以都是text文本，不可以部分文本部分非文本文件合并</returns>
        public bool MergeFile(List<string> filepath ,string newfile, bool IsTxt=true)
        {
            if (IsTxt)
            {
                // MergeTxtFile's IsTxt takes its default of true here, so its encoding detection
                // falls back to Encoding.Default rather than null.
                MergeTxtFile(filepath, newfile);
            }
            else
            {
                // As with SplitFile, two arguments bind to the two-parameter byte overload rather
                // than to this method.
                MergeFile(filepath, newfile);
            }
            return true;
        }

        /// <summary>
        /// 合并非text格式的文件
        /// </summary>
        /// <param name="filepath">每一个文件的完整路径，传入的List一次按照顺序传入文件，合并方法时按此List的顺序去合并文件</param>
        /// <param name="newfile">合并后的新文件名称</param>
        /// <returns></returns>
        public bool MergeFile(List<string> filepath, string newfile)
        {
            // 新建并打开文件的同时，返回一个FileStream （文件流）对象
            FileStream newfilestream = new FileStream(newfile, FileMode.Create, FileAccess.Write);
            // 将打开的文件包装到BinaryWriter对象中，以便执行写入操作
            using BinaryWriter nfsBW = new BinaryWriter(newfilestream);

            // Inputs are appended strictly in list order. An empty list produces an empty output
            // file.
            for (int i = 0; i < filepath.Count; i++)
            {
                string currentFilePath = filepath.ElementAt(i);                             // 获得当前要读文件的路径
                FileStream cfsFS = new FileStream(currentFilePath, FileMode.Open, FileAccess.Read);   // 新建初始文件的流对象,以指定的模式打开指定路径的文件
                BinaryReader cfsBR = new BinaryReader(cfsFS);                         // 将打开的文件包装到BinaryReader对象中，以便执行读取操作

                const int iN = 1048576;                                               // 设定 每次读取1MB
                long cfl = cfsFS.Length;                                              // 获得当前文件的长度

                // cfl drops by a full 1MB on every pass, even after a shorter final read. For
                // example, a 2.5MB file reads 1MB, 1MB and then 0.5MB while cfl goes
                // 2.5→1.5→0.5→-0.5, which ends the loop.
                while (cfl > 0)       // 如果剩余文件长度为0，则停止
                {
                    byte[] bFile;                                                     // 新建一个字节
                    if (cfl > iN)
                    {
                        bFile = cfsBR.ReadBytes(iN);                                  // 剩余文件长度>1024*1024则读取1MB
                    }
                    else
                    {
                        bFile = cfsBR.ReadBytes((int)cfl);                            // 剩余文件长度<1MB则一次性读取完
                    }
                    nfsBW.Write(bFile);
                    cfl -= iN;
                }

                // Closing each input inside the loop keeps at most one source file open at a time.
                cfsFS.Close();   // 关闭读取的文件，执行完一次内存就会被释放了，这样不至于 内存"爆了"
            }

            // Closing the writer flushes the buffered bytes and closes newfilestream with it.
            nfsBW.Close();       // 关闭成功创建的文件

            return true;
        }

        /// <summary>
        /// 合并文本格式的文件
        /// </summary>
        /// <param name="filepath">每一个文件的完整路径，传入的List一次按照顺序传入文件，合并方法时按此List的顺序去合并文件</param>
        /// <param name="newfile">合并后的新文件名称</param>
        /// <returns></returns>
        public  bool MergeTxtFile(List<string> filepath, string newfile,bool IsTxt=true)
        {
            isTxtM = IsTxt;
            // The first file's encoding governs the output file and the reader for every input.
            // Reading element 0 means the list must not be empty.
            var filetype = GetFileEncodeType(filepath.ElementAt(0), IsTxt);
            if (filetype == null)
            {
                throw new Exception("暂不支持非文本格式的合并！");
            }
            int N = 1048576;//设定1MB
            // The StreamWriter below also overwrites because of its false append flag, so this
            // delete only clears the way beforehand.
            if (File.Exists(newfile))
            {
                File.Delete(newfile);
            }
            // 新建并打开文件的同时，返回一个FileStream （文件流）对象
            using StreamWriter nfsSW = new StreamWriter(newfile, false, filetype);
            for (int i = 0; i < filepath.Count; i++)
            {
                using StreamReader cfsSR = new StreamReader(filepath.ElementAt(i), filetype);
                // Each file must detect to the same encoding as the first. Otherwise the merge
                // stops with an exception, and the files already copied stay in the disposed
                // output.
                var thisfiletype= GetFileEncodeType(filepath.ElementAt(i), IsTxt);
                if (thisfiletype!=filetype)
                {
                    throw new Exception("为避免乱码，暂不支持不同格式文件的合并！");
                }
                FileInfo fileinfo = new FileInfo(filepath.ElementAt(i));
                // The file's byte length bounds the reads. For example, a 500-byte file gets one
                // buffer of 500 chars, while a 3MB file gets 1MB-char buffers until EndOfStream is
                // reached.
                int len = (int)fileinfo.Length;
                while (!cfsSR.EndOfStream)
                {
                    char[] bFile;//新建存放每次读取的字符，临时的
                    int count;//实际读取的字符数
                    if (len < N)
                    {
                        bFile = new char[len];
                        count = cfsSR.Read(bFile, 0, len);
                    }
                    else
                    {
                        bFile = new char[N];
                        count = cfsSR.Read(bFile, 0, N);
                    }
                    // Only count chars are written, so a short final read does not append the
                    // unused end of the buffer.
                    nfsSW.Write(bFile, 0, count);
                    len -= N;
                }
                cfsSR.Close();//关闭读取的文件，执行完一次内存就会被释放了，这样不至于 内存爆了
            }
            nfsSW.Close();//关闭成功创建的文件
            return true;
        }

        /// <summary>
        /// 分割Txt文件
        /// </summary>
        /// <param name="filepath">原始文件</param>
        /// <param name="newpath">分割后的文件路径</param>
        /// <param name="filetype">文件类型</param>
        /// <param name="newname">分割后的文件名</param>
        /// <param name="maxsize">文本字符数量</param>
        /// <returns></returns>
        private bool SplitTxt(string filepath, string newpath, int maxsize, string newname ,Encoding filetype)
        {
            // 这里是设置你要存到指定文件夹的路径
            if (!Directory.Exists(newpath))
            {
                // The folder is created when it is missing, so the part files below can be opened
                // without failing on the path.
                Directory.CreateDirectory(newpath);
            }
            // Part numbering starts at 1, which gives the first part the suffix _1.
            var number = 1;//文件数量
            StreamReader cfsSR;
            FileInfo fileinfo = new FileInfo(filepath);
            int len = (int)fileinfo.Length;//获得文件长度
            // The chunk size is divided here, so for UTF-8 a maxsize of 3000 gives parts of 1000
            // characters and a maxsize of 1 or 2 gives parts of 1 character. The test compares the
            // Encoding object itself, so it holds only when detection returned Encoding.UTF8.
            if (filetype == Encoding.UTF8)//如果为utf-8
            {
                maxsize = maxsize > 0 && maxsize < 3 ? 1 : maxsize / 3;
            }
            else if (filetype == Encoding.GetEncoding("gb2312"))//如果为GB2312
            {
                // GB2312 parts get half the requested count. For example, 3000 becomes 1500
                // characters per part.
                maxsize = maxsize / 2;
            }
            //开始读文件
            cfsSR= new StreamReader(filepath, filetype);//以指定的filetype模式打开指定路径的文件，包装到StreamReader对象中
            try
            {
                while (!cfsSR.EndOfStream)
                {
                    var lastname = GetFileLastName(newname);//获得文件名的最后位置
                    var firstname = GetFileFirstName(newname);//获得文件名的第一位置
                    // For example, newname "part.txt" gives "part_1.txt", and "part" with no dot
                    // gives "part_1".
                    firstname = firstname + "_" + number + lastname;//获得文件名称_数量.扩展名
                    if (File.Exists(newpath + "/" + firstname))
                    {
                        File.Delete(newpath + "/" + firstname);
                    }
                    StreamWriter nfsSW = new StreamWriter(newpath + "/" + firstname, false, filetype);// 新建并打开文件的同时，返回一个FileStream （文件流）对象
                    // 将打开的文件包装到StreamWriter对象中，以便执行写入操作
                    char[] bFile;//新建存放每次读取的字符，临时的  
                    int count;//实际读取的字符数
                    // Each pass fills one part with maxsize chars, or with the remaining len once
                    // len is smaller. For example, len 2500 with maxsize 1000 gives parts of 1000,
                    // 1000 and 500 until EndOfStream.
                    if (len >= maxsize)
                    {
                        bFile = new char[maxsize];
                        count = cfsSR.Read(bFile, 0, maxsize);
                    }
                    else
                    {
                        bFile = new char[len];
                        count = cfsSR.Read(bFile, 0, len);
                    }
                    nfsSW.Write(bFile, 0, count);//写入
                    // When a part would end on the first half of a surrogate pair, one more char
                    // is read so the pair stays together. That part then holds maxsize+1 chars.
                    if (count > 0 && char.IsHighSurrogate(bFile[count - 1]))
                    {
                        nfsSW.Write((char)cfsSR.Read());//代理对的后半个字符也写入此文件，不拆开一个字符
                    }
                    nfsSW.Close();//关闭
                    len -= maxsize;//计算剩余长度
                    number++;
                } 
            }
            catch
            {
                // Part files written before the failure are left in the folder. The source reader
                // is closed before false is returned.
                cfsSR.Close();
                return false;
            }
            cfsSR.Close();//关闭初始文件
            return true;
        }

        /// <summary>
        /// 分割非Text格式的文件
        /// </summary>
        /// <param name="filepath">原始文件</param>
        /// <param name="newpath">分割后的文件路径</param>
        /// <param name="maxsize">分割大小</param>
        /// <param name="newname">分割后的文件名</param>
        /// <returns></returns>
        private bool SplitFile(string filepath, string newpath, int maxsize, string newname)
        {
            // 这里是设置你要存到指定文件夹的路径
            if (!Directory.Exists(newpath))
            {
                Directory.CreateDirectory(newpath);//如果不存在就创建目录
            }
            FileStream cfsFS = new FileStream(filepath, FileMode.Open, FileAccess.Read);// 新建初始文件的流对象
            BinaryReader cfsBR = new BinaryReader(cfsFS);  // 新建初始文件的二进制对象

            // The loop works on byte positions. For example, 2500 bytes with maxsize 1000 gives _1
            // and _2 of 1000 bytes and _3 of 500 bytes, and an empty file gives no parts.
            var len = cfsFS.Length;//获得文件长度
            long currentpos=0;//当前文件长度
            var number = 1;//文件标识           
            // The name pieces are computed once, because every part shares them and only number
            // changes.
            var firstname = GetFileFirstName(newname);//获得文件名的第一位置
            var lastname = GetFileLastName(newname);//获得文件名的最后位置
            string newfilepath;//新文件地址
            FileStream nfsFS=null;
            BinaryWriter nfsBW=null;
            while (currentpos<len)//进行循环
            {
                int readnumber;//读取文件的长度
                if (maxsize> len-currentpos)
                {
                    readnumber = (int)(len-currentpos);
                }
                else
                {
                    readnumber = maxsize;
                }
                newfilepath = newpath + "/" + firstname + "_" + number + lastname;//新文件名
                // FileMode.Create overwrites any existing part with the same name.
                nfsFS = new FileStream(newfilepath, FileMode.Create, FileAccess.Write);// 新建并打开文件的同时，返回一个FileStream （文件流）对象
                // 将打开的文件包装到BinaryWriter对象中，以便执行写入操作
                nfsBW = new BinaryWriter(nfsFS);
                //读取文件
                byte[] bFile = cfsBR.ReadBytes(readnumber);
                //写入文件
                nfsBW.Write(bFile);
                //计算剩余长度
                currentpos += readnumber;
                //标识增加
                number += 1;
                // Closing the FileStream releases the part file before the next one is opened.
                nfsFS.Close();
            }
            cfsFS.Close();//关闭初始文件
            return true;
        }

        /// <summary>
        /// 获得文本的编码类型
        /// </summary>
        /// <param name="filename">文本文件完整地址</param>
        /// <param name="flag">默认为默认编码方式，如果为false则不允许采用其他编码方式</param>
        /// <returns>返回文件的编码类型，不支持时返回null</returns>
        public Encoding GetFileEncodeType(string filename,bool flag)
        {
            // 新建初始文件的流对象,以指定的模式打开指定路径的文件
            FileStream cfsFS = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader cfsBR = new BinaryReader(cfsFS); // 新建初始文件的二进制对象
            // 检测开头两个byte确定编码方式
            byte[] bom = cfsBR.ReadBytes(2);
            Encoding encodetype;
            // Only a first byte of 0xEF or above counts as a byte order mark; any other first byte,
            // or a file shorter than two bytes, returns the default encoding when flag is true, and
            // null when it is false.
            if (bom.Length == 2 && bom[0] >= 0xef)
            {
                // Only EF BB is matched for UTF-8. The third byte of the mark is not read.
                if (bom[0] == 0xef && bom[1] == 0xbb)
                {
                    //UTF8
                    encodetype =  Encoding.UTF8;

                }
                else if (bom[0] == 0xfe && bom[1] == 0xff)
                {
                    //UTF16BE
                    encodetype= Encoding.BigEndianUnicode;
                }
                else if (bom[0] == 0xff && bom[1] == 0xfe)
                {
                    //UTF16LE
                    encodetype = Encoding.Unicode;
                }
                else
                {
                    // A first byte of 0xEF or above that matches no known mark gives
                    // Encoding.Default whatever flag is.
                    encodetype = Encoding.Default;
                }
            }
            else
            {
                if (flag)
                {
                    encodetype = Encoding.Default;
                }
                else
                {
                    encodetype = null;
                }
            }
            // The stream is closed before returning, so the caller can reopen the same file
            // straight away.
            cfsFS.Close();
            return encodetype;
        }

        /// <summary>
        /// 获得新文件名的标识前缀
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetFileFirstName(string value)
        {
            // Strips the text from the last dot onward. For example, "a.b.txt" gives "a.b", ".txt"
            // gives "", and a name with no dot is returned unchanged.
            var valueb = value;
            if ((value.LastIndexOf(".")) >= 0)
            {
                valueb = value.Remove(value.LastIndexOf("."));
            }
             return valueb;
        }

        /// <summary>
        /// 获得文件名的扩展名
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetFileLastName(string value)
        {
            // Returns the text from the last dot onward, dot included. For example, "a.b.txt"
            // gives ".txt", and a name with no dot gives "".
            string lastname = "";
            if ((value.LastIndexOf(".")) >= 0)
            {
                lastname = value.Substring((value.LastIndexOf(".")));
            }
                return lastname;
        }
    }
}
