/*
 * Entry point that hands the command-line arguments straight to console.ConsoleMain.
 */
namespace AnyplaceUSB
{
    class Program
    {
        static void Main(string[] args)
        {
            console.ConsoleMain(args);
        }
    }
}
