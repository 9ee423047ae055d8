// Stand-in for the support libraries the app uses (Android.Support.V4.App, Android.Support.V4.Content,
// Android.Support.V7.App): fragment activities with their fragment manager (transactions, back stack, the fragment
// lifecycle following the activity's), dialog fragments, notification building, colours from the app's resources,
// the app-compat activity with its action bar, and alert dialogs.
//
// Fragment lifecycle: a fragment added while its activity runs goes OnAttach, OnCreate, OnCreateView (its view is
// put in the container with the given id), then is started and goes OnResume; it pauses, stops and resumes with the
// activity. A fragment replaced or removed by a transaction put on the back stack loses only its view and gets it
// back when the entry is popped; otherwise it also goes OnDetach. Commit and
// PopBackStack take effect after the current call returns (or in PopBackStackImmediate / on the activity's start).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Activity state changes come in through DispatchFragments, which maps them onto fragment
    /// states and hands them to the FragmentManager. Committed transactions and back-stack pops are
    /// queued in mPending and run by ExecutePendingTransactions, either from a callback posted
    /// through Phone or at the next state change. MoveToState walks each fragment one state at a
    /// time and runs the callback that belongs to each step. Fragments that are still added follow
    /// the activity's state, while fragments kept only for the back stack go no further than
    /// Created.
    /// </summary>
    public class FragmentActivity : Android.App.Activity
    {
        readonly FragmentManager mFragments;

        public FragmentActivity()
        {
            mFragments = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager
        {
            get { return mFragments; }
        }

        /// <summary>
        /// Back pops the fragment back stack first; with nothing on it the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        internal override void DispatchFragments(int activityState)
        {
            mFragments.SetState(activityState == StateResumed ? Fragment.Resumed : activityState == StateStarted ? Fragment.Started : activityState == StateCreated ? Fragment.ViewCreated : Fragment.Initializing);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;

        internal int State { get; set; }
        internal int ContainerId { get; set; }

        public FragmentActivity Activity { get; internal set; }

        public Context Context
        {
            get { return Activity; }
        }

        public FragmentManager FragmentManager { get; internal set; }

        public Bundle Arguments { get; set; }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public void StartActivity(Intent intent)
        {
            if (Activity == null)
            {
                throw new InvalidOperationException("Fragment " + this + " not attached to Activity");
            }
            Activity.StartActivity(intent);
        }

        /// <summary>
        /// The result comes back to this fragment's OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (Activity == null)
            {
                throw new InvalidOperationException("Fragment " + this + " not attached to Activity");
            }
            Phone.StartActivity(intent, this, requestCode);
        }

        internal virtual View PerformCreateView(LayoutInflater inflater, ViewGroup container)
        {
            return OnCreateView(inflater, container, null);
        }

        internal virtual void PerformStart()
        {
        }

        internal virtual void PerformDestroyView()
        {
        }

        public override string ToString()
        {
            return GetType().Name + (Tag != null ? " tag=" + Tag : "");
        }
    }

    /// <summary>
    /// A fragment shown as a dialog: OnCreateDialog makes the dialog when the fragment would make its view; the
    /// dialog shows on start; dismissing it removes the fragment.
    /// </summary>
    public class DialogFragment : Fragment
    {
        bool mCancelable = true;
        bool mDismissed;
        bool mViewDestroyed;

        public Android.App.Dialog Dialog { get; private set; }

        public bool Cancelable
        {
            get { return mCancelable; }
            set
            {
                mCancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Android.App.Dialog(Activity);
        }

        public void Show(FragmentManager manager, string tag)
        {
            mDismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss()
        {
            if (mDismissed)
            {
                return;
            }
            mDismissed = true;
            Dialog?.Dismiss();
            mViewDestroyed = true;
            FragmentManager?.BeginTransaction().Remove(this).Commit();
        }

        internal override View PerformCreateView(LayoutInflater inflater, ViewGroup container)
        {
            Dialog = OnCreateDialog(null);
            base.PerformCreateView(inflater, container);
            Dialog.SetCancelable(mCancelable);
            Dialog.DismissEvent += (sender, e) =>
            {
                if (!mViewDestroyed)
                {
                    Dismiss();
                }
            };
            return null;
        }

        internal override void PerformStart()
        {
            if (Dialog != null)
            {
                mViewDestroyed = false;
                Dialog.Show();
            }
        }

        internal override void PerformDestroyView()
        {
            if (Dialog != null)
            {
                mViewDestroyed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    /// <summary>
    /// The fragments of one activity, the transactions committed on them and the back stack.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity mHost;
        readonly List<Fragment> mAdded = new List<Fragment>();
        readonly List<Fragment> mActive = new List<Fragment>();
        readonly List<FragmentTransaction> mBackStack = new List<FragmentTransaction>();
        readonly List<Action> mPending = new List<Action>();
        int mState = Fragment.Created;

        internal FragmentManager(FragmentActivity host)
        {
            mHost = host;
        }

        public interface IBackStackEntry
        {
            string Name { get; }
        }

        public int BackStackEntryCount
        {
            get { return mBackStack.Count; }
        }

        public IBackStackEntry GetBackStackEntryAt(int index)
        {
            return mBackStack[index];
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return mAdded.LastOrDefault(f => f.Tag == tag) ?? mActive.LastOrDefault(f => f.Tag == tag);
        }

        public void PopBackStack()
        {
            Enqueue(() => Pop());
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop();
        }

        public bool ExecutePendingTransactions()
        {
            bool any = false;
            while (mPending.Count > 0 && !mHost.IsDestroyed)
            {
                var action = mPending[0];
                mPending.RemoveAt(0);
                action();
                any = true;
            }
            return any;
        }

        internal void Enqueue(Action action)
        {
            mPending.Add(action);
            Phone.Post(() => ExecutePendingTransactions());
        }

        internal void SetState(int state)
        {
            mState = state;
            ExecutePendingTransactions();
            foreach (var fragment in mActive.ToList())
            {
                MoveToState(fragment, mAdded.Contains(fragment) ? state : Math.Min(state, Fragment.Created));
            }
        }

        internal void Execute(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                if (op.Kind == FragmentTransaction.OpKind.Replace)
                {
                    op.Removed = mAdded.Where(f => f.ContainerId == op.ContainerId).ToList();
                    op.Removed.ForEach(f => RemoveFragment(f, transaction.OnBackStack));
                }
                if (op.Kind == FragmentTransaction.OpKind.Remove)
                {
                    RemoveFragment(op.Fragment, transaction.OnBackStack);
                }
                else
                {
                    AddFragment(op.Fragment, op.ContainerId, op.Tag);
                }
            }
            if (transaction.OnBackStack)
            {
                mBackStack.Add(transaction);
            }
        }

        bool Pop()
        {
            if (mBackStack.Count == 0)
            {
                return false;
            }
            var transaction = mBackStack[mBackStack.Count - 1];
            mBackStack.RemoveAt(mBackStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                if (op.Kind == FragmentTransaction.OpKind.Remove)
                {
                    AddFragment(op.Fragment, op.Fragment.ContainerId, op.Fragment.Tag);
                }
                else
                {
                    RemoveFragment(op.Fragment, false);
                }
                op.Removed?.ForEach(f => AddFragment(f, f.ContainerId, f.Tag));
            }
            return true;
        }

        void AddFragment(Fragment fragment, int containerId, string tag)
        {
            if (mAdded.Contains(fragment))
            {
                throw new InvalidOperationException("Fragment already added: " + fragment);
            }
            fragment.ContainerId = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            mAdded.Add(fragment);
            if (!mActive.Contains(fragment))
            {
                mActive.Add(fragment);
            }
            MoveToState(fragment, mState);
        }

        void RemoveFragment(Fragment fragment, bool keepForBackStack)
        {
            if (!mAdded.Remove(fragment))
            {
                return;
            }
            if (keepForBackStack)
            {
                MoveToState(fragment, Math.Min(mState, Fragment.Created));
            }
            else
            {
                MoveToState(fragment, Fragment.Initializing);
                mActive.Remove(fragment);
            }
        }

        void MoveToState(Fragment fragment, int target)
        {
            while (fragment.State < target)
            {
                switch (fragment.State)
                {
                    case Fragment.Initializing:
                        fragment.Activity = mHost;
                        fragment.FragmentManager = this;
                        fragment.OnAttach(mHost);
                        // OnCreate here always gets null, and so does OnCreateView through
                        // PerformCreateView, because this stub keeps no saved state. The support
                        // library passes the saved bundle when the activity is recreated.
                        fragment.OnCreate(null);
                        break;
                    case Fragment.Created:
                        ViewGroup container = null;
                        if (fragment.ContainerId != 0)
                        {
                            container = mHost.FindViewById(fragment.ContainerId) as ViewGroup ?? throw new ArgumentException(
                                "No view found for id 0x" + fragment.ContainerId.ToString("x") + " (" + Phone.IdName(fragment.ContainerId) + ") for fragment " + fragment);
                        }
                        fragment.View = fragment.PerformCreateView(new LayoutInflater(mHost), container);
                        if (fragment.View != null && container != null)
                        {
                            container.AddView(fragment.View);
                        }
                        break;
                    case Fragment.ViewCreated:
                        fragment.PerformStart();
                        break;
                    case Fragment.Started:
                        fragment.OnResume();
                        break;
                }
                fragment.State++;
            }
            // Stepping down from Resumed or Started calls nothing in this stub. Fragments
            // therefore get no OnPause or OnStop, and a DialogFragment's dialog stays shown while
            // the activity is stopped. The support library calls both callbacks and hides the
            // dialog on stop.
            while (fragment.State > target)
            {
                switch (fragment.State)
                {
                    case Fragment.ViewCreated:
                        fragment.PerformDestroyView();
                        (fragment.View?.Parent)?.RemoveView(fragment.View);
                        fragment.View = null;
                        break;
                    case Fragment.Created:
                        // Only OnDetach runs on this step. The support library calls OnDestroy
                        // first.
                        fragment.OnDetach();
                        fragment.Activity = null;
                        fragment.FragmentManager = null;
                        break;
                }
                fragment.State--;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        internal enum OpKind
        {
            Add,
            Replace,
            Remove,
        }

        internal class Op
        {
            public OpKind Kind;
            public int ContainerId;
            public Fragment Fragment;
            public string Tag;
            public List<Fragment> Removed;
        }

        readonly FragmentManager mManager;
        bool mCommitted;

        internal FragmentTransaction(FragmentManager manager)
        {
            mManager = manager;
        }

        internal List<Op> Ops { get; } = new List<Op>();

        internal bool OnBackStack { get; private set; }

        public string Name { get; private set; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add(new Op { Kind = OpKind.Add, ContainerId = containerViewId, Fragment = fragment, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Add(0, fragment, tag);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add(new Op { Kind = OpKind.Replace, ContainerId = containerViewId, Fragment = fragment, Tag = tag });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            Ops.Add(new Op { Kind = OpKind.Remove, Fragment = fragment });
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            OnBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// Schedules the transaction; it is carried out after the current call returns.
        /// </summary>
        public int Commit()
        {
            if (mCommitted)
            {
                throw new InvalidOperationException("commit already called");
            }
            mCommitted = true;
            mManager.Enqueue(() => mManager.Execute(this));
            return OnBackStack ? mManager.BackStackEntryCount : -1;
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityMax = 2;
        public const int DefaultAll = -1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification mNotification = new Notification();
            Style mStyle;

            public Builder(Context context, string channelId)
            {
                mNotification.ChannelId = channelId;
            }

            /// <summary>
            /// The phone has no screen: the icon, colour, priority, defaults and number are not kept.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                mNotification.Extras.PutString(Notification.ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                mNotification.Extras.PutString(Notification.ExtraText, text);
                return this;
            }

            public Builder SetStyle(Style style)
            {
                mStyle = style;
                return this;
            }

            public Builder SetPriority(int priority)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                mNotification.Flags = autoCancel ? mNotification.Flags | NotificationFlags.AutoCancel : mNotification.Flags & ~NotificationFlags.AutoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                mNotification.ContentIntent = intent;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                return this;
            }

            public Builder SetNumber(int number)
            {
                return this;
            }

            /// <summary>
            /// Each call returns the same Notification instance, with the style applied to it
            /// again. The support library builds a new Notification on every call, so changing one
            /// result does not affect another.
            /// </summary>
            public Notification Build()
            {
                mStyle?.Apply(mNotification);
                return mNotification;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            string mBigText;

            public BigTextStyle BigText(string text)
            {
                mBigText = text;
                return this;
            }

            internal override void Apply(Notification notification)
            {
                notification.Extras.PutString(Notification.ExtraBigText, mBigText);
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager mManager;

        NotificationManagerCompat(NotificationManager manager)
        {
            mManager = manager;
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        }

        public void Notify(int id, Notification notification)
        {
            mManager.Notify(id, notification);
        }

        /// <summary>
        /// The user has not turned the app's notifications off on this phone.
        /// </summary>
        public bool AreNotificationsEnabled()
        {
            // This stub always reports notifications as enabled. The support library reads the
            // user's setting for the app.
            return true;
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// A colour of the app's Resources/values, as an ARGB int.
        /// </summary>
        public static int GetColor(Context context, int id)
        {
            return Phone.Color(id);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : V4.App.FragmentActivity
    {
        ActionBar mActionBar;

        public ActionBar SupportActionBar
        {
            // This stub always gives an action bar, creating it on first use. In the support
            // library this is null when the activity's theme has no action bar.
            get { return mActionBar ??= new ActionBar(); }
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        public const int DisplayHomeAsUp = 4;

        public int DisplayOptions { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayOptions = showHomeAsUp ? DisplayOptions | DisplayHomeAsUp : DisplayOptions & ~DisplayHomeAsUp;
        }

        /// <summary>
        /// The phone has no screen: the up arrow's image is not kept.
        /// </summary>
        public void SetHomeAsUpIndicator(int resId)
        {
        }
    }

    /// <summary>
    /// A dialog with a title, a message or a view of its own, and a positive and a negative button (GetButton with
    /// DialogButtonType); a button's handler runs, then the dialog is dismissed.
    /// </summary>
    public class AlertDialog : Android.App.Dialog
    {
        readonly Dictionary<int, Widget.Button> mButtons = new Dictionary<int, Widget.Button>();

        AlertDialog(Context context) : base(context)
        {
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public View View { get; private set; }

        public Widget.Button GetButton(int whichButton)
        {
            // In this stub the buttons exist as soon as Create returns. In the support library
            // GetButton gives null until the dialog has been shown and its buttons created.
            return mButtons.TryGetValue(whichButton, out var button) ? button : null;
        }

        internal override bool Holds(View root)
        {
            return root == View || mButtons.ContainsValue(root as Widget.Button);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context mContext;
            readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> mButtons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();
            string mTitle;
            string mMessage;
            View mView;
            bool mCancelable = true;

            public Builder(Context context)
            {
                mContext = context;
            }

            /// <summary>
            /// The theme is ignored here. The support library builds the dialog with the given
            /// theme.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Builder SetTitle(string title)
            {
                mTitle = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                mMessage = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                mCancelable = cancelable;
                return this;
            }

            public Builder SetView(View view)
            {
                mView = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Positive, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Negative, text, handler);
            }

            Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                mButtons.RemoveAll(b => b.Item1 == (int)which);
                mButtons.Add(Tuple.Create((int)which, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(mContext) { Title = mTitle, Message = mMessage, View = mView };
                dialog.SetCancelable(mCancelable);
                foreach (var (which, text, handler) in mButtons)
                {
                    var button = new Widget.Button(mContext) { Text = text };
                    button.Click += (sender, e) =>
                    {
                        handler?.Invoke(dialog, new DialogClickEventArgs());
                        dialog.Dismiss();
                    };
                    dialog.mButtons[which] = button;
                }
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
