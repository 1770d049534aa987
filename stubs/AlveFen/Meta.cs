// Stand-in for the maker's AlveFen.FFrx meta layer (attributes, usage flags and the session that
// creates, inserts, changes and deletes the data objects). The real framework cannot be had; this is
// written from the callers in src/ and holds only what they use.
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.MetaUtils.ExtApi;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.FFrx.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AlveFen.FFrx.MetaUtils.ExtApi
{
    public enum ParameterDirection { Input, Output }
}

namespace AlveFen.FFrx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EntityAttribute : Attribute
    {
        public MetaUsage Usage { get; set; } = MetaUsage.All;
    }

    public abstract class MemberAttribute : Attribute
    {
        private MetaUsage? usage;

        // Unset, a persistent member is used for all (file and undo), another for nothing.
        public MetaUsage Usage { get => usage ?? (IsPersistent ? MetaUsage.All : MetaUsage.None); set => usage = value; }

        public bool IsPersistent { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : MemberAttribute
    {
        public string FieldName { get; set; }
        public string ValuePropertyName { get; set; }
        public bool IsSystem { get; set; }
        public ParameterDirection Direction { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : MemberAttribute
    {
        public bool IsMandatory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : MemberAttribute
    {
        public bool Required { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InitValueAttribute : Attribute
    {
        public InitValueAttribute(object value) { Value = value; }

        public object Value { get; }
    }
}

namespace AlveFen.FFrx.Common
{
    [Flags]
    public enum MetaUsage
    {
        None = 0,
        Persistence = 1,
        Backup = 2,
        Recursive = 4,
        AllExceptBackup = Persistence,
        All = Persistence | Backup
    }

    public static class EnumerableEx
    {
        public static T SingleOrEverDefault<T>(this IEnumerable<T> source)
        {
            var items = source.Take(2).ToList();
            return items.Count == 1 ? items[0] : default(T);
        }

        public static T SingleOrEverDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Where(predicate).SingleOrEverDefault();
        }
    }

    public class MetaSession
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private readonly Dictionary<DataObject, string> saved = new Dictionary<DataObject, string>();

        #region Metadata

        // Properties of the type and its bases, base first, each as declared (so private setters work).
        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            var types = new List<Type>();
            for (var t = type; t != null && t != typeof(DataObject); t = t.BaseType)
                types.Insert(0, t);
            return types.SelectMany(t => t.GetProperties(Members));
        }

        public static IEnumerable<(PropertyInfo Property, ColumnAttribute Column)> Columns(Type type)
        {
            return Properties(type).Select(p => (p, p.GetCustomAttribute<ColumnAttribute>())).Where(c => c.Item2 != null);
        }

        public static PropertyInfo Column(Type type, string name)
        {
            return Columns(type).Where(c => c.Property.Name == name || c.Column.FieldName == name || c.Column.ValuePropertyName == name)
                                .Select(c => c.Property).FirstOrDefault();
        }

        public static IEnumerable<(PropertyInfo Property, MemberAttribute Relation)> Relations(Type type)
        {
            return Properties(type).Select(p => (p, (MemberAttribute)p.GetCustomAttribute<OneToOneAttribute>() ?? p.GetCustomAttribute<OneToManyAttribute>()))
                                   .Where(r => r.Item2 != null);
        }

        internal static bool IsMany(PropertyInfo relation) => relation.GetCustomAttribute<OneToManyAttribute>() != null;

        internal static Type ElementType(PropertyInfo relation) => IsMany(relation) ? relation.PropertyType.GetGenericArguments()[0] : relation.PropertyType;

        // The children of an object, each once (a one-to-one may point into a one-to-many).
        public static IEnumerable<DataObject> Children(DataObject obj)
        {
            return Relations(obj.GetType()).SelectMany(r => IsMany(r.Property)
                        ? ((IEnumerable)r.Property.GetValue(obj)).Cast<DataObject>()
                        : new[] { (DataObject)r.Property.GetValue(obj) })
                   .Where(c => c != null).Distinct().ToList();
        }

        // The value of a member, or null where the object cannot give it yet (its getter throws), as a binding shows it.
        public static object ReadValue(PropertyInfo property, object obj)
        {
            try { return property.GetValue(obj); }
            catch (TargetInvocationException) { return null; }
        }

        public static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value))
                return value ?? (type.IsValueType && target == type ? Activator.CreateInstance(type) : null);
            if (value is string text)
                return TypeDescriptor.GetConverter(type).ConvertFromString(text);
            return target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target);
        }

        #endregion

        #region Instances

        public T CreateInstance<T>(object parent) where T : DataObject
        {
            return (T)CreateInstance(typeof(T), parent);
        }

        internal DataObject CreateInstance(Type type, object parent)
        {
            var obj = (DataObject)Activator.CreateInstance(type, true);
            obj.Attach(this, parent);

            foreach (var relation in Relations(type).Where(r => IsMany(r.Property)))
                relation.Property.SetValue(obj, Activator.CreateInstance(typeof(List<>).MakeGenericType(ElementType(relation.Property))));

            foreach (var column in Columns(type))
            {
                var init = column.Property.GetCustomAttribute<InitValueAttribute>();
                if (init != null)
                    column.Property.SetValue(obj, ConvertTo(init.Value, column.Property.PropertyType));
            }

            return obj;
        }

        public T InsertReferenceInstance<T>(object parent, Action<T> init = null) where T : DataObject
        {
            var obj = CreateInstance<T>(parent);
            init?.Invoke(obj);
            Insert(obj);
            return obj;
        }

        internal void Insert(DataObject obj)
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                var index = Attach(obj.Parent, obj, -1);
                obj.Initialize();
                obj.Compute();
                obj.Context?.UpdateObservers(obj, MvcObservableStatus.Created);
                UndoManager.Record(obj.Context, () => Remove(obj, ""), () => Restore(obj, index));
            }, false);
        }

        public void DeleteReferenceInstance(object parent, DataObject child, bool backup, string details, MetaUsage usage)
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                var context = child.Context;
                var index = Detach(parent, child, usage);
                context?.UpdateObservers(child, MvcObservableStatus.Deleted, details);
                if (backup)
                    UndoManager.Record(context, () => Restore(child, index), () => Remove(child, details));
            }, false);
        }

        private void Remove(DataObject obj, string details)
        {
            var context = obj.Context;
            Detach(obj.Parent, obj, MetaUsage.All);
            context?.UpdateObservers(obj, MvcObservableStatus.Deleted, details);
        }

        private void Restore(DataObject obj, int index)
        {
            Attach(obj.Parent, obj, index);
            obj.Context?.ProvideObservers(obj, MvcObservableStatus.Created);
        }

        // Puts the child into the parent's one-to-many of its type, else its one-to-one; gives the list index.
        private static int Attach(object parent, DataObject child, int index)
        {
            if (!(parent is DataObject owner))
                return -1;

            var relations = Relations(owner.GetType()).Where(r => ElementType(r.Property).IsInstanceOfType(child)).OrderBy(r => IsMany(r.Property) ? 0 : 1);
            foreach (var relation in relations.Take(1))
            {
                if (!IsMany(relation.Property))
                {
                    relation.Property.SetValue(owner, child);
                    return -1;
                }

                var list = (IList)relation.Property.GetValue(owner);
                if (index < 0 || index > list.Count)
                    index = list.Count;
                list.Insert(index, child);
                return index;
            }

            return -1;
        }

        private static int Detach(object parent, DataObject child, MetaUsage usage)
        {
            var index = -1;
            if (!(parent is DataObject owner))
                return index;

            foreach (var relation in Relations(owner.GetType()).Where(r => (r.Relation.Usage & usage) != 0))
            {
                var value = relation.Property.GetValue(owner);
                if (value is IList list && list.Contains(child))
                {
                    index = list.IndexOf(child);
                    list.Remove(child);
                }
                else if (value == child)
                {
                    relation.Property.SetValue(owner, null);
                }
            }

            return index;
        }

        #endregion

        #region Values

        // Writes a column by name (or its field or value property name), as a view does.
        public void SetValue(DataObject obj, string name, object value)
        {
            var property = Column(obj.GetType(), name);
            obj.Change(() => property.SetValue(obj, ConvertTo(value, property.PropertyType)));
        }

        internal void Change(DataObject obj, Action action)
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                var columns = Columns(obj.GetType()).Where(c => c.Property.CanWrite && c.Column.Usage.HasFlag(MetaUsage.Backup)).Select(c => c.Property).ToList();
                var before = columns.Select(p => p.GetValue(obj)).ToList();

                action();
                obj.Compute();

                for (int i = 0; i < columns.Count; i++)
                {
                    var property = columns[i];
                    var old = before[i];
                    var now = property.GetValue(obj);
                    if (!Equals(old, now))
                        UndoManager.Record(obj.Context, () => Write(obj, property, old), () => Write(obj, property, now));
                }

                obj.RefreshObserver();
            }, false);
        }

        private static void Write(DataObject obj, PropertyInfo property, object value)
        {
            property.SetValue(obj, value);
            obj.Compute();
            obj.RefreshObserver();
        }

        #endregion

        #region Changes

        public bool HaveChanges(DataObject obj, MetaUsage usage)
        {
            // What counts is the persistent state of the whole subtree, as a file would hold it.
            var now = XmlSession.Write(obj, true).ToString(SaveOptions.DisableFormatting);
            lock (saved)
                return !saved.TryGetValue(obj, out var then) || then != now;
        }

        // Marks the object and its subtree as it is now as saved (after a save or a read).
        public void MarkSaved(DataObject obj)
        {
            var now = XmlSession.Write(obj, true).ToString(SaveOptions.DisableFormatting);
            lock (saved)
                saved[obj] = now;
        }

        #endregion
    }
}
