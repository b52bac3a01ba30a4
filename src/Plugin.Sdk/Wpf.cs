/*
 * WPF plumbing shared by plugin windows: a ReactiveUI router paired with its window, input
 * validators, and small dialog and permission helpers. AppRouterView registers itself on the
 * screen and replaces its content whenever the router navigates, so view models can reach the
 * window through the screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FluentValidation;
using FluentValidation.Results;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The router of a plugin window, and that window.</summary>
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public RoutingState Router { get; } = new RoutingState();
        public Window View { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Views
{
    /// <summary>A plugin window showing the router's current view model through its DataTemplate.</summary>
    public class AppRouterView : Window
    {
        public AppRouterView(AppRouterScreen screen)
        {
            screen.View = this;
            Title = "SailPlay";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Content receives the view model object itself, and WPF picks the matching
            // DataTemplate by that object's type to render it.
            screen.Router.CurrentViewModel.Subscribe(viewModel => Content = viewModel);
        }
    }
}

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState { Enable, Error }
}

namespace Plugin.Sdk.Wpf.Validators
{
    public abstract class PatternValidator : AbstractValidator<string>
    {
        protected PatternValidator(string pattern)
        {
            // Failures are reported under the name "Value", the same name PreValidate uses for
            // null input.
            RuleFor(value => value).NotEmpty().Matches(pattern).OverridePropertyName("Value");
        }

        /// <summary>
        /// This runs before the rules. For a null string it adds a single failure and returns
        /// false, so the rules are skipped.
        /// </summary>
        protected override bool PreValidate(ValidationContext<string> context, FluentValidation.Results.ValidationResult result)
        {
            if (context.InstanceToValidate == null) result.Errors.Add(new ValidationFailure("Value", "Пустое значение."));
            return context.InstanceToValidate != null;
        }
    }

    /// <summary>A phone: "+", the country code and the number ("+7" and ten digits for Russia).</summary>
    public class PhoneValidator : PatternValidator
    {
        /// <summary>
        /// Accepts "+" followed by 11 to 15 digits and nothing else. "+79991234567" passes, while
        /// "+7 999 123 45 67" fails because of the spaces.
        /// </summary>
        public PhoneValidator() : base(@"^\+\d{11,15}$") { }
    }

    /// <summary>A card number: digits only.</summary>
    public class CardNumberValidator : PatternValidator
    {
        /// <summary>
        /// In .NET, \d also matches non-ASCII Unicode digits, not only 0-9.
        /// </summary>
        public CardNumberValidator() : base(@"^\d+$") { }
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class PhoneHelper
    {
        /// <summary>
        /// A host code of "7" becomes "+7", the prefix form that PhoneValidator expects.
        /// </summary>
        public static string GetPhoneCode(IOperationService operationService) => "+" + operationService.GetCountryPhoneCode();
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        public static bool CheckAdminPermission(this IViewManager viewManager) =>
            viewManager.ShowPinDialog("Введите пин код администратора.")?.IsAdministrator == true;
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowNotification(string title, string message, string button);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService : IDialogService
    {
        public void ShowNotification(string title, string message, string button)
        {
            var window = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            // Because the button is both cancel and default, it closes the window on Esc as well
            // as on Enter.
            var close = new Button { Content = button, IsCancel = true, IsDefault = true };
            close.Click += (sender, args) => window.Close();
            window.Content = new StackPanel { Margin = new Thickness(16), Children = { new TextBlock { Text = message }, close } };
            window.ShowDialog();
        }
    }
}
