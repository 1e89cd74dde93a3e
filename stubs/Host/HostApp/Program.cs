// Stand-in for the host program: starts the module the way the host does.
namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "map")
                MapExample.Run(args);
            else if (args.Length > 0 && args[0] == "records")
                RecordImportExample.Run(args);
        }
    }
}
