namespace Utf8Json.Resolvers
{
    /// <summary>
    /// Stand-in for Utf8Json's standard resolvers: they hold no formatters of their own, so
    /// JsonSerializer falls back to its built-in object mapping; ExcludeNull leaves null members
    /// out of the written JSON.
    /// </summary>
    public sealed class StandardResolver : IJsonFormatterResolver
    {
        public static readonly IJsonFormatterResolver Default = new StandardResolver(false);
        public static readonly IJsonFormatterResolver ExcludeNull = new StandardResolver(true);

        internal bool ExcludesNull { get; }

        private StandardResolver(bool excludeNull)
        {
            ExcludesNull = excludeNull;
        }

        public IJsonFormatter<T> GetFormatter<T>()
        {
            return null;
        }
    }
}
