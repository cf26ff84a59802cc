namespace Solvono.Shared.Extensions
{
    public static class ObjectExtensions
    {
        // Applies a change to an object and returns it, for use inside projections
        public static T With<T>(this T source, Action<T> change)
        {
            // For a class the action changes the returned object itself. For a struct T it
            // receives a copy, so source comes back unchanged. A null source is passed to change
            // as is.
            change(source);
            return source;
        }
    }
}
