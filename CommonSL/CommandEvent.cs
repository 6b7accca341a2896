using Microsoft.Practices.Prism.Events;

namespace CommonSL
{
    /// <summary>
    /// The command one view model sends another through the event aggregator; Target names the
    /// view model that handles it.
    /// </summary>
    public class CommandEvent : CompositePresentationEvent<CommandEventPara>
    {
    }

    public class CommandEventPara
    {
        public string CommandName { get; set; }
        public object Entity { get; set; }
        public string Target { get; set; }
    }

    /// <summary>
    /// The application's one event aggregator; the shell sets it from its container.
    /// </summary>
    public static class EventAggregatorRepository
    {
        private static IEventAggregator _eventAggregator = new EventAggregator();

        public static IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
            set { _eventAggregator = value; }
        }
    }
}
