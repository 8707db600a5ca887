using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace Gemini.ViewModels
{
    /// <summary>
    /// Base of the app's view models that announce their changes through OnPropertyChanged, by
    /// name or by property expression.
    /// </summary>
    public abstract class GeminiViewModelBase : ViewModelBase
    {
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(propertyExpression);
        }
    }
}
