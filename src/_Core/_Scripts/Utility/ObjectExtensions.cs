namespace _Core._Scripts.Utility
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The object as T, or null when it is not a T.
        /// </summary>
        public static T As<T>(this object obj) where T : class
        {
            return obj as T;
        }
    }
}
