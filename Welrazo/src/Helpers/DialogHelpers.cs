/*
 * Wraps the platform message dialog in three one-call helpers. Each helper fetches a new dialog
 * instance, sets its title, content and buttons, and returns the task from ShowAsync so the caller
 * can await the user's response.
 */
using System;
using System.Threading.Tasks;
using Welrazo.Strings;

namespace Welrazo.Helpers
{
    public static class DialogHelpers
    {
        public static Task<bool> ShowSimpleMessageDialog(string title, string content)
        {
            // A new instance per call, so the properties set here do not leak into other dialogs.
            var dialogManager = DependencyResolver.GetMessageDialog();
            
            dialogManager.Title = title;
            dialogManager.Content = content;
            dialogManager.HasOkCancel = false;

            return dialogManager.ShowAsync();
        }
        
        public static Task<bool> ShowYesNoMessageDialog(string title, string content, string cancelButtonText = null, string okButtonText = null)
        {
            // Null or empty button texts fall back to the localized No and Yes strings, so callers
            // can omit either label.
            if (string.IsNullOrEmpty(cancelButtonText))
                cancelButtonText = AppResources.No;
            
            if (string.IsNullOrEmpty(okButtonText))
                okButtonText = AppResources.Yes;

            var dialogManager = DependencyResolver.GetMessageDialog();
            
            dialogManager.Title = title;
            dialogManager.Content = content;
            dialogManager.HasOkCancel = true;
            dialogManager.CancelButtonText = cancelButtonText;
            dialogManager.CustomOkButtonText = okButtonText;

            return dialogManager.ShowAsync();
        }
        
        public static Task ShowCustomActionDialog(string title, string content, string customActionButtonText, Action action)
        {
            var dialogManager = DependencyResolver.GetMessageDialog();
            
            dialogManager.Title = title;
            dialogManager.Content = content;
            dialogManager.HasOkCancel = false;
            dialogManager.AddCustomActionButton(customActionButtonText, action);

            // The Task<bool> from ShowAsync is returned as a plain Task, so callers can await the
            // dialog closing but cannot read which button was pressed.
            return dialogManager.ShowAsync();
        }
    }
}
