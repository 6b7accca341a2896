// Stand-in for the WCF RIA Services client (System.ServiceModel.DomainServices.Client), which no
// registry serves: entities with change tracking. A change to an entity of a context marks it
// modified and keeps its original values; RejectChanges gives them back.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.ServiceModel.DomainServices.Client
{
    public enum EntityState { Detached, Unmodified, Modified, New, Deleted }

    public abstract class Entity
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private Dictionary<string, object> _original;
        internal DomainContext Context;

        public EntityState EntityState { get; internal set; }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            object value;
            return _values.TryGetValue(propertyName, out value) ? (T)value : default(T);
        }

        /// <summary>Writing the value a member already holds changes nothing.</summary>
        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(GetValue<T>(propertyName), value)) return;
            if (EntityState == EntityState.Unmodified)
            {
                _original = new Dictionary<string, object>(_values);
                EntityState = EntityState.Modified;
            }
            _values[propertyName] = value;
            if (Context != null) Context.UpdateHasChanges();
        }

        /// <summary>The values of the entity's data members.</summary>
        public IDictionary<string, object> ExtractState()
        {
            return new Dictionary<string, object>(_values);
        }

        /// <summary>Takes values as they come from the server; this is no change of the entity.</summary>
        public void ApplyState(IDictionary<string, object> state)
        {
            foreach (var pair in state)
                _values[pair.Key] = pair.Value;
        }

        /// <summary>The values of the members marked [Key], which tell one record from another.</summary>
        public object GetIdentity()
        {
            return string.Join("|", GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(KeyAttribute), true))
                .Select(p => Convert.ToString(p.GetValue(this, null))));
        }

        internal void AcceptChanges()
        {
            _original = null;
            EntityState = EntityState.Unmodified;
        }

        internal void Reject()
        {
            if (_original != null)
            {
                _values = _original;
                _original = null;
            }
            EntityState = EntityState.Unmodified;
        }
    }
}
