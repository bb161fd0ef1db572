namespace Lib
{
    public interface IGreeter
    {
        string Greet(string name);
    }

    public class Greeter : IGreeter
    {
        public string Prefix;

        public Greeter(string prefix)
        {
            Prefix = prefix;
        }

        public string Greet(string name)
        {
            return Greet(name, 1);
        }

        public string Greet(string name, int times)
        {
#if TRACE
            System.Console.WriteLine(name);
#endif
            return string.Join(" ", System.Linq.Enumerable.Repeat(Prefix + " " + name, times));
        }
    }
}
