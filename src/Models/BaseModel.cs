using System.Collections.Generic;
using Messenger.ViewModels;

namespace Messenger.Models
{
    /// <summary>
    /// Base of the models that view models show. Each view model registers itself with
    /// AddViewModel, and the model reports its property changes to all of them.
    /// </summary>
    public abstract class BaseModel
    {
        private readonly List<ViewModelBase> _viewModelList = new List<ViewModelBase>();

        /// <summary>
        /// The view models that show this model, in the order they registered.
        /// </summary>
        public List<ViewModelBase> ViewModelList
        {
            get { return _viewModelList; }
        }

        public void AddViewModel(ViewModelBase viewModel)
        {
            if (!_viewModelList.Contains(viewModel))
            {
                _viewModelList.Add(viewModel);
            }
        }

        /// <summary>
        /// Makes every registered view model raise PropertyChanged for propertyName, so bindings
        /// to a view model property of the same name read the model again.
        /// </summary>
        protected void ViewModelPropertyChange(string propertyName)
        {
            foreach (ViewModelBase viewModel in _viewModelList)
            {
                viewModel.RaisePropertyChanged(propertyName);
            }
        }
    }
}
