using System.Windows.Input;
using VelneVo.CommandListBox;
using Xunit;

namespace VelneVo.Tests
{
    // The buttons' commands hand the clicked row to their view model's handler.
    public class RelayCommandTests
    {
        [Fact]
        public void ExecuteHandsOnTheParameterAndCanExecuteAsksThePredicate()
        {
            object received = null;
            ICommand command = new RelayCommand(p => received = p);
            command.Execute("row");
            Assert.Equal("row", received);
            Assert.True(command.CanExecute(null));

            Assert.False(new RelayCommand(p => { }, p => p != null).CanExecute(null));
        }
    }
}
