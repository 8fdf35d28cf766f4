using System;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Xamarin.Forms;
using Xunit;

namespace Welrazo.Tests
{
    public class FormsHelperTests
    {
        private object _receivedParameter;

        [Fact]
        public void ExecuteRecordsTheActionForExceptionReports()
        {
            var command = new DelegateCommand(SaveTapped);

            command.Execute("row");

            Assert.Equal("row", _receivedParameter);
            Assert.Equal(nameof(SaveTapped), DelegateCommand.RecentlyCalledCommandActionName);
            Assert.True(DateTime.Now - DelegateCommand.RecentlyCalledCommandActionCallTime < TimeSpan.FromSeconds(7));
        }

        [Fact]
        public void CanExecuteFollowsThePredicateAfterRaise()
        {
            var isPlaying = false;
            var raised = 0;
            var command = new DelegateCommand(SaveTapped, canExecute: _ => !isPlaying);
            command.CanExecuteChanged += (sender, e) => raised++;

            isPlaying = true;
            command.RaiseCanExecuteChanged();

            Assert.Equal(1, raised);
            Assert.False(command.CanExecute(null));
        }

        [Fact]
        public void ForcedRestoreKeepsAlternativeColourAppliedDuringTap()
        {
            var button = new QuickButton
            {
                DefaultBackgroundColor = Color.Red,
                AlternativeBackgroundColor = Color.Blue,
                IsForceRestoreDefaultBackgroundColorEnabled = true
            };

            ((IButtonController)button).SendPressed();
            Assert.Equal(new Color(0, 1, 1), button.BackgroundColor);
            button.IsAlternativeBackgroundColorApplied = true;
            ((IButtonController)button).SendReleased();

            Assert.Equal(Color.Blue, button.BackgroundColor);
        }

        private void SaveTapped(object parameter)
        {
            _receivedParameter = parameter;
        }
    }
}
