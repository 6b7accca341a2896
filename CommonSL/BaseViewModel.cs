using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace CommonSL
{
    /// <summary>
    /// Base of the view models: change notification named by a property expression.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while a designer (Blend) builds the view, so that views bind no live view model there.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get { return DesignerProperties.IsInDesignTool; }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
