// Stand-in for the phone's Android.Views, Android.Text, Android.Text.Style, Android.Graphics.Drawables and the
// framework's own ids (Android.Resource): views in a tree, each with its id, visibility, enabled state and click
// handlers, built by the layout inflater from the app's Resources/layout/<name>.xml (one view per element, the
// element's tag naming the framework's class; android:id and visibility are read), keys, menu items and spanned
// text. The phone has no screen: a host walks the views (ChildCount, GetChildAt) to print them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android
{
    /// <summary>
    /// The framework's own resource ids.
    /// </summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context)
        {
        }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        /// <summary>
        /// Whether the view and all its parents are visible.
        /// </summary>
        public bool IsShown
        {
            get
            {
                for (var v = this; v != null; v = v.Parent)
                {
                    if (v.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public event EventHandler Click;

        /// <summary>
        /// Raises Click; tells whether a handler took it.
        /// </summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        internal ViewGroup Parent { get; set; }

        /// <summary>
        /// Buttons take taps by themselves; other views once they have a click handler.
        /// </summary>
        internal virtual bool Clickable
        {
            get { return Click != null; }
        }

        internal virtual View FindViewTraversal(int id)
        {
            return id == Id ? this : null;
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> mChildren = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount
        {
            get
            {
                Layout();
                return mChildren.Count;
            }
        }

        public View GetChildAt(int index)
        {
            Layout();
            return index >= 0 && index < mChildren.Count ? mChildren[index] : null;
        }

        public void AddView(View child)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            mChildren.Add(child);
        }

        public void RemoveView(View view)
        {
            if (mChildren.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in mChildren)
            {
                child.Parent = null;
            }
            mChildren.Clear();
        }

        /// <summary>
        /// Lays the children out before they are read (a list makes its rows here).
        /// </summary>
        internal virtual void Layout()
        {
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
            {
                return this;
            }
            foreach (var child in mChildren)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Builds views from the app's layout files.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context mContext;

        internal LayoutInflater(Context context)
        {
            mContext = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>
        /// Builds the layout's views; attached to the root, the root is returned, else the layout's own root view.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = Phone.ResourceName("Layout", resource) ?? throw new Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            var layout = XDocument.Load(Phone.ResourcePath("layout", name + ".xml"), LoadOptions.SetLineInfo);
            var view = Create(layout.Root, name);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement element, string layout)
        {
            string tag = element.Name.LocalName;
            var type = ViewType(tag) ?? throw new InflateException("Binary XML file " + layout + ".xml line #" + ((IXmlLineInfo)element).LineNumber + ": Error inflating class " + tag);
            var view = (View)Activator.CreateInstance(type, mContext);
            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == AndroidNs))
            {
                string value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = Phone.ResourceId("Id", value.Substring(value.IndexOf('/') + 1));
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                }
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child, layout));
            }
            return view;
        }

        /// <summary>
        /// A tag is a framework widget or view.
        /// </summary>
        static Type ViewType(string tag)
        {
            var framework = typeof(View).Assembly;
            return framework.GetType("Android.Widget." + tag) ?? framework.GetType("Android.Views." + tag);
        }
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        InclusiveInclusive = 18,
    }

    /// <summary>
    /// Text with spans (such as clickable links) over parts of it; the phone has no screen, so a span is only checked
    /// against the text.
    /// </summary>
    public class SpannableString : Java.Lang.Object
    {
        readonly string mText;

        public SpannableString(string source)
        {
            mText = source;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > mText.Length || start > end)
            {
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + mText.Length);
            }
        }

        public override string ToString()
        {
            return mText;
        }
    }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(Views.View widget);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}
