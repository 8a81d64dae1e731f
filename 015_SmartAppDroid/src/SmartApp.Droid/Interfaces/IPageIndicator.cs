/*
 * Contract for a page indicator that binds to a ViewPager, follows its page changes, and can
 * forward those events to another listener.
 */
using AndroidX.ViewPager.Widget;

namespace SmartApp.View.Droid.Interfaces
{
    public interface IPageIndicator : ViewPager.IOnPageChangeListener
    {
        void SetViewPager(ViewPager view);
        void SetViewPager(ViewPager view, int initialPosition);
        void SetCurrentItem(int item);
        void SetOnPageChangeListener(ViewPager.IOnPageChangeListener listener);
        void NotifyDataSetChanged();
    }
}
