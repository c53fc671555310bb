/*
 * Updates an application in place: it stops every running process with the application's name,
 * then, for each of four fixed file names, keeps the current copy in memory, deletes it and
 * downloads a replacement from a base URL. The URL comes from the first argument or a built-in
 * default. If a download throws, the saved bytes are written back and the program waits for a key
 * before continuing. Finally it restarts the application's executable.
 */
using System;
using System.IO;
using System.Net;

namespace AlvaLin
{
    class Program
    {
        static void Main(string[] args)
        {
            var beldeBexERPProcess=System.Diagnostics.Process.GetProcessesByName("BeldeBex.v2.Win");
            foreach (var process in beldeBexERPProcess)
            {
                process.Kill();
                // Waiting for exit lets the process release its files, so the deletes below do not
                // fail on locked executables or libraries.
                process.WaitForExit();
            }
            Console.WriteLine(@"
                    ____   ____.__        __ __________               ______________________________ 
                    \   \ /   /|__| _____/  |\______   \____   __ __  \_   _____|______   \______   \
                     \   Y   / |  |/ __ \   __\       _|__  \ |  |  \  |    __)_ |       _/|     ___/
                      \     /  |  \  ___/|  | |    |   \/ __ \|  |  /  |        \|    |   \|    |    
                       \___/   |__|\___  >__| |____|_  (____  /____/  /_______  /|____|_  /|____|    
                                       \/            \/     \/                \/        \/           
            ");
            System.Threading.Thread.Sleep(1000);
            // Each file name is appended by plain concatenation, so a supplied base URL needs its
            // trailing slash.
            string sourceURL = args.Length > 0 ? args[0] : "https://raw.githubusercontent.com/appmaintainer/beldebex_v2/master/";
            Console.WriteLine("Bat dau thuc hien tai file tu: " + sourceURL);
            Console.WriteLine("-------------------------------");
            string[] filesToUpdate = {"MELNERAUtilities.dll", "BeldeBex.v2.Win.exe", "Main.Module.dll", "BeldeBex.v2.Module.Win.dll" };
            foreach (var file in filesToUpdate)
            {
                var path = System.Environment.CurrentDirectory;
                string _filePath = path + string.Format("\\{0}", file);
                // Null marks that no earlier copy existed, so a failed download then leaves the
                // file absent.
                byte[] _oldFile = null;
                if (File.Exists(_filePath))
                {
                    _oldFile = File.ReadAllBytes(_filePath);
                    // Deleting before downloading means only the in-memory bytes guard against a
                    // failed transfer.
                    File.Delete(_filePath);
                }
                try
                {
                    Console.WriteLine("Bat dau tai file " + file);
                    Uri url = new Uri(sourceURL + file);
                    System.Net.WebClient wc = new WebClient();
                    System.Net.ServicePointManager.Expect100Continue = true;
                    // This assignment is process-wide and replaces any other enabled protocols,
                    // allowing only TLS 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    wc.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.33 Safari/537.36");
                    wc.DownloadFile(url, path + string.Format("\\{0}", file));
                    Console.WriteLine("Hoan thanh tai file: " + file);
                    Console.WriteLine("-------------------------------");
                }
                catch (Exception ex)
                {
                    if (_oldFile != null)
                    {
                        File.WriteAllBytes(_filePath, _oldFile);
                    }
                    Console.WriteLine(@"Phat sinh loi: " + ex);
                    Console.WriteLine(ex);
                    Console.ReadKey();
                }
                
            }
            System.Threading.Thread.Sleep(3000);
            // This runs even after failed downloads, since errors are only reported and the loop
            // moves on.
            System.Diagnostics.Process.Start("BeldeBex.v2.Win.exe");
        }
    }
}
