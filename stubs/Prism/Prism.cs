// Stand-in for Prism 4 (Microsoft.Practices.Prism.*), which no registry serves: commands, the event
// aggregator, the region registry and the module export. Events are delivered at once, on the
// publisher's thread, to the subscribers whose filter passes.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod) { _execute = executeMethod; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter) { return true; }
        public void Execute(T parameter) { _execute(parameter); }
        bool ICommand.CanExecute(object parameter) { return CanExecute((T)parameter); }
        void ICommand.Execute(object parameter) { Execute((T)parameter); }

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : base(o => executeMethod()) { }

        public void Execute() { Execute(null); }
    }
}

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<Action<TPayload>, Predicate<TPayload>>> _subscribers = new List<KeyValuePair<Action<TPayload>, Predicate<TPayload>>>();

        /// <summary>Subscribers are held strongly; each runs at once on the publisher's thread.</summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            _subscribers.Add(new KeyValuePair<Action<TPayload>, Predicate<TPayload>>(action, filter ?? (p => true)));
        }

        public void Publish(TPayload payload)
        {
            foreach (var s in _subscribers.ToList())
                if (s.Value(payload)) s.Key(payload);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            EventBase e;
            if (!_events.TryGetValue(typeof(TEventType), out e)) _events[typeof(TEventType)] = e = new TEventType();
            return (TEventType)e;
        }
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>Keeps which views each region shows; the shell creates them when the region is shown.</summary>
    public class RegionManager : IRegionManager
    {
        private readonly List<KeyValuePair<string, Type>> _views = new List<KeyValuePair<string, Type>>();

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            _views.Add(new KeyValuePair<string, Type>(regionName, viewType));
            return this;
        }

        public IEnumerable<Type> GetViews(string regionName)
        {
            return _views.Where(v => v.Key == regionName).Select(v => v.Value).ToList();
        }
    }
}

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.MefExtensions.Modularity
{
    /// <summary>Exports a module as IModule with its name, as the MEF module catalog reads it.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(string moduleName, Type moduleType)
            : base(typeof(Microsoft.Practices.Prism.Modularity.IModule))
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}

// A namespace the module imports and calls nothing from: one real type of it.
namespace Microsoft.Practices.Prism.Logging { public interface ILoggerFacade { } }
