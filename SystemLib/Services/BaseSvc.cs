/*
 * Implements the part that every data service shares. Each instance owns one RIAContext, and its
 * HasChanges, IsLoading and IsSubmitting changes are raised again as the service's HasChanges and
 * IsBusy. Subclasses call Load, Create and Delete against that context, and SaveChangesAsync
 * submits whatever they gathered.
 */
using System;
using System.ComponentModel;
using System.ServiceModel.DomainServices.Client;
using CommonSL;
using RIASvc.Web;
using SystemLib.IServices;

namespace SystemLib.Services
{
    /// <summary>
    /// A data service over its own RIA context, so each screen keeps its own pending changes.
    /// </summary>
    public abstract class BaseSvc : IBaseSvc
    {
        protected readonly RIAContext Context = new RIAContext();

        protected BaseSvc()
        {
            // Subscribed in the constructor so the forwarding works from the first load: when
            // IsLoading flips, the service raises IsBusy.
            Context.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "HasChanges") RaisePropertyChanged("HasChanges");
                else if (e.PropertyName == "IsLoading" || e.PropertyName == "IsSubmitting") RaisePropertyChanged("IsBusy");
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<SubmitOperationEventArgs> SaveChangesComplete;

        public bool HasChanges { get { return Context.HasChanges; } }
        public bool IsBusy { get { return Context.IsLoading || Context.IsSubmitting; } }

        public void SaveChangesAsync()
        {
            Context.SubmitChanges(op =>
            {
                if (SaveChangesComplete != null) SaveChangesComplete(this, new SubmitOperationEventArgs(op));
            }, null);
        }

        public void RejectChanges()
        {
            Context.RejectChanges();
        }

        public void AddOprtLog(string operationName, string operationContent)
        {
            // The log row goes to the server as an operation outside the change set, so
            // RejectChanges does not undo it. No callback is passed, so its result is not
            // reported. UserParam.UserCurrent must already be set.
            Context.AddOprtLog(UserParam.UserCurrent.UserId, operationName, operationContent, null, null);
        }

        /// <summary>Loads the query's rows and hands them, or the error, to done.</summary>
        protected void Load<T>(EntityQuery<T> query, Action<EntityResultsArgs<T>> done) where T : Entity
        {
            // On error the args carry an empty array as Results, so handlers can enumerate Results
            // without checking for null.
            Context.Load(query, op => done(op.HasError ? new EntityResultsArgs<T>(op.Error) : new EntityResultsArgs<T>(op.Entities)), null);
        }

        protected T Create<T>() where T : Entity, new()
        {
            var entity = new T();
            // Adding the entity to its set makes it a pending insert, so HasChanges turns true
            // until a save or reject.
            Context.GetEntitySet<T>().Add(entity);
            return entity;
        }

        protected void Delete<T>(T entity) where T : Entity
        {
            // Removing a loaded entity marks it for deletion at the next submit.
            Context.GetEntitySet<T>().Remove(entity);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
