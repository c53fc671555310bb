// Stand-in for the ERP: it says that it started, and in which folder, then exits.
using System;

namespace BeldeBex
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("BeldeBex.v2.Win started in " + Environment.CurrentDirectory);
        }
    }
}
