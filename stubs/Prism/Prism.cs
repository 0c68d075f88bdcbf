// Stand-in for Prism (Prism.Core and Prism.Wpf), which is not served here: only the members that
// TrackpadModule and its host call. A host hands a RegionManager a ContentControl for each region.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// Puts a new instance of the view type registered for a region into the ContentControl that
    /// stands for that region, whichever of the two comes first.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        private readonly Dictionary<string, ContentControl> regions = new Dictionary<string, ContentControl>();
        private readonly Dictionary<string, Type> views = new Dictionary<string, Type>();

        public void AddRegion(string regionName, ContentControl host)
        {
            regions[regionName] = host;
            Fill(regionName);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            views[regionName] = viewType;
            Fill(regionName);
            return this;
        }

        private void Fill(string regionName)
        {
            if (regions.TryGetValue(regionName, out ContentControl host) && views.TryGetValue(regionName, out Type viewType))
            {
                host.Content = Activator.CreateInstance(viewType);
            }
        }
    }
}

namespace Prism.Events
{
    public class PubSubEvent
    {
        private readonly List<Action> subscribers = new List<Action>();

        public void Subscribe(Action action)
        {
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        public void Publish()
        {
            Action[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (Action action in current)
            {
                action();
            }
        }
    }

    public class EventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        /// <summary>
        /// Returns the one instance of the event type, made on first use.
        /// </summary>
        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEvent), out object found))
                {
                    found = new TEvent();
                    events[typeof(TEvent)] = found;
                }
                return (TEvent)found;
            }
        }
    }
}
