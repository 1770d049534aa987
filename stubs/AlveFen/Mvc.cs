// Stand-in for the maker's MVC layer (AlveFen.FFrx.Mvc, AlveFen.Common.Mvc): contexts with their
// observers, visible and selected objects, undo, view models, navigation and commands.
// Written from the callers in src/; the real framework cannot be had.
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Reflection;

namespace AlveFen.FFrx.Mvc
{
    public enum MvcObservableStatus { Created, Changed, Deleted, Show, Hide, Select, Unselect, Save }

    public interface IMvcObserver<in T>
    {
        void Update(T observable, MvcObservableStatus status, object details);
    }

    public class MvcObjectList
    {
        private readonly List<object> items = new List<object>();

        public bool Contains(object obj) { lock (items) return items.Contains(obj); }

        public IEnumerable<T> Select<T>() { lock (items) return items.OfType<T>().ToList(); }

        public T SelectSingle<T>() => Select<T>().SingleOrEverDefault();

        public bool IsEmpty<T>() => !Select<T>().Any();

        internal void Add(object obj) { lock (items) if (!items.Contains(obj)) items.Add(obj); }

        internal void Remove(object obj) { lock (items) items.Remove(obj); }
    }

    public class MvcContext
    {
        private readonly List<object> observers = new List<object>();

        public MvcContext(MetaSession session)
        {
            MetaSession = session;
            UndoManager = new UndoManager();
        }

        public MetaSession MetaSession { get; }

        public UndoManager UndoManager { get; }

        public MvcObjectList Visible { get; } = new MvcObjectList();

        public MvcObjectList Selected { get; } = new MvcObjectList();

        public IEnumerable<object> Observers { get { lock (observers) return observers.ToList(); } }

        public void AddObserver(object observer) { lock (observers) if (!observers.Contains(observer)) observers.Add(observer); }

        public void RemoveObserver(object observer) { lock (observers) observers.Remove(observer); }

        public void Select(object obj) => UpdateObservers(obj, MvcObservableStatus.Select);

        public void UnSelect(object obj) => UpdateObservers(obj, MvcObservableStatus.Unselect);

        public void UnSelectAll(Type type)
        {
            foreach (var obj in Selected.Select<object>().Where(type.IsInstanceOfType))
                UnSelect(obj);
        }

        // The object and its whole subtree, parents first.
        public void ProvideObservers(object obj, MvcObservableStatus status)
        {
            UpdateObservers(obj, status);
            if (obj is DataObject data)
            {
                foreach (var child in MetaSession.Children(data))
                    ProvideObservers(child, status);
            }
        }

        public void UpdateObservers(object obj, MvcObservableStatus status, object details = null)
        {
            switch (status)
            {
                case MvcObservableStatus.Show: Visible.Add(obj); break;
                case MvcObservableStatus.Hide: Visible.Remove(obj); break;
                case MvcObservableStatus.Select: Selected.Add(obj); break;
                case MvcObservableStatus.Unselect: Selected.Remove(obj); break;
                case MvcObservableStatus.Deleted: Selected.Remove(obj); Visible.Remove(obj); break;
                case MvcObservableStatus.Save: MetaSession.MarkSaved((DataObject)obj); break;
            }

            UIDispatcher.GetInstance().Invoke(() =>
            {
                foreach (var observer in Observers)
                    Dispatch(observer, obj, status, details);
            }, false);

            if (status == MvcObservableStatus.Save)
                UpdateObservers(this, MvcObservableStatus.Changed);
        }

        // Every IMvcObserver<T> of the observer whose T fits the object.
        private static void Dispatch(object observer, object obj, MvcObservableStatus status, object details)
        {
            foreach (var type in observer.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IMvcObserver<>) && type.GetGenericArguments()[0].IsInstanceOfType(obj))
                {
                    try
                    {
                        type.GetMethod("Update").Invoke(observer, new[] { obj, status, details });
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }
    }

