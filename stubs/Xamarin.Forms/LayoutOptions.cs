// Stand-in for Xamarin.Forms' LayoutOptions: where a view sits in the space its layout gives it (at the start, in the
// centre or at the end), compared by value.
namespace Xamarin.Forms
{
    public readonly struct LayoutOptions
    {
        private readonly string alignment;

        private LayoutOptions(string alignment)
        {
            this.alignment = alignment;
        }

        public static LayoutOptions Start { get; } = new LayoutOptions(nameof(Start));

        public static LayoutOptions Center { get; } = new LayoutOptions(nameof(Center));

        public static LayoutOptions End { get; } = new LayoutOptions(nameof(End));

        public override string ToString() => alignment;
    }
}
