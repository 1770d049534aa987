// Stand-in for the maker's AlveFen.Common.Objects.DataObject, the base of every model class.
// Written from its callers in src/; the real framework cannot be had.
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using System;

namespace AlveFen.Common.Objects
{
    public abstract class DataObject
    {
        public object Parent { get; private set; }

        public MetaSession MetaSession { get; private set; }

        internal MvcContext Context => GetSomeParent<MvcContext>();

        internal void Attach(MetaSession session, object parent)
        {
            MetaSession = session;
            Parent = parent;
        }

        public T GetSomeParent<T>() where T : class
        {
            for (var parent = Parent; parent != null; parent = (parent as DataObject)?.Parent)
            {
                if (parent is T found)
                    return found;
            }

            return null;
        }

        public void Insert() => MetaSession.Insert(this);

        public void Delete() => MetaSession.DeleteReferenceInstance(Parent, this, true, "", MetaUsage.All);

        // Runs the action as one recorded change, recomputes and tells the observers.
        public void Change(Action action) => MetaSession.Change(this, action);

        public void RefreshObserver() => Context?.UpdateObservers(this, MvcObservableStatus.Changed);

        internal void Initialize() => DoInitialize();

        internal void Compute() => DoCompute();

        // Once, when created or read, after the init values and the parent are set.
        protected virtual void DoInitialize() { }

        // After each change: insert, Change, a field written from a view, a read from file.
        protected virtual void DoCompute() { }
    }
}
