// Stand-in for AndroidX.ViewPager.Widget.ViewPager (Xamarin.AndroidX.ViewPager): a view group of swiped pages, and the
// listener of its page changes. The app only names them (its page indicator contract), so they hold nothing more.
using Android.Content;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : ViewGroup
    {
        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public ViewPager(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }
}
