// Stand-in for the phone's Android.Widget: text, buttons, switches, images, progress, layouts, and the list view,
// whose rows its adapter makes (GetView) when the list is laid out, that is when its children are first read after
// the adapter is set or its data changes; rows of the same view type are handed back to GetView to reuse, as a
// phone does. Footers follow the rows.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        internal override bool Clickable
        {
            get { return true; }
        }
    }

    public class CompoundButton : Button
    {
        bool mChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// Raised when Checked changes, whether by a tap or by code.
        /// </summary>
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get { return mChecked; }
            set
            {
                if (mChecked != value)
                {
                    mChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
                }
            }
        }

        public void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>
        /// A tap toggles, then raises Click.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The phone has no screen: the image is not kept.
        /// </summary>
        public void SetImageResource(int resId)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        internal override bool Clickable
        {
            get { return true; }
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// Raises ItemClick for the row; tells whether a handler took it.
        /// </summary>
        internal bool PerformItemClick(int position)
        {
            var click = ItemClick;
            click?.Invoke(this, new ItemClickEventArgs(position));
            return click != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        int ViewTypeCount { get; }
        bool IsEnabled(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<ListView> mLists = new List<ListView>();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual int GetItemViewType(int position)
        {
            return 0;
        }

        public virtual int ViewTypeCount
        {
            get { return 1; }
        }

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        /// <summary>
        /// The lists showing this adapter make their rows again when next laid out.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
            foreach (var list in mLists)
            {
                list.DataChanged();
            }
        }

        internal void Register(ListView list, bool add)
        {
            if (add)
            {
                mLists.Add(list);
            }
            else
            {
                mLists.Remove(list);
            }
        }
    }

    /// <summary>
    /// A list: its children are the adapter's rows (positions 0 to Count - 1), then the footers.
    /// </summary>
    public class ListView : AdapterView
    {
        readonly List<View> mFooters = new List<View>();
        readonly List<bool> mFooterSelectable = new List<bool>();
        List<View> mRows = new List<View>();
        List<int> mRowTypes = new List<int>();
        IListAdapter mAdapter;
        bool mDirty;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get { return mAdapter; }
            set
            {
                (mAdapter as BaseAdapter)?.Register(this, false);
                mAdapter = value;
                (mAdapter as BaseAdapter)?.Register(this, true);
                mDirty = true;
            }
        }

        public Drawable Divider { get; set; }

        public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable)
        {
            mFooters.Add(v);
            mFooterSelectable.Add(isSelectable);
            mDirty = true;
        }

        internal void DataChanged()
        {
            mDirty = true;
        }

        internal override void Layout()
        {
            if (!mDirty)
            {
                return;
            }
            mDirty = false;
            var oldRows = mRows;
            var oldTypes = mRowTypes;
            mRows = new List<View>();
            mRowTypes = new List<int>();
            RemoveAllViews();
            for (int position = 0; position < (mAdapter?.Count ?? 0); position++)
            {
                int type = mAdapter.GetItemViewType(position);
                var convertView = position < oldRows.Count && oldTypes[position] == type ? oldRows[position] : null;
                var row = mAdapter.GetView(position, convertView, this);
                mRows.Add(row);
                mRowTypes.Add(type);
                AddView(row);
            }
            foreach (var footer in mFooters)
            {
                AddView(footer);
            }
        }

        /// <summary>
        /// A tap on a row: ItemClick, if the adapter has the row enabled (a footer: if it was added selectable).
        /// </summary>
        internal bool TapChild(View child)
        {
            Layout();
            int position = mRows.IndexOf(child);
            if (position >= 0)
            {
                return mAdapter.IsEnabled(position) && PerformItemClick(position);
            }
            int footer = mFooters.IndexOf(child);
            return footer >= 0 && mFooterSelectable[footer] && PerformItemClick(mRows.Count + footer);
        }
    }
}
