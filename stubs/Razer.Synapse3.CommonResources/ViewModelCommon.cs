// Stand-in for the view-model base classes of the host desktop program's framework, which is outside this project.
// The framework is imported under two spellings of its root namespace; the second one derives from the first.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Razer.Synapse3.ViewModelCommon
{
    public class ObservableObjectModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter);
    }
}

namespace Ixtelin.Synapse3.ViewModelCommon
{
    public class ObservableObjectModel : Razer.Synapse3.ViewModelCommon.ObservableObjectModel
    {
    }

    public class RelayCommand : Razer.Synapse3.ViewModelCommon.RelayCommand
    {
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }
    }
}
