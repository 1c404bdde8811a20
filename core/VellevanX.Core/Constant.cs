namespace VellevanX.Core
{
    /// <summary>Event ids and categories of the event-log entries the site writes.</summary>
    public static class Constant
    {
        public enum EventID { General_Issue = 1000 }

        public enum EventCategory { General = 1 }
    }
}
