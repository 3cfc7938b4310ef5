/*
 * Patches a file in place: it finds the first run of bytes equal to the whole content of a second
 * file and overwrites it with the content of a third file of the same length. Main reads all three
 * files into byte arrays through FileStreams opened for read/write, checks that the search and
 * replace files have equal lengths, and calls IndexOf to find the match in the source bytes. The
 * replacement is copied into the source array at that offset. The whole array is then written back
 * from the start of the first file's stream, so the file keeps its size.
 */
namespace ConsoleApplication29
{
    using System;
    using System.IO;
    using System.Text;

    class Program
    {
        // Returns the index of the first occurrence of a byte array within another byte array
        private static int IndexOf(byte[] srcBytes, byte[] searchBytes)
        {
            if (srcBytes == null)
            {
                return -1;
            }
            if (searchBytes == null)
            {
                return -1;
            }
            if (srcBytes.Length == 0)
            {
                return -1;
            }
            if (searchBytes.Length == 0)
            {
                return -1;
            }
            if (srcBytes.Length < searchBytes.Length)
            {
                return -1;
            }

            // The upper bound keeps i + j inside srcBytes: with a source of 5 bytes and a pattern
            // of 2, the last start tried is 3.
            for (int i = 0; i <= srcBytes.Length - searchBytes.Length; i++)
            {
                if (srcBytes[i] == searchBytes[0])
                {
                    // For a one-byte pattern, the first-byte hit is already a full match, so the
                    // inner loop is skipped.
                    if (searchBytes.Length == 1) { return i; }
                    bool matched = true;
                    for (int j = 1; j < searchBytes.Length; j++)
                    {
                        if (srcBytes[i + j] != searchBytes[j])
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (matched)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        static void Main(string[] args)
        {                        
            // Registering the code pages provider makes Encoding.GetEncoding(1252) available on
            // .NET Core, where it otherwise throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Console.WriteLine("*******************************************************");
            Console.WriteLine("* Binary HEX replace tool                             *");
            Console.WriteLine("*  Usage:                                             *");
            Console.WriteLine("*    bhrt.exe file1 file2 file3                       *");
            Console.WriteLine("*  This utility would search file2 content in file1,  *");
            Console.WriteLine("*  and replace it with file3                          *");
            Console.WriteLine("*******************************************************");
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine(i.ToString() +"  "+ args[i]);
            }
            // With any other argument count, only this message is printed and no file is opened.
            if (args.Length != 3)
            {
                Console.WriteLine("Please input 3 file names");
            }
            else
            {
                FileStream fs1, fs2, fs3;
                BinaryReader file1, file2, file3;
                byte[] searchbytes, sourcebytes, replacebytes;
                
                try
                {
                    fs1 = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);                    
                    // The encoding given to BinaryReader affects only character reads;
                    // Read(byte[], int, int) copies raw bytes.
                    file1 = new BinaryReader(fs1, Encoding.GetEncoding(1252));
                    sourcebytes = new byte[fs1.Length];
                    file1.Read(sourcebytes, 0, (int)fs1.Length);

                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine("Exiting");
                    // On an open or read failure, the message is shown and the program waits for a
                    // key before exiting, so files listed later are never opened.
                    System.Console.ReadKey();
                    return;
                }
                finally
                {

                }

                try
                {
                    fs2 = new FileStream(args[1], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);                    
                    file2 = new BinaryReader(fs2, Encoding.Default);
                    searchbytes = new byte[fs2.Length];
                    file2.Read(searchbytes, 0, (int)fs2.Length);

                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine("Exiting");
                    System.Console.ReadKey();
                    return;
                }
                finally
                {

                }

                try
                {                    
                    fs3 = new FileStream(args[2], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    file3 = new BinaryReader(fs3, Encoding.Default);                    
                    replacebytes = new byte[fs3.Length];
                    file3.Read(replacebytes, 0, (int)fs3.Length); 

                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine("Exiting");
                    System.Console.ReadKey();
                    return;
                }
                finally
                {

                }

                // Equal lengths mean the replacement covers exactly the matched bytes, so the
                // patched array still matches the first file's length when it is written back.
                if (fs2.Length != fs3.Length) 
                {
                    Console.WriteLine("Search file length is NOT equal to replace file ");
                    return;
                }                                

                // Only the first occurrence is replaced; later matches stay unchanged.
                int matchIndex = IndexOf(sourcebytes, searchbytes);
                if (matchIndex == -1) 
                {
                    Console.WriteLine("Can't find the data in your source file");
                    Console.ReadKey();
                    return;
                }

                // Safe because IndexOf only returns matchIndex where matchIndex + searchbytes.Length
                // fits in sourcebytes, and replacebytes has the same length.
                for (int i = 0; i < fs2.Length; i++)
                {
                    sourcebytes[matchIndex+i] = replacebytes[i];                    
                }

                // Reading the file left the stream position at its end, so without rewinding, the
                // write would append the bytes after the original content.
                fs1.Seek(0, SeekOrigin.Begin);
                fs1.Write(sourcebytes,0, (int)fs1.Length);

                // Closing fs1 flushes the buffered write to disk before the success message is
                // printed.
                fs1.Close();
                fs2.Close();
                fs3.Close();

                Console.WriteLine("Patch completed!");
                
            }
        }
    }
}