    public class UndoManager
    {
        [ThreadStatic]
        private static UndoManager recording;

        private readonly Stack<List<Tuple<Action, Action>>> undo = new Stack<List<Tuple<Action, Action>>>();
        private readonly Stack<List<Tuple<Action, Action>>> redo = new Stack<List<Tuple<Action, Action>>>();
        private List<Tuple<Action, Action>> step;
        private int depth;

        public bool HaveUndo() => undo.Count > 0;

        public bool HaveRedo() => redo.Count > 0;

        // Everything recorded for this manager's context on this thread until the outer EndStep is one step.
        public void BeginStep()
        {
            if (depth++ == 0)
            {
                step = new List<Tuple<Action, Action>>();
                recording = this;
            }
        }

        public void EndStep()
        {
            if (--depth > 0)
                return;

            recording = null;
            if (step.Count > 0)
            {
                undo.Push(step);
                redo.Clear();
            }
        }

        internal static void Record(MvcContext context, Action undo, Action redo)
        {
            var manager = recording;
            if (manager != null && context?.UndoManager == manager)
                manager.step.Add(Tuple.Create(undo, redo));
        }

        public void ExecuteUndo()
        {
            var last = undo.Pop();
            foreach (var entry in Enumerable.Reverse(last))
                entry.Item1();
            redo.Push(last);
        }

        public void ExecuteRedo()
        {
            var last = redo.Pop();
            foreach (var entry in last)
                entry.Item2();
            undo.Push(last);
        }
    }

    /// <summary>
    /// A view model: an observable object, named lists of child view models, fields and injected values.
    /// Views read and write its members by name (indexer or dynamic) and learn of changes through events.
    /// </summary>
    public class MvcViewModel : DynamicObject, INotifyPropertyChanged
    {
        private readonly Dictionary<string, Func<dynamic, object, object>> injections = new Dictionary<string, Func<dynamic, object, object>>();
        private readonly Dictionary<string, Tuple<string, bool>> references = new Dictionary<string, Tuple<string, bool>>();
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        private readonly Dictionary<string, List<MvcViewModel>> children = new Dictionary<string, List<MvcViewModel>>();
        private MvcContext context;
        private string listName;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<string> ChildrenChanged;

        public object Observable { get; private set; }

        public MvcViewModel Parent { get; private set; }

        public MvcContext MvcContext
        {
            get => context;
            set
            {
                context?.RemoveObserver(this);
                context = value;
                context?.AddObserver(this);
            }
        }

        public bool IsSelected => context != null && context.Selected.Contains(Observable);

        public dynamic AsDynamic => this;

        protected virtual void OnCreate() { }

        #region Members

        public object this[string name]
        {
            get
            {
                if (injections.TryGetValue(name, out var inject) || (Parent != null && Parent.injections.TryGetValue(listName + "." + name, out inject)))
                    return inject(this, Value(name));

                if (references.TryGetValue(name, out var reference))
                {
                    var target = ObservableValue(name);
                    return target == null ? null : GetChildren(reference.Item1).FirstOrDefault(c => c.Observable == target);
                }

                return Value(name);
            }
            set
            {
                if (Observable is DataObject data && MetaSession.Column(data.GetType(), name) != null)
                {
                    var undo = context?.UndoManager;
                    undo?.BeginStep();
                    try { data.MetaSession.SetValue(data, name, value); }
                    finally { undo?.EndStep(); }
                }
                else
                {
                    lock (fields) fields[name] = value;
                }

                NotifyField(name);
            }
        }

        private object Value(string name)
        {
            lock (fields)
            {
                if (fields.TryGetValue(name, out var field))
                    return field;
            }

            lock (children)
            {
                if (children.ContainsKey(name))
                    return GetChildren(name);
            }

            return ObservableValue(name);
        }

        private object ObservableValue(string name)
        {
            if (Observable == null)
                return null;

