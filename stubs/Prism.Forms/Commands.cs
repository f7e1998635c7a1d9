// Stand-in for Prism.Forms (not served here): DelegateCommand and DelegateCommand<T> (Prism.Commands).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected abstract void Execute(object parameter);
        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;
        private Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        /// <summary>
        /// Null delegates are stored as they are and fail only when the command runs or is queried;
        /// Prism's constructor throws ArgumentNullException for either.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        protected override void Execute(object parameter) => executeMethod();

        protected override bool CanExecute(object parameter) => canExecuteMethod();

        /// <summary>
        /// Takes a property of the object that builds the command (<c>() => Property</c>) as the
        /// can-execute condition and re-evaluates it whenever that property changes.
        /// </summary>
        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            // Only a direct property of the captured owner is handled here; Prism's
            // ObservesCanExecute also follows a chain of properties.
            canExecuteMethod = canExecuteExpression.Compile();
            var member = (MemberExpression)canExecuteExpression.Body;
            var owner = (INotifyPropertyChanged)((ConstantExpression)member.Expression).Value;
            owner.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == member.Member.Name)
                    RaiseCanExecuteChanged();
            };
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        protected override void Execute(object parameter) => executeMethod((T)parameter);

        protected override bool CanExecute(object parameter) => canExecuteMethod((T)parameter);
    }
}
