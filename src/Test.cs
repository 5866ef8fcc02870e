namespace SystemCore
{
    class Test
    {
        static void Main(string[] argv) 
        {   
        }
    }
}