            var property = (Observable is DataObject ? MetaSession.Column(Observable.GetType(), name) : null) ?? Observable.GetType().GetProperty(name);
            return property == null ? null : MetaSession.ReadValue(property, Observable);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        // p is the view model (as dynamic), v the value it would have without the injection.
        public void RegisterValueInjection(string field, Func<dynamic, object, object> value)
        {
            injections[field] = value;
        }

        // The field is the child in the list whose observable is the observable's property of that name.
        public void RegisterReferenceInjection(string field, string childrenName, bool notifyWithChildren = false)
        {
            references[field] = Tuple.Create(childrenName, notifyWithChildren);
        }

        public void NotifyField(string name, bool dispatch = true)
        {
            if (dispatch)
                UIDispatcher.GetInstance().Invoke(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)), false);
            else
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void UpdateField(string name) => NotifyField(name);

        public void UpdateFields() => NotifyField(string.Empty);

        #endregion

        #region Children

        public IEnumerable<MvcViewModel> GetChildren(string name)
        {
            lock (children)
                return children.TryGetValue(name, out var list) ? list.ToList() : new List<MvcViewModel>();
        }

        internal IEnumerable<MvcViewModel> AllChildren
        {
            get { lock (children) return children.Values.SelectMany(l => l).ToList(); }
        }

        // Created/Show add a T for the object, Deleted/Hide remove it, others refresh it.
        public void Update<T>(string name, object obj, MvcObservableStatus status, object details) where T : MvcViewModel, new()
        {
            var child = GetChildren(name).FirstOrDefault(c => c.Observable == obj);

            switch (status)
            {
                case MvcObservableStatus.Created:
                case MvcObservableStatus.Show:
                    if (child == null)
                        Add<T>(name, obj);
                    else
                        child.UpdateFields();
                    break;

                case MvcObservableStatus.Deleted:
                case MvcObservableStatus.Hide:
                    if (child != null)
                        Remove(name, child);
                    break;

                default:
                    child?.UpdateFields();
                    break;
            }

            foreach (var reference in references.Where(r => r.Value.Item1 == name && r.Value.Item2))
                NotifyField(reference.Key, false);
        }

        public void UpdateSingle<T>(string name, object obj, MvcObservableStatus status = MvcObservableStatus.Show) where T : MvcViewModel, new()
        {
            var current = GetChildren(name).ToList();

            if (status == MvcObservableStatus.Deleted || status == MvcObservableStatus.Hide)
                current.ForEach(c => Remove(name, c));
            else if (current.Count == 1 && current[0].Observable == obj)
                current[0].UpdateFields();
            else
            {
                current.ForEach(c => Remove(name, c));
                Add<T>(name, obj);
            }
        }

        private void Add<T>(string name, object obj) where T : MvcViewModel, new()
        {
            var child = new T { Parent = this, Observable = obj, listName = name };
            child.MvcContext = context;

            lock (children)
            {
                if (!children.ContainsKey(name))
                    children[name] = new List<MvcViewModel>();
                children[name].Add(child);
            }

            child.OnCreate();
            ChildrenChanged?.Invoke(this, name);
        }

        private void Remove(string name, MvcViewModel child)
        {
            lock (children)
                children[name].Remove(child);

            child.Release();
            ChildrenChanged?.Invoke(this, name);
        }

        private void Release()
        {
            MvcContext = null;
            foreach (var child in AllChildren)
                child.Release();
        }

        #endregion
    }

    public class MvcViewModelNavigation
    {
        private readonly Stack<MvcViewModel> history = new Stack<MvcViewModel>();

        public MvcViewModelNavigation(MvcViewModel root)
        {
            Root = root;
        }

        public event EventHandler Navigated;

        public MvcViewModel Root { get; }

        public MvcViewModel Current { get; private set; }

