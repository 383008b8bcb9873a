namespace Torvoza.Core
{
    public enum EditStatus { View, New, Edit }

    public static class GlobalObject
    {
        /// <summary>The signed-in user.</summary>
        public static string UserID { get; set; }
    }
}
