// Stand-in for Android.Views View and ViewGroup (Mono.Android): the view tree with ids, bounds and drawing, without a
// screen. Layout(l, t, r, b) gives a view its bounds and runs its OnLayout; Draw(canvas) runs its OnDraw unless it will
// not draw; Invalidate only marks the view to be drawn again (nothing draws on its own).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected View(nint javaReference, JniHandleOwnership transfer)
        {
        }

        public Context Context { get; }

        public int Id { get; set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public bool WillNotDraw { get; private set; }

        /// <summary>Stand-in only: Invalidate was called since the view was last drawn.</summary>
        public bool IsDirty { get; private set; }

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        public void Invalidate() => IsDirty = true;

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public virtual void Draw(Canvas canvas)
        {
            IsDirty = false;
            if (!WillNotDraw)
            {
                OnDraw(canvas);
            }
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>This view or the first of its descendants with the id; null without one (or of another type).</summary>
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
            SetWillNotDraw(true);
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : this(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected ViewGroup(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            SetWillNotDraw(true);
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => _children.Add(child);

        /// <summary>Draws itself (when it draws), then its children.</summary>
        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in _children)
            {
                child.Draw(canvas);
            }
        }

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

        internal override View Find(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                if (child.Find(id) is View found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