        public void Navigate(MvcViewModel viewModel)
        {
            if (viewModel == null || viewModel == Current)
                return;

            if (Current != null)
                history.Push(Current);

            Current = viewModel;
            Navigated?.Invoke(this, EventArgs.Empty);
        }

        public void NavigateChild(Type type, bool recursive = false)
        {
            Navigate(FindChild(Root, type, recursive));
        }

        public MvcViewModel FindChild(MvcViewModel root, Type type, bool recursive)
        {
            foreach (var child in root.AllChildren)
            {
                var found = type.IsInstanceOfType(child) ? child : recursive ? FindChild(child, type, true) : null;
                if (found != null)
                    return found;
            }

            return null;
        }

        public bool CanNavigateBack() => history.Count > 0;

        public void NavigateBack(int steps)
        {
            for (; steps > 0 && history.Count > 0; steps--)
                Current = history.Pop();

            Navigated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MvcCommandSet
    {
        private readonly List<RichCommand> commands = new List<RichCommand>();

        internal MvcCommandSet(MvcCommandSets owner, string name)
        {
            Owner = owner;
            Name = name;
        }

        public MvcCommandSets Owner { get; }

        public string Name { get; }

        public IEnumerable<RichCommand> Commands => commands;

        public RichCommand this[string key] => commands.Single(c => c.Key == key);

        public void Add(RichCommand command)
        {
            command.Set = this;
            commands.Add(command);
        }
    }

    /// <summary>
    /// The named command sets of a window, and the context their commands act on.
    /// </summary>
    public class MvcCommandSets
    {
        private readonly List<MvcCommandSet> sets = new List<MvcCommandSet>();

        public IEnumerable<MvcCommandSet> Sets => sets;

        public MvcContext MvcContext { get; set; }

        public MvcCommandSet this[string name] => sets.Single(s => s.Name == name);

        public MvcCommandSet Add(string name)
        {
            var set = new MvcCommandSet(this, name);
            sets.Add(set);
            return set;
        }
    }
}

namespace AlveFen.Common.Mvc
{
    public class RichViewModel : MvcViewModel
    {
    }

    public abstract class RichCommand
    {
        private static readonly List<Action> dispatched = new List<Action>();

        [ThreadStatic]
        private static int depth;

        protected RichCommand(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public object TargetObject { get; set; }

        public MvcCommandSet Set { get; internal set; }

        public MvcCommandSets CommandSet => Set?.Owner;

        public MvcContext MvcContext => TargetObject is MvcViewModel viewModel ? viewModel.MvcContext : TargetObject as MvcContext ?? CommandSet?.MvcContext;

        public IUIMediator UIMediator => AppController.GetInstance().UIMediator;

        public virtual UndoManager UndoManager => MvcContext?.UndoManager;

        public virtual bool IsChecked => false;

        protected abstract bool DoCanExecute();

        protected abstract void DoExecute();

        public bool CanExecute() => DoCanExecute();

        public void Execute() => Execute(false);

        // One undo step; an error is shown; what DispatchUI queued runs after the outer command; refresh: then RefreshAll.
        public void Execute(bool refresh)
        {
            if (!CanExecute())
                return;

            var undo = UndoManager;
            depth++;
            undo?.BeginStep();
            try
            {
                DoExecute();
            }
            catch (Exception e)
            {
                UIMediator?.ShowMessage(UIMediator.GetResourceString("Label_" + Key, Key), e.Message, MessageType.Error);
            }
            finally
            {
                undo?.EndStep();
                depth--;
            }

            if (depth == 0)
            {
                List<Action> actions;
                lock (dispatched)
                {
                    actions = dispatched.ToList();
                    dispatched.Clear();
                }

                actions.ForEach(a => UIDispatcher.GetInstance().Invoke(a, true));
            }

            if (refresh)
                UIMediator?.RefreshAll();
        }

        protected void DispatchUI(Action action)
        {
            lock (dispatched)
                dispatched.Add(action);
        }
    }
}
