namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Console.WriteLine("start: the first scene is not built yet");
            return 0;
        }
    }
}
