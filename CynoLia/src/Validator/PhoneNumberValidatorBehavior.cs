/*
 * Checks an Entry's text against a phone-number pattern on every text change, publishes the result
 * through the read-only bindable IsValid property and turns the text red while it fails. Attaching
 * to the Entry subscribes the handler and detaching removes it, and the BindableObject overload
 * keeps the behavior's BindingContext equal to its host's.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CynoLia.Validator
{
	public class PhoneNumberValidatorBehavior : Behavior<Entry>
	{
        /// <summary>
        /// Accepts either three groups of 3 or 4 digits, the first optionally in parentheses, with
        /// optional space, dot or dash separators, such as "(123) 456-7890", or a plain run of 4 to
        /// 15 digits.
        /// </summary>
        private const string _phoneRegex = "^((\\(?\\d{3,4}\\)?[\\s.-]?\\d{3,4}[\\s.-]?\\d{3,4})|(\\d{4,15}))$";
		private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(
			propertyName: "IsValid",
			returnType: typeof(bool),
			declaringType: typeof(PhoneNumberValidatorBehavior),
			defaultValue: false);

		public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

		public bool IsValid
		{
			get { return (bool)GetValue(IsValidProperty); }
			private set { SetValue(IsValidPropertyKey, value); }
		}

		public void HandleTextChanged(object sender, TextChangedEventArgs e)
		{
			// Null text is matched as empty, which fails the pattern; a match running past 250 ms
			// throws RegexMatchTimeoutException.
			IsValid = Regex.IsMatch(e.NewTextValue ?? string.Empty, _phoneRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
			((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
		}

		protected override void OnAttachedTo(Entry bindable)
		{
			bindable.TextChanged += HandleTextChanged;
		}

		protected override void OnDetachingFrom(Entry bindable)
		{
			bindable.TextChanged -= HandleTextChanged;
		}

		protected override void OnAttachedTo(BindableObject bindable)
		{
			base.OnAttachedTo(bindable);

			bindable.BindingContextChanged += (sender, _) => { BindingContext = ((BindableObject)sender).BindingContext; };
		}

	}
}
