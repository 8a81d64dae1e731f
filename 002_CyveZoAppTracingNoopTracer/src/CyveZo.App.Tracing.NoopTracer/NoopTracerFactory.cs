/*
 * Returns a new NoopTracer, whose methods do nothing, on each call.
 */
namespace CyveZo.App.Tracing
{
    public static class NoopTracerFactory
    {
        public static ITracer Create()
        {
            return new NoopTracer();
        }
    }
}
