// Stands in for the MP1 program's part in an update: it creates Executor as an IUpdate and runs it on the MP1 root directory.
using System;
using ES3000ENT.Framework.InterfaceMP1;
using ES3000ENT.Framework.MP1.MPIUpdate;

namespace ES3000ENT.Framework.MP1.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            IUpdate update = new Executor();
            // Needs the MP1 root as first argument; with none, args[0] throws
            // IndexOutOfRangeException.
            update.Execute(args[0]);
            Console.WriteLine("Update 3.0.1066.0026 done in " + args[0]);
        }
    }
}
