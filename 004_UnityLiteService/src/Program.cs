namespace Unity_Lite_Service
{
    static class Program
    {
        static void Main()
        {
            ConfigureService.Configure();
        }
    }
}
