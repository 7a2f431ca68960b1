using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.ErrorHandling;
using QuareFen.Wpf.Controls.Callouts;

namespace QuareFen.Wpf.Controls.Example
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var logger = new TraceLogger();
            var infoCallouts = new InfoCalloutService(new InMemoryInfoPopupSettings(), logger);
            var locator = new DictionaryLocator
            {
                [typeof(ICalloutService<CalloutSettings>)] = new CalloutService(),
                [typeof(IInfoCalloutService)] = infoCallouts,
                [typeof(ILogger)] = logger,
            };
            ServiceLocator.SetLocatorProvider(() => locator);

            // Created only now: its behaviours resolve their services in their constructors.
            var window = new MainWindow();
            // Info callouts wait in a queue until the application says it is ready.
            window.Loaded += (sender, args) => infoCallouts.EnablePopups().Forget(logger);
            window.Show();
        }
    }

    /// <summary>The smallest CommonServiceLocator: one instance per service type.</summary>
    internal class DictionaryLocator : ServiceLocatorImplBase
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public object this[Type serviceType] { set => services[serviceType] = value; }

        // A missing service throws here, and the base class reports it as an ActivationException.
        protected override object DoGetInstance(Type serviceType, string key) => services[serviceType];

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            services.Values.Where(serviceType.IsInstanceOfType);
    }

    /// <summary>Remembers the info popups seen during this run; an application would store them.</summary>
    internal class InMemoryInfoPopupSettings : IInfoPopupSettingsService
    {
        private readonly Dictionary<string, InfoPopupState> states = new Dictionary<string, InfoPopupState>();

        public InfoPopupState ReadPopupState(string popupId) =>
            states.TryGetValue(popupId, out var state) ? state : InfoPopupState.NotSeen;

        public Task SavePopupState(string popupId, InfoPopupState state)
        {
            states[popupId] = state;
            return Task.CompletedTask;
        }
    }

    internal class TraceLogger : ILogger
    {
        public void LogError(Exception exception) => Trace.TraceError(exception.ToString());
    }
}
