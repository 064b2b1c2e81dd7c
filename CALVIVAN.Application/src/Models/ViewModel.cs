/*
 * Base view model with a busy flag, a keyword stored as null when empty, and load and unload
 * commands that call virtual hooks subclasses override. It also offers an expression-tree helper
 * that assigns a member and announces the change.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Telerik.Windows.Controls;

namespace CALVIVAN.Application.Models
{
    public class Error
    {
        public string Message { get; set; }
        public string Property { get; set; }
    }

    public class ViewModel : DomainObject
    {
        private string _keyword;
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string Keyword
        {
            get => _keyword;
            set
            {
                string oldValue = _keyword;
                _keyword = value;
                // An empty string becomes null, so "no keyword" has a single value.
                if (string.IsNullOrEmpty(_keyword))
                    _keyword = null;
                RaisePropertyChanged(nameof(Keyword));
                // The hook runs after the notification and receives the normalized new value.
                OnKeywordChanged(oldValue, _keyword);
            }
        }

        public DelegateCommand ViewLoadedCommand { get; private set; }
        public DelegateCommand ViewUnloadedCommand { get; private set; }

        public ViewModel()
        {
            ViewLoadedCommand = new DelegateCommand(InvokeViewLoaded);
            ViewUnloadedCommand = new DelegateCommand(InvokeViewUnloaded);
        }

        protected virtual void InvokeViewLoaded(object arg)
        {
        }

        protected virtual void InvokeViewUnloaded(object arg)
        {
        }

        protected virtual void OnKeywordChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Sets the member named by a lambda such as () =&gt; IsBusy and raises its change
        /// notification. It rebuilds the member access on the same instance, assigns a parameter to
        /// it and compiles that into an Action&lt;T&gt;. A compile happens on every call, and the
        /// notification fires even when the value is unchanged. Returns false only when the member
        /// is neither a property nor a field; a body that is not a member access throws at the
        /// cast.
        /// </summary>
        protected bool Set<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression, T newValue)
        {
            var memberExpression = ((MemberExpression)propertyExpression.Body);
            var target = Expression.Parameter(typeof(T));
            MemberExpression member = null;
            if (memberExpression.Member is PropertyInfo)
                member = Expression.Property(memberExpression.Expression, (PropertyInfo)memberExpression.Member);
            else if (memberExpression.Member is FieldInfo)
                member = Expression.Field(memberExpression.Expression, (FieldInfo)memberExpression.Member);
            if (member == null) return false;
            var assign = Expression.Assign(member, target);
            var setterLambda = Expression.Lambda<Action<T>>(assign, target);
            setterLambda.Compile().Invoke(newValue);
            string propertyName = ((MemberExpression)propertyExpression.Body).Member.Name;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
