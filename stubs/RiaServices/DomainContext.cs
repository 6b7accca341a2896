// Stand-in for the WCF RIA Services client (System.ServiceModel.DomainServices.Client): the domain
// context with its entity sets, queries and load / submit / invoke operations. Each operation
// completes at once; its callback runs before the call returns. The context talks to its server
// through a DomainClient; WebDomainClient reaches the server that WebDomainClient.Host names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace System.ServiceModel.DomainServices.Client
{
    public abstract class DomainClient
    {
        /// <summary>Runs a query on the server and returns copies of the rows it gives.</summary>
        public abstract IEnumerable<Entity> Query(EntityQuery query);

        /// <summary>Stores a change set; returns the stored values of the added, then the modified entities.</summary>
        public abstract IList<IDictionary<string, object>> Submit(EntityChangeSet changeSet);

        public abstract object Invoke(string operationName, IDictionary<string, object> parameters);
    }

    /// <summary>The client of the web server the application came from.</summary>
    public class WebDomainClient : DomainClient
    {
        /// <summary>The server that answers at the service's address on this machine.</summary>
        public static DomainClient Host;

        /// <summary>
        /// In this stub the service address is ignored and every call goes to Host; the real
        /// WebDomainClient sends its calls to the service at that address.
        /// </summary>
        public WebDomainClient(Uri serviceUri) { }

        private static DomainClient Server
        {
            get
            {
                if (Host == null) throw new InvalidOperationException("No server is running.");
                return Host;
            }
        }

        public override IEnumerable<Entity> Query(EntityQuery query) { return Server.Query(query); }
        public override IList<IDictionary<string, object>> Submit(EntityChangeSet changeSet) { return Server.Submit(changeSet); }
        public override object Invoke(string operationName, IDictionary<string, object> parameters) { return Server.Invoke(operationName, parameters); }
    }

    public abstract class EntityQuery
    {
        internal EntityQuery(string queryName)
        {
            QueryName = queryName;
        }

        public string QueryName { get; private set; }
        public abstract Type EntityType { get; }

        /// <summary>Narrows, sorts and pages the server's rows as the client composed the query.</summary>
        public abstract IEnumerable<Entity> ApplyTo(IEnumerable<Entity> rows);
    }

    public sealed class EntityQuery<T> : EntityQuery where T : Entity
    {
        private readonly Func<IQueryable<T>, IQueryable<T>> _compose;

        internal EntityQuery(string queryName, Func<IQueryable<T>, IQueryable<T>> compose)
            : base(queryName)
        {
            _compose = compose;
        }

        public override Type EntityType { get { return typeof(T); } }

        public override IEnumerable<Entity> ApplyTo(IEnumerable<Entity> rows)
        {
            return _compose(rows.OfType<T>().AsQueryable()).ToList();
        }

        internal EntityQuery<T> Then(Func<IQueryable<T>, IQueryable<T>> next)
        {
            return new EntityQuery<T>(QueryName, q => next(_compose(q)));
        }
    }

    public static class EntityQueryable
    {
        public static EntityQuery<T> Where<T>(this EntityQuery<T> query, Expression<Func<T, bool>> predicate) where T : Entity
        {
            return query.Then(q => q.Where(predicate));
        }

        public static EntityQuery<T> OrderBy<T, TKey>(this EntityQuery<T> query, Expression<Func<T, TKey>> keySelector) where T : Entity
        {
            return query.Then(q => q.OrderBy(keySelector));
        }

        public static EntityQuery<T> OrderByDescending<T, TKey>(this EntityQuery<T> query, Expression<Func<T, TKey>> keySelector) where T : Entity
        {
            return query.Then(q => q.OrderByDescending(keySelector));
        }

        public static EntityQuery<T> Skip<T>(this EntityQuery<T> query, int count) where T : Entity
        {
            return query.Then(q => q.Skip(count));
        }

        public static EntityQuery<T> Take<T>(this EntityQuery<T> query, int count) where T : Entity
        {
            return query.Then(q => q.Take(count));
        }
    }

    public class EntityChangeSet
    {
        internal EntityChangeSet(IList<Entity> added, IList<Entity> modified, IList<Entity> removed)
        {
            AddedEntities = new ReadOnlyCollection<Entity>(added);
            ModifiedEntities = new ReadOnlyCollection<Entity>(modified);
            RemovedEntities = new ReadOnlyCollection<Entity>(removed);
        }

        public ReadOnlyCollection<Entity> AddedEntities { get; private set; }
        public ReadOnlyCollection<Entity> ModifiedEntities { get; private set; }
        public ReadOnlyCollection<Entity> RemovedEntities { get; private set; }
        public bool IsEmpty { get { return AddedEntities.Count + ModifiedEntities.Count + RemovedEntities.Count == 0; } }
    }

    public abstract class OperationBase
    {
        public Exception Error { get; internal set; }
        public bool HasError { get { return Error != null; } }
    }

    public sealed class LoadOperation<T> : OperationBase where T : Entity
    {
        public IEnumerable<T> Entities { get; internal set; }
    }

    public sealed class SubmitOperation : OperationBase
    {
        public EntityChangeSet ChangeSet { get; internal set; }
    }

    public sealed class InvokeOperation<T> : OperationBase
    {
        public T Value { get; internal set; }
    }

    /// <summary>The live entities of one type in a context.</summary>
    public sealed class EntitySet<T> where T : Entity
    {
        private readonly DomainContext _context;
        internal EntitySet(DomainContext context) { _context = context; }

        public void Add(T entity) { _context.Add(entity); }
        public void Remove(T entity) { _context.Remove(entity); }
    }

    public abstract class DomainContext : INotifyPropertyChanged
    {
        internal readonly List<Entity> Tracked = new List<Entity>();
        private bool _hasChanges, _isLoading, _isSubmitting;

        protected DomainContext(DomainClient domainClient) { DomainClient = domainClient; }

        public DomainClient DomainClient { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasChanges { get { return _hasChanges; } }
        public bool IsLoading { get { return _isLoading; } }
        public bool IsSubmitting { get { return _isSubmitting; } }

        /// <summary>
        /// In this stub each call makes a new set, and that set can only add and remove entities;
        /// the real context keeps one EntitySet per type, and that set also enumerates its
        /// entities.
        /// </summary>
        public EntitySet<T> GetEntitySet<T>() where T : Entity { return new EntitySet<T>(this); }

        protected EntityQuery<T> CreateQuery<T>(string queryName) where T : Entity
        {
            return new EntityQuery<T>(queryName, q => q);
        }

        /// <summary>Loaded rows join the context; a row it holds already takes the server's values unless it has pending changes.</summary>
        public LoadOperation<T> Load<T>(EntityQuery<T> query, Action<LoadOperation<T>> callback, object userState) where T : Entity
        {
            var op = new LoadOperation<T> { Entities = new T[0] };
            Set(ref _isLoading, true, "IsLoading");
            try
            {
                var loaded = new List<T>();
                foreach (T row in DomainClient.Query(query))
                {
                    var held = Tracked.OfType<T>().FirstOrDefault(e => Equals(e.GetIdentity(), row.GetIdentity()));
                    if (held != null && held.EntityState == EntityState.Unmodified)
                        held.ApplyState(row.ExtractState());
                    else if (held == null)
                    {
                        row.Context = this;
                        row.EntityState = EntityState.Unmodified;
                        Tracked.Add(row);
                    }
                    loaded.Add(held ?? row);
                }
                op.Entities = loaded;
            }
            catch (Exception ex)
            {
                // In this stub a failed load, submit or invoke only records its error and never
                // throws. In RIA Services an operation error that the callback doesn't mark as
                // handled is thrown.
                op.Error = ex;
            }
            Set(ref _isLoading, false, "IsLoading");
            if (callback != null) callback(op);
            return op;
        }

        /// <summary>Sends the pending changes; when the server takes them they are no longer pending.</summary>
        public SubmitOperation SubmitChanges(Action<SubmitOperation> callback, object userState)
        {
            var changes = new EntityChangeSet(
                Tracked.Where(e => e.EntityState == EntityState.New).ToList(),
                Tracked.Where(e => e.EntityState == EntityState.Modified).ToList(),
                Tracked.Where(e => e.EntityState == EntityState.Deleted).ToList());
            var op = new SubmitOperation { ChangeSet = changes };
            Set(ref _isSubmitting, true, "IsSubmitting");
            try
            {
                if (!changes.IsEmpty)
                {
                    var stored = DomainClient.Submit(changes);
                    var kept = changes.AddedEntities.Concat(changes.ModifiedEntities).ToList();
                    for (int i = 0; i < kept.Count; i++)
                    {
                        kept[i].ApplyState(stored[i]);
                        kept[i].AcceptChanges();
                    }
                    foreach (var removed in changes.RemovedEntities)
                        Detach(removed);
                }
            }
            catch (Exception ex)
            {
                op.Error = ex;
            }
            UpdateHasChanges();
            Set(ref _isSubmitting, false, "IsSubmitting");
            if (callback != null) callback(op);
            return op;
        }

        protected InvokeOperation<T> InvokeOperation<T>(string operationName, IDictionary<string, object> parameters, Action<InvokeOperation<T>> callback, object userState)
        {
            var op = new InvokeOperation<T>();
            try
            {
                op.Value = (T)DomainClient.Invoke(operationName, parameters);
            }
            catch (Exception ex)
            {
                op.Error = ex.InnerException ?? ex;
            }
            if (callback != null) callback(op);
            return op;
        }

        /// <summary>Drops new entities, and gives modified and removed ones their original values back.</summary>
        public void RejectChanges()
        {
            foreach (var e in Tracked.ToList())
            {
                if (e.EntityState == EntityState.New)
                    Detach(e);
                else
                    e.Reject();
            }
            UpdateHasChanges();
        }

        internal void Add(Entity entity)
        {
            entity.Context = this;
            entity.EntityState = EntityState.New;
            Tracked.Add(entity);
            UpdateHasChanges();
        }

        internal void Remove(Entity entity)
        {
            if (entity.EntityState == EntityState.New)
                Detach(entity);
            else
                entity.EntityState = EntityState.Deleted;
            UpdateHasChanges();
        }

        private void Detach(Entity entity)
        {
            Tracked.Remove(entity);
            entity.Context = null;
            entity.EntityState = EntityState.Detached;
        }

        internal void UpdateHasChanges()
        {
            Set(ref _hasChanges, Tracked.Any(e => e.EntityState != EntityState.Unmodified), "HasChanges");
        }

        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field == value) return;
            field = value;
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

// Namespaces the module imports and calls nothing from: one real type of each.
namespace System.ServiceModel.DomainServices.Client.ApplicationServices { public abstract class WebContextBase { } }
namespace System.ServiceModel.Channels { public abstract class Message { } }
