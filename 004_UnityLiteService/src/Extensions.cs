namespace Unity_Lite_Service
{
    /// <summary>
    /// The third-party programs the service looks after on the unit.
    /// </summary>
    public class Extensions
    {
        public Classes.Extensions.Splashtop Splashtop { get; } = new Classes.Extensions.Splashtop();
        public Classes.Extensions.BroadSign BroadSign { get; } = new Classes.Extensions.BroadSign();
    }
}
