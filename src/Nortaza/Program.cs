namespace Nortaza
{
    class Program
    {
        /// <summary>
        /// Empty entry point that does nothing.
        /// </summary>
        static void Main(string[] args)
        {
        }
    }
}
