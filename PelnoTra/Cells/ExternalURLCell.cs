/*
 * Shows a bold, word-wrapped label whose text is Title, or URL when Title is null, and opens URL
 * in the system browser when the label area is tapped. The tap command gets URL as its parameter,
 * which is set on the stack layout whenever the binding context or URL changes, and it runs only
 * while IsActive is true. A URL the browser rejects as malformed brings up an error alert instead.
 */
using System;
using System.Runtime.CompilerServices;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.Cells
{
	public class ExternalURLCell : BaseCell
	{

		// Created here, not in the Content getter, because the constructor attaches the tap to it.
		private StackLayout labelStackLayout = new StackLayout { Orientation = StackOrientation.Vertical };

		public static readonly BindableProperty URLProperty =
			BindableProperty.Create(nameof(URL), typeof(string), typeof(ExternalURLCell), default(string), BindingMode.TwoWay);

		public string URL
		{
			get => (string)GetValue(URLProperty);
			set => SetValue(URLProperty, value);
		}

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create(nameof(Title), typeof(string), typeof(ExternalURLCell), default(string), BindingMode.TwoWay);

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public override View Content
		{
			get
			{
				titleLabel.FontSize = 18d;
				titleLabel.FontAttributes = FontAttributes.Bold;
				labelStackLayout.Children.Add(titleLabel);

				return labelStackLayout;
			}
		}

		protected Label titleLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };

		public ExternalURLCell()
		{
			XamEffects.Commands.SetTap(labelStackLayout,
									   new Command<string>(async (url) =>
									   {
										   using (new IsActionHandler(this, true, false))
										   {
											   // A null or empty URL makes the tap do nothing. Only
											   // UriFormatException is caught, so any other failure
											   // from the browser call propagates.
											   if (!String.IsNullOrEmpty(url))
											   {
												   try
												   {
													   await Browser.OpenAsync(url);
												   }
												   catch (UriFormatException)
												   {
													   await Dialogs.ErrorAlert(ErrorHelper.GenerateError(ErrorType.INVALID_URL, url));
												   }
											   }
										   }
									   },
									   obj => IsActive));
			// Sets the touch feedback colour on the same layout that carries the tap command.
			XamEffects.TouchEffect.SetColor(labelStackLayout, Color.FromHex("3C5267"));
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			UpdateURL();
			UpdateTitle();
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == nameof(URL))
			{
				UpdateURL();
				// The label is refreshed here as well because it falls back to URL whenever Title
				// is null.
				UpdateLabel();
			}
			if (propertyName == nameof(Title))
			{
				UpdateTitle();
			}
		}

		void UpdateURL()
		{
			// The tap command reads its url argument from this parameter, so it must be reset
			// after every URL change or a tap would open the previous address.
			XamEffects.Commands.SetTapParameter(labelStackLayout, URL);
		}

		void UpdateTitle()
		{
			UpdateLabel();
		}

		void UpdateLabel()
		{
			titleLabel.Text = Title ?? URL;
		}
	}
}
