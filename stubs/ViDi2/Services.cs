// Stand-in for the host's SDK: its service locator, logging and commands, written from the
// plug-in's callers. Not the host's code.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ViDi2.Common.Utilities
{
    /// <summary>
    /// Hands out the services registered by type.
    /// </summary>
    public class ServiceLocator
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static ServiceLocator Instance { get; } = new ServiceLocator();

        public void Register<T>(Func<T> factory)
        {
            _factories[typeof(T)] = () => factory();
            _instances.Remove(typeof(T));
        }

        public void Unregister<T>()
        {
            _factories.Remove(typeof(T));
            _instances.Remove(typeof(T));
        }

        /// <summary>
        /// The one instance of the service, made on first use.
        /// </summary>
        public T GetExistingInstance<T>()
        {
            if (!_instances.TryGetValue(typeof(T), out var instance))
            {
                instance = _instances[typeof(T)] = _factories[typeof(T)]();
            }
            return (T)instance;
        }

        /// <summary>
        /// A new instance of the service.
        /// </summary>
        public T GetNewInstance<T>()
        {
            return (T)_factories[typeof(T)]();
        }
    }
}

namespace ViDi2.Logging
{
    public interface ILogger
    {
        void Error(Exception exception);
    }

    public static class ViDiLogManager
    {
        public static ILogger GetLogger(Type type)
        {
            return new ConsoleLogger(type);
        }

        private class ConsoleLogger : ILogger
        {
            private readonly Type _type;

            public ConsoleLogger(Type type)
            {
                _type = type;
            }

            public void Error(Exception exception)
            {
                Console.Error.WriteLine($"ERROR [{_type.Name}] {exception}");
            }
        }
    }
}

namespace ViDi2.UI
{
    public interface IRelayCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public class RelayCommand : IRelayCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
