// Stand-in for the game's servers: a plain console program on 127.0.0.1 (see README).
namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Console.WriteLine("servers stand-in: nothing served yet");
            return 0;
        }
    }
}
